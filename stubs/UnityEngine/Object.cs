// Stand-in for Unity: Object identity (destroyed state), Instantiate (tree clone + serialized field copy with remapping), Destroy, FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
#pragma warning disable CS0660, CS0661
namespace UnityEngine
{
    public partial class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }
        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
            if (an && bn) return true;
            if (bn) return !Alive(a);
            if (an) return !Alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, (position, rotation));

        static Object Clone(Object original, Transform parent, bool stays, (Vector3, Quaternion)? pose)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original).gameObject;
                var go = CloneTree(srcGo, out var map);
                go.name = srcGo.name + "(Clone)";
                EngineLoop.hold++;
                try
                {
                    if (parent != null) go.transform.SetParent(parent, stays);
                    if (pose is var (p, q)) { go.transform.position = p; go.transform.rotation = q; }
                }
                finally { EngineLoop.hold--; }
                EngineLoop.Refresh(go);
                return map[original];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) { so.Send("Awake"); so.Send("OnEnable"); }
            return copy;
        }

        internal static GameObject CloneTree(GameObject src, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var m = map;
            var pairs = new List<(Component, Component)>();
            GameObject Build(GameObject s, Transform parent)
            {
                var g = new GameObject(s.name, s.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
                g.activeSelfField = s.activeSelf;
                m[s] = g; m[s.transform] = g.transform;
                g.transform.CopyFrom(s.transform);
                if (parent != null) g.transform.Attach(parent);
                foreach (var c in s.components)
                {
                    if (c is Transform) continue;
                    var n = g.CreateComponent(c.GetType(), false);
                    m[c] = n; pairs.Add((c, n));
                }
                foreach (var ch in s.transform.children.ToArray()) Build(ch.gameObject, g.transform);
                return g;
            }
            var root = Build(src, null);
            foreach (var (s, d) in pairs)
            {
                CopyFields(s, d, m);
                if (s is Behaviour sb) ((Behaviour)d).enabledField = sb.enabledField;
            }
            return root;
        }

        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject), typeof(GameObject) };
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool stub = t.Assembly == typeof(Object).Assembly;
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // Non-public fields of game types are skipped even when marked SerializeField,
                    // which Unity copies on Instantiate; stub types get all their other fields
                    // copied.
                    if (!stub && !f.IsPublic) continue;
                    if (TryCopy(f.GetValue(src), f.FieldType, map, depth, stub, out var v)) f.SetValue(dst, v);
                }
        }

        static bool TryCopy(object v, Type ft, Dictionary<Object, Object> map, int depth, bool stub, out object r)
        {
            r = v;
            if (v == null) return ft.IsValueType || typeof(Object).IsAssignableFrom(ft) || ft == typeof(string) || ft.IsArray || typeof(IList).IsAssignableFrom(ft) || stub || ft.IsDefined(typeof(SerializableAttribute), false);
            if (v is Object o) { if (map.TryGetValue(o, out var mo)) r = mo; return true; }
            var vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string) return true;
            if (depth > 10) return false;
            if (vt.IsArray)
            {
                var a = (Array)v; var et = vt.GetElementType(); var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { if (!TryCopy(a.GetValue(i), et, map, depth + 1, stub, out var e)) return stub ? true : false; na.SetValue(e, i); }
                r = na; return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = vt.GetGenericArguments()[0]; var nl = (IList)Activator.CreateInstance(vt);
                foreach (var x in (IList)v) { if (!TryCopy(x, et, map, depth + 1, stub, out var e)) return stub; nl.Add(e); }
                r = nl; return true;
            }
            if (vt.IsValueType)
            {
                if (vt.Namespace != "UnityEngine") CopyFields(v, v, map, depth + 1);
                return true;
            }
            if (stub && v is IDictionary d && vt.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(vt);
                object M(object x) => x is Object xo && map.TryGetValue(xo, out var mo) ? mo : x;
                foreach (DictionaryEntry e in d) nd[M(e.Key)] = M(e.Value);
                r = nd; return true;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                r = Activator.CreateInstance(vt, true);
                CopyFields(v, r, map, depth + 1);
                return true;
            }
            return stub;
        }

        /// <summary>
        /// Destruction happens at once, whereas Unity defers it to the end of the frame, and the
        /// delay t is ignored rather than waited for.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        public static void Destroy(Object obj, float t) => DestroyImmediate(obj);
        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            // A destroyed ScriptableObject gets only OnDestroy here, while Unity calls OnDisable
            // before it.
            if (obj is GameObject g) g.DestroyTree(true);
            else if (obj is Transform) throw new InvalidOperationException("Can't destroy Transform component.");
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else { obj.destroyed = true; (obj as ScriptableObject)?.Send("OnDestroy"); }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the object's hierarchy is marked, whereas Unity applies
            // DontDestroyOnLoad only to root GameObjects and warns when given a child.
            if (go) go.transform.root.gameObject.dontDestroy = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var res = new List<T>();
            foreach (var g in GameObject.all.ToArray())
            {
                if (!g || g.IsAsset || !(includeInactive || g.activeInHierarchy)) continue;
                if (g is T tg) res.Add(tg);
                foreach (var c in g.components) if (c is T tc) res.Add(tc);
            }
            return res.ToArray();
        }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }
}
