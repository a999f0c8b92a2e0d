// Stand-in for the csmatio MAT-file library: the base of all MATLAB arrays (name, dimensions, class).
using System.Collections.Generic;

namespace csmatio.types
{
    public class MLArray
    {
        // MATLAB array classes as stored in the array flags of a MAT file.
        internal const int mxCELL_CLASS = 1;
        internal const int mxSTRUCT_CLASS = 2;
        internal const int mxCHAR_CLASS = 4;
        internal const int mxDOUBLE_CLASS = 6;
        internal const int mxSINGLE_CLASS = 7;
        internal const int mxINT8_CLASS = 8;
        internal const int mxUINT8_CLASS = 9;
        internal const int mxINT16_CLASS = 10;
        internal const int mxUINT16_CLASS = 11;
        internal const int mxINT32_CLASS = 12;
        internal const int mxUINT32_CLASS = 13;
        internal const int mxINT64_CLASS = 14;
        internal const int mxUINT64_CLASS = 15;

        internal int[] Dims;
        internal int Type;

        // Also used by the reader for arrays of classes it does not take apart (cell, sparse, object).
        internal MLArray(string name, int[] dims, int type)
        {
            Name = name;
            Type = type;
            // Trailing singleton dimensions past the second are dropped, as MATLAB does.
            List<int> d = new List<int>(dims);
            while (d.Count < 2)
                d.Add(1);
            while (d.Count > 2 && d[d.Count - 1] == 1)
                d.RemoveAt(d.Count - 1);
            Dims = d.ToArray();
        }

        public string Name { get; internal set; }

        internal int M
        {
            get { return Dims[0]; }
        }

        /// <summary>
        /// Columns: the product of all dimensions after the first.
        /// </summary>
        public int N
        {
            get
            {
                int n = 1;
                for (int i = 1; i < Dims.Length; i++)
                    n *= Dims[i];
                return n;
            }
        }

        /// <summary>
        /// Number of elements (for a structure array: the number of structures).
        /// </summary>
        public int Size
        {
            get { return M * N; }
        }

        public bool IsDouble { get { return Type == mxDOUBLE_CLASS; } }
        public bool IsSingle { get { return Type == mxSINGLE_CLASS; } }
        public bool IsInt8 { get { return Type == mxINT8_CLASS; } }
        public bool IsUInt8 { get { return Type == mxUINT8_CLASS; } }
        public bool IsInt16 { get { return Type == mxINT16_CLASS; } }
        public bool IsUInt16 { get { return Type == mxUINT16_CLASS; } }
        public bool IsInt32 { get { return Type == mxINT32_CLASS; } }
        public bool IsUInt32 { get { return Type == mxUINT32_CLASS; } }
        public bool IsInt64 { get { return Type == mxINT64_CLASS; } }
        public bool IsUInt64 { get { return Type == mxUINT64_CLASS; } }

        public virtual string ContentToString()
        {
            return Name + " = \n";
        }
    }
}
