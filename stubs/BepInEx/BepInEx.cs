// Stand-in for the mod loader's BepInEx assembly (BepInEx 5), not the loader: the attributes, the
// plugin base class, the log source and the config file that the plugin uses. It keeps the real
// assembly's name, so the built plugin binds to the real loader inside the game.
using System;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string exeName) { }
    }

    public static class Paths
    {
        // Relative to the working folder unless set otherwise.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Set up from the plugin's BepInPlugin attribute, as the loader does before Awake.
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string source) => this.source = source;
        public void LogInfo(object data) => Log("Info", data);
        public void LogError(object data) => Log("Error", data);
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly string path;
        public ConfigFile(string path) => this.path = path;

        // Reads the key from its section when the file has it; else writes the section, the
        // description as a comment and the default, which is then the value.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string current = null;
            foreach (var raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var line = raw.Trim();
                var equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2);
                else if (current == section && equals > 0 && line.Substring(0, equals).Trim() == key)
                    return new ConfigEntry<T>((T)Convert.ChangeType(line.Substring(equals + 1).Trim(), typeof(T),
                        CultureInfo.InvariantCulture));
            }
            var text = defaultValue is bool flag ? (flag ? "true" : "false")
                : Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.AppendAllText(path, $"[{section}]\n# {description}\n{key} = {text}\n\n");
            return new ConfigEntry<T>(defaultValue);
        }
    }

    public sealed class ConfigEntry<T>
    {
        public ConfigEntry(T value) => Value = value;
        public T Value { get; }
    }
}
