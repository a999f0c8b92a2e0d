// Stand-in for the TDMS file library: reads the segments of a .tdms file (lead-in, metadata, raw data)
// into groups, channels and properties; channel data is read from the file when asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NationalInstruments.Tdms
{
    public class File : IDisposable, IEnumerable<Group>
    {
        // Table of contents flags of the segment lead-in.
        private const uint TocMetaData = 1 << 1;
        private const uint TocNewObjList = 1 << 2;
        private const uint TocRawData = 1 << 3;
        private const uint TocInterleavedData = 1 << 5;
        private const uint TocBigEndian = 1 << 6;
        private const uint TocDAQmxRawData = 1 << 7;

        private const uint NoRawData = 0xFFFFFFFF;
        private const uint TypeString = 0x20;

        private static readonly DateTime Epoch = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string path;
        internal FileStream Stream;

        public File(string path)
        {
            this.path = path;
            Properties = new Dictionary<string, object>();
            Groups = new Dictionary<string, Group>();
        }

        public IDictionary<string, object> Properties { get; private set; }

        public IDictionary<string, Group> Groups { get; private set; }

        public File Open()
        {
            Stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var reader = new BinaryReader(Stream, Encoding.UTF8, true);
            // Channels with raw data in the current segment, in the order their data is stored.
            var active = new List<Channel>();
            long position = 0;
            while (position + 28 <= Stream.Length)
            {
                Stream.Position = position;
                string tag = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (tag != "TDSm")
                    throw new InvalidDataException("No TDMS segment at offset " + position);
                uint toc = reader.ReadUInt32();
                // The TDMS format defines big-endian segments and DAQmx raw data; this stub reads
                // neither and throws NotSupportedException at the first segment flagged with
                // either.
                if ((toc & (TocBigEndian | TocDAQmxRawData)) != 0)
                    throw new NotSupportedException("Big-endian and DAQmx raw data are not supported");
                reader.ReadUInt32(); // version
                ulong nextSegmentOffset = reader.ReadUInt64();
                ulong rawDataOffset = reader.ReadUInt64();
                long leadInEnd = position + 28;
                long segmentEnd = nextSegmentOffset == ulong.MaxValue ? Stream.Length : Math.Min(Stream.Length, leadInEnd + (long)nextSegmentOffset);

                if ((toc & TocMetaData) != 0)
                {
                    if ((toc & TocNewObjList) != 0)
                        active.Clear();
                    ReadMetaData(reader, active);
                }
                if ((toc & TocRawData) != 0)
                    AddRawData(active, leadInEnd + (long)rawDataOffset, segmentEnd, (toc & TocInterleavedData) != 0);
                position = segmentEnd;
            }
            return this;
        }

        private void ReadMetaData(BinaryReader reader, List<Channel> active)
        {
            uint objectCount = reader.ReadUInt32();
            for (uint i = 0; i < objectCount; i++)
            {
                List<string> names = SplitPath(ReadString(reader));
                IDictionary<string, object> properties = Properties;
                Channel channel = null;
                if (names.Count > 0)
                {
                    Group group;
                    if (!Groups.TryGetValue(names[0], out group))
                    {
                        group = new Group(names[0]);
                        Groups.Add(names[0], group);
                    }
                    properties = group.Properties;
                    if (names.Count > 1)
                    {
                        if (!group.Channels.TryGetValue(names[1], out channel))
                        {
                            channel = new Channel(names[1], this);
                            group.Channels.Add(names[1], channel);
                        }
                        properties = channel.Properties;
                    }
                }

                uint indexLength = reader.ReadUInt32();
                if (indexLength == NoRawData)
                {
                    if (channel != null)
                        active.Remove(channel);
                }
                else
                {
                    // Length 0 means: same raw data index as in the previous segment.
                    if (indexLength != 0)
                    {
                        long indexStart = Stream.Position - 4;
                        channel.TypeCode = reader.ReadUInt32();
                        reader.ReadUInt32(); // array dimension, always 1
                        channel.ValuesPerChunk = (long)reader.ReadUInt64();
                        channel.BytesPerChunk = channel.TypeCode == TypeString ? (long)reader.ReadUInt64() : channel.ValuesPerChunk * TypeSize(channel.TypeCode);
                        Stream.Position = indexStart + indexLength;
                    }
                    if (!active.Contains(channel))
                        active.Add(channel);
                }

                uint propertyCount = reader.ReadUInt32();
                for (uint p = 0; p < propertyCount; p++)
                {
                    string name = ReadString(reader);
                    uint type = reader.ReadUInt32();
                    properties[name] = ReadValue(reader, type);
                }
            }
        }

        // Raw data of a segment is one or more chunks; each chunk holds the values of every active channel,
        // one channel after the other (contiguous) or value by value (interleaved).
        private static void AddRawData(List<Channel> active, long start, long end, bool interleaved)
        {
            long chunkSize = 0;
            int rowSize = 0;
            foreach (Channel channel in active)
            {
                chunkSize += channel.BytesPerChunk;
                rowSize += TypeSize(channel.TypeCode);
            }
            if (chunkSize == 0)
                return;
            long chunkCount = (end - start) / chunkSize;
            for (long k = 0; k < chunkCount; k++)
            {
                long offset = start + k * chunkSize;
                foreach (Channel channel in active)
                {
                    int size = TypeSize(channel.TypeCode);
                    if (interleaved)
                    {
                        channel.Chunks.Add(new Channel.Chunk(offset, channel.ValuesPerChunk, rowSize));
                        offset += size;
                    }
                    else
                    {
                        // Strings have no fixed size; their data is skipped.
                        if (size > 0)
                            channel.Chunks.Add(new Channel.Chunk(offset, channel.ValuesPerChunk, size));
                        offset += channel.BytesPerChunk;
                    }
                }
            }
        }

        private static List<string> SplitPath(string objectPath)
        {
            // "/" is the file, "/'group'" a group, "/'group'/'channel'" a channel; a quote in a name is doubled.
            var names = new List<string>();
            int i = 0;
            while (i + 1 < objectPath.Length)
            {
                i += 2;
                var name = new StringBuilder();
                while (i < objectPath.Length)
                {
                    if (objectPath[i] == '\'')
                    {
                        if (i + 1 < objectPath.Length && objectPath[i + 1] == '\'')
                        {
                            name.Append('\'');
                            i += 2;
                            continue;
                        }
                        i++;
                        break;
                    }
                    name.Append(objectPath[i]);
                    i++;
                }
                names.Add(name.ToString());
            }
            return names;
        }

        private static string ReadString(BinaryReader reader)
        {
            int length = (int)reader.ReadUInt32();
            return Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        internal static int TypeSize(uint type)
        {
            switch (type)
            {
                case 1: case 5: case 0x21: return 1;
                case 2: case 6: return 2;
                case 3: case 7: case 9: case 0x19: return 4;
                case 4: case 8: case 10: case 0x1A: return 8;
                case 0x44: return 16;
                default: return 0;
            }
        }

        internal static Type ClrType(uint type)
        {
            switch (type)
            {
                case 1: return typeof(sbyte);
                case 2: return typeof(short);
                case 3: return typeof(int);
                case 4: return typeof(long);
                case 5: return typeof(byte);
                case 6: return typeof(ushort);
                case 7: return typeof(uint);
                case 8: return typeof(ulong);
                case 9: case 0x19: return typeof(float);
                case 10: case 0x1A: return typeof(double);
                case 0x20: return typeof(string);
                case 0x21: return typeof(bool);
                case 0x44: return typeof(DateTime);
                default: return null;
            }
        }

        internal static object ReadValue(BinaryReader reader, uint type)
        {
            switch (type)
            {
                case 1: return reader.ReadSByte();
                case 2: return reader.ReadInt16();
                case 3: return reader.ReadInt32();
                case 4: return reader.ReadInt64();
                case 5: return reader.ReadByte();
                case 6: return reader.ReadUInt16();
                case 7: return reader.ReadUInt32();
                case 8: return reader.ReadUInt64();
                case 9: case 0x19: return reader.ReadSingle();
                case 10: case 0x1A: return reader.ReadDouble();
                case 0x20: return ReadString(reader);
                case 0x21: return reader.ReadByte() != 0;
                case 0x44:
                    // Fractions of a second in units of 2^-64, then seconds since 1904-01-01 UTC.
                    ulong fraction = reader.ReadUInt64();
                    long seconds = reader.ReadInt64();
                    return Epoch.AddSeconds(seconds).AddTicks((long)(fraction * (TimeSpan.TicksPerSecond / 18446744073709551616.0)));
                default:
                    // Other type codes the TDMS format defines, such as complex numbers and
                    // fixed-point values, end here with NotSupportedException in this stub.
                    throw new NotSupportedException("TDMS data type 0x" + type.ToString("X") + " is not supported");
            }
        }

        public IEnumerator<Group> GetEnumerator()
        {
            return Groups.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            if (Stream != null)
                Stream.Dispose();
            Stream = null;
        }
    }
}
