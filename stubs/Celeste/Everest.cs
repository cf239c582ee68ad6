// Stand-in for the mod loader (Everest): modules with their settings, session and save data,
// the loader that reads a mod's everest.yaml and builds entities by their [CustomEntity] ids,
// the level events, the Logger and EntityData.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod
{
    public class EverestModuleMetadata
    {
        public string Name;
        public string DLL;
        public string PathDirectory;
        public List<string> Dependencies = new List<string>();
    }

    public class EverestModuleSettings { }

    public class EverestModuleSession { }

    public class EverestModuleSaveData { }

    public abstract class EverestModule
    {
        public EverestModuleMetadata Metadata = new EverestModuleMetadata();
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;
        public virtual Type SaveDataType => null;

        public abstract void Load();

        public abstract void Unload();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingRangeAttribute : Attribute
    {
        public int Min;
        public int Max;

        public SettingRangeAttribute(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultButtonBindingAttribute : Attribute
    {
        public Buttons Button;
        public Keys Key;

        public DefaultButtonBindingAttribute(Buttons button, Keys key)
        {
            Button = button;
            Key = key;
        }
    }

    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    public static class Logger
    {
        /// <summary>Where the lines go; the host may point it elsewhere.</summary>
        public static TextWriter Output = Console.Out;

        private static readonly Dictionary<string, LogLevel> levels = new Dictionary<string, LogLevel>();

        public static void SetLogLevel(string tag, LogLevel level) => levels[tag] = level;

        /// <summary>
        /// Every line is written, whatever its level and whatever SetLogLevel stored; Everest's
        /// Logger drops lines below the level set for the tag and puts a timestamp and the level on
        /// each line.
        /// </summary>
        public static void Log(LogLevel level, string tag, string message) => Output.WriteLine($"[{tag}] {message}");

        public static void Log(string tag, string message) => Log(LogLevel.Verbose, tag, message);
    }

    public static class Everest
    {
        public static readonly List<EverestModule> Modules = new List<EverestModule>();

        public static class Events
        {
            public static class Level
            {
                public delegate void LoadLevelHandler(global::Celeste.Level level, Player.IntroTypes playerIntro, bool isFromLoader);
                public delegate void ExitHandler(global::Celeste.Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow);

                public static event LoadLevelHandler OnLoadLevel;
                public static event ExitHandler OnExit;

                internal static void LoadLevel(global::Celeste.Level level, Player.IntroTypes playerIntro, bool isFromLoader)
                    => OnLoadLevel?.Invoke(level, playerIntro, isFromLoader);

                internal static void Exit(global::Celeste.Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow)
                    => OnExit?.Invoke(level, exit, mode, session, snow);
            }
        }

        public static class Loader
        {
            /// <summary>
            /// Loads the mod whose everest.yaml is given: checks that its dependencies are loaded,
            /// finds its DLL beside the file and starts its module.
            /// </summary>
            public static EverestModule LoadMod(string everestYaml, Action<EverestModule> configure = null)
            {
                EverestModuleMetadata meta = ReadMetadata(everestYaml);
                foreach (string dependency in meta.Dependencies)
                {
                    if (!Modules.Exists(m => m.Metadata.Name == dependency))
                        throw new InvalidOperationException($"{meta.Name} needs {dependency}, which is not loaded");
                }
                string dll = Path.Combine(meta.PathDirectory, meta.DLL);
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == Path.GetFileNameWithoutExtension(dll))
                    ?? Assembly.LoadFrom(dll);
                Type type = assembly.GetTypes().First(t => typeof(EverestModule).IsAssignableFrom(t) && !t.IsAbstract);
                return Register(type, meta, configure);
            }

            /// <summary>Starts a module: constructor, settings/session/save data, configure, Load.</summary>
            public static EverestModule Register(Type moduleType, EverestModuleMetadata meta, Action<EverestModule> configure = null)
            {
                EverestModule module = (EverestModule)Activator.CreateInstance(moduleType);
                module.Metadata = meta;
                if (module.SettingsType != null)
                {
                    module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
                    foreach (PropertyInfo property in module.SettingsType.GetProperties())
                    {
                        if (property.PropertyType == typeof(ButtonBinding) && property.GetValue(module._Settings) == null)
                        {
                            var defaults = property.GetCustomAttribute<DefaultButtonBindingAttribute>();
                            property.SetValue(module._Settings, defaults == null ? new ButtonBinding() : new ButtonBinding(defaults.Button, defaults.Key));
                        }
                    }
                }
                if (module.SessionType != null)
                    module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
                if (module.SaveDataType != null)
                    module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(module.SaveDataType);
                configure?.Invoke(module);
                // Only Load is called in this stub; Everest also loads saved settings from disk
                // and later calls Initialize and LoadContent.
                module.Load();
                Modules.Add(module);
                return module;
            }

            /// <summary>Unloads every module, the last loaded first.</summary>
            public static void UnloadAll()
            {
                for (int i = Modules.Count - 1; i >= 0; i--)
                    Modules[i].Unload();
                Modules.Clear();
            }

            /// <summary>
            /// Only Name, DLL and the Name entries under Dependencies are read, line by line;
            /// Everest parses everest.yaml as YAML, also reads the versions, and checks them
            /// against the loaded dependencies.
            /// </summary>
            private static EverestModuleMetadata ReadMetadata(string everestYaml)
            {
                EverestModuleMetadata meta = new EverestModuleMetadata { PathDirectory = Path.GetDirectoryName(Path.GetFullPath(everestYaml)) };
                bool inDependencies = false;
                foreach (string raw in File.ReadAllLines(everestYaml))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("- "))
                        line = line.Substring(2).Trim();
                    int colon = line.IndexOf(':');
                    if (colon < 0)
                        continue;
                    string key = line.Substring(0, colon).Trim();
                    string value = line.Substring(colon + 1).Trim();
                    if (key == "Dependencies")
                        inDependencies = true;
                    else if (key == "Name" && inDependencies)
                        meta.Dependencies.Add(value);
                    else if (key == "Name")
                        meta.Name = value;
                    else if (key == "DLL")
                        meta.DLL = value;
                }
                return meta;
            }

            /// <summary>
            /// Builds an entity the way the loader does: a type of a loaded mod whose [CustomEntity]
            /// ids hold the name, else a game class whose name is the entity name.
            /// </summary>
            public static Entity CreateEntity(EntityData data, Vector2 offset)
            {
                IEnumerable<Type> modTypes = Modules.SelectMany(m => m.GetType().Assembly.GetTypes());
                Type type = modTypes.FirstOrDefault(t => t.GetCustomAttribute<Entities.CustomEntityAttribute>()?.IDs.Contains(data.Name) == true)
                    ?? typeof(Player).Assembly.GetTypes().FirstOrDefault(t => typeof(Entity).IsAssignableFrom(t) && string.Equals(t.Name, data.Name, StringComparison.OrdinalIgnoreCase));
                // Ids must match whole, and only an (EntityData, Vector2) constructor is tried;
                // Everest also takes ids that name a generator method after '=' and constructors
                // that take an EntityID. It maps vanilla entity names through a fixed list in
                // Level, not by class name.
                return type == null ? null : (Entity)Activator.CreateInstance(type, data, offset);
            }
        }
    }
}

namespace Celeste
{
    public class EntityData
    {
        public int ID;
        public string Name;
        public LevelData Level;
        public Vector2 Position;
        public Vector2[] Nodes = new Vector2[0];
        public int Width;
        public int Height;
        public Dictionary<string, object> Values = new Dictionary<string, object>();

        public Vector2[] NodesOffset(Vector2 offset) => Nodes.Select(n => n + offset).ToArray();

        /// <summary>
        /// These getters use Convert, which throws on text that does not parse and rounds a
        /// fractional number for Int; the game's EntityData parses the value's text and falls back
        /// to the default instead.
        /// </summary>
        public string String(string key, string defaultValue = null)
            => Values.TryGetValue(key, out object value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;

        public int Int(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out object value) && value != null ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;

        public float Float(string key, float defaultValue = 0f)
            => Values.TryGetValue(key, out object value) && value != null ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;

        public bool Bool(string key, bool defaultValue = false)
            => Values.TryGetValue(key, out object value) && value != null ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
    }
}

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public string[] IDs;

        public CustomEntityAttribute(params string[] ids) => IDs = ids;
    }
}
