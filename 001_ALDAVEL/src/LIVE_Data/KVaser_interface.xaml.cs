using canlibCLSNET;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ALDAVEL.Custom_Windows;
using ALDAVEL.LIVE_Data.Live_Data_Models;

namespace ALDAVEL.LIVE_Data
{
    /// <summary>
    /// Owns one CANlib channel, a background reader and the shared received-frame list;
    /// SetInterface, then Initialize, must run before any member that touches IfDesc.
    /// </summary>
    public class KVaser_interface
    {
        /// <summary>
        /// Class to aid in binding hardware descriptions to Combobox
        /// User selects one which is then passed to the canlib drivers to used the corresponding hardware
        /// </summary>
        public class InterfaceDescription
        {
            /// <summary>
            /// The background worker that will continuously read CAN messages from this particular channel / hardware
            /// </summary>
            public BackgroundWorker dumper;
            /// <summary>
            /// The channel handle that is initialized when hardware is selected
            /// </summary>
            public int handle = -1;
            /// <summary>
            /// The channel number (total number of channels could be checked with enumerateHW)
            /// </summary>
            public int channel = -1;
            /// <summary>
            /// Flag to check if the channel is on bus or not
            /// </summary>
            public bool onBus = false;
            /// <summary>
            /// This particular hardware's baudrate settings, has to be binded afterwards (using Combobox)
            /// </summary>
            public int bitrate = -1;
        }

        /// <summary>
        /// Private enum to aid in binding baudrate settings to Combobox 
        /// DOES NOT CHANGE KVASER BAUDRATES
        /// </summary>
        private enum KVaserBaudrate
        {
            /// <summary>
            /// Negative values are passed straight to canSetBusParams as the bitrate, so each value
            /// must keep matching its label; reordering or renumbering changes the bus speed
            /// actually set.
            /// </summary>
            BAUD_83K = -8,
            BAUD_50K = -7,
            BAUD_62K = -6,
            BAUD_100K = -5,
            BAUD_125K = -4,
            BAUD_250K = -3,
            BAUD_500K = -2,
            BAUD_1M = -1
        }

        /// <summary>
        /// Class definition for CAN messages at KVaser level
        /// </summary>
        public class KVaserCanMsg
        {
            /// <summary>
            /// CAN Message ID
            /// </summary>
            public int ID;
            /// <summary>
            /// Data length
            /// </summary>
            public int DLC; 
            /// <summary>
            /// flags to indicate BSL/ESI/EDL in CAN-FD
            /// </summary>
            public int FLAGS;
            /// <summary>
            /// Data bytes
            /// </summary>
            public byte[] DATA;
            /// <summary>
            /// Timestamp for the message
            /// </summary>
            public long TIME;
            /// <summary>
            /// Same timestamp as above (TIME) but with DateTime object now
            /// </summary>
            public DateTime ReceivedTimestamp;
        }


        /// <summary>
        /// Hardware description that user had selected to initialize / use
        /// </summary>
        private InterfaceDescription IfDesc;
        /// <summary>
        /// CAN manager that controls everything. aids in messages and signals, logging, calculations
        /// </summary>
        private CAN_Manager Manager;
        /// <summary>
        /// Records whether canInitializeLibrary returned without throwing; HarwareCheck retries the
        /// load while this is false.
        /// </summary>
        public bool DriversInitialized
        {
            get { return _DriversInitialized; }
            private set
            {
                if (value == _DriversInitialized) return; _DriversInitialized = value;
            }
        }
        private bool _DriversInitialized = false;

        public KVaser_interface(CAN_Manager manager)
        {
            Manager = manager;

            try
            {
                Canlib.canInitializeLibrary();
                DriversInitialized = true;
            }
            catch (Exception)
            {
                DriversInitialized = false;
            }
        }


        /// <summary>
        /// This method enumerates connected KVaser hardware 
        /// Will not initialize anything
        /// </summary>
        /// <returns></returns>
        public List<string> HarwareCheck()
        {
    

            try
            {
                if (!DriversInitialized)
                {
                    // Unloading first resets a partly loaded driver before the retry; any
                    // exception here is swallowed and enumeration is still attempted below.
                    Canlib.canUnloadLibrary();
                    Canlib.canInitializeLibrary();
                }

            }
            catch (Exception)
            {
                // do nothing
            }

            List<string> lst = new List<string>();

            Canlib.canStatus stat;
            int numchannels;

            stat = Canlib.canGetNumberOfChannels(out numchannels);
            if (stat != Canlib.canStatus.canOK)
            {
                CustomMessageBox cmb = new CustomMessageBox("ERROR in KVaser_Interface: failed enumerating KVASER channels", MessageBoxImage.Error)
                {
                    Owner = Application.Current.MainWindow
                };
                cmb.ShowDialog();

                // Callers get null rather than an empty list on failure, so they must check for
                // null.
                return null;
            }


            for (int i = 0;i < numchannels; i++)
            {
                stat = Canlib.canGetChannelData(i, Canlib.canCHANNELDATA_CHANNEL_NAME, out object name);
                // Channels with no readable name are skipped, so list positions need not match
                // channel numbers one to one.
                if (name != null)
                    lst.Add(name.ToString());
            }

            return lst;
        }


