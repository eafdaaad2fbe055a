/*
 * Hooks a script-running mod into the mod manager. Load stores the entry and settings and installs
 * the toggle, GUI and save callbacks, and these callbacks all share the static Scripts list.
 * Enabling picks up new .script files from a Scripts folder relative to the working directory,
 * sorts the entries by Order, optionally compiles them, then numbers them and runs the auto-run
 * ones. Disabling removes the patches made under the current Harmony id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using HarmonyLib;
using Script.Util;
using ScriptLib;
using UnityEngine;
using UnityModManagerNet;

namespace Script
{
    public static class Main
    {
        /// <summary>
        /// Collects the assembly of each registered mod entry, leaving out entries whose Assembly
        /// is null.
        /// </summary>
        public static Assembly[] GetModAssemblies()
        {
            return UnityModManager.modEntries.Select(mod => mod.Assembly).Where(ass => ass != null).ToArray();
        }

        /// <summary>
        /// Load sets these before installing any callback; harmony is only assigned while the mod
        /// is enabled.
        /// </summary>
        public static UnityModManager.ModEntry modEntry;
        public static Harmony harmony;
        public static UnityModManager.ModEntry.ModLogger Logger;
        public static Settings Setting;
        
        public static bool Load(UnityModManager.ModEntry modEntry)
        {
            Main.modEntry = modEntry;
            Setting = UnityModManager.ModSettings.Load<Settings>(modEntry);
            Logger = modEntry.Logger;
            
            modEntry.OnToggle = delegate(UnityModManager.ModEntry mod, bool value)
            {
                if (value)
                {
                    var mainFolder = "Scripts";
                    // A new instance is made on each enable, and the disable branch unpatches by
                    // its id.
                    harmony = new Harmony("ScriptMod");
                    if (!Directory.Exists(mainFolder)) Directory.CreateDirectory(mainFolder);
                    // Only files ending in ".script" are loaded, and none that a listed script came
                    // from; others in the folder are ignored.
                    var scripts = Directory.GetFiles(mainFolder)
                        .Where(f => f.EndsWith(".script") && Scripts.All(s => s.FileName != f));
                    foreach (var file in scripts)
                    {
                        var script = ScriptEntry.Load(file);
                        // Recording FileName lets the filter above skip this file on later
                        // enables, because the list persists across toggles.
                        script.FileName = file;
                        Scripts.Add(script);
                    }

                    // OrderBy is stable, so entries that share an Order keep their current
                    // sequence.
                    Scripts = Scripts.OrderBy(s => s.Order).ToList();
                    var runningIndex = 0;
                    // Every entry compiles before any entry runs.
                    if (Setting.AutoCompile)
                        Scripts.ForEach(s => s.Compile());
                    foreach (var script in Scripts)
                    {
                        try
                        {
                            // Indexes follow the sorted order from 0 and are reassigned on every
                            // enable, so three scripts get 0, 1 and 2, whether or not they
                            // auto-run.
                            script.ScriptIndex = runningIndex++;
                            if (script.AutoRun) script.Run();
                            // A run can record a failure in ErrorMsg instead of throwing. Thrown
                            // exceptions are logged below, and the loop then continues with the
                            // next script.
                            if (script.ErrorMsg != null) Logger.Log("Runtime Error on \"" + script.Name + "\". (" + script.ErrorMsg + ")");
                        }
                        catch (Exception ex)
                        {
                            ex.Log();
                        }
                    }
                }
                else
                {
                    harmony.UnpatchAll(harmony.Id);
                    harmony = null;
                }
                return true;
            };
            modEntry.OnGUI = delegate(UnityModManager.ModEntry mod)
            {
                GUILayout.BeginHorizontal();
                Setting.DebugMode = GUILayout.Toggle(Setting.DebugMode, "Debug Mode");
                // The IL toggle is drawn only in debug mode, and its stored value is left
                // unchanged while it is hidden.
                if (Setting.DebugMode)
                    Setting.LogIL = GUILayout.Toggle(Setting.LogIL, "Log IL Instruction (JavaScript)");
                Setting.AutoCompile = GUILayout.Toggle(Setting.AutoCompile, "Auto Compile OnLoad");
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                // A new entry has no FileName, so the enable-time filter never treats it as the
                // source of a file.
                if (GUILayout.Button("New Script")) Scripts.Add(new ScriptEntry());
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.BeginVertical();
                for (var i = 0; i < Scripts.Count; i++)
                    Scripts[i].Show();
                GUILayout.EndVertical();
                GUILayout.BeginHorizontal();
                GUILayout.Label("Powered By ");
                if (GUILayout.Button("Lens (Lens)", GUI.skin.label)) Application.OpenURL("https://github.com/impworks/lens");
                GUILayout.Space(5);
                if (GUILayout.Button("Jurassic (JavaScript)", GUI.skin.label)) Application.OpenURL("https://github.com/paulbartrum/jurassic");
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                
            };
            // Settings are written first, then each script saves itself.
            modEntry.OnSaveGUI = delegate(UnityModManager.ModEntry mod)
            {
                Setting.Save(mod);
                foreach (var script in Scripts)
                {
                    script.Save();
                }
            };
            return true;
        }
        public static List<ScriptEntry> Scripts = new List<ScriptEntry>();
    }
}
