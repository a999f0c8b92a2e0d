// Stand-in for the PEAK PCAN-Basic CAN interface library: the status codes, enums and frame
// structures the program uses. There is no hardware behind them.
using System;

namespace Peak.Can.Basic
{
    [Flags]
    public enum TPCANStatus : uint
    {
        PCAN_ERROR_OK = 0x00000,
        PCAN_ERROR_XMTFULL = 0x00001,
        PCAN_ERROR_OVERRUN = 0x00002,
        PCAN_ERROR_BUSLIGHT = 0x00004,
        PCAN_ERROR_BUSHEAVY = 0x00008,
        PCAN_ERROR_BUSWARNING = PCAN_ERROR_BUSHEAVY,
        PCAN_ERROR_BUSPASSIVE = 0x40000,
        PCAN_ERROR_BUSOFF = 0x00010,
        PCAN_ERROR_ANYBUSERR = PCAN_ERROR_BUSWARNING | PCAN_ERROR_BUSLIGHT | PCAN_ERROR_BUSHEAVY | PCAN_ERROR_BUSOFF | PCAN_ERROR_BUSPASSIVE,
        PCAN_ERROR_QRCVEMPTY = 0x00020,
        PCAN_ERROR_QOVERRUN = 0x00040,
        PCAN_ERROR_QXMTFULL = 0x00080,
        PCAN_ERROR_REGTEST = 0x00100,
        PCAN_ERROR_NODRIVER = 0x00200,
        PCAN_ERROR_HWINUSE = 0x00400,
        PCAN_ERROR_NETINUSE = 0x00800,
        PCAN_ERROR_ILLHW = 0x01400,
        PCAN_ERROR_ILLNET = 0x01800,
        PCAN_ERROR_ILLCLIENT = 0x01C00,
        PCAN_ERROR_ILLHANDLE = PCAN_ERROR_ILLHW | PCAN_ERROR_ILLNET | PCAN_ERROR_ILLCLIENT,
        PCAN_ERROR_RESOURCE = 0x02000,
        PCAN_ERROR_ILLPARAMTYPE = 0x04000,
        PCAN_ERROR_ILLPARAMVAL = 0x08000,
        PCAN_ERROR_UNKNOWN = 0x10000,
        PCAN_ERROR_ILLDATA = 0x20000,
        PCAN_ERROR_ILLMODE = 0x80000,
        PCAN_ERROR_CAUTION = 0x2000000,
        PCAN_ERROR_INITIALIZE = 0x4000000,
        PCAN_ERROR_ILLOPERATION = 0x8000000
    }

    /// <summary>
    /// Bit-timing register values; the program lists these names and parses the chosen one back.
    /// </summary>
    public enum TPCANBaudrate : ushort
    {
        PCAN_BAUD_1M = 0x0014,
        PCAN_BAUD_800K = 0x0016,
        PCAN_BAUD_500K = 0x001C,
        PCAN_BAUD_250K = 0x011C,
        PCAN_BAUD_125K = 0x031C,
        PCAN_BAUD_100K = 0x432F,
        PCAN_BAUD_95K = 0xC34E,
        PCAN_BAUD_83K = 0x852B,
        PCAN_BAUD_50K = 0x472F,
        PCAN_BAUD_47K = 0x1414,
        PCAN_BAUD_33K = 0x8B2F,
        PCAN_BAUD_20K = 0x532F,
        PCAN_BAUD_10K = 0x672F,
        PCAN_BAUD_5K = 0x7F7F
    }

    /// <summary>
    /// Device kind, kept in the upper bits of a channel handle.
    /// </summary>
    public enum TPCANDevice : byte
    {
        PCAN_NONE = 0,
        PCAN_PEAKCAN = 1,
        PCAN_ISA = 2,
        PCAN_DNG = 3,
        PCAN_PCI = 4,
        PCAN_USB = 5,
        PCAN_PCC = 6,
        PCAN_VIRTUAL = 7,
        PCAN_LAN = 8
    }

    [Flags]
    public enum TPCANMessageType : byte
    {
        PCAN_MESSAGE_STANDARD = 0x00,
        PCAN_MESSAGE_RTR = 0x01,
        PCAN_MESSAGE_EXTENDED = 0x02,
        PCAN_MESSAGE_FD = 0x04,
        PCAN_MESSAGE_BRS = 0x08,
        PCAN_MESSAGE_ESI = 0x10,
        PCAN_MESSAGE_ERRFRAME = 0x40,
        PCAN_MESSAGE_STATUS = 0x80
    }

    public enum TPCANParameter : byte
    {
        PCAN_RECEIVE_EVENT = 3,
        PCAN_CHANNEL_CONDITION = 13,
        PCAN_CHANNEL_FEATURES = 22
    }

    /// <summary>
    /// Hardware type for non-plug-and-play devices; the program passes its default value only.
    /// </summary>
    public enum TPCANType : byte
    {
    }

    /// <summary>
    /// A classic CAN frame of up to 8 data bytes.
    /// </summary>
    public struct TPCANMsg
    {
        public uint ID;
        public TPCANMessageType MSGTYPE;
        public byte LEN;
        public byte[] DATA;
    }

    /// <summary>
    /// A CAN FD frame of up to 64 data bytes; Timestamp is the wall-clock time it was sent.
    /// </summary>
    public struct TPCANMsgFD
    {
        public uint ID;
        public TPCANMessageType MSGTYPE;
        public byte DLC;
        public byte[] DATA;
        public DateTime Timestamp;
    }

    /// <summary>
    /// Receive time in microseconds: micros + 1000 * (millis + 2^32 * millis_overflow).
    /// </summary>
    public struct TPCANTimestamp
    {
        public uint millis;
        public ushort millis_overflow;
        public ushort micros;
    }
}
