// Stand-in for the mXparser formula evaluator library: the elements a formula can name
// (arguments, user functions backed by a FunctionExtension or by a definition "f(a, b) = ...").
using System;
using System.Text.RegularExpressions;

namespace org.mariuszgromada.math.mxparser
{
    public class PrimitiveElement
    {
    }

    public interface FunctionExtension
    {
        int getParametersNumber();
        void setParameterValue(int parameterIndex, double parameterValue);
        string getParameterName(int parameterIndex);
        double calculate();
        FunctionExtension clone();
    }

    /// <summary>
    /// A named value given as "name=formula"; the formula is evaluated each time it is used.
    /// </summary>
    public class Argument : PrimitiveElement
    {
        internal string Name;
        Expression value;

        public Argument(string argumentDefinitionString, params PrimitiveElement[] elements)
        {
            int eq = argumentDefinitionString.IndexOf('=');
            if (eq < 0)
            {
                Name = argumentDefinitionString.Trim();
                value = new Expression("0");
            }
            else
            {
                Name = argumentDefinitionString.Substring(0, eq).Trim();
                value = new Expression(argumentDefinitionString.Substring(eq + 1), elements);
            }
        }

        internal double Value()
        {
            return value.calculate();
        }
    }

    /// <summary>
    /// A user function: either "f(a, b) = formula" or a name bound to a FunctionExtension.
    /// </summary>
    public class Function : PrimitiveElement
    {
        static readonly Regex Definition = new Regex(@"^\s*([A-Za-z_]\w*)\s*\(([^)]*)\)\s*=(.*)$", RegexOptions.Singleline);

        internal string Name;
        string body;
        string[] parameters = new string[0];
        double[] slots = new double[0];
        PrimitiveElement[] elements;
        FunctionExtension extension;
        Func<double> compiled;
        string error;
        bool compiling;

        public Function(string functionDefinitionString, params PrimitiveElement[] elements)
        {
            this.elements = elements ?? new PrimitiveElement[0];
            Match m = Definition.Match(functionDefinitionString ?? "");
            if (!m.Success)
            {
                Name = "";
                body = "";
                error = "Invalid function definition, expected f(a, b, ...) = formula";
                return;
            }
            Name = m.Groups[1].Value;
            body = m.Groups[3].Value.Trim();
            string list = m.Groups[2].Value.Trim();
            parameters = list.Length == 0 ? new string[0] : list.Split(',');
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = parameters[i].Trim();
                if (!Regex.IsMatch(parameters[i], @"^[A-Za-z_]\w*$"))
                    error = "Invalid parameter name '" + parameters[i] + "'";
            }
            slots = new double[parameters.Length];
        }

        public Function(string functionName, FunctionExtension functionExtension)
        {
            Name = functionName;
            extension = functionExtension;
        }

        public string getFunctionExpressionString()
        {
            return body ?? "";
        }

        internal int ParameterCount
        {
            get { return extension != null ? extension.getParametersNumber() : parameters.Length; }
        }

        /// <summary>
        /// Parses the definition's formula once; returns the error text or null.
        /// </summary>
        internal string Compile()
        {
            if (extension != null || compiled != null || error != null)
                return error;
            // A definition whose formula calls its own function ends up here during compilation
            // and fails, whereas mXparser accepts recursive user functions.
            if (compiling)
                return "Function '" + Name + "' calls itself";
            compiling = true;
            try
            {
                compiled = Parser.Compile(body, elements, parameters, slots);
            }
            catch (ParseException ex)
            {
                error = ex.Message;
            }
            compiling = false;
            return error;
        }

        internal double Call(double[] args)
        {
            if (extension != null)
            {
                for (int i = 0; i < args.Length; i++)
                    extension.setParameterValue(i, args[i]);
                return extension.calculate();
            }
            if (Compile() != null)
                return double.NaN;
            Array.Copy(args, slots, slots.Length);
            return compiled();
        }
    }
}
