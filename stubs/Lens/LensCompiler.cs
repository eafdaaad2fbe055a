// Stand-in for the LENS compiler (not LENS): it compiles a small subset of Lens into a Func<object>
// through expression trees. One statement a line: "let NAME = EXPR" or "var NAME = EXPR" declares a
// local, any other line is an expression. An expression is a single term, or a call: the callee
// followed by its arguments separated by spaces ("()" for no argument). Terms: integer and decimal
// literals (a leading minus allowed), "string" literals, true, false, null, names of locals,
// registered properties and registered functions, Type::Member for a registered type's public
// static method, field or property, and a parenthesized expression. The last line's value is the
// result. An unknown name or a call with the wrong number of arguments is a LensCompilerException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Lens
{
    public class LensCompilerException : Exception
    {
        public LensCompilerException(string message) : base(message) { }
    }

    public class LensCompiler
    {
        /// <summary>A callable: its parameters and how a call to it is built from the arguments.</summary>
        class Overload
        {
            public ParameterInfo[] Parameters;
            public Func<Expression[], Expression> Call;
        }

        class Function : List<Overload>
        {
            public string Name;
        }

        readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        readonly Dictionary<string, Function> functions = new Dictionary<string, Function>();
        readonly Dictionary<string, Expression> properties = new Dictionary<string, Expression>();
        readonly Dictionary<string, ParameterExpression> locals = new Dictionary<string, ParameterExpression>();
        readonly List<ParameterExpression> variables = new List<ParameterExpression>();
        static readonly Regex token = new Regex(@"""[^""]*""|-?\d+(\.\d+)?|[A-Za-z_]\w*(::[A-Za-z_]\w*)?|\S");
        List<string> tokens;
        int position;

        public void RegisterType(string name, Type type) => types[name] = type;

        public void RegisterFunction(string name, MethodInfo method) =>
            Add(name, new Overload { Parameters = method.GetParameters(), Call = args => Expression.Call(method, args) });

        public void RegisterFunction(string name, Delegate function) =>
            Add(name, new Overload { Parameters = function.GetType().GetMethod("Invoke").GetParameters(),
                Call = args => Expression.Invoke(Expression.Constant(function), args) });

        /// <summary>A name whose value the getter, a delegate without parameters, gives each time it is read.</summary>
        public void RegisterProperty(string name, Delegate getter) => properties[name] = Expression.Invoke(Expression.Constant(getter));

        void Add(string name, Overload overload)
        {
            if (!functions.TryGetValue(name, out var list)) functions[name] = list = new Function { Name = name };
            list.Add(overload);
        }

        public Func<object> Compile(string source)
        {
            var body = new List<Expression>();
            foreach (var line in source.Split('\n').Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                tokens = token.Matches(line).Cast<Match>().Select(m => m.Value).ToList();
                position = 0;
                if ((tokens[0] == "let" || tokens[0] == "var") && tokens.Count > 3 && tokens[2] == "=")
                {
                    position = 3;
                    var value = Apply();
                    var local = locals[tokens[1]] = Expression.Variable(value.Type, tokens[1]);
                    variables.Add(local);
                    body.Add(Expression.Assign(local, value));
                }
                else body.Add(Apply());
                if (position < tokens.Count) throw new LensCompilerException($"Unexpected '{tokens[position]}' in \"{line.Trim()}\"");
            }
            if (body.Count == 0 || body.Last().Type == typeof(void)) body.Add(Expression.Constant(null));
            body[body.Count - 1] = Expression.Convert(body.Last(), typeof(object));
            return Expression.Lambda<Func<object>>(Expression.Block(variables, body)).Compile();
        }

        /// <summary>Parses terms up to ")" or the line's end: one value, or a callee and its arguments.</summary>
        Expression Apply()
        {
            var terms = new List<object>();
            while (position < tokens.Count && tokens[position] != ")")
                terms.Add(Term());
            if (terms.Count == 0) throw new LensCompilerException("Expression expected");
            if (terms[0] is Expression value)
            {
                if (terms.Count > 1) throw new LensCompilerException($"'{value}' is not a function");
                return value;
            }
            return Call((Function)terms[0], terms.Skip(1).Where(t => t != null).Select(Argument).ToArray());
        }

        /// <summary>An Expression, the overloads of a callee, or null for "()".</summary>
        object Term()
        {
            var text = tokens[position++];
            if (text == "(")
            {
                if (position < tokens.Count && tokens[position] == ")") { position++; return null; }
                var inner = Apply();
                if (position == tokens.Count) throw new LensCompilerException("')' expected");
                position++;
                return inner;
            }
            if (text.StartsWith("\"")) return Expression.Constant(text.Trim('"'));
            if (char.IsDigit(text[0]) || text[0] == '-' && text.Length > 1)
                return text.Contains('.') ? Expression.Constant(double.Parse(text, CultureInfo.InvariantCulture)) : (Expression)Expression.Constant(int.Parse(text));
            if (text == "true" || text == "false") return Expression.Constant(text == "true");
            if (text == "null") return Expression.Constant(null);
            if (locals.TryGetValue(text, out var local)) return local;
            if (properties.TryGetValue(text, out var property)) return property;
            if (functions.TryGetValue(text, out var overloads)) return overloads;
            var parts = text.Split(new[] { "::" }, StringSplitOptions.None);
            if (parts.Length == 2 && types.TryGetValue(parts[0], out var type))
            {
                var flags = BindingFlags.Public | BindingFlags.Static;
                if (type.GetField(parts[1], flags) is FieldInfo field) return Expression.Field(null, field);
                if (type.GetProperty(parts[1], flags) is PropertyInfo prop) return Expression.Property(null, prop);
                var methods = type.GetMethods(flags).Where(m => m.Name == parts[1] && !m.IsGenericMethodDefinition).ToList();
                if (methods.Count > 0)
                {
                    var function = new Function { Name = text };
                    function.AddRange(methods.Select(m => new Overload { Parameters = m.GetParameters(), Call = args => Expression.Call(m, args) }));
                    return function;
                }
            }
            throw new LensCompilerException($"Unknown name '{text}'");
        }

        /// <summary>A callee given as an argument is called without arguments.</summary>
        Expression Argument(object term) => term as Expression ?? Call((Function)term, new Expression[0]);

        static Expression Call(Function function, Expression[] args)
        {
            var fitting = function.Where(o => o.Parameters.Length == args.Length).ToList();
            if (fitting.Count == 0)
                throw new LensCompilerException($"'{function.Name}' takes {string.Join(" or ", function.Select(o => o.Parameters.Length))} argument(s), not {args.Length}");
            var chosen = fitting.FirstOrDefault(o => o.Parameters.Zip(args, (p, a) => p.ParameterType.IsAssignableFrom(a.Type)).All(x => x)) ?? fitting[0];
            return chosen.Call(chosen.Parameters.Zip(args, (p, a) => a.Type == p.ParameterType ? a : Expression.Convert(a, p.ParameterType)).ToArray());
        }
    }
}
