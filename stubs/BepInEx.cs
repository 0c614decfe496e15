// Stand-in for the mod loader (BepInEx), with only the members the plug-in calls: the plug-in
// attributes, the plug-in base class with its settings and log, and the settings themselves.
// Settings live in <GUID>.cfg in ConfigFile.Folder (BepInEx/config under the current directory,
// as the loader keeps them); log lines go to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Imitates the mod loader's plug-in attribute, plug-in base class, logger and settings file so
    /// the plug-in can be hosted outside the game. The base class reads the GUID and name from the
    /// class's BepInPlugin attribute to name the settings file and the log source. Binding a
    /// setting takes its value from that file and then rewrites the file from every bound entry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version is ignored here, while BepInEx parses it into the attribute's Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string processName) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var plugin = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(ConfigFile.Folder, plugin.GUID + ".cfg"));
            Logger = new LogSource(plugin.Name);
        }

        public ConfigFile Config { get; }
        protected LogSource Logger { get; }
    }

    public sealed class LogSource
    {
        private readonly string _name;

        public LogSource(string name) { _name = name; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) =>
            Console.WriteLine("[" + level + ": " + _name + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string _path;
        // Values as the file holds them, by section and key.
        private readonly Dictionary<(string, string), string> _values =
            new Dictionary<(string, string), string>();
        private readonly List<(string Section, string Key, string Description, ConfigEntryBase Entry)>
            _entries = new List<(string, string, string, ConfigEntryBase)>();

        public static string Folder { get; set; } = Path.Combine("BepInEx", "config");

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            string section = null;
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    _values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        // Binding a key again hands back its entry. A value the file holds replaces the default
        // when it reads as T, kept inside the acceptable values; then every setting is written back.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue,
            ConfigDescription configDescription)
        {
            var bound = _entries.Find(entry => entry.Section == section && entry.Key == key);
            if (bound.Entry != null)
                return (ConfigEntry<T>)bound.Entry;

            T value = defaultValue;
            if (_values.TryGetValue((section, key), out string text))
            {
                // Only a FormatException falls back to the default here, while BepInEx catches any
                // failure to read the stored value and logs a warning.
                try
                {
                    value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
            }
            if (configDescription.AcceptableValues != null)
                value = (T)configDescription.AcceptableValues.Clamp(value);

            var created = new ConfigEntry<T> { Value = value };
            _entries.Add((section, key, configDescription.Description, created));
            Save();
            return created;
        }

        private void Save()
        {
            var output = new StringBuilder();
            foreach (string section in _entries.Select(entry => entry.Section).Distinct())
            {
                output.Append('[').Append(section).AppendLine("]");
                foreach (var entry in _entries.Where(entry => entry.Section == section))
                    output.AppendLine().Append("## ").AppendLine(entry.Description)
                        .Append(entry.Key).Append(" = ")
                        .AppendLine(Convert.ToString(entry.Entry.BoxedValue, CultureInfo.InvariantCulture));
                output.AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, output.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        internal abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }

        internal override object BoxedValue => Value;
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _minValue;
        private readonly T _maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        internal override object Clamp(object value) =>
            _minValue.CompareTo(value) > 0 ? _minValue :
            _maxValue.CompareTo(value) < 0 ? (object)_maxValue : value;
    }
}
