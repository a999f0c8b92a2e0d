// Stand-in for the TDMS file library: a channel of a .tdms file; its values are read from the open file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NationalInstruments.Tdms
{
    public class Channel
    {
        internal class Chunk
        {
            public Chunk(long offset, long count, int stride)
            {
                Offset = offset;
                Count = count;
                Stride = stride;
            }

            public long Offset;
            public long Count;
            public int Stride;
        }

        private readonly File file;
        internal uint TypeCode;
        internal long ValuesPerChunk;
        internal long BytesPerChunk;
        internal readonly List<Chunk> Chunks = new List<Chunk>();

        internal Channel(string name, File file)
        {
            Name = name;
            this.file = file;
            Properties = new Dictionary<string, object>();
        }

        public string Name { get; private set; }

        public IDictionary<string, object> Properties { get; private set; }

        public long DataCount
        {
            get
            {
                long count = 0;
                foreach (Chunk chunk in Chunks)
                    count += chunk.Count;
                return count;
            }
        }

        /// <summary>
        /// String channels get no chunks from contiguous raw data in this stub, so HasData is false
        /// for them even when the file holds string values.
        /// </summary>
        public bool HasData
        {
            get { return DataCount > 0; }
        }

        public Type DataType
        {
            get { return File.ClrType(TypeCode); }
        }

        public IEnumerable<T> GetData<T>()
        {
            int size = File.TypeSize(TypeCode);
            foreach (Chunk chunk in Chunks)
            {
                if (chunk.Count == 0)
                    continue;
                var bytes = new byte[(chunk.Count - 1) * chunk.Stride + size];
                file.Stream.Position = chunk.Offset;
                file.Stream.ReadExactly(bytes, 0, bytes.Length);
                var reader = new BinaryReader(new MemoryStream(bytes));
                for (long i = 0; i < chunk.Count; i++)
                {
                    reader.BaseStream.Position = i * chunk.Stride;
                    object value = File.ReadValue(reader, TypeCode);
                    if (typeof(T) == typeof(object))
                        yield return (T)value;
                    else
                        yield return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