        /// <summary>
        /// Get the possible baudrate options that KVaser provides up to 1MHz
        /// </summary>
        /// <returns>List of labels</returns>
        public List<string> GetBaudRates()
        {
            return Enum.GetNames(typeof(KVaserBaudrate)).ToList();
        }

        /// <summary>
        /// Set the baudrate for the current hardware
        /// </summary>
        /// <param name="br">sent enum has index and label</param>
        public void SetBaudRate(SelectedItem br)
        {
            KVaserBaudrate KbR;

            // If the label does not parse, KbR stays at its default of zero and zero is sent as
            // the bitrate.
            Enum.TryParse(br.label, out KbR);

            IfDesc.bitrate = (int)KbR;
            Canlib.canStatus status = Canlib.canSetBusParams(IfDesc.handle, IfDesc.bitrate, 0, 0, 0, 0, 0);
        }


        /// <summary>
        /// Set the hardware of interace
        /// </summary>
        /// <param name="hW">sent object from Combobox has index and value (label)</param>
        public void SetInterface(SelectedItem hW)
        {
            IfDesc = new InterfaceDescription();
            // The combobox index is offset by one, so index 1 opens channel 0; index 0 gives
            // channel -1.
            IfDesc.channel = hW.index - 1;

            int HNDL = Canlib.canOpenChannel(IfDesc.channel, Canlib.canOPEN_ACCEPT_VIRTUAL);
            // canOpenChannel returns either a handle (>= 0) or a negative status code, which is
            // why the result is cast to a status for reporting.
            CheckStatus("Open channel", (Canlib.canStatus)HNDL);
            if (HNDL < 0)
            {
                // On failure IfDesc.handle stays at -1, which also stops the reader loop from ever
                // running.
                return;
            }
            else IfDesc.handle = HNDL;
        }

