// Stand-in for BepInEx: config entries bound to a .cfg file that is read at bind time and rewritten on every bind and change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed partial class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }

    public partial class ConfigDescription
    {
        public ConfigDescription(string description) => Description = description ?? "";
        public string Description { get; }
    }

    public abstract partial class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        { ConfigFile = file; Definition = definition; SettingType = type; DefaultValue = defaultValue; Description = description; }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }
        public event EventHandler SettingChanged;
        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);
        public void SetSerializedValue(string value) => BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);
        /// <summary>
        /// Only the entry's own event fires here; in BepInEx the owning ConfigFile's SettingChanged
        /// event is raised too.
        /// </summary>
        protected void OnSettingChanged()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
            if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
        }
        internal void WriteDescription(TextWriter w)
        {
            if (Description.Description != "") w.WriteLine("## " + Description.Description.Replace("\n", "\n## "));
            w.WriteLine("# Setting type: " + SettingType.Name);
            w.WriteLine("# Default value: " + TomlTypeConverter.ConvertToString(DefaultValue, SettingType));
            if (SettingType.IsEnum) w.WriteLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
        }
    }

    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) => value = defaultValue;
        public T Value
        {
            get => value;
            set { if (EqualityComparer<T>.Default.Equals(this.value, value)) return; this.value = value; OnSettingChanged(); }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
        internal void Load(string text) => value = (T)TomlTypeConverter.ConvertToValue(text, typeof(T));
    }

    public partial class ConfigFile
    {
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly Dictionary<(string, string), string> orphans = new Dictionary<(string, string), string>();
        readonly BepInPlugin owner;
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public int Count => entries.Count;
        public ConfigEntryBase this[string section, string key] => entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        /// <summary>
        /// No check of T here; BepInEx throws ArgumentException when TomlTypeConverter cannot
        /// convert the type.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (this[section, key] is ConfigEntryBase existing) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
            if (orphans.TryGetValue((section, key), out var text))
            {
                orphans.Remove((section, key));
                try { entry.Load(text); } catch (Exception) { ParseWarning(section, key, text); }
            }
            entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        static void ParseWarning(string section, string key, string text) => Console.Out.WriteLine($"[Warning:   BepInEx] Config value of setting \"{section}.{key}\" could not be parsed and will be ignored: {text}");

        /// <summary>
        /// This stub raises no ConfigReloaded event after reading, unlike BepInEx.
        /// </summary>
        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                var kv = line.Split(new[] { '=' }, 2);
                if (kv.Length != 2) continue;
                string key = kv[0].Trim(), value = kv[1].Trim();
                if (this[section, key] is ConfigEntryBase e) try { e.SetSerializedValue(value); } catch (Exception) { ParseWarning(section, key, value); }
                else orphans[(section, key)] = value;
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var sb = new StringWriter();
            if (owner != null) { sb.WriteLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}"); sb.WriteLine("## Plugin GUID: " + owner.GUID); sb.WriteLine(); }
            var all = entries.Select(e => (e.Definition.Section, e.Definition.Key, Entry: e, Value: e.GetSerializedValue()))
                .Concat(orphans.Select(o => (Section: o.Key.Item1, Key: o.Key.Item2, Entry: (ConfigEntryBase)null, o.Value)));
            foreach (var section in all.GroupBy(x => x.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.WriteLine($"[{section.Key}]");
                foreach (var x in section) { sb.WriteLine(); x.Entry?.WriteDescription(sb); sb.WriteLine($"{x.Key} = {x.Value}"); }
                sb.WriteLine();
            }
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }
    }

    public static partial class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type type)
        {
            if (type == typeof(string)) return Escape((string)value ?? "");
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (type == typeof(Color))
            {
                var c = (Color)value;
                string B(float f) => Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255).ToString("X2");
                return B(c.r) + B(c.g) + B(c.b) + B(c.a);
            }
            if (type.IsEnum) return value.ToString();
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static object ConvertToValue(string value, Type type)
        {
            if (type == typeof(string)) return Unescape(value);
            if (type == typeof(bool)) return bool.Parse(value);
            if (type == typeof(Color))
            {
                var h = value.Trim('#', ' ');
                // Only six or eight hex digits pass here; BepInEx hands the text to Unity's
                // ColorUtility.TryParseHtmlString, which also takes short forms and colour names.
                if (h.Length != 6 && h.Length != 8) throw new FormatException("Invalid color " + value);
                float C(int i) => i < h.Length ? int.Parse(h.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
                return new Color(C(0), C(2), C(4), C(6));
            }
            if (type.IsEnum) return Enum.Parse(type, value, true);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t").Replace("\"", "\\\"");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) { c = s[++i]; c = c == 'n' ? '\n' : c == 'r' ? '\r' : c == 't' ? '\t' : c; }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
