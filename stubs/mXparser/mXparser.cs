// Stand-in for the mXparser formula evaluator library: the help text that lists what a formula
// may contain, optionally filtered by a keyword.
using System;
using System.Text;

namespace org.mariuszgromada.math.mxparser
{
    public sealed class mXparser
    {
        /// <summary>
        /// Unlike mXparser, whose help lists the library's full set of built-in operators,
        /// functions and constants, this stub holds a short fixed table. It also adds the vN, iN
        /// and tN rows for the program's own source variables, so help text and keyword searches
        /// give far fewer lines here.
        /// </summary>
        static readonly string[] Entries =
        {
            "+            a + b             addition",
            "-            a - b, -a         subtraction, unary minus",
            "*            a * b             multiplication",
            "/            a / b             division",
            "^            a ^ b             power",
            "#            a # b             modulo (remainder)",
            "( )          (a + b) * c       parentheses",
            "=            a = b             equal (also ==)",
            "<>           a <> b            not equal (also ~=, !=)",
            "<            a < b             less than",
            "<=           a <= b            less than or equal",
            ">            a > b             greater than",
            ">=           a >= b            greater than or equal",
            "&            a & b             logical and (also &&, and)",
            "|            a | b             logical or (also ||, or)",
            "~            ~a                logical not (also not)",
            "if           if(c, a, b)       a if c is true (not 0), otherwise b",
            "sin          sin(x)            sine (radians)",
            "cos          cos(x)            cosine (radians)",
            "tan          tan(x)            tangent (radians)",
            "cot          cot(x)            cotangent",
            "sec          sec(x)            secant",
            "csc          csc(x)            cosecant",
            "asin         asin(x)           inverse sine (also arcsin)",
            "acos         acos(x)           inverse cosine (also arccos)",
            "atan         atan(x)           inverse tangent (also arctan)",
            "atan2        atan2(y, x)       angle of the point (x, y)",
            "sinh         sinh(x)           hyperbolic sine",
            "cosh         cosh(x)           hyperbolic cosine",
            "tanh         tanh(x)           hyperbolic tangent",
            "rad          rad(x)            degrees to radians",
            "deg          deg(x)            radians to degrees",
            "abs          abs(x)            absolute value",
            "sgn          sgn(x)            sign: -1, 0 or 1",
            "sqrt         sqrt(x)           square root",
            "exp          exp(x)            e to the power x",
            "ln           ln(x)             natural logarithm",
            "log10        log10(x)          logarithm base 10",
            "log2         log2(x)           logarithm base 2",
            "log          log(b, x)         logarithm of x to base b",
            "pow          pow(a, b)         power",
            "mod          mod(a, b)         modulo (remainder)",
            "floor        floor(x)          round down",
            "ceil         ceil(x)           round up",
            "round        round(x, n)       round to n decimals (n may be left out)",
            "min          min(a, b, ...)    smallest value",
            "max          max(a, b, ...)    largest value",
            "pi           pi                3.14159...",
            "e            e                 2.71828...",
            "vN           v1, v1(i1-1)      value of source N at the current sample, vN(k) at sample k; v0 is this channel",
            "iN           i1                current sample index of source N",
            "tN           t1                time of the current sample of source N",
        };

        public static string getHelp()
        {
            return getHelp("");
        }

        public static string getHelp(string word)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Keyword      Syntax            Description");
            foreach (string entry in Entries)
            {
                if (string.IsNullOrEmpty(word) || entry.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                    sb.AppendLine(entry);
            }
            return sb.ToString();
        }
    }
}
