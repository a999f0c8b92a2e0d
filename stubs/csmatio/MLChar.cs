// Stand-in for the csmatio MAT-file library: MATLAB char arrays.
using System.Text;

namespace csmatio.types
{
    public class MLChar : MLArray
    {
        // Characters in MATLAB's order, column after column.
        internal char[] Chars;

        /// <summary>
        /// A 1 x length char array.
        /// </summary>
        public MLChar(string name, string value)
            : base(name, new int[] { 1, (value ?? "").Length }, mxCHAR_CLASS)
        {
            Chars = (value ?? "").ToCharArray();
        }

        internal MLChar(string name, int[] dims, char[] chars)
            : base(name, dims, mxCHAR_CLASS)
        {
            Chars = chars;
        }

        public char GetChar(int m, int n)
        {
            return Chars[m + n * M];
        }

        public string GetString(int m)
        {
            StringBuilder sb = new StringBuilder();
            for (int n = 0; n < N; n++)
                sb.Append(GetChar(m, n));
            return sb.ToString();
        }

        /// <summary>
        /// The raw characters, column after column.
        /// </summary>
        public char[] ExportChar()
        {
            return Chars;
        }

        public override string ContentToString()
        {
            StringBuilder sb = new StringBuilder(Name + " = \n");
            for (int m = 0; m < M; m++)
                sb.Append("\t'" + GetString(m) + "'\n");
            return sb.ToString();
        }
    }
}
