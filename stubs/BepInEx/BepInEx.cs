/*
 * Small working replacement for the mod loader BepInEx: the plugin base class whose Info, Logger and
 * Config the loader (here the example host) fills in, the plugin and dependency attributes, a log
 * source that writes each line with its level, and a real settings file: Bind reads a value already
 * in the file, else writes the default with its description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID;
        public DependencyFlags Flags;

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public string Location;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; set; }
        public ManualLogSource Logger { get; set; }
        public ConfigFile Config { get; set; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Unlike BepInEx's LogLevel, these are plain sequential values. BepInEx uses a flags enum with
    /// one bit per level, from Fatal 1 up to Debug 32, so combining levels with | does not work
    /// here.
    /// </summary>
    public enum LogLevel { Fatal, Error, Warning, Message, Info, Debug }

    public class ManualLogSource
    {
        public string SourceName;
        public event Action<LogLevel, object> LogEvent;

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data)
        {
            // This writes straight to the console. In BepInEx a log source only raises LogEvent,
            // and listeners such as the console listener do the writing.
            Console.WriteLine("[" + level.ToString().PadRight(7) + ":" + SourceName + "] " + data);
            LogEvent?.Invoke(level, data);
        }

        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section, Key;
    }

    public class ConfigEntry<T>
    {
        public ConfigDefinition Definition;
        public string Description;
        public T DefaultValue;
        /// <summary>
        /// Value is a plain field, so setting it neither saves the file nor raises an event. In
        /// BepInEx, setting an entry's Value stores it and saves the file when SaveOnConfigSet is
        /// on.
        /// </summary>
        public T Value;
    }

    /// <summary>
    /// Settings in an ini-like file: "[Section]" lines, "## description" comments and "Key = Value"
    /// lines. Entries read from the file and not bound yet are kept and written back.
    /// </summary>
    public class ConfigFile
    {
        private class Entry
        {
            public string section, key, description, type, defaultValue, value;
        }

        public string ConfigFilePath;
        private readonly List<Entry> entries = new List<Entry>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string rawLine in File.ReadAllLines(configPath))
                {
                    string line = rawLine.Trim();
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                    }
                    else if (!line.StartsWith("#") && equals > 0)
                    {
                        entries.Add(new Entry { section = section, key = line.Substring(0, equals).Trim(), value = line.Substring(equals + 1).Trim() });
                    }
                }
            }
            if (saveOnInit)
            {
                Save();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding the same section and key again returns a new ConfigEntry that shares nothing
            // with the first, even with another T. BepInEx returns the entry already bound, and
            // throws when its type differs.
            Entry entry = entries.Find(e => e.section == section && e.key == key);
            if (entry == null)
            {
                entry = new Entry { section = section, key = key, value = ToText(defaultValue) };
                entries.Add(entry);
            }
            entry.description = description;
            entry.type = typeof(T).Name;
            entry.defaultValue = ToText(defaultValue);
            T value;
            try
            {
                value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(entry.value);
            }
            catch (Exception)
            {
                value = defaultValue;
                entry.value = entry.defaultValue;
            }
            Save();
            return new ConfigEntry<T> { Definition = new ConfigDefinition { Section = section, Key = key }, Description = description, DefaultValue = defaultValue, Value = value };
        }

        private static string ToText<T>(T value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            List<string> sections = new List<string>();
            entries.ForEach(e => { if (!sections.Contains(e.section)) sections.Add(e.section); });
            foreach (string section in sections)
            {
                text.AppendLine("[" + section + "]").AppendLine();
                foreach (Entry entry in entries.FindAll(e => e.section == section))
                {
                    if (entry.description != null)
                    {
                        text.AppendLine("## " + entry.description).AppendLine("# Setting type: " + entry.type).AppendLine("# Default value: " + entry.defaultValue);
                    }
                    text.AppendLine(entry.key + " = " + entry.value).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
