using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ScriptLib;

/// <summary>
/// What a compiled script sees: types by their names, methods and delegates by the names given,
/// and parameters by their names.
/// </summary>
public class CompilerOptions
{
    public string Name;
    public bool HasParameter;
    public bool HasReturn;
    public readonly List<Type> Types = new();
    public readonly List<(string, MethodInfo)> Methods = new();
    public readonly List<(string, Delegate)> Delegates = new();
    public readonly List<(Type, string)> Parameters = new();

    public void AddType(params Type[] types) => Types.AddRange(types);
    public void AddTypes(IEnumerable<Type> types) => Types.AddRange(types);
    public void AddMethod(params MethodInfo[] methods) => Methods.AddRange(methods.Select(m => (m.Name, m)));
    public void AddMethod((string, MethodInfo) method) => Methods.Add(method);
    public void AddParameters(IEnumerable<(Type, string)> parameters) => Parameters.AddRange(parameters);
    public void AddDelegate((string, Delegate) function) => Delegates.Add(function);
}
