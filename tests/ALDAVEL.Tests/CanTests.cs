/*
 * Checks the CAN path through DBC parsing and CANSignalManipulation. The DBC text below is written
 * to a temporary file and parsed into messages and signals, and those signals then drive the
 * decoding of a fixed frame and an encode-then-decode round trip. A last test sends one frame
 * through KVaser_interface and reads it back with Canlib. Each test parses the DBC afresh through
 * Read, so the tests share no parsed state.
 */
using System.Collections.Generic;
using System.IO;
using ALDAVEL.LIVE_Data;
using canlibCLSNET;
using Peak.Can.Basic;
using Xunit;

namespace ALDAVEL.Tests
{
    // CAN_Manager holds a DispatcherTimer (WPF) and can't be made here; these tests take the DBC
    // parser and the frame coding that its send and receive paths call.
    public class CanTests
    {
        private const string Dbc =
            "VERSION \"\"\n\n" +
            "BO_ 256 Engine: 8 ECU\n" +
            " SG_ Speed : 0|16@1+ (0.1,0) [0|6553.5] \"km/h\" Vector__XXX\n" +
            " SG_ Temp : 16|8@1- (1,-40) [-168|87] \"degC\" Vector__XXX\n" +
            " SG_ Rpm : 39|16@0+ (0.25,0) [0|16383.75] \"rpm\" Vector__XXX\n" +
            " SG_ Torque : 55|8@0- (0.5,0) [-64|63.5] \"Nm\" Vector__XXX\n" +
            "BO_ 2147484672 Ext: 8 ECU\n" +
            " SG_ Flag : 0|1@1+ (1,0) [0|1] \"\" Vector__XXX\n" +
            "BO_ 256 Twice: 8 ECU\n" +
            "CM_ SG_ 256 Temp \"meas:coolant;at the outlet\";\n";

        /// <summary>
        /// The parser takes a path, so the text goes through a new temporary file that is deleted
        /// once parsed; the tests index signals by file order: Speed, Temp, Rpm, Torque.
        /// </summary>
        private static List<DbcMsgModel> Read()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Dbc);
            List<DbcMsgModel> messages = DbcMessageExtractDataService.ReadFile(path);
            File.Delete(path);
            return messages;
        }

        [Fact]
        public void DbcFileGivesMessagesAndSignals()
        {
            List<DbcMsgModel> messages = Read();
            // Two, not three: the later BO_ 256 Twice is not kept as a separate message.
            Assert.Equal(2, messages.Count);
            Assert.Equal(256u, messages[0].DbcMsgCanId);
            Assert.Equal(TPCANMessageType.PCAN_MESSAGE_STANDARD, messages[0].DbcMsgType);
            Assert.Equal(0x400u, messages[1].DbcMsgCanId);
            Assert.Equal(TPCANMessageType.PCAN_MESSAGE_EXTENDED, messages[1].DbcMsgType);

            DbcSignalModel temp = messages[0].DbcMsgSignalList.Find(x => x.DbcSignalName == "Temp");
            Assert.Equal(DbcSignalModel.SignType.Signed, temp.DbcSignalSign);
            Assert.Equal(-40f, temp.DbcSignalOffset);
            Assert.Equal("degC", temp.DbcSignalUnit);
            // The CM_ comment text after the colon comes back split at the semicolon into two
            // parts.
            Assert.Equal(new[] { "coolant", "at the outlet" }, temp.DbcSignalDescription);
            DbcSignalModel rpm = messages[0].DbcMsgSignalList.Find(x => x.DbcSignalName == "Rpm");
            Assert.Equal(DbcSignalModel.Endian.Motorola, rpm.DbcSignalEndianness);
            // For this Motorola signal the test expects the stored Lsb to differ from the DBC
            // start bit: 47 for start bit 39 and length 16.
            Assert.Equal(47, rpm.DbcSignalLsb);
        }

        [Fact]
        public void FrameDecodesIntelAndMotorolaSignedWithFactorAndOffset()
        {
            List<DbcSignalModel> signals = Read()[0].DbcMsgSignalList;
            // Speed is bytes 0-1 little-endian, 0x2710 = 10000, times 0.1 = 1000. Temp is byte 2,
            // 0xF6 as signed 8 bits = -10, plus offset -40 = -50. Rpm is bytes 4-5 big-endian,
            // 0x0FA0 = 4000, times 0.25 = 1000. Torque is byte 6, 0xF0 signed = -16, times 0.5 =
            // -8.
            byte[] frame = { 0x10, 0x27, 0xF6, 0x00, 0x0F, 0xA0, 0xF0, 0x00 };
            CANSignalManipulation coding = new CANSignalManipulation();
            // Compared to 3 decimals because the factor 0.1 has no exact float value.
            Assert.Equal(1000f, coding.ExtractSignalValueFromCANMessage(frame, signals[0]), 3);
            Assert.Equal(-50f, coding.ExtractSignalValueFromCANMessage(frame, signals[1]));
            Assert.Equal(1000f, coding.ExtractSignalValueFromCANMessage(frame, signals[2]));
            Assert.Equal(-8f, coding.ExtractSignalValueFromCANMessage(frame, signals[3]));
        }

        [Fact]
        public void EncodedValuesDecodeBackWithoutTouchingOtherSignals()
        {
            List<DbcSignalModel> signals = Read()[0].DbcMsgSignalList;
            CANSignalManipulation coding = new CANSignalManipulation();
            // The frame starts all zero and Speed is never written, so the last assert checks that
            // writing the other three signals set no bit in bytes 0-1. The raw values are -20 for
            // -60 after offset -40, 4938 for 1234.5 at factor 0.25, and -6 for -3 at factor 0.5,
            // and each fits its signal's width.
            byte[] frame = new byte[8];
            coding.InsertSignalValueToCANMessage(frame, signals[1], -60f);
            coding.InsertSignalValueToCANMessage(frame, signals[2], 1234.5f);
            coding.InsertSignalValueToCANMessage(frame, signals[3], -3f);
            Assert.Equal(-60f, coding.ExtractSignalValueFromCANMessage(frame, signals[1]));
            Assert.Equal(1234.5f, coding.ExtractSignalValueFromCANMessage(frame, signals[2]));
            Assert.Equal(-3f, coding.ExtractSignalValueFromCANMessage(frame, signals[3]));
            Assert.Equal(0f, coding.ExtractSignalValueFromCANMessage(frame, signals[0]));
        }

        [Fact]
        public void KvaserFrameIsSentOnTheChannelTheInterfaceOpened()
        {
            KVaser_interface kvaser = new KVaser_interface(null);
            // Channel 0 is opened first so that a handle is taken before the interface opens its
            // own. The test then reads on other + 1, so it assumes Canlib hands out handles in
            // turn and that SendMessage uses the interface's handle, not the closed one.
            int other = Canlib.canOpenChannel(0, 0);
            kvaser.SetInterface(new SelectedItem { index = 1 });
            Canlib.canClose(other);

            kvaser.SendMessage(new KVaser_interface.KVaserCanMsg { ID = 0x123, DATA = new byte[] { 7 }, DLC = 1 });
            byte[] data = new byte[8];
            // Timeout 0 means the frame must already be queued when SendMessage returns.
            Assert.Equal(Canlib.canStatus.canOK, Canlib.canReadWait(other + 1, out int id, data, out _, out _, out _, 0));
            Canlib.canClose(other + 1);
            Assert.Equal(0x123, id);
            Assert.Equal(7, data[0]);
        }
    }
}
