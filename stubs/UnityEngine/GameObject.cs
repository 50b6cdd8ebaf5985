// Stand-in for Unity: GameObject/Component/Behaviour/MonoBehaviour object tree with component lookup and activation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true, dontDestroy, asset;
        public Transform transform { get; private set; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.asset;
        internal bool Live => !destroyed && activeInHierarchy && !IsAsset;
        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            EngineLoop.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform) return null;
                var rt = new RectTransform { gameObject = this };
                rt.CopyFrom(transform);
                var p = transform.parent; int i = p != null ? transform.GetSiblingIndex() : 0;
                foreach (var ch in transform.children.ToArray()) ch.Attach(rt);
                if (p != null) { rt.Attach(p); rt.SetSiblingIndex(i); transform.Attach(null); }
                components[0] = transform = rt;
                return rt;
            }
            // Unity allows one Graphic per GameObject.
            if (typeof(UI.Graphic).IsAssignableFrom(type) && GetComponent(typeof(UI.Graphic)) is Component g) { Debug.LogError($"Can't add component '{type.Name}' to {name} because it conflicts with the existing '{g.GetType().Name}' derived component!"); return null; }
            var c = CreateComponent(type);
            EngineLoop.Refresh(this);
            return c;
        }
        internal Component CreateComponent(Type type, bool require = true)
        {
            // Only one type per RequireComponent is read here; Unity's attribute also has two- and
            // three-type constructors, and it adds each type they name.
            if (require) foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.type != null && GetComponent(r.type) == null) { if (r.type == typeof(RectTransform)) AddComponent(r.type); else CreateComponent(r.type); }
            var c = (Component)FormatterServices.GetUninitializedObject(type);
            c.gameObject = this;
            type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
            components.Add(c);
            return c;
        }
        internal void RemoveComponent(Component c)
        {
            if (c is Behaviour b && b.onEnabled) { b.onEnabled = false; EngineLoop.Send(b, "OnDisable"); }
            if (c is MonoBehaviour m && m.awoken) EngineLoop.Send(m, "OnDestroy");
            components.Remove(c);
            c.destroyed = true;
        }
        internal void DestroyTree(bool detach)
        {
            foreach (var c in components.ToArray()) if (!(c is Transform)) RemoveComponent(c);
            foreach (var ch in transform.children.ToArray()) ch.gameObject.DestroyTree(false);
            if (detach) transform.Attach(null);
            transform.destroyed = destroyed = true;
            all.Remove(this);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var res = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                res.AddRange(g.components.OfType<T>());
                foreach (var ch in g.transform.children) Walk(ch.gameObject);
            }
            Walk(this);
            return res.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components) if (c is T r) return r;
            return default;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var g in all.ToArray())
                    if (g.transform.parent == null && g.name == parts[0] && g.Live)
                    {
                        var t = g.transform.Find(parts[1]);
                        if (t != null && t.gameObject.Live) return t.gameObject;
                    }
                return null;
            }
            return all.FirstOrDefault(g => g.name == name && g.Live);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public partial class RequireComponent : Attribute { public Type type; public RequireComponent(Type type) { this.type = type; } }
    [AttributeUsage(AttributeTargets.Field)] public partial class SerializeField : Attribute { }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        internal bool enabledField = true, onEnabled;
        public bool enabled { get => enabledField; set { if (enabledField == value) return; enabledField = value; if (gameObject != null) EngineLoop.Refresh(gameObject); } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }
}
