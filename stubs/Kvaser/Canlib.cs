// Stand-in for the Kvaser CANlib .NET library: one in-memory channel (channel 0), no hardware.
// A frame written on an open handle of the channel is queued and read back from it with a timestamp.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace canlibCLSNET
{
    public static class Canlib
    {
        public const int canCHANNELDATA_CHANNEL_NAME = 13;
        public const int canOPEN_ACCEPT_VIRTUAL = 32;

        public enum canStatus
        {
            canOK = 0,
            canERR_PARAM = -1,
            canERR_NOMSG = -2,
            canERR_NOTFOUND = -3,
            canERR_NOMEM = -4,
            canERR_NOCHANNELS = -5,
            canERR_INTERRUPTED = -6,
            canERR_TIMEOUT = -7,
            canERR_NOTINITIALIZED = -8,
            canERR_NOHANDLES = -9,
            canERR_INVHANDLE = -10,
            canERR_INIFILE = -11,
            canERR_DRIVER = -12,
            canERR_TXBUFOFL = -13,
            canERR_RESERVED_1 = -14,
            canERR_HARDWARE = -15,
            canERR_DYNALOAD = -16,
            canERR_DYNALIB = -17,
            canERR_DYNAINIT = -18,
            canERR_NOT_SUPPORTED = -19
        }

        public struct canBusStatistics
        {
            public uint stdData;
            public uint stdRemote;
            public uint extData;
            public uint extRemote;
            public uint errFrame;
            public uint busLoad;
            public uint overruns;
        }

        private class Frame
        {
            public int Id;
            public byte[] Data;
            public int Dlc;
            public int Flag;
            public long Time;
        }

        private class Handle
        {
            /// <summary>
            /// canBusOn and canBusOff set this, but nothing checks it, so an off-bus handle still
            /// writes and reads; with CANlib a handle sends and receives only while it is on bus.
            /// </summary>
            public bool OnBus;
            public int Bitrate;
        }

        private static readonly object Sync = new object();
        /// <summary>
        /// One queue serves the whole channel: a frame goes to whichever handle reads first, the
        /// writer included. CANlib instead gives each handle its own receive queue and echoes a
        /// written frame to the channel's other handles.
        /// </summary>
        private static readonly Queue<Frame> Frames = new Queue<Frame>();
        // Open handles of the channel; a new one gets the lowest free number, starting at 0.
        private static readonly Dictionary<int, Handle> Handles = new Dictionary<int, Handle>();
        private static readonly Stopwatch Clock = new Stopwatch();
        private static bool Initialized;

        public static void canInitializeLibrary()
        {
            lock (Sync)
            {
                if (Initialized)
                    return;
                Initialized = true;
                Clock.Restart();
            }
        }

        public static canStatus canUnloadLibrary()
        {
            lock (Sync)
            {
                Initialized = false;
                Handles.Clear();
                Frames.Clear();
                System.Threading.Monitor.PulseAll(Sync);
                return canStatus.canOK;
            }
        }

        public static canStatus canGetNumberOfChannels(out int channelCount)
        {
            lock (Sync)
            {
                channelCount = Initialized ? 1 : 0;
                return Initialized ? canStatus.canOK : canStatus.canERR_NOTINITIALIZED;
            }
        }

        public static canStatus canGetChannelData(int channel, int item, out object buffer)
        {
            buffer = null;
            if (channel != 0)
                return canStatus.canERR_NOTFOUND;
            if (item != canCHANNELDATA_CHANNEL_NAME)
                return canStatus.canERR_NOT_SUPPORTED;

            buffer = "In-memory CAN channel 0";
            return canStatus.canOK;
        }

        /// <summary>
        /// Returns a handle (0 or more) or a negative canStatus.
        /// </summary>
        public static int canOpenChannel(int channel, int flags)
        {
            lock (Sync)
            {
                // flags is ignored here; CANlib honours it, for example refusing a virtual channel
                // unless canOPEN_ACCEPT_VIRTUAL is given.
                if (!Initialized)
                    return (int)canStatus.canERR_NOTINITIALIZED;
                if (channel != 0)
                    return (int)canStatus.canERR_NOTFOUND;

                int handle = 0;
                while (Handles.ContainsKey(handle))
                    handle++;
                Handles[handle] = new Handle();
                return handle;
            }
        }

        public static canStatus canClose(int handle)
        {
            lock (Sync)
            {
                if (!Handles.Remove(handle))
                    return canStatus.canERR_INVHANDLE;
                // Frames left on the channel go with its last handle.
                if (Handles.Count == 0)
                    Frames.Clear();
                System.Threading.Monitor.PulseAll(Sync);
                return canStatus.canOK;
            }
        }

        /// <summary>
        /// freq is a bit rate in bit/s or one of the predefined rates -1 (1M) to -8 (83K).
        /// </summary>
        public static canStatus canSetBusParams(int handle, int freq, int tseg1, int tseg2, int sjw, int noSamp, int syncmode)
        {
            lock (Sync)
            {
                Handle h;
                if (!Handles.TryGetValue(handle, out h))
                    return canStatus.canERR_INVHANDLE;
                // tseg1, tseg2, sjw, noSamp and syncmode are ignored, and the rate is only stored,
                // never applied; CANlib uses the timing values when freq is a plain bit rate.
                if (freq == 0 || freq < -8)
                    return canStatus.canERR_PARAM;

                h.Bitrate = freq;
                return canStatus.canOK;
            }
        }

        public static canStatus canBusOn(int handle)
        {
            return SetBus(handle, true);
        }

        public static canStatus canBusOff(int handle)
        {
            return SetBus(handle, false);
        }

        public static canStatus canWrite(int handle, int id, byte[] msg, int dlc, int flag)
        {
            lock (Sync)
            {
                if (!Handles.ContainsKey(handle))
                    return canStatus.canERR_INVHANDLE;

                byte[] data = new byte[msg == null ? 0 : Math.Max(0, Math.Min(dlc, msg.Length))];
                if (data.Length > 0)
                    Array.Copy(msg, data, data.Length);
                Frames.Enqueue(new Frame() { Id = id, Data = data, Dlc = dlc, Flag = flag, Time = Clock.ElapsedMilliseconds });
                System.Threading.Monitor.PulseAll(Sync);
                return canStatus.canOK;
            }
        }

        /// <summary>
        /// Waits up to timeout ms for a frame; canERR_NOMSG if none came. time is in ms since the
        /// library was initialized.
        /// </summary>
        public static canStatus canReadWait(int handle, out int id, byte[] msg, out int dlc, out int flag, out long time, long timeout)
        {
            id = 0;
            dlc = 0;
            flag = 0;
            time = 0;
            lock (Sync)
            {
                if (!Handles.ContainsKey(handle))
                    return canStatus.canERR_INVHANDLE;

                Stopwatch waited = Stopwatch.StartNew();
                while (Frames.Count == 0)
                {
                    long left = timeout - waited.ElapsedMilliseconds;
                    if (left <= 0)
                        return canStatus.canERR_NOMSG;
                    System.Threading.Monitor.Wait(Sync, (int)left);
                    if (!Handles.ContainsKey(handle))
                        return canStatus.canERR_INVHANDLE;
                }

                Frame frame = Frames.Dequeue();
                id = frame.Id;
                dlc = frame.Dlc;
                flag = frame.Flag;
                time = frame.Time;
                if (msg != null)
                    Array.Copy(frame.Data, msg, Math.Min(frame.Data.Length, msg.Length));
                return canStatus.canOK;
            }
        }

        public static canStatus canReadErrorCounters(int handle, out int txErr, out int rxErr, out int ovErr)
        {
            // Error counters and bus statistics are always zero here; CANlib reports the
            // controller's counts.
            txErr = 0;
            rxErr = 0;
            ovErr = 0;
            return Check(handle);
        }

        public static canStatus canRequestBusStatistics(int handle)
        {
            return Check(handle);
        }

        public static canStatus canGetBusStatistics(int handle, out canBusStatistics stat)
        {
            stat = new canBusStatistics();
            return Check(handle);
        }

        public static canStatus canGetErrorText(canStatus err, out string buf_str)
        {
            switch (err)
            {
                case canStatus.canOK: buf_str = "No error"; break;
                case canStatus.canERR_PARAM: buf_str = "Error in parameter"; break;
                case canStatus.canERR_NOMSG: buf_str = "No messages available"; break;
                case canStatus.canERR_NOTFOUND: buf_str = "Specified channel not found"; break;
                case canStatus.canERR_NOTINITIALIZED: buf_str = "Library not initialized"; break;
                case canStatus.canERR_INVHANDLE: buf_str = "Handle is invalid"; break;
                case canStatus.canERR_NOT_SUPPORTED: buf_str = "Operation not supported"; break;
                // Codes not listed get "Error" plus the enum name, where CANlib has its own text
                // for each code.
                default: buf_str = "Error " + err.ToString(); break;
            }
            return canStatus.canOK;
        }

        private static canStatus Check(int handle)
        {
            lock (Sync)
            {
                return Handles.ContainsKey(handle) ? canStatus.canOK : canStatus.canERR_INVHANDLE;
            }
        }

        private static canStatus SetBus(int handle, bool onBus)
        {
            lock (Sync)
            {
                Handle h;
                if (!Handles.TryGetValue(handle, out h))
                    return canStatus.canERR_INVHANDLE;
                h.OnBus = onBus;
                return canStatus.canOK;
            }
        }
    }
}
