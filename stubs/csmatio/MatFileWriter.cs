// Stand-in for the csmatio MAT-file library: writes MATLAB level-5 MAT files (double, single,
// char and structure arrays), optionally zlib-compressed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using csmatio.types;

namespace csmatio.io
{
    public class MatFileWriter
    {
        /// <summary>
        /// Writes all arrays to fileName at once.
        /// </summary>
        public MatFileWriter(string fileName, List<MLArray> data, bool compress)
        {
            using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (BinaryWriter writer = new BinaryWriter(file))
            {
                string text = "MATLAB 5.0 MAT-file, Platform: " + Environment.OSVersion.Platform
                    + ", Created on: " + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
                writer.Write(Encoding.ASCII.GetBytes(text.PadRight(116).Substring(0, 116)));
                writer.Write(new byte[8]);
                writer.Write((short)0x0100);
                writer.Write(Encoding.ASCII.GetBytes("IM"));

                foreach (MLArray array in data)
                {
                    byte[] element = MatrixElement(array, array.Name);
                    if (compress)
                    {
                        MemoryStream packed = new MemoryStream();
                        using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
                            zlib.Write(element, 0, element.Length);
                        writer.Write(MatFileReader.miCOMPRESSED);
                        writer.Write((int)packed.Length);
                        writer.Write(packed.ToArray());
                    }
                    else
                    {
                        writer.Write(element);
                    }
                }
            }
        }

        private static byte[] MatrixElement(MLArray array, string name)
        {
            MemoryStream body = new MemoryStream();
            int type = array.Type;
            int[] dims = array.Dims;
            // Unlike this stub, csmatio writes integer, cell and sparse arrays with their own
            // class and contents.
            if (!(array is MLChar || array is MLStructure || array is MLDouble || array is MLSingle))
            {
                // Other arrays (only ever made by the reader) are written as empty doubles.
                type = MLArray.mxDOUBLE_CLASS;
                dims = new int[] { 0, 0 };
                array = new MLDouble(name, dims, new double[0]);
            }

            WriteElement(body, MatFileReader.miUINT32, BitConverter.GetBytes((long)type));
            WriteElement(body, MatFileReader.miINT32, MemoryMarshal.AsBytes(dims.AsSpan()).ToArray());
            WriteElement(body, MatFileReader.miINT8, Encoding.ASCII.GetBytes(name ?? ""));

            if (array is MLChar)
            {
                WriteElement(body, MatFileReader.miUINT16, Encoding.Unicode.GetBytes((array as MLChar).Chars));
            }
            else if (array is MLDouble)
            {
                WriteElement(body, MatFileReader.miDOUBLE, MemoryMarshal.AsBytes((array as MLDouble).Values.AsSpan()).ToArray());
            }
            else if (array is MLSingle)
            {
                WriteElement(body, MatFileReader.miSINGLE, MemoryMarshal.AsBytes((array as MLSingle).Values.AsSpan()).ToArray());
            }
            else
            {
                MLStructure structure = array as MLStructure;
                // The field name length goes in the small element format.
                body.Write(BitConverter.GetBytes((4 << 16) | MatFileReader.miINT32));
                body.Write(BitConverter.GetBytes(structure.FieldNameLength));
                WriteElement(body, MatFileReader.miINT8, structure.GetKeySetToByteArray());
                for (int e = 0; e < structure.Size; e++)
                {
                    foreach (string field in structure.FieldNames)
                    {
                        MLArray value = structure.GetField(field, e) ?? new MLDouble("", new int[] { 0, 0 }, new double[0]);
                        body.Write(MatrixElement(value, ""));
                    }
                }
            }

            MemoryStream element = new MemoryStream();
            element.Write(BitConverter.GetBytes(MatFileReader.miMATRIX));
            element.Write(BitConverter.GetBytes((int)body.Length));
            body.WriteTo(element);
            return element.ToArray();
        }

        // Normal element format: 8-byte tag, data, zero padding to a multiple of 8 bytes.
        private static void WriteElement(MemoryStream stream, int type, byte[] data)
        {
            stream.Write(BitConverter.GetBytes(type));
            stream.Write(BitConverter.GetBytes(data.Length));
            stream.Write(data);
            stream.Write(new byte[(8 - data.Length % 8) % 8]);
        }
    }
}
