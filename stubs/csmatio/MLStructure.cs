// Stand-in for the csmatio MAT-file library: MATLAB structure arrays, fields kept in their order.
using System.Collections.Generic;
using System.Text;

namespace csmatio.types
{
    public class MLStructure : MLArray
    {
        internal List<string> FieldNames = new List<string>();
        // One field map per structure of the array, in MATLAB's element order.
        internal List<Dictionary<string, MLArray>> Elements = new List<Dictionary<string, MLArray>>();

        public MLStructure(string name, int[] dims)
            : base(name, dims, mxSTRUCT_CLASS)
        {
            for (int i = 0; i < Size; i++)
                Elements.Add(new Dictionary<string, MLArray>());
        }

        /// <summary>
        /// Field of the first structure, or null if there is no such field.
        /// </summary>
        public MLArray this[string name]
        {
            get { return GetField(name, 0); }
        }

        public MLArray this[string name, int index]
        {
            set
            {
                if (!FieldNames.Contains(name))
                    FieldNames.Add(name);
                Elements[index][name] = value;
            }
        }

        /// <summary>
        /// All fields of all structures: structure after structure, fields in field order.
        /// A field never set is an empty double array.
        /// </summary>
        public List<MLArray> AllFields
        {
            get
            {
                List<MLArray> fields = new List<MLArray>();
                for (int i = 0; i < Elements.Count; i++)
                {
                    foreach (string name in FieldNames)
                        fields.Add(GetField(name, i) ?? new MLDouble(name, new int[] { 0, 0 }, new double[0]));
                }
                return fields;
            }
        }

        internal MLArray GetField(string name, int index)
        {
            MLArray value;
            Elements[index].TryGetValue(name, out value);
            return value;
        }

        internal int FieldNameLength
        {
            get
            {
                int length = 32;
                foreach (string name in FieldNames)
                {
                    if (name.Length + 1 > length)
                        length = name.Length + 1;
                }
                return length;
            }
        }

        /// <summary>
        /// The field names as a MAT file stores them: each one zero-padded to the same length.
        /// </summary>
        public byte[] GetKeySetToByteArray()
        {
            int length = FieldNameLength;
            byte[] bytes = new byte[FieldNames.Count * length];
            for (int i = 0; i < FieldNames.Count; i++)
                Encoding.ASCII.GetBytes(FieldNames[i], 0, FieldNames[i].Length, bytes, i * length);
            return bytes;
        }
    }
}
