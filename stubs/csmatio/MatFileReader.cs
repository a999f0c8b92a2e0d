// Stand-in for the csmatio MAT-file library: reads MATLAB level-5 MAT files (versions below 7.3),
// including zlib-compressed variables.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using csmatio.types;

namespace csmatio.io
{
    public class MatFileReader
    {
        // MAT file data types.
        internal const int miINT8 = 1;
        internal const int miUINT8 = 2;
        internal const int miINT16 = 3;
        internal const int miUINT16 = 4;
        internal const int miINT32 = 5;
        internal const int miUINT32 = 6;
        internal const int miSINGLE = 7;
        internal const int miDOUBLE = 9;
        internal const int miINT64 = 12;
        internal const int miUINT64 = 13;
        internal const int miMATRIX = 14;
        internal const int miCOMPRESSED = 15;
        internal const int miUTF8 = 16;
        internal const int miUTF16 = 17;
        internal const int miUTF32 = 18;

        /// <summary>
        /// Variables by name.
        /// </summary>
        public Dictionary<string, MLArray> Content { get; } = new Dictionary<string, MLArray>();

        /// <summary>
        /// Variables in file order.
        /// </summary>
        public List<MLArray> Data { get; } = new List<MLArray>();

        public MatFileReader(string fileName)
        {
            byte[] file = File.ReadAllBytes(fileName);
            if (file.Length < 128 || file[126] != 'I' || file[127] != 'M')
                throw new IOException("Not a little-endian MAT level-5 file: " + fileName);

            int pos = 128;
            while (pos + 8 <= file.Length)
            {
                int type, nbytes, start;
                ReadTag(file, ref pos, out type, out nbytes, out start);
                MLArray array = null;
                if (type == miCOMPRESSED)
                {
                    byte[] inner = Inflate(file, start, nbytes);
                    int innerPos = 0;
                    int innerType, innerBytes, innerStart;
                    ReadTag(inner, ref innerPos, out innerType, out innerBytes, out innerStart);
                    if (innerType == miMATRIX)
                        array = ReadMatrix(inner, innerStart, innerBytes);
                }
                else if (type == miMATRIX)
                {
                    array = ReadMatrix(file, start, nbytes);
                }
                if (array != null)
                {
                    Data.Add(array);
                    Content[array.Name] = array;
                }
            }
        }

        /// <summary>
        /// Reads the tag at pos (normal or small element format) and moves pos past the element.
        /// Compressed elements are not padded to 8 bytes, all others are.
        /// </summary>
        private static void ReadTag(byte[] buf, ref int pos, out int type, out int nbytes, out int start)
        {
            uint first = BitConverter.ToUInt32(buf, pos);
            if ((first >> 16) != 0)
            {
                type = (int)(first & 0xFFFF);
                nbytes = (int)(first >> 16);
                start = pos + 4;
                pos += 8;
            }
            else
            {
                type = (int)first;
                nbytes = (int)BitConverter.ToUInt32(buf, pos + 4);
                start = pos + 8;
                pos = start + (type == miCOMPRESSED ? nbytes : (nbytes + 7) / 8 * 8);
            }
        }

        private static byte[] Inflate(byte[] buf, int start, int nbytes)
        {
            using (MemoryStream input = new MemoryStream(buf, start, nbytes))
            using (ZLibStream zlib = new ZLibStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zlib.CopyTo(output);
                return output.ToArray();
            }
        }

        private static MLArray ReadMatrix(byte[] buf, int start, int nbytes)
        {
            if (nbytes == 0)
                return new MLDouble("", new int[] { 0, 0 }, new double[0]);

            int pos = start;
            int type, n, s;
            ReadTag(buf, ref pos, out type, out n, out s);
            // Only the class byte of the array flags is read, so the complex flag is ignored and a
            // complex array comes back with its real part alone, whereas csmatio also reads the
            // imaginary part.
            int cls = buf[s];

            ReadTag(buf, ref pos, out type, out n, out s);
            int[] dims = new int[n / 4];
            for (int i = 0; i < dims.Length; i++)
                dims[i] = BitConverter.ToInt32(buf, s + 4 * i);

            ReadTag(buf, ref pos, out type, out n, out s);
            string name = Encoding.ASCII.GetString(buf, s, n);

            switch (cls)
            {
                case MLArray.mxCHAR_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLChar(name, dims, ReadChars(buf, s, n, type));
                case MLArray.mxSTRUCT_CLASS:
                    return ReadStructure(buf, pos, name, dims);
                case MLArray.mxDOUBLE_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLDouble(name, dims, ReadValues(buf, s, n, type, miDOUBLE, x => x));
                case MLArray.mxSINGLE_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLSingle(name, dims, ReadValues(buf, s, n, type, miSINGLE, x => (float)x));
                case MLArray.mxINT8_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLInt8(name, dims, ReadValues(buf, s, n, type, miINT8, x => (sbyte)x));
                case MLArray.mxUINT8_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLUInt8(name, dims, ReadValues(buf, s, n, type, miUINT8, x => (byte)x));
                case MLArray.mxINT16_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLInt16(name, dims, ReadValues(buf, s, n, type, miINT16, x => (short)x));
                case MLArray.mxUINT16_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLUInt16(name, dims, ReadValues(buf, s, n, type, miUINT16, x => (ushort)x));
                case MLArray.mxINT32_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLInt32(name, dims, ReadValues(buf, s, n, type, miINT32, x => (int)x));
                case MLArray.mxUINT32_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLUInt32(name, dims, ReadValues(buf, s, n, type, miUINT32, x => (uint)x));
                case MLArray.mxINT64_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLInt64(name, dims, ReadValues(buf, s, n, type, miINT64, x => (long)x));
                case MLArray.mxUINT64_CLASS:
                    ReadTag(buf, ref pos, out type, out n, out s);
                    return new MLUInt64(name, dims, ReadValues(buf, s, n, type, miUINT64, x => (ulong)x));
                // Unlike this stub, csmatio reads cell and sparse arrays into their own types
                // (MLCell, MLSparse) with their contents.
                default:
                    // Cell, sparse, object and function arrays are kept by name and size only.
                    return new MLArray(name, dims, cls);
            }
        }

