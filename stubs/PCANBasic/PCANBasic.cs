// Stand-in for the PEAK PCAN-Basic CAN interface library: one in-memory channel (PCAN_USBBUS1), no
// hardware. A frame written on the open channel is queued and read back from it with a timestamp.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Peak.Can.Basic
{
    public static class PCANBasic
    {
        public const ushort PCAN_DNGBUS1 = 0x31;

        public const ushort PCAN_PCIBUS9 = 0x409;
        public const ushort PCAN_PCIBUS10 = 0x40A;
        public const ushort PCAN_PCIBUS11 = 0x40B;
        public const ushort PCAN_PCIBUS12 = 0x40C;
        public const ushort PCAN_PCIBUS13 = 0x40D;
        public const ushort PCAN_PCIBUS14 = 0x40E;
        public const ushort PCAN_PCIBUS15 = 0x40F;
        public const ushort PCAN_PCIBUS16 = 0x410;

        public const ushort PCAN_USBBUS1 = 0x51;
        public const ushort PCAN_USBBUS2 = 0x52;
        public const ushort PCAN_USBBUS3 = 0x53;
        public const ushort PCAN_USBBUS4 = 0x54;
        public const ushort PCAN_USBBUS5 = 0x55;
        public const ushort PCAN_USBBUS6 = 0x56;
        public const ushort PCAN_USBBUS7 = 0x57;
        public const ushort PCAN_USBBUS8 = 0x58;
        public const ushort PCAN_USBBUS9 = 0x509;
        public const ushort PCAN_USBBUS10 = 0x50A;
        public const ushort PCAN_USBBUS11 = 0x50B;
        public const ushort PCAN_USBBUS12 = 0x50C;
        public const ushort PCAN_USBBUS13 = 0x50D;
        public const ushort PCAN_USBBUS14 = 0x50E;
        public const ushort PCAN_USBBUS15 = 0x50F;
        public const ushort PCAN_USBBUS16 = 0x510;

        // Bits of PCAN_CHANNEL_CONDITION and PCAN_CHANNEL_FEATURES.
        public const int PCAN_CHANNEL_AVAILABLE = 1;
        public const int FEATURE_FD_CAPABLE = 1;

        /// <summary>
        /// The only channel there is; every other handle answers PCAN_ERROR_ILLHW.
        /// </summary>
        private const ushort OnlyChannel = PCAN_USBBUS1;

        private class QueuedFrame
        {
            public TPCANMsgFD Msg;
            public ulong Micros;
        }

        private static readonly object Sync = new object();
        /// <summary>
        /// This queue has no size limit. The library's receive queue is bounded and reports
        /// PCAN_ERROR_QOVERRUN when it overflows.
        /// </summary>
        private static readonly Queue<QueuedFrame> Frames = new Queue<QueuedFrame>();
        private static readonly Stopwatch Clock = new Stopwatch();
        private static bool Initialized;
        private static TPCANBaudrate Baudrate;
        private static uint ReceiveEvent;

        public static TPCANStatus Initialize(ushort Channel, TPCANBaudrate Btr0Btr1, TPCANType HwType, uint IOPort, ushort Interrupt)
        {
            lock (Sync)
            {
                if (Channel != OnlyChannel)
                    return TPCANStatus.PCAN_ERROR_ILLHW;
                if (Initialized)
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                if (!Enum.IsDefined(typeof(TPCANBaudrate), Btr0Btr1))
                    return TPCANStatus.PCAN_ERROR_ILLPARAMVAL;

                Initialized = true;
                Baudrate = Btr0Btr1;
                ReceiveEvent = 0;
                Frames.Clear();
                Clock.Restart();
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }

        public static TPCANStatus Uninitialize(ushort Channel)
        {
            lock (Sync)
            {
                TPCANStatus status = Check(Channel);
                if (status != TPCANStatus.PCAN_ERROR_OK)
                    return status;

                Initialized = false;
                ReceiveEvent = 0;
                Frames.Clear();
                Clock.Reset();
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }

        public static TPCANStatus GetStatus(ushort Channel)
        {
            lock (Sync)
            {
                // Only the channel and initialization checks are reported. The library's GetStatus
                // also reports the bus state, such as PCAN_ERROR_BUSLIGHT or PCAN_ERROR_BUSOFF.
                return Check(Channel);
            }
        }

        public static TPCANStatus GetValue(ushort Channel, TPCANParameter Parameter, out uint NumericBuffer, uint BufferLength)
        {
            NumericBuffer = 0;
            switch (Parameter)
            {
                case TPCANParameter.PCAN_CHANNEL_CONDITION:
                    if (Channel == OnlyChannel)
                        NumericBuffer = PCAN_CHANNEL_AVAILABLE;
                    return TPCANStatus.PCAN_ERROR_OK;
                case TPCANParameter.PCAN_CHANNEL_FEATURES:
                    // The channel is a classic one: no FD capability.
                    return Channel == OnlyChannel ? TPCANStatus.PCAN_ERROR_OK : TPCANStatus.PCAN_ERROR_ILLHW;
                default:
                    // Any other parameter gives PCAN_ERROR_ILLPARAMTYPE in this stub, though
                    // PCAN-Basic supports many more, such as PCAN_API_VERSION.
                    return TPCANStatus.PCAN_ERROR_ILLPARAMTYPE;
            }
        }

        /// <summary>
        /// PCAN_RECEIVE_EVENT takes the handle of an event that is set whenever a frame is queued;
        /// 0 removes it.
        /// </summary>
        public static TPCANStatus SetValue(ushort Channel, TPCANParameter Parameter, ref uint NumericBuffer, uint BufferLength)
        {
            lock (Sync)
            {
                // Every parameter other than PCAN_RECEIVE_EVENT is refused here, unlike
                // PCAN-Basic, which also accepts settings such as PCAN_MESSAGE_FILTER.
                if (Parameter != TPCANParameter.PCAN_RECEIVE_EVENT)
                    return TPCANStatus.PCAN_ERROR_ILLPARAMTYPE;
                TPCANStatus status = Check(Channel);
                if (status != TPCANStatus.PCAN_ERROR_OK)
                    return status;

                ReceiveEvent = NumericBuffer;
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }

        public static TPCANStatus Write(ushort Channel, ref TPCANMsg MessageBuffer)
        {
            uint receiveEvent;
            lock (Sync)
            {
                TPCANStatus status = Check(Channel);
                if (status != TPCANStatus.PCAN_ERROR_OK)
                    return status;

                TPCANMsgFD msg = new TPCANMsgFD();
                msg.ID = MessageBuffer.ID;
                msg.MSGTYPE = MessageBuffer.MSGTYPE;
                msg.DLC = MessageBuffer.LEN;
                msg.DATA = new byte[64];
                if (MessageBuffer.DATA != null)
                    Array.Copy(MessageBuffer.DATA, msg.DATA, Math.Min(Math.Min((int)MessageBuffer.LEN, 8), MessageBuffer.DATA.Length));
                msg.Timestamp = DateTime.Now;

                // The frame goes straight into this channel's own receive queue. A real PCAN
                // channel sends it to the bus and, by default, does not read back frames it has
                // sent itself.
                Frames.Enqueue(new QueuedFrame() { Msg = msg, Micros = (ulong)(Clock.ElapsedTicks * 1000000.0 / Stopwatch.Frequency) });
                receiveEvent = ReceiveEvent;
            }
            if (receiveEvent != 0)
                SetEvent(receiveEvent);
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Read(ushort Channel, out TPCANMsg MessageBuffer, out TPCANTimestamp TimestampBuffer)
        {
            MessageBuffer = new TPCANMsg();
            TimestampBuffer = new TPCANTimestamp();
            QueuedFrame frame;
            TPCANStatus status = Dequeue(Channel, out frame);
            if (status != TPCANStatus.PCAN_ERROR_OK)
                return status;

            MessageBuffer.ID = frame.Msg.ID;
            MessageBuffer.MSGTYPE = frame.Msg.MSGTYPE;
            MessageBuffer.LEN = frame.Msg.DLC;
            MessageBuffer.DATA = new byte[8];
            Array.Copy(frame.Msg.DATA, MessageBuffer.DATA, 8);

            ulong millis = frame.Micros / 1000;
            TimestampBuffer.micros = (ushort)(frame.Micros % 1000);
            TimestampBuffer.millis = (uint)millis;
            TimestampBuffer.millis_overflow = (ushort)(millis >> 32);
            return TPCANStatus.PCAN_ERROR_OK;
        }

        /// <summary>
        /// The timestamp is in microseconds since the channel was initialized.
        /// </summary>
        public static TPCANStatus ReadFD(ushort Channel, out TPCANMsgFD MessageBuffer, out ulong TimestampBuffer)
        {
            MessageBuffer = new TPCANMsgFD();
            TimestampBuffer = 0;
            QueuedFrame frame;
            TPCANStatus status = Dequeue(Channel, out frame);
            if (status != TPCANStatus.PCAN_ERROR_OK)
                return status;

            MessageBuffer = frame.Msg;
            TimestampBuffer = frame.Micros;
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus GetErrorText(TPCANStatus Error, ushort Language, StringBuilder StringBuffer)
        {
            // The Language argument is ignored and the text is always English. PCAN-Basic returns
            // its texts in the requested language.
            string text;
            switch (Error)
            {
                case TPCANStatus.PCAN_ERROR_OK: text = "No error"; break;
                case TPCANStatus.PCAN_ERROR_QRCVEMPTY: text = "The receive queue is empty"; break;
                case TPCANStatus.PCAN_ERROR_INITIALIZE: text = "The channel is not initialized, or is already initialized"; break;
                case TPCANStatus.PCAN_ERROR_ILLHW: text = "No channel with this handle is available"; break;
                case TPCANStatus.PCAN_ERROR_ILLPARAMTYPE: text = "The parameter is not supported"; break;
                case TPCANStatus.PCAN_ERROR_ILLPARAMVAL: text = "The parameter value is not valid"; break;
                default: text = "Error " + Error.ToString(); break;
            }
            StringBuffer.Clear();
            StringBuffer.Append(text);
            return TPCANStatus.PCAN_ERROR_OK;
        }

        private static TPCANStatus Check(ushort Channel)
        {
            if (Channel != OnlyChannel)
                return TPCANStatus.PCAN_ERROR_ILLHW;
            if (!Initialized)
                return TPCANStatus.PCAN_ERROR_INITIALIZE;
            return TPCANStatus.PCAN_ERROR_OK;
        }

        private static TPCANStatus Dequeue(ushort Channel, out QueuedFrame frame)
        {
            frame = null;
            lock (Sync)
            {
                TPCANStatus status = Check(Channel);
                if (status != TPCANStatus.PCAN_ERROR_OK)
                    return status;
                if (Frames.Count == 0)
                    return TPCANStatus.PCAN_ERROR_QRCVEMPTY;

                frame = Frames.Dequeue();
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }

        /// <summary>
        /// Sets the caller's event through its raw handle, the one given to PCAN_RECEIVE_EVENT.
        /// </summary>
        private static void SetEvent(uint handle)
        {
            using (EventWaitHandle ev = new EventWaitHandle(false, EventResetMode.AutoReset))
            {
                SafeWaitHandle own = ev.SafeWaitHandle;
                ev.SafeWaitHandle = new SafeWaitHandle(new IntPtr(handle), false);
                own.Dispose();
                ev.Set();
            }
        }
    }
}
