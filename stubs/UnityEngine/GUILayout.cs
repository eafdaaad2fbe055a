// Stand-in for Unity's IMGUI (not the Unity engine): no rendering. Each control drawn in a frame is
// printed on its own line as "[N] Kind text", N counting the frame's controls in draw order and each
// open vertical group indenting by two spaces. Input queued by the host with Click and Type reaches
// control N in the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        static int control, depth;
        static readonly HashSet<int> clicks = new HashSet<int>();
        static readonly Dictionary<int, string> texts = new Dictionary<int, string>();

        /// <summary>Queues a click on control N for the next frame.</summary>
        public static void Click(int n) => clicks.Add(n);

        /// <summary>Queues new text for TextField or TextArea N for the next frame.</summary>
        public static void Type(int n, string text) => texts[n] = text;

        /// <summary>Draws one frame: numbering starts again and the queued input is used up.</summary>
        public static void Frame(Action onGUI)
        {
            control = depth = 0;
            try { onGUI(); }
            finally { clicks.Clear(); texts.Clear(); }
        }

        static int Draw(string kind, string text)
        {
            Console.WriteLine($"{new string(' ', 2 * depth)}[{++control}] {kind} {text?.Replace("\n", "\\n")}");
            return control;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) => depth++;
        public static void EndVertical() => depth--;
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }
        public static void Label(string text, params GUILayoutOption[] options) => Draw("Label", text);
        public static bool Button(string text, params GUILayoutOption[] options) => clicks.Contains(Draw("Button", text));
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(text);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) =>
            clicks.Contains(Draw("Toggle", (value ? "[x] " : "[ ] ") + text)) ? !value : value;

        public static string TextField(string text, params GUILayoutOption[] options) => Edit("TextField", text);
        public static string TextArea(string text, params GUILayoutOption[] options) => Edit("TextArea", text);

        static string Edit(string kind, string text) => texts.TryGetValue(Draw(kind, text), out var typed) ? typed : text;
    }
}
