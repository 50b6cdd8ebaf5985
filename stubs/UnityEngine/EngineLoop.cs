// Stand-in for Unity: the player loop (MonoBehaviour messages by reflection, frames, scene loads), Time, Input, Debug, SceneManager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static void Send(object target, string msg)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, msg), out var mi))
            {
                for (var t = type; t != null && mi == null; t = t.BaseType)
                    mi = t.GetMethod(msg, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, msg)] = mi;
            }
            try { mi?.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogError($"{e.InnerException}"); }
        }

        internal static int hold;
        internal static void Refresh(GameObject go)
        {
            if (go == null || go.destroyed || hold > 0) return;
            bool live = go.Live;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed) continue;
                if (c is MonoBehaviour m && live && !m.awoken) { m.awoken = true; Send(m, "Awake"); }
                bool want = go.Live && b.enabledField && !b.destroyed && (!(b is MonoBehaviour mb) || mb.awoken);
                if (want != b.onEnabled) { b.onEnabled = want; Send(b, want ? "OnEnable" : "OnDisable"); }
            }
            foreach (var ch in go.transform.children.ToArray()) Refresh(ch.gameObject);
        }

        /// <summary>
        /// Each frame runs FixedUpdate exactly once, whereas Unity runs it zero or more times from
        /// accumulated time, and MonoBehaviours created during a frame wait for the next Step.
        /// </summary>
        public static void Step(int frames = 1)
        {
            for (int f = 0; f < frames; f++)
            {
                Time.time += Time.deltaTime; Time.unscaledTime += Time.deltaTime; Time.fixedTime += Time.fixedDeltaTime;
                Input.down = Input.pending; Input.pending = new HashSet<KeyCode>();
                var list = GameObject.all.Where(g => g.Live).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                bool Run(MonoBehaviour m) => !m.destroyed && m.enabledField && m.gameObject.Live;
                foreach (var m in list) if (Run(m) && !m.started) { m.started = true; Send(m, "Start"); }
                foreach (var msg in new[] { "FixedUpdate", "Update", "LateUpdate" })
                    foreach (var m in list) if (Run(m) && m.started) Send(m, msg);
                Input.down.Clear();
            }
        }

        public static void LoadScene(string name)
        {
            foreach (var g in GameObject.all.ToArray())
                if (g && g.transform.parent == null && !g.dontDestroy && !g.asset) Object.DestroyImmediate(g);
            SceneManagement.SceneManager.active = new SceneManagement.Scene { name = name };
        }
    }

    public static partial class Time
    {
        /// <summary>
        /// Here fixedDeltaTime starts at 1/60 rather than Unity's default 0.02, and deltaTime stays
        /// fixed instead of measuring real frames.
        /// </summary>
        public static float deltaTime = 1f / 60, fixedDeltaTime = 1f / 60, time, fixedTime, unscaledTime;
    }

    public enum KeyCode { None = 0, Tab = 9, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public static partial class Input
    {
        internal static HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static void Press(KeyCode key) => pending.Add(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static partial class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine($"[Info:Unity Log] {message}");
        public static void LogError(object message) => Console.Out.WriteLine($"[Error:Unity Log] {message}");
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public string name { get; internal set; }
    }

    public static partial class SceneManager
    {
        internal static Scene active = new Scene { name = "title" };
        public static Scene GetActiveScene() => active;
    }
}
