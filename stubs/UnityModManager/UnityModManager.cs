// Stand-in for Unity Mod Manager (not Unity Mod Manager): the mod list, a mod's entry with its
// callbacks and logger, and settings kept as Settings.xml in the mod's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace UnityModManagerNet
{
    public static class UnityModManager
    {
        public static List<ModEntry> modEntries = new List<ModEntry>();

        public class ModEntry
        {
            public readonly string Id;
            /// <summary>The mod's folder.</summary>
            public readonly string Path;
            public Assembly Assembly;
            public readonly ModLogger Logger;
            public Func<ModEntry, bool, bool> OnToggle;
            public Action<ModEntry> OnGUI;
            public Action<ModEntry> OnSaveGUI;

            public ModEntry(string id, string path)
            {
                Id = id;
                Path = path;
                Logger = new ModLogger(id);
            }

            public class ModLogger
            {
                readonly string id;
                public ModLogger(string id) => this.id = id;
                public void Log(string str) => Console.WriteLine($"[{id}] {str}");
            }
        }

        public class ModSettings
        {
            /// <summary>
            /// Saves nothing in this stub, whereas Unity Mod Manager's ModSettings.Save writes the
            /// settings to the mod's Settings.xml.
            /// </summary>
            public virtual void Save(ModEntry modEntry) { }

            static string PathOf(ModEntry modEntry) => System.IO.Path.Combine(modEntry.Path, "Settings.xml");

            public static T Load<T>(ModEntry modEntry) where T : ModSettings, new()
            {
                if (!File.Exists(PathOf(modEntry))) return new T();
                using (var stream = File.OpenRead(PathOf(modEntry)))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }

            public static void Save<T>(T data, ModEntry modEntry) where T : ModSettings, new()
            {
                using (var stream = File.Create(PathOf(modEntry)))
                    new XmlSerializer(typeof(T)).Serialize(stream, data);
            }
        }
    }
}
