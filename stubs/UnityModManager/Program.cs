// The start: a host program that does Unity Mod Manager's part for one mod (not Unity Mod Manager).
// Usage: Stubs.exe MOD_FOLDER. It reads the folder's Info.json, loads the mod's assembly, calls its
// entry method, enables it and draws a frame with OnGUI; then it takes one command a line from standard
// input and draws a frame after each: "click N", "type N TEXT" ("\n" in TEXT is a newline), "save"
// (OnSaveGUI), "off" and "on" (OnToggle). Its working directory plays the game's folder.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityModManagerNet;

static class Program
{
    static void Main(string[] args)
    {
        var folder = Path.GetFullPath(args[0]);
        var info = File.ReadAllText(Path.Combine(folder, "Info.json"));
        string Value(string key) => Regex.Match(info, $"\"{key}\"\\s*:\\s*\"([^\"]*)\"").Groups[1].Value;

        var mod = new UnityModManager.ModEntry(Value("Id"), folder);
        mod.Assembly = Assembly.LoadFrom(Path.Combine(folder, Value("AssemblyName")));
        UnityModManager.modEntries.Add(mod);
        var entry = Value("EntryMethod");
        var dot = entry.LastIndexOf('.');
        mod.Assembly.GetType(entry.Substring(0, dot)).GetMethod(entry.Substring(dot + 1)).Invoke(null, new object[] { mod });
        mod.OnToggle(mod, true);

        for (var frame = 1; ; frame++)
        {
            Console.WriteLine($"--- frame {frame} ---");
            GUILayout.Frame(() => mod.OnGUI(mod));
            var line = Console.ReadLine();
            if (line == null) return;
            var words = line.Trim().Split(new[] { ' ' }, 3);
            switch (words[0])
            {
                case "click": GUILayout.Click(int.Parse(words[1])); break;
                case "type": GUILayout.Type(int.Parse(words[1]), words.Length > 2 ? words[2].Replace("\\n", "\n") : ""); break;
                case "save": mod.OnSaveGUI(mod); break;
                case "off": mod.OnToggle(mod, false); break;
                case "on": mod.OnToggle(mod, true); break;
                default: Console.WriteLine("Commands: click N, type N TEXT, save, off, on"); break;
            }
        }
    }
}
