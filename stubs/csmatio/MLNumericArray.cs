// Stand-in for the csmatio MAT-file library: numeric arrays, one class per MATLAB numeric class.
using System;
using System.Globalization;
using System.Text;

namespace csmatio.types
{
    public class MLNumericArray<T> : MLArray where T : unmanaged, IFormattable
    {
        // Values in MATLAB's order, column after column.
        internal T[] Values;

        internal MLNumericArray(string name, int[] dims, int type, T[] values)
            : base(name, dims, type)
        {
            Values = values;
        }

        internal static int[] ColumnDims(int length, int m)
        {
            return new int[] { m, m == 0 ? 0 : length / m };
        }

        /// <summary>
        /// The values indexed [row][col].
        /// </summary>
        public T[][] GetArray()
        {
            int m = M;
            int n = N;
            T[][] result = new T[m][];
            for (int r = 0; r < m; r++)
            {
                result[r] = new T[n];
                for (int c = 0; c < n; c++)
                    result[r][c] = Values[r + c * m];
            }
            return result;
        }

        public override string ContentToString()
        {
            StringBuilder sb = new StringBuilder(Name + " = \n");
            int m = M;
            int n = N;
            for (int r = 0; r < m; r++)
            {
                sb.Append('\t');
                for (int c = 0; c < n; c++)
                {
                    if (c > 0)
                        sb.Append(' ');
                    sb.Append(Values[r + c * m].ToString(null, CultureInfo.InvariantCulture));
                }
                sb.Append('\n');
            }
            return sb.ToString();
        }
    }

    public class MLDouble : MLNumericArray<double>
    {
        /// <summary>
        /// m rows, filled column after column from vals (m = vals.Length gives a column vector).
        /// The values are copied, so the caller may go on changing its array.
        /// </summary>
        public MLDouble(string name, double[] vals, int m)
            : base(name, ColumnDims(vals.Length, m), mxDOUBLE_CLASS, (double[])vals.Clone())
        {
        }

        internal MLDouble(string name, int[] dims, double[] values)
            : base(name, dims, mxDOUBLE_CLASS, values)
        {
        }
    }

    public class MLSingle : MLNumericArray<float>
    {
        public MLSingle(string name, float[] vals, int m)
            : base(name, ColumnDims(vals.Length, m), mxSINGLE_CLASS, (float[])vals.Clone())
        {
        }

        internal MLSingle(string name, int[] dims, float[] values)
            : base(name, dims, mxSINGLE_CLASS, values)
        {
        }
    }

    public class MLInt8 : MLNumericArray<sbyte>
    {
        internal MLInt8(string name, int[] dims, sbyte[] values)
            : base(name, dims, mxINT8_CLASS, values)
        {
        }
    }

    public class MLUInt8 : MLNumericArray<byte>
    {
        internal MLUInt8(string name, int[] dims, byte[] values)
            : base(name, dims, mxUINT8_CLASS, values)
        {
        }
    }

    public class MLInt16 : MLNumericArray<short>
    {
        internal MLInt16(string name, int[] dims, short[] values)
            : base(name, dims, mxINT16_CLASS, values)
        {
        }
    }

    public class MLUInt16 : MLNumericArray<ushort>
    {
        internal MLUInt16(string name, int[] dims, ushort[] values)
            : base(name, dims, mxUINT16_CLASS, values)
        {
        }
    }

    public class MLInt32 : MLNumericArray<int>
    {
        internal MLInt32(string name, int[] dims, int[] values)
            : base(name, dims, mxINT32_CLASS, values)
        {
        }
    }

    public class MLUInt32 : MLNumericArray<uint>
    {
        internal MLUInt32(string name, int[] dims, uint[] values)
            : base(name, dims, mxUINT32_CLASS, values)
        {
        }
    }

    public class MLInt64 : MLNumericArray<long>
    {
        internal MLInt64(string name, int[] dims, long[] values)
            : base(name, dims, mxINT64_CLASS, values)
        {
        }
    }

    public class MLUInt64 : MLNumericArray<ulong>
    {
        internal MLUInt64(string name, int[] dims, ulong[] values)
            : base(name, dims, mxUINT64_CLASS, values)
        {
        }
    }
}
