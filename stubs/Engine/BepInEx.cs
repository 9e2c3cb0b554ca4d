// Stand-in for BepInEx 5 (BepInEx, BepInEx.Configuration, BepInEx.Logging, BepInEx.Bootstrap; not served here): plug-in
// attributes, BaseUnityPlugin with Config (a .cfg file under BepInEx/config, saved on Bind and on every Value set, read back on
// the next start) and Logger (a ManualLogSource writing to the console and BepInEx/LogOutput.log), Paths, and the Chainloader.
// Stand-in only: Paths.SetGameRoot(gameRoot) and Chainloader.LoadPlugins(assemblies), called by the host.
using System.Globalization;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; } = Array.Empty<BepInDependency>();
        public BaseUnityPlugin Instance { get; internal set; }
        public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
    }

    public static class Paths
    {
        /// <summary>
        /// Until SetGameRoot runs, all four paths hang off the working directory. BepInEx derives
        /// them from the location of the game executable.
        /// </summary>
        public static string GameRootPath { get; private set; } = Directory.GetCurrentDirectory();
        public static string BepInExRootPath { get; private set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
        public static string ConfigPath { get; private set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        public static string PluginPath { get; private set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "plugins");

        // Stand-in only: where the game is "installed".
        public static void SetGameRoot(string gameRoot)
        {
            GameRootPath = Path.GetFullPath(gameRoot);
            BepInExRootPath = Path.Combine(GameRootPath, "BepInEx");
            ConfigPath = Path.Combine(BepInExRootPath, "config");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = MetadataHelper.GetMetadata(GetType()) ?? throw new InvalidOperationException($"{GetType()} has no BepInPlugin attribute");
            Info = Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) && info.Instance == null ? info : new PluginInfo
            {
                Metadata = metadata,
                Dependencies = MetadataHelper.GetDependencies(GetType()),
            };
            Info.Instance = this;
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public static class MetadataHelper
    {
        public static BepInPlugin GetMetadata(Type pluginType) => pluginType.GetCustomAttribute<BepInPlugin>();
        public static IEnumerable<BepInDependency> GetDependencies(Type plugin) => plugin.GetCustomAttributes<BepInDependency>(true);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
        public static List<BaseUnityPlugin> Plugins { get; } = new();
        private static readonly ManualLogSource Log = Logger.CreateLogSource("BepInEx");

        // Stand-in only: finds the BepInPlugin classes of the assemblies, orders them by their dependencies, refuses those whose hard
        // dependency is missing, and creates each on its own GameObject (kept across scenes) so that its Awake runs.
        public static void LoadPlugins(IEnumerable<Assembly> assemblies)
        {
            var found = new Dictionary<string, (Type type, PluginInfo info)>();
            foreach (var type in assemblies.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } }))
            {
                if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type) || MetadataHelper.GetMetadata(type) is not { } meta) continue;
                if (found.ContainsKey(meta.GUID) || PluginInfos.ContainsKey(meta.GUID)) { Log.LogWarning($"Skipping [{meta.Name}] because a plugin with the GUID {meta.GUID} is already loaded"); continue; }
                found[meta.GUID] = (type, new PluginInfo { Metadata = meta, Dependencies = MetadataHelper.GetDependencies(type).ToList() });
            }
            Log.LogInfo($"{found.Count} plugin{(found.Count == 1 ? "" : "s")} to load");

            var order = new List<string>();
            var visiting = new HashSet<string>();
            void Visit(string guid)
            {
                if (order.Contains(guid) || !visiting.Add(guid)) return;
                foreach (var dep in found[guid].info.Dependencies)
                    if (found.ContainsKey(dep.DependencyGUID)) Visit(dep.DependencyGUID);
                order.Add(guid);
            }
            foreach (var guid in found.Keys.OrderBy(g => g, StringComparer.Ordinal)) Visit(guid);

            var refused = new HashSet<string>();
            foreach (var guid in order)
            {
                var (type, info) = found[guid];
                var missing = info.Dependencies.Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 &&
                    (refused.Contains(d.DependencyGUID) || !PluginInfos.ContainsKey(d.DependencyGUID))).Select(d => d.DependencyGUID).ToList();
                if (missing.Count > 0)
                {
                    refused.Add(guid);
                    Log.LogError($"Could not load [{info}] because it has missing dependencies: {string.Join(", ", missing)}");
                    continue;
                }
                Log.LogInfo($"Loading [{info}]");
                PluginInfos[guid] = info;
                try
                {
                    var go = new GameObject(info.Metadata.Name);
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    var plugin = (BaseUnityPlugin)go.AddComponent(type);
                    Plugins.Add(plugin);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(guid);
                    refused.Add(guid);
                    Log.LogError($"Error loading [{info}]: {e}");
                }
            }
            Log.LogMessage("Chainloader startup complete");
        }
    }
}

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;
        public void Log(LogLevel level, object data) => Logger.Write(level, SourceName, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }

    // The log hub: every source's lines go to the console and to BepInEx/LogOutput.log (Debug level is kept out of the console).
    public static class Logger
    {
        private static readonly object FileLock = new();

        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);

        internal static void Write(LogLevel level, string source, object data)
        {
            var line = $"[{level,-7}:{source,10}] {data}";
            lock (FileLock)
            {
                if (level != LogLevel.Debug) Console.WriteLine(line);
                try
                {
                    Directory.CreateDirectory(Paths.BepInExRootPath);
                    File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
                }
                catch (IOException) { }
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key)
    {
        public override string ToString() => $"{Section}.{Key}";
    }

    public abstract class ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, string description)
    {
        public ConfigFile ConfigFile { get; } = configFile;
        public ConfigDefinition Definition { get; } = definition;
        public string Description { get; } = description ?? "";
        public Type SettingType { get; } = settingType;
        public object DefaultValue { get; } = defaultValue;
        public abstract object BoxedValue { get; set; }
        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);
        public void SetSerializedValue(string value)
        {
            try { BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType); }
            catch (Exception e) { ConfigFile.Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }
    }

    public sealed class ConfigEntry<T>(ConfigFile configFile, ConfigDefinition definition, T defaultValue, string description)
        : ConfigEntryBase(configFile, definition, typeof(T), defaultValue, description)
    {
        private T _value = defaultValue;

        public T Value
        {
            get => _value;
            // Setting a value here only stores it and rewrites the whole file. BepInEx also clamps
            // the value to the entry's acceptable values and raises SettingChanged on the entry
            // and on the file.
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        internal static readonly ManualLogSource Log = Logger.CreateLogSource("BepInEx");
        private readonly object _lock = new();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new();
        private readonly BepInPlugin _owner;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = "")
        {
            if (!TomlTypeConverter.CanConvert(typeof(T))) throw new ArgumentException($"Type {typeof(T)} is not supported by the config system");
            var definition = new ConfigDefinition(section, key);
            lock (_lock)
            {
                if (_entries.TryGetValue(definition, out var existing)) return (ConfigEntry<T>)existing;
                var entry = new ConfigEntry<T>(this, definition, defaultValue, description);
                _entries[definition] = entry;
                if (_orphans.Remove(definition, out var saved)) entry.SetSerializedValue(saved);
                // Bind always saves here. BepInEx saves only while ConfigFile.SaveOnConfigSet is
                // true, which is its default.
                Save();
                return entry;
            }
        }

        public void Reload()
        {
            lock (_lock)
            {
                _orphans.Clear();
                var section = "";
                foreach (var raw in File.ReadAllLines(ConfigFilePath))
                {
                    var line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith('#')) continue;
                    if (line.StartsWith('[') && line.EndsWith(']')) { section = line[1..^1].Trim(); continue; }
                    var eq = line.IndexOf('=');
                    if (eq < 0) continue;
                    var def = new ConfigDefinition(section, line[..eq].Trim());
                    var value = line[(eq + 1)..].Trim();
                    if (_entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
                    else _orphans[def] = value;
                }
            }
        }

        public void Save()
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
                var sb = new StringBuilder();
                if (_owner != null) sb.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}").AppendLine($"## Plugin GUID: {_owner.GUID}").AppendLine();
                var all = _entries.Select(e => (def: e.Key, value: e.Value.GetSerializedValue(), entry: e.Value))
                    .Concat(_orphans.Select(o => (def: o.Key, value: o.Value, entry: (ConfigEntryBase)null)));
                foreach (var group in all.GroupBy(x => x.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    sb.AppendLine($"[{group.Key}]").AppendLine();
                    foreach (var (def, value, entry) in group)
                    {
                        if (entry != null)
                        {
                            if (entry.Description.Length > 0) sb.AppendLine("## " + entry.Description.Replace("\n", "\n## "));
                            sb.AppendLine("# Setting type: " + entry.SettingType.Name);
                            sb.AppendLine("# Default value: " + TomlTypeConverter.ConvertToString(entry.DefaultValue, entry.SettingType));
                        }
                        sb.AppendLine($"{def.Key} = {value}").AppendLine();
                    }
                }
                File.WriteAllText(ConfigFilePath, sb.ToString());
            }
        }
    }
    public static class TomlTypeConverter
    {
        /// <summary>
        /// Only strings, enums, primitives and decimal pass here, so Bind of a Color, Vector or
        /// Quaternion throws. BepInEx ships converters for those Unity types.
        /// </summary>
        public static bool CanConvert(Type type) => type == typeof(string) || type.IsEnum || type.IsPrimitive || type == typeof(decimal);

        public static string ConvertToString(object value, Type valueType) => value switch
        {
            null => "",
            bool b => b ? "true" : "false",
            string s => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r"),
            IFormattable f when !valueType.IsEnum => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(string)) return value.Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\\\", "\\");
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            if (valueType == typeof(bool)) return bool.Parse(value);
            return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
        }
    }
}
