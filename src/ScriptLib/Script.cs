using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Jurassic;
using Lens;
using static Script.Util.Utils;
using Main = Script.Main;

namespace ScriptLib;

/// <summary>
/// A script in one language. Compile turns source and options into Function (a Func&lt;object&gt;
/// when HasReturn, an Action otherwise) and StaticWrapper, the static method that other scripts call
/// with the parameters.
/// </summary>
public abstract class Script
{
    public Delegate Function;
    public MethodInfo StaticWrapper;

    public static Script LensScript() => new LensEngine();
    public static Script JavaScript() => new JavaScriptEngine();

    /// <summary>
    /// The wrapper stores its arguments in same-named static fields of its type, where the compiled
    /// script reads them, and then runs Function. StaticWrapper is set only once compiling succeeded.
    /// </summary>
    public void Compile(string source, CompilerOptions options)
    {
        var parameters = options.HasParameter ? options.Parameters.ToArray() : new (Type, string)[0];
        // Checked first: a wrapper type left unfinished would make every later look-up of the
        // shared module's types throw.
        if (parameters.Any(p => p.Item1 == null || string.IsNullOrWhiteSpace(p.Item2)))
            throw new ArgumentException("Every parameter needs a known type and a name.");
        var wrapper = options.HasReturn
            ? ToParamMethodReturn(out var holder, typeof(object), parameters)
            : ToParamMethod(out holder, parameters);
        var function = Compile(source, options, parameters.Select(p => (p.Item2, holder.GetField(p.Item2))));
        Function = options.HasReturn ? function : new Action(() => function());
        holder.GetField("patch").SetValue(null, Function);
        StaticWrapper = wrapper;
    }

    public void Run()
    {
        if (Function is Func<object> function) function();
        else ((Action)Function)();
    }

    protected abstract Func<object> Compile(string source, CompilerOptions options, IEnumerable<(string name, FieldInfo field)> parameters);

    class LensEngine : Script
    {
        protected override Func<object> Compile(string source, CompilerOptions options, IEnumerable<(string name, FieldInfo field)> parameters)
        {
            var compiler = new LensCompiler();
            foreach (var type in options.Types) compiler.RegisterType(type.Name, type);
            foreach (var (name, method) in options.Methods) compiler.RegisterFunction(name, method);
            foreach (var (name, function) in options.Delegates) compiler.RegisterFunction(name, function);
            foreach (var (name, field) in parameters) compiler.RegisterProperty(name, Expression.Lambda(Expression.Field(null, field)).Compile());
            return compiler.Compile(source);
        }
    }

    class JavaScriptEngine : Script
    {
        protected override Func<object> Compile(string source, CompilerOptions options, IEnumerable<(string name, FieldInfo field)> parameters)
        {
            var engine = new ScriptEngine { EnableExposedClrTypes = true };
            foreach (var type in options.Types) engine.SetGlobalValue(type.Name, type);
            foreach (var (name, method) in options.Methods) engine.SetGlobalFunction(name, Utils.CreateDelegateAuto(method));
            foreach (var (name, function) in options.Delegates) engine.SetGlobalFunction(name, function);
            var logIL = Main.Setting.DebugMode && Main.Setting.LogIL;
            var compiled = CompiledEval.Compile(new StringScriptSource(source, options.Name),
                new Jurassic.Compiler.CompilerOptions { EnableILAnalysis = logIL });
            if (logIL) Main.Logger.Log(compiled.DisassembledIL);
            var fields = parameters.ToList();
            return () =>
            {
                foreach (var (name, field) in fields) engine.SetGlobalValue(name, field.GetValue(null));
                var value = compiled.Evaluate(engine);
                return value is Undefined || value is Null ? null : value is ConcatenatedString text ? text.ToString() : value;
            };
        }
    }
}
