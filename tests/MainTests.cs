/*
 * Tests that drive the mod through ModTest's fresh game folder. Enabling the mod loads the script
 * files in Scripts in sorted order, compiles them and runs the AutoRun ones. A postfix built by
 * Utils.ToPatchMethod changes a return value until the mod is disabled. Settings toggles are
 * clicked and saved, and the host entry point replays console commands.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Script.Util;
using UnityEngine;
using UnityModManagerNet;
using Xunit;

namespace Script.Tests;

public class MainTests : ModTest
{
    [Fact]
    public void EnableLoadsSortedCompilesAndAutoRunsScripts()
    {
        Directory.CreateDirectory("Scripts");
        // Entries are written in the order Third, First, Second, so the expected First, Second,
        // Third shows the list is sorted rather than kept in write order.
        void Write(string name, int order, bool autoRun, string source) =>
            ScriptEntry.Save(new ScriptEntry { Name = name, Order = order, AutoRun = autoRun, Source = source, FileName = $"Scripts/{name}.script" });
        Write("Third", 3, true, "ScriptHelper::SetValue \"third\" true");
        Write("First", 1, true, "ScriptHelper::Log null");
        Write("Second", 2, false, "ScriptHelper::SetValue \"second\" true");
        // A file without the .script extension must be skipped, because the test expects exactly
        // three names.
        File.WriteAllText("Scripts/notes.txt", "not a script");
        // Cleared so that any stored value can only come from this enable.
        ScriptHelper.ValueContainer.Clear();

        Mod.OnToggle(Mod, true);

        Assert.Equal(new[] { "First", "Second", "Third" }, Main.Scripts.Select(s => s.Name));
        Assert.All(Main.Scripts, s => Assert.True(s.CompiledSuccessful));
        // First compiles and auto-runs, but logging null fails at run time, and the error names
        // the script.
        Assert.Contains("Runtime Error on \"First\"", Log.ToString());
        // Second has AutoRun off, so its SetValue never runs.
        Assert.Null(ScriptHelper.GetValue("second"));
        Assert.Equal(true, ScriptHelper.GetValue("third"));

        // A second enable must not add the scripts twice.
        Mod.OnToggle(Mod, false);
        Mod.OnToggle(Mod, true);
        Assert.Equal(new[] { "First", "Second", "Third" }, Main.Scripts.Select(s => s.Name));
    }

    /// <summary>
    /// NoInlining keeps each call to Target a real call, so the Harmony postfix runs every time.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int Target() => 1;

    [Fact]
    public void ByRefPatchMethodSetsResultUntilDisableRemovesIt()
    {
        Mod.OnToggle(Mod, true);
        // The holder's static "__result" field mirrors the by-ref result, so the patch reads 1,
        // adds 41, and Target returns 42.
        var postfix = Utils.ToPatchMethod(out var holder, (typeof(int).MakeByRefType(), "__result"));
        holder.GetField("patch").SetValue(null, (Action)(() =>
            holder.GetField("__result").SetValue(null, (int)holder.GetField("__result").GetValue(null) + 41)));
        Main.harmony.Patch(typeof(MainTests).GetMethod(nameof(Target)), postfix: new HarmonyMethod(postfix));
        Assert.Equal(42, Target());

        // Disabling removes the patch through Main.harmony, so Target returns 1 again.
        Mod.OnToggle(Mod, false);
        Assert.Equal(1, Target());
    }

    [Fact]
    public void SettingsPanelIsSavedAndReadBack()
    {
        // The Log IL option is hidden until Debug Mode is on.
        Assert.DoesNotContain("Log IL", Frame());
        Click("Toggle [ ] Debug Mode");
        Click("Toggle [ ] Log IL Instruction (JavaScript)");
        // Auto Compile starts checked, so this click turns it off; the assertion below expects
        // false.
        Click("Toggle [x] Auto Compile OnLoad");
        Mod.OnSaveGUI(Mod);

        var saved = UnityModManager.ModSettings.Load<Settings>(Mod);
        Assert.True(saved.DebugMode && saved.LogIL && !saved.AutoCompile);
    }

    [Fact]
    public void HostStartsModAndTypedScriptIsCompiledRunAndSaved()
    {
        Console.SetIn(new StringReader("click 3\nclick 3\ntype 16 ScriptHelper::Log \"hello\"\nclick 17\nclick 18\nsave\nclick 41\n"));
        typeof(GUILayout).Assembly.EntryPoint.Invoke(null, new object[] { new[] { AppDomain.CurrentDomain.BaseDirectory } });

        // The second new script gets the name Script2.
        Assert.Contains("[4] Toggle [x] 1. Script\n", Log.ToString());
        Assert.Contains("Toggle [x] 2. Script2\n", Log.ToString());
        Assert.Contains("[Script] hello", Log.ToString());
        Assert.Contains("OpenURL https://github.com/impworks/lens", Log.ToString());
        Assert.Contains("ScriptHelper::Log \"hello\"", File.ReadAllText("Scripts/Script.script"));
        Assert.True(File.Exists("Scripts/Script2.script"));
    }
}