        /// <summary>
        /// The function to initialize settings as well as the background worker that reads CAN messages and removes from buffer
        /// </summary>
        public void Initialize()
        {
            //prepare and setup dumper thread
            IfDesc.dumper = new BackgroundWorker();
            // ProgressChanged runs on the thread that started the worker, so ProcessMessage can
            // touch UI-bound measurement lists without extra locking.
            IfDesc.dumper.DoWork += ReadMessages;
            IfDesc.dumper.WorkerReportsProgress = true;
            IfDesc.dumper.ProgressChanged += ProcessMessage;
        }
        //dumper
        /// <summary>
        /// Background worker loop
        /// </summary>
        /// <param name="sender">canbus worker</param>
        /// <param name="e">no arguments used</param>
        private void ReadMessages(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;


            Canlib.canStatus stat;
            int Id, dlc, flag;
            long time;
            // One buffer is reused for every read; it is cloned below so stored messages do not
            // share it.
            byte[] buffer = new byte[8];

            bool testbool = true;

            // Bus on is also done in InitializeConnection before the worker starts.
            stat = Canlib.canBusOn(IfDesc.handle);
            // Loop ends only when Uninitialize clears onBus or the handle is reset; the 50 ms read
            // timeout bounds how long that takes to be noticed.
            while (IfDesc.onBus && IfDesc.handle >= 0) //once we are on bus
            {
                stat = Canlib.canReadWait(IfDesc.handle, out Id, buffer, out dlc, out flag, out time, 50);
                if (stat == Canlib.canStatus.canOK) //if message was correctly received 
                {
                    KVaserCanMsg x = new KVaserCanMsg() { ID = Id, DLC = dlc, FLAGS = flag, TIME = time, ReceivedTimestamp = DateTime.Now } ;
                    // Frames with DLC zero get a fresh zeroed 8-byte array, so DATA is never null;
                    // with DLC > 0 all 8 bytes are copied, including stale ones past DLC.
                    if (dlc > 0) x.DATA = buffer.Clone() as byte[];
                    else x.DATA = new byte[8];

                    // The list grows without bound while on bus; GetMessages and GetMessagesFrom
                    // take the same lock.
                    lock (Received_Messages)
                    {
                        Received_Messages.Add(x);
                    }
                    //inform the main thread with the last read message
                    bw.ReportProgress(0, x);
                }
                else if (stat != Canlib.canStatus.canERR_NOMSG)
                {
                    // Percentage 100 marks an error report whose UserState is a canStatus instead
                    // of a message; canERR_NOMSG is just a read timeout and is not reported.
                    bw.ReportProgress(100, stat);
                }
            }

            //once loop ends we can go off bus and close the channel
            Canlib.canBusOff(IfDesc.handle);
        }
        /// <summary>
        /// UI background worker progress function, works as a callback for any worker progress updates
        /// </summary>
        /// <param name="sender">sent by worker</param>
        /// <param name="e">has progress report %, used as flag whether message was read correclty. if wasn't will send error code</param>
        private void ProcessMessage(object sender, ProgressChangedEventArgs e)
        {
            //handle a message only if no errors

            if(e.ProgressPercentage == 0) //successfully received and unpacked a CAN message,no error -> progress percentage is 0
            {
                // Cast is valid only because percentage 0 is reported solely with a KVaserCanMsg.
                KVaserCanMsg theMsg = (KVaserCanMsg) e.UserState;

                // if msg is in DBC, open it!
                DbcMsgModel MSG = Manager.m_DbcMsgList.Find(x => x.DbcMsgCanId == theMsg.ID);
                if(MSG != null)
                {
                    //get the signals!
                    foreach (DbcSignalModel signal in MSG.DbcMsgSignalList)
                    {
                        // Signals store their message's id when parsed, so this normally always
                        // matches the outer lookup.
                        if(signal.DbcSignalCanId == theMsg.ID) 
                        {
                            CANSignalManipulation SIGMAN = new CANSignalManipulation();

                            Measurement SIG = Manager.m_MeasList.Find(x => x.Name == signal.DbcSignalName);
                            if(SIG != null)
                            {
                                SIG.Value = SIGMAN.ExtractSignalValueFromCANMessage(theMsg.DATA, signal);
                                // The first value of a signal fixes its time origin; later samples
                                // are offset from this frame's hardware timestamp.
                                if (SIG.IsPlotted == false)
                                {
                                    SIG.zeroTS = (uint)theMsg.TIME;
                                    SIG.FirstValueReceived_TimeStamp = DateTime.Now.TimeOfDay;
                                    SIG.IsPlotted = true;
                                }

                                // Unsigned subtraction wraps if the timestamp counter wraps, still
                                // giving the forward difference modulo 2^32.
                                uint cms = (uint) theMsg.TIME - SIG.zeroTS;

                                TimeSpan timediff = SIG.FirstValueReceived_TimeStamp - Manager.LiveData_Record_Timestamp;
                                // X position in seconds = record start + (first arrival - record
                                // start) + ms since first frame; e.g. 10 s + 2.5 s + 1500 ms gives
                                // 14.0.
                                SIG.XList.Add((float) ( Manager.LiveData_Record_Timestamp.TotalSeconds + timediff.TotalSeconds + ((double) cms / 1000.0)  )   );
                               
                                SIG.YList.Add(SIG.Value);
                            }
                        }
                       
                    }
                }

                
                
                

            }
            else CheckStatus("Reading", (Canlib.canStatus)e.UserState);
        }


        /// <summary>
        /// Sends a CAN Message to the bus
        /// </summary>
        /// <param name="msg">KVaser can message object</param>
        public void SendMessage(KVaserCanMsg msg)
        {
            // Writes to IfDesc.handle and reports the returned status.
            Canlib.canStatus stat = Canlib.canWrite(IfDesc.handle, msg.ID, msg.DATA, msg.DLC, msg.FLAGS);
            CheckStatus("Write", stat);
        }

