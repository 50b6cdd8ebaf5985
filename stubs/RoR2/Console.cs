// Stand-in for Risk of Rain 2: console commands — [ConCommand] discovery in loaded assemblies and dispatch of typed lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace RoR2
{
    [Flags] public enum ConVarFlags { None = 0, ExecuteOnServer = 1, Cheat = 4 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public partial class ConCommandAttribute : Attribute
    {
        public string commandName, helpText = "";
        public ConVarFlags flags;
    }

    public partial struct ConCommandArgs
    {
        public List<string> userArgs;
        public NetworkUser sender;
        public string commandName;
        public int Count => userArgs.Count;
        public string this[int i] => userArgs[i];
        public CharacterMaster senderMaster => sender ? sender.master : null;
        public int? TryGetArgInt(int i) => i < Count && int.TryParse(userArgs[i], out var v) ? v : (int?)null;
    }

    public partial class Console : MonoBehaviour
    {
        static Console _instance;
        public static Console instance
        {
            get
            {
                if (!_instance) { var go = new GameObject("Console"); DontDestroyOnLoad(go); _instance = go.AddComponent<Console>(); }
                return _instance;
            }
        }

        static Dictionary<string, (ConCommandAttribute attr, MethodInfo method)> commands;
        static int scannedAssemblies;

        static void Discover()
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            if (commands != null && asms.Length == scannedAssemblies) return;
            scannedAssemblies = asms.Length;
            commands = new Dictionary<string, (ConCommandAttribute, MethodInfo)>(StringComparer.OrdinalIgnoreCase);
            var self = typeof(ConCommandAttribute).Assembly;
            foreach (var asm in asms.Where(a => a == self || a.GetReferencedAssemblies().Any(n => n.Name == self.GetName().Name)))
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    try
                    {
                        foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            foreach (var a in m.GetCustomAttributes<ConCommandAttribute>(false))
                                commands[a.commandName] = (a, m);
                    }
                    catch (Exception) { }
            }
        }

        static List<string> Split(string line)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted) { if (any) list.Add(sb.ToString()); sb.Clear(); any = false; }
                else { sb.Append(c); any = true; }
            }
            if (any) list.Add(sb.ToString());
            return list;
        }

        public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
        {
            foreach (var part in cmd.Split(';'))
            {
                var words = Split(part);
                if (words.Count == 0) continue;
                // This stub runs every matched command locally without checking its flags. The
                // game refuses Cheat commands unless cheats are enabled and sends ExecuteOnServer
                // commands to the server. The recordSubmit argument is ignored here.
                Discover();
                if (!commands.TryGetValue(words[0], out var c)) { Debug.Log($"Command \"{words[0]}\" not found."); continue; }
                var args = new ConCommandArgs { sender = sender, commandName = c.attr.commandName, userArgs = words.Skip(1).ToList() };
                try { c.method.Invoke(null, new object[] { args }); }
                catch (TargetInvocationException e) { Debug.Log($"Command \"{words[0]}\" failed: {e.InnerException}"); }
            }
        }
    }
}
