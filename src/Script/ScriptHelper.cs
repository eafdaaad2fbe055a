/*
 * Static helpers that Compile makes available to every script: a shared name-to-value store,
 * logging and string conversion, object comparison, calling another loaded script by name, type
 * lookup and GUI font styles. ValueContainer is static, so a value set by one script is visible to
 * all the others until it is overwritten.
 */
using Script.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static Script.Main;
using static Script.Util.Debug;
using static Script.Util.Utils;
using UnityEngine;
using System.Reflection.Emit;

namespace Script
{
    public static class ScriptHelper
    {
        public static GUIStyle FontStyle = NewFontStyle();
        /// <summary>
        /// Static fields initialize in textual order, so FontStyle already exists here; the copy
        /// has the same font with black text.
        /// </summary>
        public static GUIStyle ShadowFontStyle = MakeShadowStyle(FontStyle);
        public static Dictionary<string, object> ValueContainer = new Dictionary<string, object>();

        public static GUILayoutOption[] EmptyOptions = EmptyArray<GUILayoutOption>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GUIStyle NewFontStyle() => 
            new GUIStyle() { font = RDString.GetFontDataForLanguage(RDString.language).font };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GUIStyle MakeShadowStyle(GUIStyle style)
        {
            var gui = new GUIStyle(style);
            gui.normal.textColor = Color.black;
            return gui;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetValue(string name)
        {
            // A missing name gives null rather than an exception, so a script cannot tell a
            // missing key from a stored null.
            if (ValueContainer.ContainsKey(name))
                return ValueContainer[name];
            else return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object SetValue(string name, object value)
        {
            ValueContainer[name] = value;
            // The value is returned so an assignment can be used inside an expression.
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(object obj) => Logger.Log(obj.ToString());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToStr(object obj) => obj.ToString();

        /// <summary>
        /// Object operands compare by reference, so two separately boxed 5s give false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Equal(object lhs, object rhs) => lhs == rhs;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Inequal(object lhs, object rhs) => lhs != rhs;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object InvokeScript(string scriptName)
        {
            // Takes the first entry with that Name; when none matches, it returns null without an
            // error.
            var script = Scripts.FirstOrDefault(s => s.Name == scriptName);
            if (script != null)
            {
                // The cast follows HasReturn, which must match how the script was compiled; an
                // Action call yields null here.
                if (script.HasReturn)
                    return ((Func<object>)script.Script.Function).Invoke();
                else ((Action)script.Script.Function).Invoke();
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type GetType(string typeFullName) => FindType(typeFullName, Setting.DebugMode);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T[] EmptyArray<T>() => Array.Empty<T>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UnityObject ToUnityObject(UnityEngine.Component comp) => (UnityObject)comp;

        public static Type UnityObject = typeof(UnityObject);
    }
}
