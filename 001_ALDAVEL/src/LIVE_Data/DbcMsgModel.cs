/*
 * Holds one parsed DBC message: its id with the extended flag removed, its hex and raw decimal id
 * text, frame type, DLC and signals.
 */
using System.Collections.Generic;
using Peak.Can.Basic;

namespace ALDAVEL.LIVE_Data
{
    public class DbcMsgModel
    {
        public uint DbcMsgCanId { get; set; }
        public string DbcMsgCanIdTextHex { get; set; }
        public string DbcMsgCanIdTextDec { get; set; }
        public TPCANMessageType DbcMsgType { get; set; }
        public byte DbcMsgDLC { get; set; }
        public List<DbcSignalModel> DbcMsgSignalList { get; set; }
    }
}
