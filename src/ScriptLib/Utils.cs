using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ScriptLib;

public static class Utils
{
    /// <summary>
    /// A Func or Action delegate of the static method's own parameter and return types.
    /// </summary>
    public static Delegate CreateDelegateAuto(MethodInfo method) =>
        method.CreateDelegate(Expression.GetDelegateType(method.GetParameters().Select(p => p.ParameterType).Append(method.ReturnType).ToArray()));
}
