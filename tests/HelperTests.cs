/*
 * Checks the mod's helpers: Utils looking up types, methods and fields from text, the patch-method
 * builder that runs a call through a delegate kept in a static field, ScriptHelper's members that
 * scripts call, and UnityObject's message methods, each of which is expected to run the delegate
 * in the field named after it plus "Action".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Script.Util;
using UnityEngine;
using Xunit;

namespace Script.Tests;

public class HelperTests : ModTest
{
    [Fact]
    public void UtilsFindTypesMethodsAndFieldsAndBuildPatchMethods()
    {
        // Surrounding spaces are ignored, and the C# alias int resolves to System.Int32.
        Assert.Equal(typeof(int), Utils.FindType(" int "));
        Assert.Equal(typeof(ScriptEntry), Utils.FindType("Script.ScriptEntry"));
        Assert.Null(Utils.FindType("No.Such.Type"));
        // With the second argument true, a type that isn't found is expected to raise
        // NullReferenceException instead of giving null.
        Assert.Throws<NullReferenceException>(() => Utils.FindType("No.Such.Type", true));
        Assert.Equal(typeof(Math).GetMethod("Max", new[] { typeof(int), typeof(int) }), Utils.FindMethod("System.Math::Max(int,int)"));
        // "ctor" names a constructor: with "(int)" the one taking an int, and with no parameter
        // list the parameterless one.
        Assert.Equal(typeof(StringBuilder).GetConstructor(new[] { typeof(int) }), Utils.FindMethod("System.Text.StringBuilder::ctor(int)"));
        Assert.Equal(typeof(StringBuilder).GetConstructor(System.Type.EmptyTypes), Utils.FindMethod("System.Text.StringBuilder::ctor"));
        Assert.Equal(typeof(Guid).GetMethod("NewGuid"), Utils.FindMethod("System.Guid::NewGuid()"));
        Assert.Equal(typeof(UnityObject).GetMethod("OnRenderImage"), Utils.FindMethod("Script.UnityObject::OnRenderImage(UnityEngine.RenderTexture, UnityEngine.RenderTexture)"));
        // "cctor" names the type's static initializer.
        Assert.Equal(typeof(ScriptHelper).TypeInitializer, Utils.FindMethod("Script.ScriptHelper::cctor"));
        Assert.Equal(typeof(Main).GetMethod("Load"), Utils.FindMethod("Script.Main::Load"));
        Assert.Equal(typeof(Main).GetField("Scripts"), Utils.FindField("Script.Main::Scripts"));
        Assert.Equal(new[] { typeof(Main).Assembly }, Main.GetModAssemblies());

        // The built method returns int and takes an int a and a by-ref string text, and the holder
        // type keeps each argument in a same-named static field next to patch.
        var method = Utils.ToPatchMethodReturn(out var holder, typeof(int), (typeof(int), "a"), (typeof(string).MakeByRefType(), "text"));
        holder.GetField("patch").SetValue(null, (Func<object>)(() =>
        {
            holder.GetField("text").SetValue(null, holder.GetField("text").GetValue(null) + "!");
            return holder.GetField("a").GetValue(null);
        }));
        // Calling with 7 and "hi" returns 7 read from field a, and the "!" appended to field text
        // is written back through the by-ref argument, so args[1] becomes "hi!".
        var args = new object[] { 7, "hi" };
        Assert.Equal(7, method.Invoke(null, args));
        Assert.Equal("hi!", args[1]);
    }

    [Fact]
    public void ScriptHelperServesScripts()
    {
        // SetValue returns the value it stores, so 5 comes back at once and again from GetValue.
        Assert.Equal(5, ScriptHelper.SetValue("k", 5));
        Assert.Equal(5, ScriptHelper.GetValue("k"));
        Assert.Null(ScriptHelper.GetValue("missing"));
        ScriptHelper.Log(ScriptHelper.ToStr(12));
        // The stub logger prints "[id] text", and the mod's id here is Script.
        Assert.Contains("[Script] 12", Log.ToString());
        // one and other box the value 1 separately, so Equal holds for the same box and Inequal
        // for the two boxes, which shows the comparison is by reference.
        object one = 1, other = 1;
        Assert.True(ScriptHelper.Equal(one, one) && ScriptHelper.Inequal(one, other));
        Assert.Equal(typeof(Main), ScriptHelper.GetType("Script.Main"));
        Assert.Empty(ScriptHelper.EmptyArray<int>());
        var unityObject = new UnityObject();
        Assert.Same(unityObject, ScriptHelper.ToUnityObject(unityObject));
        // The shadow style shares the normal style's font but has black text.
        Assert.Same(ScriptHelper.FontStyle.font, ScriptHelper.ShadowFontStyle.font);
        Assert.Equal(Color.black, ScriptHelper.ShadowFontStyle.normal.textColor);
        Assert.Null(ScriptHelper.InvokeScript("missing"));
    }

    [Fact]
    public void EachUnityMessageRunsItsHandler()
    {
        var unityObject = new UnityObject();
        var ran = new List<string>();
        // Each public field of UnityObject names a message plus "Action"; for example,
        // OnRenderImageAction gives OnRenderImage.
        var messages = typeof(UnityObject).GetFields().Select(f => f.Name.Substring(0, f.Name.Length - "Action".Length)).ToList();
        foreach (var message in messages)
        {
            var field = typeof(UnityObject).GetField(message + "Action");
            var method = typeof(UnityObject).GetMethod(message);
            var parameters = method.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            // Each handler is compiled to the field's own delegate type with the method's
            // parameters and only adds the message name to ran.
            field.SetValue(unityObject, Expression.Lambda(field.FieldType,
                Expression.Call(Expression.Constant(ran), "Add", null, Expression.Constant(message)), parameters).Compile());
            // Value-type parameters get their default value and all others get null.
            method.Invoke(unityObject, parameters.Select(p => p.Type.IsValueType ? Activator.CreateInstance(p.Type) : null).ToArray());
        }
        // Equal lists mean every message method ran its own handler exactly once, in the fields'
        // order.
        Assert.Equal(messages, ran);
        // Requiring more than 30 messages keeps an empty field list from passing the check above
        // with nothing tested.
        Assert.True(messages.Count > 30);
    }
}
