/*
 * Tests that compile and run Lens and JavaScript scripts built the way the New Script button
 * builds them. They check the error messages and the native function binding. RunScripts gives
 * both languages one scenario: Pick(Max(-4, Int32.Parse("2")), abs(-9)) becomes Pick(2, 9) =
 * Max(2, 9) = 9.
 */
using System.IO;
using Xunit;

namespace Script.Tests;

public class ScriptTests : ModTest
{
    /// <summary>
    /// "Pick" takes two parameters and returns one; "Main" reaches a Resolver type and method, Pick by
    /// name and libc's abs, stores its result with ScriptHelper and returns it.
    /// </summary>
    void RunScripts(ScriptLang language, string pick, string main)
    {
        var picker = NewScript("Pick", language, pick);
        // With a parameter list and a return value, Pick gets a static wrapper that takes two
        // ints; the final assertion calls it with 7 and 3 and expects 7.
        picker.HasParam = picker.HasReturn = true;
        picker.Parameters.AddRange(new[] { ("int", "a"), ("int", "b") });
        picker.Methods.Add("System.Math::Max(int,int)");
        var script = NewScript("Main", language, main);
        script.HasReturn = true;
        // Main declares every name it reaches: Int32 for Parse, Math.Max, the script Pick and
        // libc's abs.
        script.Types.Add("System.Int32");
        script.Methods.Add("System.Math::Max(int,int)");
        script.Scripts.Add("Pick");
        script.NativeInterops.Add(new NativeMethod("libc", "abs", "int", "int"));

        // Compiling Main also compiles Pick, which is listed in Scripts.
        script.Compile();
        script.Run();

        Assert.Null(script.ErrorMsg);
        Assert.Equal(9, ScriptHelper.GetValue(language.ToString()));
        Assert.Contains("[Script] 9", Log.ToString());
        // InvokeScript finds Main by name and runs it again, giving 9.
        Assert.Equal("9", ScriptHelper.InvokeScript("Main").ToString());
        Assert.Equal(7, picker.Script.StaticWrapper.Invoke(null, new object[] { 7, 3 }));
    }

    [Fact]
    public void LensScriptCompilesAndRuns() => RunScripts(ScriptLang.Lens, "Max a b",
        "let best = Pick (Max -4 (Int32::Parse \"2\")) (abs -9)\nScriptHelper::SetValue \"Lens\" best\nScriptHelper::Log best\nbest");

    [Fact]
    public void JavaScriptCompilesAndRunsAndLogsIL()
    {
        // Both settings are set so the compiled IL is printed; the IL is expected to contain an
        // ldarg opcode.
        Main.Setting.DebugMode = Main.Setting.LogIL = true;
        RunScripts(ScriptLang.JavaScript, "Max(a, b)",
            "var best = Pick(Max(-4, Int32.Parse('2')), abs(-9));\nScriptHelper.SetValue('JavaScript', best);\nScriptHelper.Log(best);\nbest");
        Assert.Contains("ldarg", Log.ToString());
    }

    [Fact]
    public void CompileErrorsShowInErrorMsgAndStopRun()
    {
        var broken = NewScript("Broken", ScriptLang.JavaScript, "var = ;");
        broken.Compile();
        Assert.False(broken.CompiledSuccessful);
        Assert.NotNull(broken.ErrorMsg);
        // Running after a failed compile does nothing except replace ErrorMsg with a fixed
        // message.
        broken.Run();
        Assert.Equal("Running is Failed. Please Recompile Source.", broken.ErrorMsg);

        // Lens rejects the unknown name "nothing", and no static wrapper is built.
        var lens = NewScript("Lens", ScriptLang.Lens, "nothing 1");
        lens.Compile();
        Assert.Contains("nothing", lens.ErrorMsg);
        Assert.Null(lens.Script.StaticWrapper);

        // The script has both an unknown parameter type and an empty native entry; the parameter
        // message is the one reported.
        var unknown = NewScript("Unknown", ScriptLang.Lens, "a");
        unknown.HasParam = true;
        unknown.Parameters.Add(("NoSuchType", "a"));
        unknown.NativeInterops.Add(new NativeMethod("", ""));
        unknown.Compile();
        Assert.Equal("Every parameter needs a known type and a name.", unknown.ErrorMsg);
        Assert.Null(Util.Utils.FindType("No.Such.Type"));

        // Compiling Caller compiles Callee, which finds Caller still compiling, so both fail.
        var caller = NewScript("Caller", ScriptLang.Lens, "Callee ()");
        var callee = NewScript("Callee", ScriptLang.Lens, "Caller ()");
        caller.Scripts.Add("Callee");
        callee.Scripts.Add("Caller");
        caller.Compile();
        Assert.False(caller.CompiledSuccessful || callee.CompiledSuccessful);
        Assert.Equal("\"Caller\" is still compiling and calls \"Callee\".", callee.ErrorMsg);
    }

    [Fact]
    public void NativeMethodResolvesLibcFunction()
    {
        // Resolve returns the function name and a delegate; abs(-5) gives 5.
        var (name, abs) = new NativeMethod("libc", "abs", "int", "int").Resolve();
        Assert.Equal("abs", name);
        Assert.Equal(5, abs.DynamicInvoke(-5));

        var script = NewScript("Unresolved", ScriptLang.Lens, "1");
        // An unresolvable native type does not stop the compile; the message is accepted from
        // either the log or ErrorMsg.
        script.NativeInterops.Add(new NativeMethod("libc", "abs", "int", "NoSuchType"));
        script.Compile();
        Assert.True(script.CompiledSuccessful);
        Assert.Contains("Can't Resolve NativeInterop:abs(NoSuchType)", Log.ToString() + script.ErrorMsg);
    }
}
