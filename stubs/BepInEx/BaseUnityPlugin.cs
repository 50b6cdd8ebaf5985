// Stand-in for BepInEx: plug-in base class (logger, config file from the BepInPlugin attribute, plug-in info), plug-in attributes, loaded plug-in list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        // As the chainloader does when it loads the plug-in: info registered, config read, R2API language files in its folder loaded.
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>() ?? throw new InvalidOperationException("Plugin " + GetType() + " has no BepInPlugin attribute");
            Info = new PluginInfo { Metadata = meta, Location = GetType().Assembly.Location, Instance = this };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"), false, meta);
            Bootstrap.Chainloader.PluginInfos[meta.GUID] = Info;
            R2API.LanguageAPI.LoadFolder(Path.GetDirectoryName(Info.Location));
        }
    }

    public partial class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public string Location { get; set; }
        public BaseUnityPlugin Instance { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// Both arguments are dropped in this stub, so nothing is checked or ordered; BepInEx keeps
        /// them and loads dependencies first, skipping a plug-in whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }
}

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    public partial class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        /// <summary>
        /// Writes straight to standard output in this stub; in BepInEx the entry goes to the
        /// registered log listeners, which decide where it appears.
        /// </summary>
        public void Log(LogLevel level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
