// Stand-in for the BepInEx loader (not to be had here): only what the plug-in uses.
using System;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    public abstract class BaseUnityPlugin : MonoBehaviour {
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin() {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            // With no BepInPlugin attribute this falls back to the type name, unlike BepInEx,
            // which throws.
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration {
    /// <summary>
    /// Empty here, unlike BepInEx's ConfigFile, which reads and saves settings.
    /// </summary>
    public class ConfigFile { }
}