        private static MLStructure ReadStructure(byte[] buf, int pos, string name, int[] dims)
        {
            int type, n, s;
            ReadTag(buf, ref pos, out type, out n, out s);
            int nameLength = BitConverter.ToInt32(buf, s);

            ReadTag(buf, ref pos, out type, out n, out s);
            List<string> fieldNames = new List<string>();
            for (int i = 0; nameLength > 0 && i < n / nameLength; i++)
            {
                int end = s + i * nameLength;
                while (end < s + (i + 1) * nameLength && buf[end] != 0)
                    end++;
                fieldNames.Add(Encoding.ASCII.GetString(buf, s + i * nameLength, end - s - i * nameLength));
            }

            MLStructure structure = new MLStructure(name, dims);
            structure.FieldNames.AddRange(fieldNames);
            for (int e = 0; e < structure.Size; e++)
            {
                foreach (string field in fieldNames)
                {
                    ReadTag(buf, ref pos, out type, out n, out s);
                    MLArray value = ReadMatrix(buf, s, n);
                    value.Name = field;
                    structure[field, e] = value;
                }
            }
            return structure;
        }

        private static char[] ReadChars(byte[] buf, int s, int n, int type)
        {
            switch (type)
            {
                case miUTF8:
                    return Encoding.UTF8.GetChars(buf, s, n);
                case miUINT16:
                case miUTF16:
                    return Encoding.Unicode.GetChars(buf, s, n);
                case miUTF32:
                    return Encoding.UTF32.GetChars(buf, s, n);
                default:
                    return Encoding.Latin1.GetChars(buf, s, n);
            }
        }

        /// <summary>
        /// Reads the values of a numeric element. MATLAB may store a class in a smaller data type
        /// (a double array as miUINT8, for example); those values go through double.
        /// </summary>
        private static T[] ReadValues<T>(byte[] buf, int s, int n, int type, int nativeType, Func<double, T> convert) where T : unmanaged
        {
            ReadOnlySpan<byte> bytes = new ReadOnlySpan<byte>(buf, s, n);
            if (type == nativeType)
                return MemoryMarshal.Cast<byte, T>(bytes).ToArray();

            double[] values;
            switch (type)
            {
                case miINT8: values = Array.ConvertAll(MemoryMarshal.Cast<byte, sbyte>(bytes).ToArray(), x => (double)x); break;
                case miUINT8: values = Array.ConvertAll(bytes.ToArray(), x => (double)x); break;
                case miINT16: values = Array.ConvertAll(MemoryMarshal.Cast<byte, short>(bytes).ToArray(), x => (double)x); break;
                case miUINT16: values = Array.ConvertAll(MemoryMarshal.Cast<byte, ushort>(bytes).ToArray(), x => (double)x); break;
                case miINT32: values = Array.ConvertAll(MemoryMarshal.Cast<byte, int>(bytes).ToArray(), x => (double)x); break;
                case miUINT32: values = Array.ConvertAll(MemoryMarshal.Cast<byte, uint>(bytes).ToArray(), x => (double)x); break;
                case miSINGLE: values = Array.ConvertAll(MemoryMarshal.Cast<byte, float>(bytes).ToArray(), x => (double)x); break;
                case miDOUBLE: values = MemoryMarshal.Cast<byte, double>(bytes).ToArray(); break;
                case miINT64: values = Array.ConvertAll(MemoryMarshal.Cast<byte, long>(bytes).ToArray(), x => (double)x); break;
                case miUINT64: values = Array.ConvertAll(MemoryMarshal.Cast<byte, ulong>(bytes).ToArray(), x => (double)x); break;
                default: throw new IOException("Unknown MAT data type " + type);
            }
            return Array.ConvertAll(values, x => convert(x));
        }
    }
}