        /// <summary>
        /// Intializes the connection and will start the background worker to read CAN messages
        /// </summary>
        /// <param name="sender">Button that's been clicked to initialize</param>
        /// <param name="e">needed for ok status check</param>
        public void InitializeConnection(object sender, RoutedEventArgs e)
        {
            Canlib.canStatus stat = Canlib.canBusOn(IfDesc.handle);
            CheckStatus("Bus on", stat);
            if (stat == Canlib.canStatus.canOK)
            {
                IfDesc.onBus = true;
                // Guard prevents RunWorkerAsync throwing when the worker is still running from an
                // earlier connect.
                if (IfDesc.dumper.IsBusy == false)
                {
                    IfDesc.dumper.RunWorkerAsync();
                }
            }
        }
        /// <summary>
        /// Checks status of the outcome of a call and prints the result to the console
        /// </summary>
        /// <param name="action">the name of the call, used in the printed line</param>
        /// <param name="status">status of the call, if not OK its error text is printed</param>
        private void CheckStatus(string action, Canlib.canStatus status)
        {
            if (status != Canlib.canStatus.canOK)
            {
                string buff;
                Canlib.canGetErrorText(status, out buff);

                Console.WriteLine(action + " failed: " + buff );
            }
            else
            {
                Console.WriteLine(action + " succeeded");
            }
        }

        /// <summary>
        /// New signal update event handler, used with events bnetween KVaser_interface and MainWindow_CAN
        /// </summary>
        /// <param name="source">invoking object</param>
        /// <param name="e">UpdateSignalsEventArgs</param>
        public delegate void UpdateSignalsHandler(object source, UpdateSignalsEventArgs e);
        /// <summary>
        /// Event that KVaser_interface invokes, catcher is Mainwindow_CAN
        /// </summary>
        public event UpdateSignalsHandler UpdateSignals;


        /// <summary>
        /// Join the messages as a long string to save 
        /// Format:
        /// ------;-------------;----------------;-------------;
        /// 0     ;      1      ;       2        ;     3       ;
        /// Number, Time Offset,   ID (Hex),    |Data Length
        /// 
        /// </summary>
        /// <returns>list of strings that indicate messages</returns>
        internal List<string> FormatLines()
        {
            List<string> lines = new List<string>();
            try
            {

                var messages = GetMessages();

                // Header and rows are produced only when there are messages; an empty or failed
                // read returns an empty list.
                if (messages.Count > 0)
                {
                    var firstMessage = messages.FirstOrDefault();
                    var initialTime = messages[0].ReceivedTimestamp;
                    string segmentSeperator = "  ";

                    // Column widths come from the largest count and timestamp so values
                    // right-align, e.g. 1234 messages gives a width of 4.
                    int messageCounterSize = (messages.Count.ToString()).Length;
                    int timeStampSize = messages.OrderByDescending(x => x.TIME).First().TIME.ToString().Length;

                    string topSegment = "; ";
                    string bottomSegment = "; ";
                    // A label line is emitted at each column's midpoint and a "|" marker appended
                    // there, so each label sits above its column.
                    for (int i = 0; i < messageCounterSize; i++)
                    {
                        bottomSegment += "-";
                        if (i == messageCounterSize / 2)
                        {
                            lines.Add(topSegment + "Message Number");
                            topSegment += "|";
                        }
                        else topSegment += " ";
                    }

                    topSegment += segmentSeperator;
                    bottomSegment += segmentSeperator;
                    for (int i = 0; i < timeStampSize; i++)
                    {
                        bottomSegment += "-";
                        if (i == timeStampSize / 2)
                        {
                            lines.Add(topSegment + "Time Offset (ms)");
                            topSegment += "|";
                        }
                        else topSegment += " ";
                    }

                    topSegment += segmentSeperator;
                    bottomSegment += segmentSeperator;
                    lines.Add(topSegment + "   ID (Hex)");
                    topSegment += "   |    " + segmentSeperator;
                    lines.Add(topSegment + "Data Length");
                    topSegment += "|" + segmentSeperator;
                    lines.Add(topSegment + "Data Bytes (Hex)");
                    topSegment += "|";
                    lines.Add(topSegment);
                    bottomSegment += "--------" + segmentSeperator + "-" + segmentSeperator + "-- -- -- -- -- -- -- --";
                    lines.Add(bottomSegment);
                    // IndexOf is a linear search per row, making the loop quadratic in message
                    // count.
                    foreach (var msg in messages)
                    {
                        string[] bytesHex = new string[msg.DATA.Length];
                        for (int i = 0; i < msg.DATA.Length; i++)
                            bytesHex[i] = msg.DATA[i].ToString("X2");

                        lines.Add(
                            (
                            segmentSeperator
                            + string.Format("{0," + messageCounterSize + "}", messages.IndexOf(msg))
                            + segmentSeperator
                            + string.Format("{0," + timeStampSize + "}", msg.TIME)
                            + segmentSeperator
                            + string.Format("{0," + 8 + "}", msg.ID.ToString("X2"))
                            + segmentSeperator
                            + msg.DLC.ToString()
                            + segmentSeperator
                            + string.Join(" ", bytesHex)
                            )
                            );

                    }
                }
            }
            catch (Exception) { }

            return lines;
        }


