/*
 * Holds one user script (its source, language, compile inputs and editor state) and a line-based
 * text format for writing it to disk and reading it back. Show draws an IMGUI editor that changes
 * the fields in place and starts Compile, Run, Save and Delete. Compile gathers methods, other
 * loaded scripts, parameters, native delegates and types into compiler options, compiles Source
 * into Script, and keeps the resulting static wrapper in PatchMethod. Save and Load exchange only
 * the fields listed in the static fields table, so a loaded entry has to be compiled before Run
 * will execute it. The static ScriptCount numbers entries as they are constructed and goes down
 * when one is deleted.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using static Script.Main;
using static Script.Util.Exts;
using static Script.Util.Utils;
using Debug = Script.Util.Debug;
using Math = System.Math;

namespace Script
{
    public class ScriptEntry
    {
        public bool AutoRun = true;
        public bool Editing = true;
        /// <summary>
        /// A method name that each Compile resolves through FindMethod into PatchTarget; when it is
        /// blank or whitespace, PatchTarget keeps its previous value.
        /// </summary>
        public string Target;
        public string Name;
        public string Source;
        public ScriptLang Language = ScriptLang.Lens;
        public bool AutoPatch;
        /// <summary>
        /// Resolver lists: Types and Methods hold names resolved by FindType and FindMethod at
        /// compile time, and Scripts holds Names of other loaded entries whose compiled wrappers
        /// become callable from this script.
        /// </summary>
        public List<string> Types;
        public List<string> Methods;
        public List<NativeMethod> NativeInterops;
        public List<(string, string)> Parameters;
        public List<string> Scripts;
        public string FileName;
        /// <summary>
        /// A one-based display position that starts as ScriptIndex + 1; Delete moves every higher
        /// Order down by one, and the editor accepts any typed number.
        /// </summary>
        public int Order;
        public bool HasReturn;
        public bool HasParam;

        public bool Patched;
        /// <summary>
        /// An editor-only toggle for the advanced section; it is not in the fields table, so it is
        /// not saved.
        /// </summary>
        public bool Resolver;
        /// <summary>
        /// CompiledSuccessful gates Run. Compiling is true only while Compile runs, so a script
        /// listed in Scripts can see that this one is still being compiled further up the call
        /// chain.
        /// </summary>
        public bool CompiledSuccessful;
        public bool Compiling;

        /// <summary>
        /// Load and the language buttons replace this with a new instance built for the chosen
        /// Language.
        /// </summary>
        public ScriptLib.Script Script = ScriptLib.Script.LensScript();
        public MethodBase PatchedTarget = null;
        public MethodInfo PatchedMethod = null;

        public MethodBase PatchTarget = null;
        public MethodInfo PatchMethod = null;

        /// <summary>
        /// The last compile or run error shown in the editor; a successful compile or run clears
        /// it, and so does the Clear Error button.
        /// </summary>
        public string ErrorMsg = null;
        /// <summary>
        /// The Source text of the last successful compile; the editor compares it with Source to
        /// show whether the current text is compiled.
        /// </summary>
        public string PrevSource = null;

        public int ScriptIndex;
        public bool Ref;

        /// <summary>
        /// Persistence table: Save writes one record for each entry here, and Load looks up each
        /// record's name here, so a field must be listed to survive a save and load. The field's
        /// type decides the record format.
        /// </summary>
        public static Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>()
        {
            {nameof(Target), typeof(ScriptEntry).GetField(nameof(Target), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(Name), typeof(ScriptEntry).GetField(nameof(Name), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(Source), typeof(ScriptEntry).GetField(nameof(Source), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(AutoPatch), typeof(ScriptEntry).GetField(nameof(AutoPatch), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(AutoRun), typeof(ScriptEntry).GetField(nameof(AutoRun), BindingFlags.Instance | BindingFlags.Public)}, 
            {nameof(Editing), typeof(ScriptEntry).GetField(nameof(Editing), BindingFlags.Instance | BindingFlags.Public)},

            {nameof(Types), typeof(ScriptEntry).GetField(nameof(Types), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(Methods), typeof(ScriptEntry).GetField(nameof(Methods), BindingFlags.Instance | BindingFlags.Public)},

            {nameof(FileName), typeof(ScriptEntry).GetField(nameof(FileName), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(Order), typeof(ScriptEntry).GetField(nameof(Order), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(Ref), typeof(ScriptEntry).GetField(nameof(Ref), BindingFlags.Instance | BindingFlags.Public)},

            {nameof(Language), typeof(ScriptEntry).GetField(nameof(Language), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(HasReturn), typeof(ScriptEntry).GetField(nameof(HasReturn), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(Scripts), typeof(ScriptEntry).GetField(nameof(Scripts), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(NativeInterops), typeof(ScriptEntry).GetField(nameof(NativeInterops), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(HasParam), typeof(ScriptEntry).GetField(nameof(HasParam), BindingFlags.Instance | BindingFlags.Public)},
            {nameof(Parameters), typeof(ScriptEntry).GetField(nameof(Parameters), BindingFlags.Instance | BindingFlags.Public)},
        };

        public static int ScriptCount = 0;

        public ScriptEntry()
        {
            // Zero-based creation number taken from the shared counter, which then moves on by
            // one.
            ScriptIndex = ScriptCount++;

            Types = new List<string>();
            Methods = new List<string>();
            Scripts = new List<string>();
            NativeInterops = new List<NativeMethod>();
            Parameters = new List<(string, string)>();
            // The first entry is named "Script", later ones by ScriptIndex + 1; for example index
            // 2 gives Name "Script3" and Order 3.
            Name = $"Script{(ScriptIndex == 0 ? "" : $"{ScriptIndex + 1}")}";
            Order = ScriptIndex + 1;
        }

        /// <summary>
        /// Reads the "Name:Type:Value" lines written by Save; the value keeps its own colons. A line
        /// with fewer than three colon-separated parts throws IndexOutOfRangeException, and an unknown
        /// name throws KeyNotFoundException.
        /// </summary>
        public static ScriptEntry Load(string file)
        {
            // Constructing an entry here also advances ScriptCount and sets a default Name and
            // Order, which the records in the file then overwrite.
            var scr = new ScriptEntry();

            scr.FileName = file;
            using (var stream = File.OpenRead(file))
            using (var reader = new StreamReader(stream))
            {
                string line = "";
                while ((line = reader.ReadLine()?.Log()) != null)
                {
                    // For example "Order:Int:3" splits into "Order", "Int" and "3".
                    var splitted = line.Split(new[] { ':' }, 3);
                    var fieldName = splitted[0];
                    var fieldType = splitted[1];
                    var fieldValue = splitted[2];

                    var fieldInfo = fields[fieldName];

                    // Save writes the header "Name:String:|", then the value, then a line "|". The
                    // value is therefore read from the lines that follow, up to the first line
                    // starting with "|", so a value line that itself begins with "|" ends it
                    // there. TrimEnd removes the newline that AppendLine adds, along with any
                    // trailing whitespace of the value.
                    if (fieldType == nameof(String))
                    {
                        var builder = new StringBuilder();
                        while (!(line = reader.ReadLine()).Log().StartsWith("|"))
                        {
                            builder.AppendLine(line);
                        }

                        fieldInfo.SetValue(scr, builder.ToString().TrimEnd());
                    }
                    else if (fieldType == "Bool")
                    {
                        // This matches bool.ToString, which Save writes as "True" or "False"; any
                        // other text reads as false.
                        fieldInfo.SetValue(scr, fieldValue == "True");
                    }
                    else if (fieldType == nameof(ScriptLang))
                    {
                        fieldInfo.SetValue(scr, Enum.Parse(typeof(ScriptLang), fieldValue));
                    }
                    else if (fieldType == "List<string>")
                    {
                        var list = new List<string>();

                        // Items are split on '#' and their quotes are stripped, so
                        // "Types:List<string>:A#B" gives ["A", "B"].
                        var items = fieldValue.Split('#');
                        for (int i = 0; i < items.Length; i++)
                            list.Add(items[i].Replace("\"", ""));

                        fieldInfo.SetValue(scr, list);
                    }
                    else if (fieldType == "Int")
                    {
                        fieldInfo.SetValue(scr, int.Parse(fieldValue));
                    }
                    else if (fieldType == "List<(string, string)>")
                    {
                        var list = new List<(string, string)>();
                        var items = fieldValue.Split('#');
                        for (int i = 0; i < items.Length; i++)
                        {
                            // Each item is "type_name", split at the first underscore: the name
                            // keeps its own underscores, one inside the type shifts the parts, and
                            // a missing one throws.
                            var parts = items[i].Split(new[] { '_' }, 2);
                            list.Add((parts[0].Replace("\"", ""), parts[1].Replace("\"", "")));
                        }
                        fieldInfo.SetValue(scr, list);
                    }
                    else if (fieldType == "List<NativeMethod>")
                    {
                        var builder = new StringBuilder();
                        while (!(line = reader.ReadLine()).Log().StartsWith("|"))
                        {
                            builder.AppendLine(line);
                        }
                        // Save ends each entry with a line "-", so the text looks like
                        // "e1\n-\ne2\n-". Splitting on '-' gives two entries plus an empty last
                        // piece, and RemoveAt drops what that last piece deserializes to. The
                        // pieces keep their surrounding newlines.
                        var all = builder.ToString().TrimEnd().Split('-');
                        var list = new List<NativeMethod>();
                        foreach (var entry in all)
                            list.Add(NativeMethod.Deserialize(entry));
                        list.RemoveAt(list.Count - 1);
                        fieldInfo.SetValue(scr, list);
                    }
                }
            }

            // The constructor always builds a Lens script, so it is rebuilt here for the language
            // the file named.
            switch (scr.Language)
            {
                case ScriptLang.Lens:
                    scr.Script = ScriptLib.Script.LensScript();
                    break;
                case ScriptLang.JavaScript:
                    scr.Script = ScriptLib.Script.JavaScript();
                    break;
            }

            return scr;
        }

        public static void Save(ScriptEntry scr)
        {
            // File.OpenWrite keeps the old bytes that lie past the new end of an existing file;
            // the instance Save deletes the previous file before calling this.
            using (var stream = File.OpenWrite(scr.FileName))
            using (var writer = new StreamWriter(stream))
            {
                foreach (var pair in fields)
                {
                    var fieldValue = pair.Value.GetValue(scr);
                    if (pair.Value.FieldType == typeof(string))
                    {
                        // For example Name "Test" is written as three lines: "Name:String:|",
                        // "Test" and "|". A null value writes an empty middle line, which Load
                        // reads back as "".
                        writer.WriteLine($"{pair.Key}:String:|\n{fieldValue}\n|");
                    }
                    else if (pair.Value.FieldType == typeof(bool))
                    {
                        writer.WriteLine($"{pair.Key}:Bool:{fieldValue}");
                    }
                    else if (pair.Value.FieldType == typeof(List<string>)) // used for resolver type / methods / scripts
                    {
                        var builder = new StringBuilder();
                        builder.Append(pair.Key + ":List<string>:");
                        var stringList = (List<string>)fieldValue;
                        // An empty list writes no record at all, so Load keeps the empty list the
                        // constructor made.
                        if (stringList.Count > 0)
                        {
                            // The unseeded Aggregate joins items with '#', so ["A", "B", "C"]
                            // becomes "A#B#C".
                            builder.Append(stringList.Aggregate((a, b) => a + "#" + b));
                            writer.WriteLine(builder.ToString());
                        }
                    }
                    else if (pair.Value.FieldType == typeof(int))
                    {
                        writer.WriteLine($"{pair.Key}:Int:{fieldValue}");
                    }
                    else if (pair.Value.FieldType == typeof(ScriptLang))
                    {
                        writer.WriteLine($"{pair.Key}:ScriptLang:{fieldValue}");
                    }
                    else if (pair.Value.FieldType == typeof(List<(string, string)>)) // used for parameters
                    {
                        var builder = new StringBuilder();
                        builder.Append(pair.Key + ":List<(string, string)>:");
                        var list = (List<(string, string)>)fieldValue;
                        if (list.Count > 0)
                        {
                            // Each pair is written as "\"type_name\"#" and the last '#' is then
                            // cut off, so [("int","x"),("string","s")] becomes
                            // "\"int_x\"#\"string_s\"".
                            builder.Append(list.Aggregate("", (a, b) => a + "\"" + b.Item1 + "_" + b.Item2 + "\"#"));
                            var line = builder.ToString();
                            line = line.Substring(0, line.LastIndexOf('#'));
                            writer.WriteLine(line);
                        }
                    }
                    else if (pair.Value.FieldType == typeof(List<NativeMethod>))
                    {
                        var nativeMethods = (List<NativeMethod>)fieldValue;
                        if (nativeMethods.Any())
                        {
                            // The header carries an empty value; each entry is followed by a "-"
                            // line and the block ends with "|", which is the layout Load reads.
                            writer.WriteLine(pair.Key + ":List<NativeMethod>:");
                            foreach (var method in nativeMethods)
                                writer.WriteLine(NativeMethod.Serialize(method) + "\n-");
                            writer.WriteLine("|");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws this entry's editor with Unity IMGUI on each GUI pass. The header toggle both
        /// shows and stores Editing, and the body is drawn only while it is on. All edits write
        /// straight into the fields, so they take effect at once but reach disk only through Save.
        /// </summary>
        public void Show()
        {
            if (Editing = GUILayout.Toggle(Editing, $"{Order}. {Name}"))
            IndentGUI(() => 
            {

                GUILayout.BeginHorizontal();
                GUILayout.Label($"Name:");

                Name = GUILayout.TextField(Name);

                GUILayout.Space(3);

                GUILayout.Label($"Order:");
                // TryParse sets Order to 0 whenever the text is not a number, for example while
                // the field is cleared.
                int.TryParse(GUILayout.TextField(Order.ToString()), out Order);

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                HasReturn = GUILayout.Toggle(HasReturn, "HasReturn");
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                if (HasParam = GUILayout.Toggle(HasParam, "HasParameter"))
                {
                    GUILayout.BeginHorizontal();
                    if (GUILayout.Button("Add Parameter"))
                        Parameters.Add(("", ""));
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    if (Parameters.Count > 0)
                    {
                        GUILayout.BeginVertical();
                        for (int i = 0; i < Parameters.Count; i++)
                        {
                            IndentGUI(() =>
                            {
                                GUILayout.BeginHorizontal();

                                var parameter = Parameters[i];
                                GUILayout.Label($"{i + 1}. Type:");
                                parameter.Item1 = GUILayout.TextField(parameter.Item1);
                                GUILayout.Label("Name:");
                                parameter.Item2 = GUILayout.TextField(parameter.Item2);
                                // The tuple is a copy, so the edits reach the list only through
                                // this write-back.
                                Parameters[i] = parameter;

                                if (GUILayout.Button("Remove"))
                                    Parameters.RemoveAt(i);
                                GUILayout.FlexibleSpace();
                                GUILayout.EndHorizontal();
                            }, 20);
                        }
                        GUILayout.FlexibleSpace();
                        GUILayout.Space(2);
                        GUILayout.EndVertical();
                    }
                }

                GUILayout.BeginHorizontal();
                GUILayout.Label($"Script Language({Language}):");
                if (GUILayout.Button("Lens"))
                {
                    // Each button replaces Script with a new instance, even when the language is
                    // already the one chosen.
                    Language = ScriptLang.Lens;
                    Script = ScriptLib.Script.LensScript();
                }
                if (GUILayout.Button("JavaScript"))
                {
                    Language = ScriptLang.JavaScript;
                    Script = ScriptLib.Script.JavaScript();
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                // The advanced section edits the types, methods, scripts and native interops that
                // Compile feeds to the compiler.
                if (Resolver = GUILayout.Toggle(Resolver, "Resolver (Advanced)"))
                    IndentGUI(() =>
                {

                        GUILayout.BeginHorizontal();

                        if (GUILayout.Button("Add Type"))
                    Types.Add("");

                GUILayout.FlexibleSpace();

                GUILayout.EndHorizontal();

                if (Types.Count > 0)
                {
                    GUILayout.BeginHorizontal();

                    for (int i = 0; i < Types.Count; i++)
                    {
                        Types[i] = GUILayout.TextField(Types[i]);
                        if (GUILayout.Button("Remove"))
                            Types.RemoveAt(i);
                    }

                    GUILayout.FlexibleSpace();

                    GUILayout.Space(2);

                    GUILayout.EndHorizontal();
                }

                GUILayout.BeginHorizontal();

                if (GUILayout.Button("Add Method"))
                    Methods.Add("");

                GUILayout.FlexibleSpace();

                GUILayout.EndHorizontal();

                if (Methods.Count > 0)
                {
                    GUILayout.BeginHorizontal();

                    for (int i = 0; i < Methods.Count; i++)
                    {
                        Methods[i] = GUILayout.TextField(Methods[i]);
                        if (GUILayout.Button("Remove"))
                            Methods.RemoveAt(i);
                    }

                    GUILayout.FlexibleSpace();

                    GUILayout.Space(2);

                    GUILayout.EndHorizontal();
                }

                GUILayout.BeginHorizontal();

                if (GUILayout.Button("Add Script"))
                    Scripts.Add("");

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                if (Scripts.Count > 0)
                {
                    GUILayout.BeginHorizontal();
                    for (int i = 0; i < Scripts.Count; i++)
                    {
                        Scripts[i] = GUILayout.TextField(Scripts[i]);
                        if (GUILayout.Button("Remove"))
                            Scripts.RemoveAt(i);
                    }
                    GUILayout.FlexibleSpace();

                    GUILayout.Space(2);
                    GUILayout.EndHorizontal();
                }

                GUILayout.BeginHorizontal();

                if (GUILayout.Button("Add NativeInterop"))
                    NativeInterops.Add(new NativeMethod("", ""));

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                for (int i = 0; i < NativeInterops.Count; i++)
                {
                    NativeInterops[i].Show();
                    if (GUILayout.Button("Remove"))
                        NativeInterops.RemoveAt(i);
                }
                }, 20);

                // Shows "Compiled" only when the last compile succeeded and Source has not changed
                // since then.
                GUILayout.Label("Source (" + (PrevSource == Source && CompiledSuccessful ? "Compiled" : "Not Compiled") + "):");
                Source = GUILayout.TextArea(Source);

                GUILayout.BeginHorizontal();

                if (!string.IsNullOrWhiteSpace(ErrorMsg))
                {
                    GUILayout.Label("Error: " + ErrorMsg);
                    if (GUILayout.Button("Clear Error"))
                        ErrorMsg = null;
                }

                GUILayout.FlexibleSpace();

                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();

                if (GUILayout.Button("Compile")) Compile();
                if (GUILayout.Button("Run")) Run();
                if (GUILayout.Button("Save")) Save();
                // ScriptCount goes down by one, Delete shifts the later Orders and removes the
                // file, and only then is the entry taken out of Main.Scripts.
                if (GUILayout.Button("Delete")) { ScriptCount--; Delete(); Main.Scripts.Remove(this); }
                AutoRun = GUILayout.Toggle(AutoRun, "Auto Run OnLoad");
                GUILayout.FlexibleSpace();

                GUILayout.EndHorizontal();
            }, 20);
        }

        /// <summary>
        /// Builds CompilerOptions from this entry and compiles Source. Any exception, whether from
        /// a lookup, a script cycle or the compiler itself, goes into ErrorMsg and clears
        /// CompiledSuccessful, while PatchMethod and PrevSource keep their previous values.
        /// </summary>
        public void Compile()
        {
            try
            {
                // This is set before the referenced scripts are compiled, so a script that refers
                // back to this one sees it in progress.
                Compiling = true;
                var option = new ScriptLib.CompilerOptions();
                // ScriptHelper and UnityObject are added for every script, whatever the resolver
                // lists hold.
                option.AddType(typeof(ScriptHelper), typeof(UnityObject));
                if (!string.IsNullOrWhiteSpace(Target))
                    PatchTarget = FindMethod(Target);
                if (Methods.Any())
                    option.AddMethod(Methods.Select(s => (MethodInfo)FindMethod(s)).ToArray());
                if (Scripts.Any())
                {
                    foreach (var s in Scripts)
                    {
                        // First throws when a listed script name is not loaded, and that fails the
                        // whole compile. A called script that was never compiled is compiled
                        // first, unless it is still compiling because it calls this one back.
                        var sc = Main.Scripts.First(scr => scr.Name == s);
                        if (sc.Script.StaticWrapper == null && sc.Compiling)
                            throw new InvalidOperationException($"\"{sc.Name}\" is still compiling and calls \"{Name}\".");
                        if (sc.Script.StaticWrapper == null) sc.Compile();
                        option.AddMethod((sc.Name, sc.Script.StaticWrapper));
                    }
                }
                if (Parameters.Any())
                    option.AddParameters(Parameters.Select(s => (FindType(s.Item1), s.Item2)));
                if (NativeInterops.Any())
                {
                    foreach (var interop in NativeInterops)
                    {
                        // An interop that does not resolve is only logged, and compiling continues
                        // without it; its argument list is shown as "(int, float)", or as "()"
                        // when there are none.
                        var (name, resolved) = interop.Resolve();
                        if (resolved != null)
                            option.AddDelegate((name, resolved));
                        else
                        {
                            string args = "";
                            if (interop.ParameterTypes.Any())
                                args = "(" + interop.ParameterTypes.Aggregate((cur, next) => cur + ", " + next) + ")";
                            else args = "()";
                            Main.Logger.Log("Can't Resolve NativeInterop:" + interop.Name + args);
                        }
                    }
                }
                if (Types.Any())
                    option.AddTypes(Types.Select(s => FindType(s)));

                // HasReturn also decides, in ScriptHelper.InvokeScript, whether Function is cast
                // to Func<object> or to Action.
                option.Name = Name;
                option.HasParameter = HasParam;
                option.HasReturn = HasReturn;

                Script.Compile(Source, option);
                PatchMethod = Script.StaticWrapper;
                CompiledSuccessful = true;
                PrevSource = Source;
                ErrorMsg = null;
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
                CompiledSuccessful = false;
                if(Main.Setting.DebugMode)
                Main.Logger.Log(e.ToString());
            }
            finally
            {
                // Clearing the flag in finally also covers a failed compile, so later compiles of
                // scripts that reference this one are not refused as still compiling.
                Compiling = false;
            }
        }

        /// <summary>
        /// Runs the last successful compile, even if Source has been edited since then. Errors
        /// thrown by the script go into ErrorMsg and are always logged.
        /// </summary>
        public void Run()
        {
            try
            {
                if (!CompiledSuccessful)
                {
                    ErrorMsg = "Running is Failed. Please Recompile Source.";
                    return;
                }
                Script.Run();
                ErrorMsg = null;
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
                Main.Logger.Log(e.ToString());
            }
        }

        public void Save()
        {
            // The file name comes from Name, so renaming "Script2" to "Init" deletes the old file
            // and writes Scripts/Init.script, a path relative to the working directory.
            if (!string.IsNullOrWhiteSpace(FileName))
                File.Delete(FileName);
            FileName = Path.Combine("Scripts", Name + ".script");
            Save(this);
        }

        public void Delete()
        {
            // For example, deleting Order 2 out of 1 to 4 turns 3 and 4 into 2 and 3.
            foreach (var item in Main.Scripts.Where(s => s.Order > Order))
                item.Order -= 1;

            if (!string.IsNullOrWhiteSpace(FileName))
                File.Delete(FileName);
        }
    }
}
