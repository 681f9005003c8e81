// Stand-in for the BepInEx loader (not its code): the plugin base, its attributes, in-memory config entries, keyboard shortcuts and logging.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;
        public Version Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public string Location;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = meta, Location = GetType().Assembly.Location };
            Logger = new Logging.ManualLogSource(meta?.Name ?? GetType().Name);
            // The config here lives only in memory, and nothing is read from or saved to a file;
            // BepInEx instead backs a plugin's config with a .cfg file named after its GUID.
            Config = new Configuration.ConfigFile();
        }
        public PluginInfo Info { get; }
        public Logging.ManualLogSource Logger { get; }
        public Configuration.ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;
        public ManualLogSource(string name) { SourceName = name; }
        void Write(string level, object data) => World.Log($"[{level,-7}:{SourceName}] {data}");
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description;
        public ConfigDescription(string description) { Description = description; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section, Key;
        public ConfigDescription Description;
        public abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        public T DefaultValue;
        public event EventHandler SettingChanged;
        /// <summary>
        /// This setter raises SettingChanged on every assignment, even one of an equal value,
        /// whereas BepInEx raises it only when the value actually changes.
        /// </summary>
        public T Value { get => value; set { this.value = value; SettingChanged?.Invoke(this, EventArgs.Empty); } }
        public override object BoxedValue { get => value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description = null)
        {
            if (entries.TryGetValue((section, key), out var e)) return (ConfigEntry<T>)e;
            var entry = new ConfigEntry<T> { Section = section, Key = key, DefaultValue = defaultValue, Description = description };
            entry.Value = defaultValue;
            entries[(section, key)] = entry;
            return entry;
        }
        public IEnumerable<ConfigEntryBase> Entries => entries.Values;
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers ?? new KeyCode[0]; }
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && (Modifiers ?? new KeyCode[0]).All(Input.GetKey);
        public override string ToString() => MainKey == KeyCode.None ? "Not set" : string.Join(" + ", (Modifiers ?? new KeyCode[0]).Concat(new[] { MainKey }));
    }
}
