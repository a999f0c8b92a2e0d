/*
 * Parses a DBC text file into a list of message models, each holding its signal models. Lines are
 * handled in file order. A BO_ line opens a message, the SG_ lines that follow attach signals to
 * the message added last, and CM_ SG_ lines attach comment text to signals already read. Motorola
 * start bits are converted to the Lsb index that CANSignalManipulation expects. Any exception on a
 * line, including the duplicate checks, is caught and printed with the line number, and parsing
 * goes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Peak.Can.Basic;

namespace ALDAVEL.LIVE_Data
{
    public static class DbcMessageExtractDataService
    {
        /// <summary>
        /// Turns a DBC Motorola start bit (the signal's MSB, numbered 8*byte+bit) into the index of
        /// its LSB in MSB-first numbering, 8*byte+(7-bit). Example: start 7, length 12. The first
        /// flip gives 0, adding 11 gives 11, the next flip gives 12 and the last gives back 11,
        /// which is byte 1 bit 4, the signal's last bit.
        /// </summary>
        private static int GetMotorolaSignalLsbFromDbcStartbit(int startbit, int length)
        {
            int value = startbit;
            value = value - (value % 8) + 7 - (value % 8);
            value = value + length - 1;
            value = value - (value % 8) + 7 - (value % 8);
            value = (7 - (value % 8) + ((value / 8) * 8));
            return value;
        }

        public static List<DbcMsgModel> ReadFile(string filepath)
        {
            List<DbcMsgModel> DbcMessageList = new List<DbcMsgModel>();
            //validate data

            if (filepath == "")
            {
                return new List<DbcMsgModel>();
            }
            // An empty path returns an empty list. The file is read outside the per-line try, so a
            // read failure reaches the caller.
            string[] lines = File.ReadAllLines(filepath);

            // 0xFFFFFFFF means no message line has been read yet, and SG_ lines are ignored until
            // a BO_ line sets a real id.
            uint canId = 0xFFFFFFFF;

            int cnt_line = 0;
            // True only while the latest BO_ line created a message. Skipped and duplicate
            // messages leave it false, so their SG_ lines are dropped.
            bool hasLatestMsg = false;
            //read data
            foreach (string line in lines)
            {
                cnt_line++;
                try
                {
                    //For messages.
                    if (line.StartsWith("BO_"))
                    {
                        hasLatestMsg = false;
                        if (line.Contains("VECTOR__INDEPENDENT_SIG_MSG"))
                        {

                            continue;
                        }
                        // BO_TX_BU_ lines also start with "BO_", so they are filtered here before
                        // any id is parsed.
                        if (line.StartsWith("BO_TX_BU_"))
                        {
                            continue;
                        }
                        //looks at line and splits it up by space, 1 is the message ID
                        string[] rowFields = line.Split(' ');

                        //grab the decimal CAN id and store it
                        canId = uint.Parse(rowFields[1]);

                        // Splitting "BO_ <id> <name>: <dlc> ..." on single spaces puts the id at
                        // [1] and the DLC at [3].
                        byte DLC = byte.Parse(rowFields[3]);
                        TPCANMessageType msgType = TPCANMessageType.PCAN_MESSAGE_STANDARD;
                        // Bit 31 of the DBC id flags an extended frame and is stripped, so
                        // 0x98FF0001 becomes extended 0x18FF0001. DbcMsgCanIdTextDec keeps the
                        // unstripped decimal text, which is what CM_ lines are matched against.
                        if (canId >= 0x80000000)
                        {
                            msgType = TPCANMessageType.PCAN_MESSAGE_EXTENDED;
                            canId = (canId - 0x80000000);
                        }
                        if (DbcMessageList.Find(x => x.DbcMsgCanId == canId) == null)
                        {
                            hasLatestMsg = true;
                            DbcMessageList.Add(new DbcMsgModel { DbcMsgCanId = canId, DbcMsgType = msgType, DbcMsgDLC = DLC, DbcMsgCanIdTextHex = string.Format("0x{0:X}", canId), DbcMsgCanIdTextDec = rowFields[1], DbcMsgSignalList = new List<DbcSignalModel>() });
                        }
                        else throw new Exception("Multiple messages with same id is not allowed");
                    }
                    if (line.StartsWith(" SG_") && canId != 0xFFFFFFFF && hasLatestMsg)
                    {
                        // Fields are taken by position after splitting on single spaces, with [0]
                        // empty because of the leading space: [2] name, [4]
                        // start|length@order+sign, [5] (gain,offset), [6] [min|max], [7] quoted
                        // unit.
                        string[] rowFields = line.Split(' ');
                        string name = rowFields[2];
                        string idl = rowFields[4];
                        string[] idl_fields = idl.Split('|');
                        int sb = int.Parse(idl_fields[0]); // start bit field
                        string[] params_ = idl_fields[1].Split('@');
                        int lsl = int.Parse(params_[0]);
                        DbcSignalModel.Endian end;
                        int lsb;
                        string[] desc = new string[1];
                        // Byte order "0" is Motorola and needs its start bit converted; otherwise
                        // the signal is Intel, whose DBC start bit is already the LSB.
                        if (params_[1].StartsWith("0"))
                        {
                            end = DbcSignalModel.Endian.Motorola;
                            lsb = DbcMessageExtractDataService.GetMotorolaSignalLsbFromDbcStartbit(sb, lsl);
                        }
                        else
                        {
                            end = DbcSignalModel.Endian.Intel;
                            lsb = sb;
                        }
                        DbcSignalModel.SignType est;
                        if (params_[1].EndsWith("+"))
                        {
                            est = DbcSignalModel.SignType.Unsigned;
                        }
                        else
                        {
                            est = DbcSignalModel.SignType.Signed;
                        }
                        string[] agraa = rowFields[5].Split(',');
                        // Substring and Remove strip the parentheses around "(gain,offset)", and
                        // invariant culture makes '.' the decimal separator.
                        float gained = float.Parse(agraa[0].Substring(1), CultureInfo.InvariantCulture);
                        float offset = float.Parse(agraa[1].Remove(agraa[1].Length - 1), CultureInfo.InvariantCulture);
                        string dt = string.Format("0x{0:X}", canId);
                        string[] erf = rowFields[6].Substring(1, rowFields[6].Length - 2).Split('|');
                        string unit = rowFields[7].Split('"')[1];

                        // The signal belongs to the last message added, which hasLatestMsg ties to
                        // the current BO_ block. It starts with type Meas and a description
                        // holding one null entry.
                        DbcMsgModel MSG = DbcMessageList.Last();

                        //Parse and Save signal only if it doesn't already exits in the current CAN Message.
                        //if no matching signal name record -> parse and save
                        if (MSG.DbcMsgSignalList.Find(x => x.DbcSignalName.Equals(name)) == null)
                        {
                            DbcMessageList.Last().DbcMsgSignalList.Add(new DbcSignalModel { DbcSignalName = name, DbcSignalCanId = canId, DbcSignalCanIdString = dt, DbcSignalLength = lsl, DbcSignalLsb = lsb, DbcSignalGain = gained, DbcSignalOffset = offset, DbcSignalSign = est, DbcSignalEndianness = end, DbcSignalVarType = DbcSignalModel.VarType.Meas, DbcSignalDescription = desc, DbcSignalMin = float.Parse(erf[0], CultureInfo.InvariantCulture), DbcSignalMax = float.Parse(erf[1], CultureInfo.InvariantCulture), DbcSignalUnit = unit });
                        }
                        else throw new Exception("Multiple signals with same name in one message is not allowed");

                    }

                    //For signals.
                    if (line.StartsWith("CM_ SG_"))
                    {
                        string[] rowFields = line.Split(' ');

                        for (int i = 0; i < DbcMessageList.Count; i++)
                        {
                            DbcMsgModel aMsgModel = DbcMessageList[i];

                            // Matches the raw decimal id text, so the comment must use the same
                            // form as the BO_ line and come after that message's SG_ lines.
                            if (rowFields[2] == aMsgModel.DbcMsgCanIdTextDec)
                            {

                                for (int j = 0; j < aMsgModel.DbcMsgSignalList.Count; j++)
                                {
                                    DbcSignalModel aSignalModel = aMsgModel.DbcMsgSignalList[j];

                                    if (rowFields[3] == aSignalModel.DbcSignalName)
                                    {
                                        string[] tmpStringArr_1 = line.Split('"');
                                        string[] tmpStringArr_2 = tmpStringArr_1[1].Split(';');
                                        // A prefix on the first ';'-separated part is removed
                                        // together with the one character after it, so "cal:Speed"
                                        // leaves "Speed". A "cal" prefix also sets the type to
                                        // Cal, and a "meas" prefix leaves the type unchanged. Any
                                        // other text sets the type to Meas.
                                        if (tmpStringArr_2[0].StartsWith("cal", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            aSignalModel.DbcSignalVarType = DbcSignalModel.VarType.Cal;
                                            tmpStringArr_2[0] = tmpStringArr_2[0].Substring(4);
                                        }
                                        else if (tmpStringArr_2[0].StartsWith("meas", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            tmpStringArr_2[0] = tmpStringArr_2[0].Substring(5);
                                        }
                                        else
                                        {
                                            aSignalModel.DbcSignalVarType = DbcSignalModel.VarType.Meas;
                                        }

                                        aSignalModel.DbcSignalDescription = tmpStringArr_2;

                                        DbcMessageList[i].DbcMsgSignalList.RemoveAt(j);
                                        DbcMessageList[i].DbcMsgSignalList.Insert(j, aSignalModel);
                                    }
                                }
                            }

                            DbcMessageList.RemoveAt(i);
                            DbcMessageList.Insert(i, aMsgModel);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error parsing .dbc file line : (" + cnt_line + ")" + line);
                }


            }

            return DbcMessageList;
        }
    }

}
