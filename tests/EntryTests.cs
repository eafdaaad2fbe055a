using System.IO;
using System.Linq;
using Xunit;

namespace Script.Tests;

public class EntryTests : ModTest
{
    [Fact]
    public void SaveAndLoadKeepEveryPersistedField()
    {
        Directory.CreateDirectory("Scripts");
        var script = NewScript("Saved", ScriptLang.JavaScript, "var a = 1;\nScriptHelper.Log(a)");
        script.Order = 4;
        script.Target = "Script.Main::Load";
        script.AutoRun = false;
        script.HasReturn = script.HasParam = true;
        script.Types.Add("System.Int32");
        script.Methods.AddRange(new[] { "System.Math::Max(int,int)", "System.Math::Abs(int)" });
        script.Parameters.AddRange(new[] { ("int", "a"), ("string", "b"), ("int", "max_value") });
        script.Scripts.Add("Other");
        script.NativeInterops.AddRange(new[] { new NativeMethod("libc", "abs", "int", "int"), new NativeMethod("libc", "rand", "int") });
        script.Save();

        var loaded = ScriptEntry.Load("Scripts/Saved.script");

        // NativeInterops is left out of this field-by-field comparison and checked below by each
        // entry's serialized text instead.
        foreach (var field in ScriptEntry.fields.Values.Where(f => f.Name != nameof(ScriptEntry.NativeInterops)))
            Assert.Equal(field.GetValue(script), field.GetValue(loaded));
        Assert.Equal(script.NativeInterops.Select(NativeMethod.Serialize), loaded.NativeInterops.Select(NativeMethod.Serialize));
        // Turning every "\n" into "\r\n" checks that Deserialize reads text with Windows line
        // endings back into the same four values.
        var windows = NativeMethod.Deserialize(NativeMethod.Serialize(script.NativeInterops[0]).Replace("\n", "\r\n"));
        Assert.Equal(("libc", "abs", "int", "int"), (windows.Library, windows.Name, windows.ReturnType, windows.ParameterTypes.Single()));
        // loaded.Methods[0] is "System.Math::Max(int,int)", and two int parameters plus an int
        // return give Func<int,int,int>.
        Assert.IsType<System.Func<int, int, int>>(ScriptLib.Utils.CreateDelegateAuto((System.Reflection.MethodInfo)Util.Utils.FindMethod(loaded.Methods[0])));
    }

    [Fact]
    public void NativeInteropIsAddedEditedAndRemovedInThePanel()
    {
        NewScript("Script", ScriptLang.Lens, "");
        // Turning on the advanced resolver section is expected to make the NativeInterop controls
        // appear in the next frame.
        Click("Toggle [ ] Resolver (Advanced)");
        Click("Button Add NativeInterop");
        // The empty text fields get the library, the function name and then the parameter type;
        // the return type is never typed, so the test expects "System.Void".
        Type("TextField ", "libc");
        Type("TextField ", "abs");
        Click("Button Add ParameterType");
        Type("TextField ", "int");
        var interop = Main.Scripts[0].NativeInterops.Single();
        Assert.Equal(("libc", "abs", "System.Void", "int"), (interop.Library, interop.Name, interop.ReturnType, interop.ParameterTypes.Single()));

        Click("Button Remove", 1);
        Assert.Empty(Main.Scripts[0].NativeInterops);
    }

    [Fact]
    public void DeleteRemovesFileAndMovesLaterOrdersUp()
    {
        Directory.CreateDirectory("Scripts");
        Click("Button New Script");
        Click("Button New Script");
        Click("Button New Script");
        // Saving first writes the scripts' files, so the later check that Script2.script is gone
        // shows the delete removed it.
        Mod.OnSaveGUI(Mod);

        Click("Button Delete", 1);

        // Deleting the second of three scripts leaves Script with order 1, and Script3 moves up
        // from 3 to 2.
        Assert.Equal(new[] { ("Script", 1), ("Script3", 2) }, Main.Scripts.Select(s => (s.Name, s.Order)));
        Assert.False(File.Exists("Scripts/Script2.script"));
        // A new script after the delete gets order 3, one past the two remaining, not 4.
        Click("Button New Script");
        Assert.Equal(3, Main.Scripts[2].Order);
    }
}
