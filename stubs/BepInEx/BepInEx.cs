// Stand-in for the BepInEx mod loader: the plugin attribute, the plugin base class with its
// logger and config file, and the loader's part that finds, creates and wakes the plugins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        /// <summary>
        /// Backed by BepInEx/config/GUID.cfg under the working directory, as the game runs from its
        /// own folder.
        /// </summary>
        protected ConfigFile Config { get; }
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }
    }

    public static class PluginLoader
    {
        /// <summary>
        /// Creates each [BepInPlugin] class of the plugin DLL and runs its Awake, as Unity does when
        /// the component is added.
        /// </summary>
        public static void Load(string path)
        {
            foreach (var type in Assembly.LoadFrom(path).GetTypes())
            {
                if (!type.IsDefined(typeof(BepInPlugin), false)) continue;
                var plugin = (BaseUnityPlugin)Activator.CreateInstance(type);
                type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string sourceName;
        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// <summary>
        /// The file's values by section and key; a missing file leaves every entry at its default.
        /// </summary>
        readonly Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0)
                    values[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (values.TryGetValue((section, key), out var text)) entry.Value = (T)Parse(text, typeof(T));
            return entry;
        }

        static object Parse(string text, Type type)
        {
            if (type != typeof(Color)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            // A color is written as hex RRGGBBAA.
            uint rgba = uint.Parse(text.TrimStart('#'), NumberStyles.HexNumber);
            return new Color((rgba >> 24) / 255f, (rgba >> 16 & 255) / 255f, (rgba >> 8 & 255) / 255f, (rgba & 255) / 255f);
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
