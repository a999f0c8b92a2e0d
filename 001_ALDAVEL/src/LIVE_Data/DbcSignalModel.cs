/*
 * Holds one parsed DBC signal: its bit layout, scaling, range, unit and comment parts. The string
 * properties are computed from the enums on each read.
 */
namespace ALDAVEL.LIVE_Data
{
    public class DbcSignalModel
    {
        public enum Endian
        {
            Motorola,
            Intel
        }

        public enum SignType
        {
            Signed,
            Unsigned
        }

        public enum VarType
        {
            Meas,
            Cal
        }

        public string DbcSignalName { get; set; }
        public uint DbcSignalCanId { get; set; }
        public string DbcSignalCanIdString { get; set; }
        /// <summary>
        /// Index of the signal's least significant bit, counted 8*byte+bit for Intel and
        /// 8*byte+(7-bit) for Motorola, as CANSignalManipulation counts bits.
        /// </summary>
        public int DbcSignalLsb { get; set; }
        public int DbcSignalLength { get; set; }
        /// <summary>
        /// The physical value is raw * gain + offset.
        /// </summary>
        public float DbcSignalGain { get; set; }
        public float DbcSignalMin { get; set; }
        public float DbcSignalMax { get; set; }
        public string DbcSignalUnit { get; set; }
        public float DbcSignalOffset { get; set; }
        public SignType DbcSignalSign { get; set; }
        public Endian DbcSignalEndianness { get; set; }
        public VarType DbcSignalVarType { get; set; }
        /// <summary>
        /// The ';'-separated parts of the signal's CM_ comment, or one null entry when the file has
        /// no comment for it.
        /// </summary>
        public string[] DbcSignalDescription { get; set; }

        public string SignString { get { return GetSignString(); } }
        private string GetSignString()
        {
            if (DbcSignalSign == SignType.Unsigned) return "Unsigned";
            else return "Signed";
        }

        public string EndianString { get { return GetEndianString(); } }
        private string GetEndianString()
        {

            if (DbcSignalEndianness == Endian.Motorola) return "Motorola";
            else return "Intel";
        }

        public string VarTypeString { get { return GetVarTypeString(); } }
        private string GetVarTypeString()
        {
            if (DbcSignalVarType == VarType.Cal) return "Calibration";
            else return "Measurement";
        }

        /// <summary>
        /// Returns true only for Intel; Motorola gives false.
        /// </summary>
        public bool IsLittleEndian()
        {
            if (DbcSignalEndianness == Endian.Intel) return true;
            else return false;
        }
    }
}
