/*
 * Resolves types, methods and fields from plain text and builds static methods at run time that
 * pass their arguments through static fields to a delegate. FindMethod and FindField split a
 * "Type::Member" string and resolve the type part with FindType. The ToPatch and ToParam builders
 * each define a new public type in the one shared dynamic module, named from an incrementing
 * counter. The caller assigns that type's static "patch" field before the returned method runs.
 * IndentGUI is a separate layout helper for Unity's immediate-mode GUI.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace Script.Util;

public static class Utils
{
    /// <summary>
    /// Draws the callback inside a vertical group placed after indentSize pixels of horizontal
    /// space, so everything it draws is shifted right as one column.
    /// </summary>
    public static void IndentGUI(Action GUI, float indentSize = 20)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Space(indentSize);

        GUILayout.BeginVertical();
        GUI();
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Resolves a type from text, trimmed first. C# keywords and System names of built-in types are
    /// matched first. Any other name goes to Find, which returns null unless throwOnNull is set.
    /// </summary>
    public static Type FindType(string typeFullName, bool throwOnNull = false)
    {
        // The trimmed name is assigned back so that Find searches for it too. Matching is
        // case-sensitive: " int " gives typeof(int), but "Int" falls through to Find.
        return (typeFullName = typeFullName.Trim()) switch
        {
            "System.Type" => typeof(Type),
            "System.Boolean" => typeof(bool),
            "System.Char" => typeof(char),
            "System.String" => typeof(string),
            "System.Byte" => typeof(byte),
            "System.SByte" => typeof(sbyte),
            "System.Int32" => typeof(int),
            "System.UInt32" => typeof(uint),
            "System.Int16" => typeof(short),
            "System.UInt16" => typeof(ushort),
            "System.Int64" => typeof(long),
            "System.UInt64" => typeof(ulong),
            "System.Double" => typeof(double),
            "System.Single" => typeof(float),
            "System.Decimal" => typeof(decimal),
            "System.Void" => typeof(void),
            "System.IntPtr" => typeof(nint),
            "Type" => typeof(Type),
            "bool" => typeof(bool),
            "char" => typeof(char),
            "string" => typeof(string),
            "byte" => typeof(byte),
            "sbyte" => typeof(sbyte),
            "int" => typeof(int),
            "uint" => typeof(uint),
            "short" => typeof(short),
            "ushort" => typeof(ushort),
            "long" => typeof(long),
            "ulong" => typeof(ulong),
            "double" => typeof(double),
            "float" => typeof(float),
            "decimal" => typeof(decimal),
            "void" => typeof(void),
            "IntPtr" => typeof(nint),
            "UIntPtr" => typeof(nuint),
            "nint" => typeof(nint),
            "nuint" => typeof(nuint),
            _ => Find(),
        };

        Type Find()
        {
            // Type.GetType only finds assembly-qualified names or types in the calling assembly and
            // mscorlib. Other names fall through to the scan of every loaded assembly.
            var found = Type.GetType(typeFullName);
            if (found != null)
                return found;
            // Only exact full-name matches count. Types whose namespace contains "IO" or
            // "Reflection", or whose full name contains "Harmony", are never returned by this
            // scan. An assembly with a type that cannot be loaded still gives the types that can.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            foreach (var t in AccessTools.GetTypesFromAssembly(a).Where(t => (t.Namespace == null || !t.Namespace.Contains("IO") && !t.Namespace.Contains("Reflection")) && !t.FullName.Contains("Harmony")))
                if (typeFullName == t.FullName)
                    return t;
            // The exception message includes the trimmed name that failed, so a debug run shows
            // which lookup went wrong.
            if (throwOnNull) throw new NullReferenceException("Cannot Find Type (" + typeFullName + ")");
            return null;
        }
    }

    /// <summary>
    /// Expects "Type::Name" or "Type::Name(T1,T2)". For example, "A.B::Run(int, string)" gives type
    /// "A.B", name "Run" and parameter types int and string. "Run()" gives an empty type list,
    /// which selects the parameterless overload. A string without "::" has no s[1], so indexing it
    /// throws.
    /// </summary>
    public static MethodBase FindMethod(string methodFullName)
    {
        var s = methodFullName.Split(new []{"::"}, StringSplitOptions.None);
        var typeName = s[0];
        var methodName = s[1];
        string param = null;
        // Everything from the first "(" onward is cut off into param and removed from the name.
        // The text inside the parentheses is then split on commas, and empty entries are dropped.
        if (methodName.Contains("("))
            methodName = methodName.Replace(param = methodName.Substring(methodName.IndexOf('(')), "");
        var hasParams = param != null;
        Type[] types = null;
        if (hasParams)
            types = param.Replace("(", "").Replace(")", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => FindType(t, Main.Setting.DebugMode)).ToArray();
        // Outside debug mode, an unknown type gives null here, and the member lookups below then
        // throw NullReferenceException.
        var targetType = FindType(typeName, Main.Setting.DebugMode);
        
        // "ctor" and "cctor" are reserved names that select the instance constructor (the
        // parameterless one when no list is given) and the static initializer instead of a method.
        if (methodName == "ctor") 
            return targetType.GetConstructor(AccessTools.all, null, types ?? Type.EmptyTypes, null);
        else if (methodName == "cctor") 
            return targetType.TypeInitializer;
        else
            return hasParams
                ? targetType.GetMethod(methodName, AccessTools.all, null, types, null)
                : targetType.GetMethod(methodName, AccessTools.all);
    }

    /// <summary>
    /// Uses the same "Type::Name" split as FindMethod. Returns null if the type has no field by
    /// that name under AccessTools.all.
    /// </summary>
    public static FieldInfo FindField(string fieldFullname)
    {
        var s = fieldFullname.Split(new []{"::"}, StringSplitOptions.None);
        var targetType = FindType(s[0], Main.Setting.DebugMode);
        return targetType.GetField(s[1], AccessTools.all);
    }

    /// <summary>
    /// Builds a fresh static void method with the given parameter types and names. Each call copies
    /// its arguments into same-named static fields and then invokes the static Action field
    /// "patch"; after it, by-ref parameters get their fields' values back. The caller assigns
    /// "patch" on toRegister before the method runs.
    /// </summary>
    public static MethodInfo ToPatchMethod(out Type toRegister, params (Type, string)[] patchParameters)
    {
        var invMethod = typeof(Action).GetMethod("Invoke");
        // TypeCount is used and then incremented, so each call gets a distinct type name (Type0,
        // Type1, and so on) in the shared module.
        var typeBuilder = moduleBuilder.DefineType(string.Format("Type{0}", TypeCount++), TypeAttributes.Public);
        const string methodName = "Method";
        var methodBuilder = typeBuilder.DefineMethod(methodName,
            MethodAttributes.Public | MethodAttributes.Static,
            CallingConventions.Standard, typeof(void), patchParameters.Select(t => t.Item1).ToArray());
        // Parameter positions start at 1, because position 0 stands for the return value.
        for (var i = 0; i < patchParameters.Length; i++)
            methodBuilder.DefineParameter(i + 1, ParameterAttributes.None, patchParameters[i].Item2);
        var scriptField = typeBuilder.DefineField("patch", typeof(Action),
            FieldAttributes.Public | FieldAttributes.Static);
        var methodFields = new List<FieldBuilder>();
        // A by-ref parameter is stored as its element type. For example,
        // (typeof(int).MakeByRefType(), "x") gives an int field named x. The fields use the
        // parameter names, so the script can read them by the same names.
        foreach (var t in patchParameters)
            methodFields.Add(typeBuilder.DefineField(t.Item2, t.Item1.IsByRef ? t.Item1.GetElementType() : t.Item1,
                FieldAttributes.Public | FieldAttributes.Static));

        var ilGen = methodBuilder.GetILGenerator();
        for (var index = 0; index < methodFields.Count; index++)
        {
            var field = methodFields[index];
            // In a static method, argument 0 is the first parameter, unlike the 1-based positions
            // passed to DefineParameter. Ldobj reads the value behind a by-ref argument.
            ilGen.Emit(OpCodes.Ldarg, index);
            if (patchParameters[index].Item1.IsByRef)
                ilGen.Emit(OpCodes.Ldobj, field.FieldType);
            ilGen.Emit(OpCodes.Stsfld, field);
        }

        // Loads the delegate stored in "patch" and invokes it. If "patch" was never assigned, the
        // call throws NullReferenceException.
        ilGen.Emit(OpCodes.Ldsfld, scriptField);
        ilGen.Emit(OpCodes.Callvirt, invMethod);
        // The write-back runs after the delegate, so any values it left in the fields reach the
        // caller's ref and out arguments.
        WriteBack(ilGen, patchParameters, methodFields);
        ilGen.Emit(OpCodes.Ret);

        // CreateType finishes the type. The method is then looked up on the finished type rather
        // than taken from the builder, so it can be invoked.
        toRegister = typeBuilder.CreateType();
        return toRegister.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
    }
    
    /// <summary>
    /// Same layout as ToPatchMethod, except that "patch" is a Func&lt;object&gt; and its result
    /// becomes the method's return value.
    /// </summary>
    public static MethodInfo ToPatchMethodReturn(out Type toRegister, Type retType, params (Type, string)[] patchParameters)
    {
        var invMethod = typeof(Func<object>).GetMethod("Invoke");
        var typeBuilder = moduleBuilder.DefineType(string.Format("Type{0}", TypeCount++), TypeAttributes.Public);
        const string methodName = "Method";
        var methodBuilder = typeBuilder.DefineMethod(methodName,
            MethodAttributes.Public | MethodAttributes.Static,
            CallingConventions.Standard, retType, patchParameters.Select(t => t.Item1).ToArray());
        for (var i = 0; i < patchParameters.Length; i++)
            methodBuilder.DefineParameter(i + 1, ParameterAttributes.None, patchParameters[i].Item2);
        var scriptField = typeBuilder.DefineField("patch", typeof(Func<object>),
            FieldAttributes.Public | FieldAttributes.Static);
        var methodFields = new List<FieldBuilder>();
        foreach (var t in patchParameters)
            methodFields.Add(typeBuilder.DefineField(t.Item2, t.Item1.IsByRef ? t.Item1.GetElementType() : t.Item1,
                FieldAttributes.Public | FieldAttributes.Static));

        var ilGen = methodBuilder.GetILGenerator();
        for (var index = 0; index < methodFields.Count; index++)
        {
            var field = methodFields[index];
            ilGen.Emit(OpCodes.Ldarg, index);
            if (patchParameters[index].Item1.IsByRef)
                ilGen.Emit(OpCodes.Ldobj, field.FieldType);
            ilGen.Emit(OpCodes.Stsfld, field);
        }

        ilGen.Emit(OpCodes.Ldsfld, scriptField);
        ilGen.Emit(OpCodes.Callvirt, invMethod);
        // A value type is unboxed, so the delegate must return a boxed value of exactly retType; a
        // null result then throws. A reference type is cast, so null passes and a mismatched
        // object throws InvalidCastException.
        if (retType.IsValueType || retType.IsPrimitive)
            ilGen.Emit(OpCodes.Unbox_Any, retType);
        else
            ilGen.Emit(OpCodes.Castclass, retType);
        // The converted return value stays on the stack beneath the write-back and is what Ret
        // returns.
        WriteBack(ilGen, patchParameters, methodFields);
        ilGen.Emit(OpCodes.Ret);
        
        toRegister = typeBuilder.CreateType();
        return toRegister.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
    }

    /// <summary>
    /// Stores each by-ref parameter's field back through its reference, leaving the stack as it is.
    /// </summary>
    static void WriteBack(ILGenerator ilGen, (Type, string)[] patchParameters, List<FieldBuilder> methodFields)
    {
        // Only by-ref parameters are written. With (int a, ref float b), only b receives its
        // field's value back, through the address passed in.
        for (var index = 0; index < methodFields.Count; index++)
        {
            if (!patchParameters[index].Item1.IsByRef) continue;
            ilGen.Emit(OpCodes.Ldarg, index);
            ilGen.Emit(OpCodes.Ldsfld, methodFields[index]);
            ilGen.Emit(OpCodes.Stobj, methodFields[index].FieldType);
        }
    }

    /// <summary>
    /// Variant without writing back by-ref parameters. Its own ParamTypeCount and name prefix keep
    /// its type names apart from the Type{n} names.
    /// </summary>
    public static MethodInfo ToParamMethod(out Type toRegister, params (Type, string)[] patchParameters)
    {
        var invMethod = typeof(Action).GetMethod("Invoke");
        // ParamTypeCount is incremented after use, giving ParamType0, ParamType1, and so on.
        var typeBuilder = moduleBuilder.DefineType(string.Format("ParamType{0}", ParamTypeCount++), TypeAttributes.Public);
        const string methodName = "Method";
        var methodBuilder = typeBuilder.DefineMethod(methodName,
            MethodAttributes.Public | MethodAttributes.Static,
            CallingConventions.Standard, typeof(void), patchParameters.Select(t => t.Item1).ToArray());
        for (var i = 0; i < patchParameters.Length; i++)
            methodBuilder.DefineParameter(i + 1, ParameterAttributes.None, patchParameters[i].Item2);
        var scriptField = typeBuilder.DefineField("patch", typeof(Action),
            FieldAttributes.Public | FieldAttributes.Static);
        var methodFields = new List<FieldBuilder>();
        foreach (var t in patchParameters)
            methodFields.Add(typeBuilder.DefineField(t.Item2, t.Item1.IsByRef ? t.Item1.GetElementType() : t.Item1,
                FieldAttributes.Public | FieldAttributes.Static));

        var ilGen = methodBuilder.GetILGenerator();
        for (var index = 0; index < methodFields.Count; index++)
        {
            var field = methodFields[index];
            ilGen.Emit(OpCodes.Ldarg, index);
            ilGen.Emit(OpCodes.Stsfld, field);
        }

        // No write-back step comes between the invoke and the return.
        ilGen.Emit(OpCodes.Ldsfld, scriptField);
        ilGen.Emit(OpCodes.Callvirt, invMethod);
        ilGen.Emit(OpCodes.Ret);

        toRegister = typeBuilder.CreateType();
        return toRegister.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
    }
    
    /// <summary>
    /// Returns the delegate's object result converted to retType, as ToPatchMethodReturn does.
    /// </summary>
    public static MethodInfo ToParamMethodReturn(out Type toRegister, Type retType, params (Type, string)[] patchParameters)
    {
        var invMethod = typeof(Func<object>).GetMethod("Invoke");
        var typeBuilder = moduleBuilder.DefineType(string.Format("ParamType{0}", ParamTypeCount++), TypeAttributes.Public);
        const string methodName = "Method";
        var methodBuilder = typeBuilder.DefineMethod(methodName,
            MethodAttributes.Public | MethodAttributes.Static,
            CallingConventions.Standard, retType, patchParameters.Select(t => t.Item1).ToArray());
        for (var i = 0; i < patchParameters.Length; i++)
            methodBuilder.DefineParameter(i + 1, ParameterAttributes.None, patchParameters[i].Item2);
        var scriptField = typeBuilder.DefineField("patch", typeof(Func<object>),
            FieldAttributes.Public | FieldAttributes.Static);
        var methodFields = new List<FieldBuilder>();
        foreach (var t in patchParameters)
            methodFields.Add(typeBuilder.DefineField(t.Item2, t.Item1.IsByRef ? t.Item1.GetElementType() : t.Item1,
                FieldAttributes.Public | FieldAttributes.Static));

        var ilGen = methodBuilder.GetILGenerator();
        for (var index = 0; index < methodFields.Count; index++)
        {
            var field = methodFields[index];
            ilGen.Emit(OpCodes.Ldarg, index);
            ilGen.Emit(OpCodes.Stsfld, field);
        }

        ilGen.Emit(OpCodes.Ldsfld, scriptField);
        ilGen.Emit(OpCodes.Callvirt, invMethod);
        // Same conversion rule as ToPatchMethodReturn: value types are unboxed and reference types
        // are cast.
        if (retType.IsValueType || retType.IsPrimitive)
            ilGen.Emit(OpCodes.Unbox_Any, retType);
        else
            ilGen.Emit(OpCodes.Castclass, retType);
        ilGen.Emit(OpCodes.Ret);

        toRegister = typeBuilder.CreateType();
        return toRegister.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
    }

    /// <summary>
    /// A run-only dynamic assembly shared by every generated type. Static initializers run in the
    /// order they are written, so this one is already set when moduleBuilder's initializer uses it.
    /// </summary>
    public static AssemblyBuilder asmBuilder =
        AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PatchMethodContainer"), AssemblyBuilderAccess.Run);

    /// <summary>
    /// All four builders define their types in this single module, which is why type names must not
    /// repeat.
    /// </summary>
    public static ModuleBuilder moduleBuilder = asmBuilder.DefineDynamicModule("PatchMethodContainer");

    /// <summary>
    /// The counters live for the whole process and are never reset, so names keep increasing across
    /// calls.
    /// </summary>
    public static int TypeCount = 0;
    public static int ParamTypeCount = 0;
}
