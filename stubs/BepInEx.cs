/*
 * Stand-in for the mod loader (BepInEx) and for its settings window (Configuration Manager): a
 * small working replacement. The loader finds the [BepInPlugin] class in an assembly and adds it to
 * a GameObject, which runs its Awake; a plugin gets a log source and a config file kept as
 * BepInEx/config/<GUID>.cfg under the working folder, read back when an entry is bound and written
 * whenever one is bound or set. The settings window, opened and closed with F1, draws each entry
 * that carries a CustomDrawer among its description's tags, by calling it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly List<BaseUnityPlugin> Plugins = new List<BaseUnityPlugin>();

        /// Loads the plugin in the assembly at this path: its [BepInPlugin] class is added to a
        /// new GameObject, which runs its Awake.
        public static BaseUnityPlugin Load(string path)
        {
            foreach (Type type in Assembly.LoadFrom(path).GetTypes())
            {
                if (!typeof(BaseUnityPlugin).IsAssignableFrom(type) || type.GetCustomAttribute<BepInPlugin>() == null) continue;
                BaseUnityPlugin plugin = (BaseUnityPlugin)new GameObject(type.Name).AddComponent(type);
                Plugins.Add(plugin);
                return plugin;
            }
            return null;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;
        public ManualLogSource(string source) { _source = source; }
        private void Log(string level, object data) { System.Console.WriteLine("[" + level + ":" + _source + "] " + data); }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogDebug(object data) { Log("Debug", data); }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase { }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }
        public object[] Tags { get; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; internal set; }
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        internal string DefaultText { get; set; }
        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(T value) { _value = value; }

        /// Setting a new value saves the file and raises SettingChanged.
        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override string GetSerializedValue() { return ConfigFile.ToText(_value); }
        public override void SetSerializedValue(string value) { Value = (T)ConfigFile.FromText(value, typeof(T)); }
        internal void Load(string text) { _value = (T)ConfigFile.FromText(text, typeof(T)); }
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) _saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public IEnumerable<ConfigEntryBase> Entries { get { return _entries; } }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// The value in the file, when there is one that reads as a T, else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(defaultValue)
            {
                ConfigFile = this, Section = section, Key = key, Description = configDescription, DefaultText = ToText(defaultValue)
            };
            if (_saved.TryGetValue(section + "\n" + key, out string text))
            {
                try { entry.Load(text); }
                catch (FormatException) { }
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (ConfigEntryBase e in section)
                {
                    text.AppendLine("## " + e.Description.Description);
                    text.AppendLine("# Default value: " + e.DefaultText);
                    text.AppendLine(e.Key + " = " + e.GetSerializedValue()).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, text.ToString());
        }

        internal static string ToText(object value)
        {
            return value is KeyboardShortcut k ? k.Serialize() : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object FromText(string text, Type type)
        {
            return type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    /// A main key and the modifiers held with it, saved as "F5 + LeftShift + LeftControl".
    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);
        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers;
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get { return _modifiers ?? new KeyCode[0]; } }

        public string Serialize()
        {
            return string.Join(" + ", new[] { MainKey }.Concat(Modifiers));
        }

        /// Text that does not read as keys gives Empty.
        public static KeyboardShortcut Deserialize(string text)
        {
            List<KeyCode> keys = new List<KeyCode>();
            foreach (string part in (text ?? "").Split('+'))
            {
                if (!Enum.TryParse(part.Trim(), true, out KeyCode key)) return Empty;
                keys.Add(key);
            }
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        /// As it reads on a key button: the modifiers first, "LeftShift + LeftControl + F5".
        public override string ToString()
        {
            return MainKey == KeyCode.None ? "Not set" : string.Join(" + ", Modifiers.Concat(new[] { MainKey }));
        }
    }
}

namespace ConfigurationManager
{
    /// The settings window. F1 opens and closes it; it is printed when it opens and again on the
    /// pass after one that the user clicked, typed or pressed a key in.
    public sealed class ConfigurationManager : MonoBehaviour
    {
        private bool _open, _print;

        public bool DisplayingWindow { get { return _open; } set { _open = _print = value; } }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.F1)) DisplayingWindow = !_open;
        }

        private void OnGUI()
        {
            if (!_open) return;
            bool acting = GUILayout.Pending || Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.F1;
            GUILayout.BeginPass();
            foreach (BepInEx.BaseUnityPlugin plugin in BepInEx.Bootstrap.Chainloader.Plugins)
            {
                foreach (ConfigEntryBase entry in plugin.Config.Entries)
                {
                    foreach (object tag in entry.Description.Tags)
                    {
                        if (!(tag.GetType().GetField("CustomDrawer")?.GetValue(tag) is Action<ConfigEntryBase> drawer)) continue;
                        GUILayout.Heading("[" + entry.Section + "]");
                        drawer(entry);
                    }
                }
            }
            string text = GUILayout.EndPass();
            if (_print) System.Console.Write("--- Settings (F1) ---" + Environment.NewLine + text);
            _print = acting;
        }
    }
}