        /// <summary>
        /// This version of Update takes the measurements as they are from .Net side (fully packed) and sends them all together
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="args"></param>
        public void Update(object Sender, EventArgs args)
        {
            Canlib.canStatus stat;
            int txe, rxe, ovr;
            // Error counters are read only to decide the error level; only a successful read sets
            // ERROR_LVL.
            stat = Canlib.canReadErrorCounters(IfDesc.handle, out txe, out rxe, out ovr);

            Canlib.canRequestBusStatistics(IfDesc.handle);
            Canlib.canBusStatistics stats;
            Canlib.canGetBusStatistics(IfDesc.handle, out stats);

            List<BasicSignalContainer> SignalContainers = new List<BasicSignalContainer>();

            foreach (Measurement msr in Manager.m_MeasList)
            {
                // Values and timestamps are copied before the lists are cleared, so each event
                // carries only samples since the last Update.
                BasicSignalContainer sc = new BasicSignalContainer()
                {
                    Name = msr.Name,
                    Values = new List<float>(msr.YList),
                    TimeStamps = new List<float>(msr.XList),
                    Minimum = msr.Minimum,
                    Maximum = msr.Maximum,
                    Unit = msr.Unit,
                    SourceGroup = msr.MessageHexID
                };

                msr.XList.Clear();
                msr.YList.Clear();

                SignalContainers.Add(sc);
            }

            if(stat == Canlib.canStatus.canOK) Manager.ERROR_LVL = 1;

            //now invoke the event
            if(UpdateSignals != null)
            {
                UpdateSignals.Invoke(this, new UpdateSignalsEventArgs(SignalContainers));
            }


        }

       
        /// <summary>
        /// Signal that KVaser_Interface sends to UI containing the filled signal containers
        /// </summary>
        public class UpdateSignalsEventArgs : EventArgs
        {
            private List<BasicSignalContainer> m_Signals;

            public UpdateSignalsEventArgs(List<BasicSignalContainer> ToUpdate)
            {
                m_Signals = ToUpdate;
            }

            public List<BasicSignalContainer> Signals {get {return m_Signals;}}
        }


        /// <summary>
        /// Turns off channel, clears buffers and frees up the resources
        /// </summary>
        public void Uninitialize()
        {
            Canlib.canStatus stat = Canlib.canBusOff(IfDesc.handle);
            CheckStatus("Bus off", stat);

            // The worker checks this flag only between reads, so it may still run briefly after
            // bus off and close.
            IfDesc.onBus = false; // force background thread to end if it hasn't

            stat = Canlib.canClose(IfDesc.handle);
            CheckStatus("Closing channel", stat);
            IfDesc.handle = -1;
        }
        /// <summary>
        /// Cleans the driver up, must be called at the end of the life cycle 
        /// </summary>
        public void UnloadLibrary()
        {
            if (DriversInitialized)
            {
                Canlib.canUnloadLibrary();
                // The backing field is written directly so the property setter is bypassed.
                _DriversInitialized = false;
            }
        }


        /// <summary>
        /// A thread safe getter that reads the messages inside circular buffer
        /// </summary>
        /// <returns>Message list that was found in the buffer</returns>
        public List<KVaserCanMsg> GetMessages()
        {
            try
            {
                lock (Received_Messages)
                {
                    int N = Received_Messages.Count;
                    List<KVaserCanMsg> msgs = new List<KVaserCanMsg>();
                    for (int i = 0; i < N; i++)
                    {
                        msgs.Add(Received_Messages[i]);
                    }

                    return msgs;
                }
            }
            catch (Exception e)
            {
                // Returns null after a failure, so callers must handle null as well as an empty
                // list.
                Controller.LogError("ERROR in KVaser_Interface GetMessages :\n" + e.Message);
            }

            return null;
        }

        /// <summary>
        /// this method separates only the new signals for UI to display
        /// </summary>
        /// <returns>messages not sent to UI yet</returns>
        public List<KVaserCanMsg> GetMessagesFrom(int startIndex)
        {
            try
            {
                lock (Received_Messages)
                {
                    // Skip past the end yields an empty list rather than an error.
                    return Received_Messages.Skip(startIndex).ToList();
                }
            }
            catch (Exception e)
            {
                Controller.LogError("ERROR in KVaser_Interface GetMessagesFrom :\n" + e.Message);
            }

            return null;
        }



        private List<KVaserCanMsg> Received_Messages = new List<KVaserCanMsg>();
    }
}
