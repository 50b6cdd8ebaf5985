// Stand-in for Risk Of Options: keeps each mod's options (bound to config entries) and runs a button's action.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;
using UnityEngine.Events;

namespace RiskOfOptions
{
    public static partial class ModSettingsManager
    {
        public partial class ModInfo
        {
            public string guid, name, description;
            public Sprite icon;
            public readonly List<BaseOption> options = new List<BaseOption>();
        }
        // Stand-in only: every mod's settings page, by plug-in GUID, in the order it was added.
        public static readonly Dictionary<string, ModInfo> mods = new Dictionary<string, ModInfo>();

        /// <summary>
        /// NoInlining on these three methods keeps each one in its own stack frame, so
        /// Assembly.GetCallingAssembly() names the mod's assembly rather than whatever method it
        /// would be inlined into.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddOption(BaseOption option) => Mod(Assembly.GetCallingAssembly()).options.Add(option);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetModIcon(Sprite iconSprite) => Mod(Assembly.GetCallingAssembly()).icon = iconSprite;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetModDescription(string description) => Mod(Assembly.GetCallingAssembly()).description = description;

        // The mod is the plug-in (BepInPlugin) declared in the calling assembly.
        static ModInfo Mod(Assembly asm)
        {
            Type[] types;
            // If some types fail to load, the types that did load are still searched for the
            // plug-in attribute.
            try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var meta = types.Select(t => t.GetCustomAttribute<BepInPlugin>()).FirstOrDefault(a => a != null);
            // An assembly with no BepInPlugin type gets its assembly name as both GUID and page
            // name.
            string guid = meta?.GUID ?? asm.GetName().Name;
            if (!mods.TryGetValue(guid, out var mod)) mods[guid] = mod = new ModInfo { guid = guid, name = meta?.Name ?? guid };
            return mod;
        }
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public partial class BaseOptionConfig { public string name, category, description; }
    public partial class IntSliderConfig : BaseOptionConfig { public int min = 0, max = 100; }
}

namespace RiskOfOptions.Options
{
    public abstract partial class BaseOption
    {
        public string Name, Category, Description;
        // Stand-in only: the value shown in the menu, and setting it as a player would (text in the config file's format).
        public virtual string Value => null;
        public virtual void SetValue(string text) => throw new InvalidOperationException(Name + " holds no value");
    }

    public abstract partial class ConfigOption : BaseOption
    {
        public readonly ConfigEntryBase entry;
        protected ConfigOption(ConfigEntryBase entry)
        {
            this.entry = entry;
            Name = entry.Definition.Key; Category = entry.Definition.Section; Description = entry.Description.Description;
        }
        public override string Value => entry.GetSerializedValue();
        public override void SetValue(string text) => entry.BoxedValue = Check(TomlTypeConverter.ConvertToValue(text, entry.SettingType));
        protected virtual object Check(object value) => value;
    }

    public partial class CheckBoxOption : ConfigOption { public CheckBoxOption(ConfigEntry<bool> configEntry) : base(configEntry) { } }
    public partial class IntFieldOption : ConfigOption { public IntFieldOption(ConfigEntry<int> configEntry) : base(configEntry) { } }
    public partial class ChoiceOption : ConfigOption { public ChoiceOption(ConfigEntryBase configEntry) : base(configEntry) { } }
    public partial class ColorOption : ConfigOption { public ColorOption(ConfigEntry<Color> configEntry) : base(configEntry) { } }
    public partial class StringInputFieldOption : ConfigOption { public StringInputFieldOption(ConfigEntry<string> configEntry) : base(configEntry) { } }

    public partial class IntSliderOption : ConfigOption
    {
        public readonly IntSliderConfig config;
        public IntSliderOption(ConfigEntry<int> configEntry) : this(configEntry, new IntSliderConfig()) { }
        public IntSliderOption(ConfigEntry<int> configEntry, IntSliderConfig config) : base(configEntry) => this.config = config;
        /// <summary>
        /// The parsed value is clamped into the slider's range: with the default 0 to 100, the text
        /// "150" stores 100 and "-5" stores 0.
        /// </summary>
        protected override object Check(object value) => Math.Min(config.max, Math.Max(config.min, (int)value));
    }

    public partial class GenericButtonOption : BaseOption
    {
        public readonly string ButtonText;
        readonly UnityAction onButtonPressed;
        public GenericButtonOption(string name, string category, string description, string buttonText, UnityAction onButtonPressed)
        { Name = name; Category = category; Description = description; ButtonText = buttonText; this.onButtonPressed = onButtonPressed; }
        // Stand-in only: the player clicks the button.
        public void Press() => onButtonPressed?.Invoke();
    }
}
