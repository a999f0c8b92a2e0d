// Stand-in for the mXparser formula evaluator library: an expression is parsed once and can then
// be calculated many times; anything that cannot be computed gives NaN.
using System;

namespace org.mariuszgromada.math.mxparser
{
    public class Expression
    {
        string expressionString;
        PrimitiveElement[] elements;
        Func<double> compiled;
        string error;
        bool parsed;

        public Expression(string expressionString, params PrimitiveElement[] elements)
        {
            this.expressionString = expressionString ?? "";
            this.elements = elements ?? new PrimitiveElement[0];
        }

        void Parse()
        {
            if (parsed)
                return;
            parsed = true;
            try
            {
                compiled = Parser.Compile(expressionString, elements, new string[0], new double[0]);
            }
            catch (ParseException ex)
            {
                error = ex.Message;
            }
        }

        public bool checkSyntax()
        {
            Parse();
            return error == null;
        }

        public string getErrorMessage()
        {
            Parse();
            return error == null ? "No errors." : error;
        }

        public double calculate()
        {
            Parse();
            if (compiled == null)
                return double.NaN;
            try
            {
                return compiled();
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }
    }
}
