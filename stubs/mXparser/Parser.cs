// Stand-in for the mXparser formula evaluator library: recursive-descent parser that turns a
// formula into a tree of delegates, so evaluating it again does not parse again.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace org.mariuszgromada.math.mxparser
{
    internal class ParseException : Exception
    {
        public ParseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Grammar, lowest precedence first:
    ///   or:      and { ("|" | "||" | "or") and }
    ///   and:     compare { ("&amp;" | "&amp;&amp;" | "and") compare }
    ///   compare: sum { ("=" | "==" | "&lt;&gt;" | "~=" | "!=" | "&lt;" | "&lt;=" | "&gt;" | "&gt;=") sum }
    ///   sum:     product { ("+" | "-") product }
    ///   product: unary { ("*" | "/" | "#") unary }
    ///   unary:   ("-" | "+" | "~" | "not") unary | power
    ///   power:   primary [ "^" unary ]
    ///   primary: number | name | name "(" [ or { "," or } ] ")" | "(" or ")"
    /// </summary>
    internal class Parser
    {
        /// <summary>
        /// Only the names in these two tables, plus if, min, max, pi and e, are known here;
        /// mXparser knows many more built-in functions, constants and operators, so a formula it
        /// accepts can fail in this stub with an unknown-name error.
        /// </summary>
        static readonly Dictionary<string, Func<double, double>> Unary = new Dictionary<string, Func<double, double>>
        {
            { "sin", Math.Sin }, { "cos", Math.Cos }, { "tan", Math.Tan },
            { "cot", x => 1 / Math.Tan(x) }, { "sec", x => 1 / Math.Cos(x) }, { "csc", x => 1 / Math.Sin(x) },
            { "asin", Math.Asin }, { "acos", Math.Acos }, { "atan", Math.Atan },
            { "arcsin", Math.Asin }, { "arccos", Math.Acos }, { "arctan", Math.Atan },
            { "sinh", Math.Sinh }, { "cosh", Math.Cosh }, { "tanh", Math.Tanh },
            { "abs", Math.Abs }, { "sqrt", Math.Sqrt }, { "exp", Math.Exp },
            { "ln", Math.Log }, { "log10", Math.Log10 }, { "log2", Math.Log2 },
            { "floor", Math.Floor }, { "ceil", Math.Ceiling },
            { "round", x => Math.Round(x, MidpointRounding.AwayFromZero) },
            { "sgn", x => double.IsNaN(x) ? double.NaN : Math.Sign(x) },
            { "rad", x => x * Math.PI / 180 }, { "deg", x => x * 180 / Math.PI },
        };

        static readonly Dictionary<string, Func<double, double, double>> Binary = new Dictionary<string, Func<double, double, double>>
        {
            { "log", (b, x) => Math.Log(x) / Math.Log(b) },
            { "mod", (a, b) => a % b },
            { "pow", Math.Pow },
            { "atan2", Math.Atan2 },
            { "round", (x, n) => n >= 0 && n <= 15 ? Math.Round(x, (int)n, MidpointRounding.AwayFromZero) : double.NaN },
        };

        string text;
        int pos;
        PrimitiveElement[] elements;
        string[] parameters;
        double[] slots;

        public static Func<double> Compile(string text, PrimitiveElement[] elements, string[] parameters, double[] slots)
        {
            Parser p = new Parser();
            p.text = text;
            p.elements = elements;
            p.parameters = parameters;
            p.slots = slots;
            p.SkipSpace();
            if (p.pos >= text.Length)
                throw new ParseException("Empty expression");
            Func<double> result = p.ParseOr();
            if (p.pos < text.Length)
                throw p.Error("Unexpected '" + text[p.pos] + "'");
            return result;
        }

        ParseException Error(string message)
        {
            return new ParseException("Position " + (pos + 1) + ": " + message);
        }

        void SkipSpace()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }

        /// <summary>
        /// Consumes the operator if it comes next; word operators must not run into a longer name.
        /// </summary>
        bool Take(string op)
        {
            if (string.CompareOrdinal(text, pos, op, 0, op.Length) != 0)
                return false;
            if (char.IsLetter(op[0]) && pos + op.Length < text.Length && IsNameChar(text[pos + op.Length]))
                return false;
            pos += op.Length;
            SkipSpace();
            return true;
        }

        static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        static bool True(double x)
        {
            return x != 0;
        }

        Func<double> ParseOr()
        {
            Func<double> left = ParseAnd();
            while (Take("||") || Take("|") || Take("or"))
            {
                Func<double> a = left, b = ParseAnd();
                left = () =>
                {
                    double x = a();
                    if (double.IsNaN(x)) return double.NaN;
                    if (True(x)) return 1;
                    double y = b();
                    return double.IsNaN(y) ? double.NaN : True(y) ? 1 : 0;
                };
            }
            return left;
        }

        Func<double> ParseAnd()
        {
            Func<double> left = ParseCompare();
            while (Take("&&") || Take("&") || Take("and"))
            {
                Func<double> a = left, b = ParseCompare();
                left = () =>
                {
                    double x = a();
                    if (double.IsNaN(x)) return double.NaN;
                    if (!True(x)) return 0;
                    double y = b();
                    return double.IsNaN(y) ? double.NaN : True(y) ? 1 : 0;
                };
            }
            return left;
        }

        Func<double> ParseCompare()
        {
            Func<double> left = ParseSum();
            while (true)
            {
                Func<double> a = left, b;
                if (Take("==") || Take("="))
                {
                    b = ParseSum();
                    left = () => a() == b() ? 1 : 0;
                }
                else if (Take("<>") || Take("~=") || Take("!="))
                {
                    b = ParseSum();
                    left = () => a() != b() ? 1 : 0;
                }
                else if (Take("<="))
                {
                    b = ParseSum();
                    left = () => a() <= b() ? 1 : 0;
                }
                else if (Take(">="))
                {
                    b = ParseSum();
                    left = () => a() >= b() ? 1 : 0;
                }
                else if (Take("<"))
                {
                    b = ParseSum();
                    left = () => a() < b() ? 1 : 0;
                }
                else if (Take(">"))
                {
                    b = ParseSum();
                    left = () => a() > b() ? 1 : 0;
                }
                else
                {
                    return left;
                }
            }
        }

        Func<double> ParseSum()
        {
            Func<double> left = ParseProduct();
            while (true)
            {
                Func<double> a = left, b;
                if (Take("+"))
                {
                    b = ParseProduct();
                    left = () => a() + b();
                }
                else if (Take("-"))
                {
                    b = ParseProduct();
                    left = () => a() - b();
                }
                else
                {
                    return left;
                }
            }
        }

        Func<double> ParseProduct()
        {
            Func<double> left = ParseUnary();
            while (true)
            {
                Func<double> a = left, b;
                if (Take("*"))
                {
                    b = ParseUnary();
                    left = () => a() * b();
                }
                else if (Take("/"))
                {
                    b = ParseUnary();
                    left = () => a() / b();
                }
                else if (Take("#"))
                {
                    b = ParseUnary();
                    left = () => a() % b();
                }
                else
                {
                    return left;
                }
            }
        }

        Func<double> ParseUnary()
        {
            if (Take("-"))
            {
                Func<double> a = ParseUnary();
                return () => -a();
            }
            if (Take("+"))
                return ParseUnary();
            if ((pos + 1 >= text.Length || text[pos + 1] != '=') && Take("~") || Take("not"))
            {
                Func<double> a = ParseUnary();
                return () => Not(a());
            }
            return ParsePower();
        }

        static double Not(double x)
        {
            return double.IsNaN(x) ? double.NaN : True(x) ? 0 : 1;
        }

        Func<double> ParsePower()
        {
            Func<double> a = ParsePrimary();
            if (Take("^"))
            {
                Func<double> b = ParseUnary();
                return () => Math.Pow(a(), b());
            }
            return a;
        }

        Func<double> ParsePrimary()
        {
            if (pos >= text.Length)
                throw Error("Unexpected end of expression");
            char c = text[pos];
            if (Take("("))
            {
                Func<double> inner = ParseOr();
                if (!Take(")"))
                    throw Error("')' expected");
                return inner;
            }
            if (char.IsDigit(c) || c == '.')
                return ParseNumber();
            if (char.IsLetter(c) || c == '_')
            {
                int start = pos;
                while (pos < text.Length && IsNameChar(text[pos]))
                    pos++;
                string name = text.Substring(start, pos - start);
                SkipSpace();
                if (Take("("))
                    return ParseCall(name, start);
                return ParseName(name, start);
            }
            throw Error("Unexpected '" + c + "'");
        }

        Func<double> ParseNumber()
        {
            int start = pos;
            while (pos < text.Length && char.IsDigit(text[pos]))
                pos++;
            if (pos < text.Length && text[pos] == '.')
            {
                pos++;
                while (pos < text.Length && char.IsDigit(text[pos]))
                    pos++;
            }
            if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
            {
                int e = pos + 1;
                if (e < text.Length && (text[e] == '+' || text[e] == '-'))
                    e++;
                if (e < text.Length && char.IsDigit(text[e]))
                {
                    pos = e;
                    while (pos < text.Length && char.IsDigit(text[pos]))
                        pos++;
                }
            }
            double value;
            if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                pos = start;
                throw Error("Invalid number");
            }
            SkipSpace();
            return () => value;
        }

        Func<double> ParseName(string name, int start)
        {
            int index = Array.IndexOf(parameters, name);
            if (index >= 0)
            {
                double[] s = slots;
                return () => s[index];
            }
            foreach (PrimitiveElement element in elements)
            {
                Argument argument = element as Argument;
                if (argument != null && argument.Name == name)
                    return argument.Value;
            }
            if (name == "pi")
                return () => Math.PI;
            if (name == "e")
                return () => Math.E;
            pos = start;
            throw Error("Unknown name '" + name + "'");
        }

        Func<double> ParseCall(string name, int start)
        {
            List<Func<double>> list = new List<Func<double>>();
            if (!Take(")"))
            {
                do
                {
                    list.Add(ParseOr());
                }
                while (Take(","));
                if (!Take(")"))
                    throw Error("')' or ',' expected");
            }
            Func<double>[] args = list.ToArray();

            foreach (PrimitiveElement element in elements)
            {
                Function function = element as Function;
                if (function == null || function.Name != name)
                    continue;
                if (function.ParameterCount != args.Length)
                    throw CallError(start, name + " expects " + function.ParameterCount + " argument(s)");
                string error = function.Compile();
                if (error != null)
                    throw CallError(start, "in function " + name + ": " + error);
                if (args.Length == 1)
                {
                    Func<double> a = args[0];
                    double[] one = new double[1];
                    return () =>
                    {
                        one[0] = a();
                        return function.Call(one);
                    };
                }
                return () =>
                {
                    double[] values = new double[args.Length];
                    for (int i = 0; i < args.Length; i++)
                        values[i] = args[i]();
                    return function.Call(values);
                };
            }

            Func<double, double> unary;
            Func<double, double, double> binary;
            if (args.Length == 1 && Unary.TryGetValue(name, out unary))
            {
                Func<double> a = args[0];
                return () => unary(a());
            }
            if (args.Length == 2 && Binary.TryGetValue(name, out binary))
            {
                Func<double> a = args[0], b = args[1];
                return () => binary(a(), b());
            }
            if (name == "if" && args.Length == 3)
            {
                Func<double> c = args[0], a = args[1], b = args[2];
                return () =>
                {
                    double x = c();
                    return double.IsNaN(x) ? double.NaN : True(x) ? a() : b();
                };
            }
            if ((name == "min" || name == "max") && args.Length >= 1)
            {
                bool max = name == "max";
                return () =>
                {
                    double result = args[0]();
                    for (int i = 1; i < args.Length; i++)
                        result = max ? Math.Max(result, args[i]()) : Math.Min(result, args[i]());
                    return result;
                };
            }
            if (Unary.ContainsKey(name) || Binary.ContainsKey(name) || name == "if" || name == "min" || name == "max")
                throw CallError(start, "Wrong number of arguments for " + name);
            throw CallError(start, "Unknown function '" + name + "'");
        }

        ParseException CallError(int start, string message)
        {
            pos = start;
            return Error(message);
        }
    }
}
