/*
 * Describes one native export by its library, its name and type names, and turns it into a
 * callable delegate. Resolve opens the library and export through DynDll methods found by
 * reflection in Harmony's assembly. It caches both handles and wraps the pointer in a generic Func
 * or Action. If that throws, it falls back to a P/Invoke-based method. Show edits the fields, and
 * Serialize/Deserialize use a key:value text form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using HarmonyLib;
using Script.Util;
using ScriptLib;
using UnityEngine;
using Utils = ScriptLib.Utils;

namespace Script;

public class NativeMethod
{
    /// <summary>
    /// The delegates below are bound to this type's static methods when the class initialises.
    /// </summary>
    public static readonly Type DynDll = typeof(Harmony).Assembly.GetType("MonoMod.Utils.DynDll");

    public static readonly Func<IntPtr, string, IntPtr> GetFunction = (Func<IntPtr, string, IntPtr>) DynDll.GetMethod("GetExport").CreateDelegate(typeof(Func<IntPtr, string, IntPtr>));
    public static readonly Func<string, IntPtr> OpenLibrary = (Func<string, IntPtr>) DynDll.GetMethod("OpenLibrary").CreateDelegate(typeof(Func<string, IntPtr>));
    public static readonly Func<IntPtr, bool> CloseLibrary = (Func<IntPtr, bool>) DynDll.GetMethod("TryCloseLibrary").CreateDelegate(typeof(Func<IntPtr, bool>));

    /// <summary>
    /// These are shared process-wide: libraries are keyed by library string, and functions by
    /// export name alone.
    /// </summary>
    public static readonly Dictionary<string, IntPtr> Libraries = new();
    public static readonly Dictionary<string, IntPtr> Functions = new();

    public string Library;
    public string Name;
    public string ReturnType;
    public List<string> ParameterTypes;

    public (string name, Delegate value) Resolve()
    {
        var lib = Library;
        var name = Name;
        // Type lookups run before the try, so anything they throw is not caught here.
        var returnType = Util.Utils.FindType(ReturnType, Main.Setting.DebugMode);
        var parameterTypes = ParameterTypes.Select(t => Util.Utils.FindType(t, Main.Setting.DebugMode)).ToArray();
        try
        {
            IntPtr libHandle, functionHandle;
            // Each loop body runs at most once: a miss stores the handle, and the next TryGetValue
            // finds it. If opening throws, nothing is cached.
            while (!Libraries.TryGetValue(lib, out libHandle))
                Libraries[lib] = OpenLibrary(lib);
            while (!Functions.TryGetValue(name, out functionHandle))
                Functions[name] = GetFunction(libHandle, name);
            Delegate value = null;
            var types = parameterTypes.ToList();
            // The generic arity counts parameters plus the return type for Func. For example,
            // (Int32, Int32) returning Boolean gives Func`3. For Action the arity is the parameter
            // count alone.
            if (returnType != typeof(void))
            {
                types.Add(returnType);
                value = Marshal.GetDelegateForFunctionPointer(functionHandle,
                    Type.GetType($"System.Func`{types.Count}").MakeGenericType(types.ToArray()));
            }
            else
                value = Marshal.GetDelegateForFunctionPointer(functionHandle,
                    Type.GetType($"System.Action`{types.Count}").MakeGenericType(types.ToArray()));

            return (name, value);
        }
        catch (Exception ex)
        {
            // Failures are logged before the StdCall P/Invoke fallback is tried. If that also
            // fails, the name comes back with a null delegate.
            ex.Log();
            try
            {
                var method = DynamicPInvokeFactory.GetPInvokeMethod(lib, name, returnType, parameterTypes,
                    CallingConvention.StdCall, CharSet.Auto);
                return (name, Utils.CreateDelegateAuto(method));
            }
            catch (Exception ex2)
            {
                ex2.Log();
                return (name, null);
            }
        }
    }
    public NativeMethod(string library, string name, string returnType = null,
        params string[] parameterTypes)
    {
        Library = library;
        Name = name;
        // A null return type means void, but an empty string is kept as it is.
        ReturnType = returnType ?? "System.Void";
        ParameterTypes = parameterTypes.ToList();
    }

    public void Show()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Library:");
        Library = GUILayout.TextField(Library);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label("Name:");
        Name = GUILayout.TextField(Name);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label("ReturnType:");
        ReturnType = GUILayout.TextField(ReturnType);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Add ParameterType")) ParameterTypes.Add("");
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        if (ParameterTypes.Count > 0)
            for (var j = 0; j < ParameterTypes.Count; j++)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label($"{j}:");
                ParameterTypes[j] = GUILayout.TextField(ParameterTypes[j]);
                if (GUILayout.Button("Remove")) ParameterTypes.RemoveAt(j);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
    }

    /// <summary>
    /// Writes Library, Name and ReturnType with trailing whitespace trimmed. ParameterTypes comes
    /// last, joined by ", " and with no line break after it, for example
    /// "ParameterTypes:System.Int32, System.String".
    /// </summary>
    public static string Serialize(NativeMethod method)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Library:" + method.Library.TrimEnd());
        sb.AppendLine("Name:" + method.Name.TrimEnd());
        sb.AppendLine("ReturnType:" + method.ReturnType.TrimEnd());
        if (method.ParameterTypes.Any())
            sb.Append("ParameterTypes:" + method.ParameterTypes.Aggregate((cur, next) => cur + ", " + next));
        else
            sb.Append("ParameterTypes:");
        return sb.ToString();
    }
    /// <summary>
    /// Lines may come in any order, and blank lines and unknown keys are skipped. Each value is
    /// only the text between the first and second colon. Missing keys give empty strings and no
    /// parameters.
    /// </summary>
    public static NativeMethod Deserialize(string str)
    {
        var elements = str.Split('\r', '\n');
        var library = "";
        var name = "";
        var returnType = "";
        var parameterTypes = Array.Empty<string>();
        foreach (var element in elements)
        {
            if (string.IsNullOrWhiteSpace(element)) continue;
            var (key, value) = (element.Split(':')[0], element.Split(':')[1]);
            switch (key)
            {
                case "Library":
                    library = value;
                    break;
                case "Name":
                    name = value;
                    break;
                case "ReturnType":
                    returnType = value;
                    break;
                // A blank value gives no parameters rather than one empty name. This guarded case
                // is tested before the plain one.
                case "ParameterTypes" when string.IsNullOrWhiteSpace(value):
                    parameterTypes = Array.Empty<string>();
                    break;
                case "ParameterTypes":
                    parameterTypes = value?.Split(new[] { ", "}, StringSplitOptions.None);
                    break;
            }
        }

        return new NativeMethod(library, name, returnType, parameterTypes);
    }
}
