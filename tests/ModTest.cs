using System;
using System.IO;
using System.Text.RegularExpressions;
using Script;
using UnityEngine;
using UnityModManagerNet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Script.Tests;

/// <summary>
/// Each test plays a fresh game folder (the working directory, also the mod's folder) with the mod
/// loaded as the host loads it; Log collects what the mod prints.
/// </summary>
public abstract class ModTest : IDisposable
{
    protected readonly UnityModManager.ModEntry Mod;
    protected readonly StringWriter Log = new();
    readonly TextWriter console = Console.Out;

    protected ModTest()
    {
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Console.SetOut(Log);
        Main.Scripts.Clear();
        ScriptEntry.ScriptCount = 0;
        Mod = new UnityModManager.ModEntry("Script", Environment.CurrentDirectory) { Assembly = typeof(Main).Assembly };
        UnityModManager.modEntries.Clear();
        UnityModManager.modEntries.Add(Mod);
        Main.Load(Mod);
    }

    public void Dispose() => Console.SetOut(console);

    /// <summary>Draws one frame of the settings panel and returns what it printed.</summary>
    protected string Frame()
    {
        var start = Log.GetStringBuilder().Length;
        GUILayout.Frame(() => Mod.OnGUI(Mod));
        return Log.ToString().Substring(start);
    }

    /// <summary>The number of the nth control drawn as "Kind text".</summary>
    protected int Control(string control, int nth = 0) =>
        int.Parse(Regex.Matches(Frame(), @"\[(\d+)\] " + Regex.Escape(control) + "\r?$", RegexOptions.Multiline)[nth].Groups[1].Value);

    protected string Click(string control, int nth = 0)
    {
        GUILayout.Click(Control(control, nth));
        return Frame();
    }

    protected void Type(string control, string text, int nth = 0)
    {
        GUILayout.Type(Control(control, nth), text);
        Frame();
    }

    /// <summary>A script in Main.Scripts, as the New Script button adds it.</summary>
    protected ScriptEntry NewScript(string name, ScriptLang language, string source)
    {
        var script = new ScriptEntry { Name = name, Language = language, Source = source };
        script.Script = language == ScriptLang.Lens ? ScriptLib.Script.LensScript() : ScriptLib.Script.JavaScript();
        Main.Scripts.Add(script);
        return script;
    }
}
