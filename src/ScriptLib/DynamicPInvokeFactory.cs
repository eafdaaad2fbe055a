using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using static Script.Util.Utils;

namespace ScriptLib;

public static class DynamicPInvokeFactory
{
    /// <summary>
    /// Defines a static P/Invoke method for the library's function in a new type of the shared
    /// dynamic module.
    /// </summary>
    public static MethodInfo GetPInvokeMethod(string library, string name, Type returnType, Type[] parameterTypes,
        CallingConvention callingConvention, CharSet charSet)
    {
        var typeBuilder = moduleBuilder.DefineType($"PInvokeType{TypeCount++}", TypeAttributes.Public);
        Type type;
        try
        {
            typeBuilder.DefinePInvokeMethod(name, library, MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.PinvokeImpl,
                CallingConventions.Standard, returnType, parameterTypes, callingConvention, charSet);
        }
        finally
        {
            // An unfinished type would make every later look-up of the module's types throw.
            type = typeBuilder.CreateType();
        }
        return type.GetMethod(name);
    }
}
