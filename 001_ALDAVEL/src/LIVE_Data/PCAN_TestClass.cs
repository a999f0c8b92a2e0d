/*
 * Receives CAN frames from a PCAN-Basic channel, decodes the signals named in a loaded DBC
 * description, and hands batches of time-stamped values to subscribers for plotting. SetHardware,
 * SetBaudrate, SetDBC and InitializeBasicComponents prepare state; then InitializeConnection opens
 * the channel, starts a background thread that waits on a receive event, and starts a 100 ms
 * dispatcher timer. When the event fires, the thread runs ReadMessages on the main window's
 * dispatcher, which drains the receive queue and appends value and time points to each matching
 * Measurement. Each timer tick maps the channel status to an error level, copies and clears those
 * point lists, and raises UpdateSignals; CloseConnection stops the timer, releases the channel and
 * ends the thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using Peak.Can.Basic;
using ALDAVEL.LIVE_Data.Live_Data_Models;

namespace ALDAVEL.LIVE_Data
{
    /// <summary>
    /// Bindable properties raise PropertyChanged only when the new value differs from the stored
    /// one, so setting the same status or level every tick does not cause extra UI updates.
    /// </summary>
    public class PCAN_TestClass : INotifyPropertyChanged
    {
        
        /// <summary>
        /// Its native handle is registered with the driver as the receive event in
        /// CANReadThreadFunc; being auto-reset, each successful wait consumes one signal.
        /// </summary>
        AutoResetEvent m_ReceiveEvent;
        Thread m_ReadThread;
        /// <summary>
        /// Wraps ReadMessages so the read thread can pass it to Dispatcher.Invoke.
        /// </summary>
        private delegate void ReadDelegateHandler();
        ReadDelegateHandler m_ReadDelegate;

        /// <summary>
        /// Supplies the main window whose dispatcher runs every queue read.
        /// </summary>
        Model Model;

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // Raise the PropertyChanged event, passing the name of the property whose value has changed.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private TPCANStatus m_CAN_Status = TPCANStatus.PCAN_ERROR_UNKNOWN;
        public TPCANStatus CAN_Status
        {
            get
            {
                return m_CAN_Status;
            }
            set
            {
                if (m_CAN_Status == value)
                    return;

                m_CAN_Status = value;
                NotifyPropertyChanged("CAN_Status");
            }
        }
        /// <summary>
        /// Counts bus and queue error flags seen by the timer tick; it is never reset here, so it
        /// only grows while the object lives.
        /// </summary>
        public int m_ERROR_Counter = 0;
        public int ERROR_Counter
        {
            get
            {
                return m_ERROR_Counter;
            }
            set
            {
                if (m_ERROR_Counter == value)
                    return;

                m_ERROR_Counter = value;
                NotifyPropertyChanged("ERROR_Counter");
            }
        }
        /// <summary>
        /// Starts at 4, the highest level the tick can assign, until the first tick computes a real
        /// level from the channel status.
        /// </summary>
        public int m_ERROR_LVL = 4;
        public int ERROR_LVL
        {
            get
            {
                return m_ERROR_LVL;
            }
            set
            {
                if (m_ERROR_LVL == value)
                    return;

                m_ERROR_LVL = value;
                NotifyPropertyChanged("ERROR_LVL");
            }
        }

        /// <summary>
        /// Time of day used as the zero point for the X values of every measurement; the
        /// constructor sets it.
        /// </summary>
        private TimeSpan m_LiveData_Record_Timestamp = new TimeSpan();
        public TimeSpan LiveData_Record_Timestamp
        {
            get
            {
                return m_LiveData_Record_Timestamp;
            }
            set
            {
                if (m_LiveData_Record_Timestamp == value)
                    return;

                m_LiveData_Record_Timestamp = value;
                NotifyPropertyChanged("LiveData_Record_Timestamp");
            }
        }

        /// <summary>
        /// Created with the object, so it ticks on the dispatcher of the thread that constructed
        /// this class.
        /// </summary>
        private DispatcherTimer UpdateTimer = new DispatcherTimer();
        /// <summary>
        /// Kept so InitializeConnection can unsubscribe the previous handler before adding a new
        /// one, which stops repeated connects from stacking handlers.
        /// </summary>
        private EventHandler m_TickHandler;
        /// <summary>
        /// Raised on every tick without a null check, so a subscriber must be attached before
        /// InitializeConnection starts the timer.
        /// </summary>
        public event UpdateSignalsHandler UpdateSignals;
        /// <summary>
        /// Carries the per-tick batch; the lists inside are fresh copies, so the receiver may keep
        /// them after the source lists are cleared.
        /// </summary>
        public class UpdateSignalsEventArgs : EventArgs
        {
            private List<BasicSignalContainer> m_Signals;
            public UpdateSignalsEventArgs(List<BasicSignalContainer> ToUpdate)
            {
                m_Signals = ToUpdate;
            }
            public List<BasicSignalContainer> Signals { get { return m_Signals;} }
        }
        public delegate void UpdateSignalsHandler(object source, UpdateSignalsEventArgs e);

        /// <summary>
        /// Decoded DBC messages; ProcessData looks them up by CAN ID.
        /// </summary>
        private List<DbcMsgModel> m_DbcMsgList = new List<DbcMsgModel>();
        /// <summary>
        /// One entry per plottable signal, matched to decoded signals by name; it accumulates
        /// points between ticks.
        /// </summary>
        private List<Measurement> m_MeasList = new List<Measurement>();

        /// <summary>
        /// Set before the read thread starts; the thread loop and the drain loop in ReadMessages
        /// both stop once it is false.
        /// </summary>
        private bool Reading = false;
        private int m_iCANTimeout = 0;
        /// <summary>
        /// Selects which read routine ReadMessages calls for each queue entry.
        /// </summary>
        private bool m_IsFD = false;

        /// <summary>
        /// Shared MessageStatus entries guarded by its SyncRoot; it stays null until
        /// InitializeBasicComponents runs.
        /// </summary>
        ArrayList m_LastMsgsList = null;
        ushort m_PcanHandle;
        TPCANType m_HwType;
        TPCANBaudrate m_Baudrate;

        public PCAN_TestClass(Model model)
        {
            this.Model = model;
            // Fixes the time origin when the object is built, not when the connection opens, so
            // plotted times count from construction.
            this.LiveData_Record_Timestamp = DateTime.Now.TimeOfDay;

        }
        
        /// <summary>
        /// Tracks the latest frame seen for one ID and message type, with a receive count and the
        /// previous timestamp for period display.
        /// </summary>
        private class MessageStatus
        {
            TPCANMsgFD m_Msg;
            UInt64 m_TimeStamp, m_oldTimeStamp;
            int m_iIndex, m_Count;
            bool m_bShowPeriod, m_bWasChanged;
            public MessageStatus(TPCANMsgFD canMsg, UInt64 canTimestamp, int listIndex)
            {
                m_Msg = canMsg;
                m_TimeStamp = canTimestamp;
                // Old and new timestamps start equal, so a fresh entry shows a period of 0.0.
                m_oldTimeStamp = canTimestamp;
                m_iIndex = listIndex;
                m_Count = 1;
                m_bShowPeriod = true;
                m_bWasChanged = false;
            }

            /// <summary>
            /// Keeps the prior timestamp before overwriting it, so GetTimeString can compute the
            /// gap between the last two frames.
            /// </summary>
            public void Update(TPCANMsgFD canMsg, UInt64 canTimestamp)
            {
                m_Msg = canMsg;
                m_oldTimeStamp = m_TimeStamp;
                m_TimeStamp = canTimestamp;
                m_bWasChanged = true;
                m_Count += 1;
            }

            public TPCANMsgFD CANMsg
            {
                get { return m_Msg; }
            }

            public UInt64 Timestamp
            {
                get { return m_TimeStamp; }
            }

            public int Position
            {
                get { return m_iIndex; }
            }

            public string TypeString
            {
                get { return GetMsgTypeString(); }
            }

            public string IdString
            {
                get { return GetIdString(); }
            }

            public string DataString
            {
                get { return GetDataString(); }
            }

            public int Count
            {
                get { return m_Count; }
            }

            public bool ShowingPeriod
            {
                get { return m_bShowPeriod; }
                set
                {
                    // XOR is true only when the value actually flips, so setting the same value
                    // does not mark the entry as changed.
                    if (m_bShowPeriod ^ value)
                    {
                        m_bShowPeriod = value;
                        m_bWasChanged = true;
                    }
                }
            }

            public bool MarkedAsUpdated
            {
                get { return m_bWasChanged; }
                set { m_bWasChanged = value; }
            }

            public string TimeString
            {
                get { return GetTimeString(); }
            }

            /// <summary>
            /// Divides the raw timestamps by 1000 and shows either the gap to the previous frame or
            /// the absolute time; for example, timestamps 1500 then 2800 give (2800 − 1500) / 1000
            /// = 1.3, shown as "1.3".
            /// </summary>
            private string GetTimeString()
            {
                double fTimeStamp = (m_TimeStamp / 1000.0);
                if (m_bShowPeriod)
                    fTimeStamp -= (m_oldTimeStamp / 1000.0);

                return fTimeStamp.ToString("F1");
            }

                  /// <summary>
                  /// Remote frames carry no payload, so they get a fixed label; otherwise the DLC
                  /// is turned into a byte count and each byte is printed as two hex digits
                  /// followed by a space.
                  /// </summary>
                  private string GetDataString()
                    {
                        StringBuilder strTemp = new StringBuilder();

                        if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_RTR) == TPCANMessageType.PCAN_MESSAGE_RTR)
                            return "Remote Request";
                        else
                        {
                            // A frame without the FD flag is treated as classic CAN, so
                            // GetLengthFromDLC caps its length at 8.
                            for (int i = 0; i < GetLengthFromDLC(m_Msg.DLC, ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_FD) == 0)); i++)
                            {
                                strTemp.AppendFormat("{0:X2} ", m_Msg.DATA[i]);
                            }
                        }

                        return strTemp.ToString();
                    }


            /// <summary>
            /// Extended IDs are padded to 8 hex digits and standard IDs to 3, each followed by "h".
            /// </summary>
            private string GetIdString()
            {
                // We format the ID of the message and show it
                //
                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_EXTENDED) == TPCANMessageType.PCAN_MESSAGE_EXTENDED)
                    return string.Format("{0:X8}h", m_Msg.ID);
                else
                    return string.Format("{0:X3}h", m_Msg.ID);
            }

            /// <summary>
            /// Status and error frames return early with a fixed label; otherwise the text starts
            /// with EXT or STD and adds either /RTR or a bracketed list of the FD, BRS and ESI
            /// flags.
            /// </summary>
            private string GetMsgTypeString()
            {
                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_STATUS) == TPCANMessageType.PCAN_MESSAGE_STATUS)
                    return "STATUS";

                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_ERRFRAME) == TPCANMessageType.PCAN_MESSAGE_ERRFRAME)
                    return "ERROR";

                string strTemp;

                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_EXTENDED) == TPCANMessageType.PCAN_MESSAGE_EXTENDED)
                    strTemp = "EXT";
                else
                    strTemp = "STD";

                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_RTR) == TPCANMessageType.PCAN_MESSAGE_RTR)
                    strTemp += "/RTR";
                else
                    if (m_Msg.MSGTYPE > TPCANMessageType.PCAN_MESSAGE_EXTENDED)
                {
                    strTemp += " [ ";
                    if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_FD) == TPCANMessageType.PCAN_MESSAGE_FD)
                        strTemp += " FD";
                    if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_BRS) == TPCANMessageType.PCAN_MESSAGE_BRS)
                        strTemp += " BRS";
                    if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_ESI) == TPCANMessageType.PCAN_MESSAGE_ESI)
                        strTemp += " ESI";
                    strTemp += " ]";
                }

                return strTemp;
            }
        }

        /// <summary>
        /// Maps a CAN DLC code to a payload byte count: codes 0 to 8 are the length itself, classic
        /// frames stop at 8, and FD codes 9 to 15 step through 12, 16, 20, 24, 32, 48 and 64; for
        /// example, DLC 13 on an FD frame gives 32, while on a standard frame it gives 8.
        /// </summary>
        public static int GetLengthFromDLC(int dlc, bool isSTD)
        {
            if (dlc <= 8)
                return dlc;

            // If the message is an Standard CAN Frame, then the retrieved DLC
            // cannot be greater than 8

            if (isSTD)
                return 8;

            switch (dlc)
            {
                case 9: return 12;
                case 10: return 16;
                case 11: return 20;
                case 12: return 24;
                case 13: return 32;
                case 14: return 48;
                case 15: return 64;
            }

            // Codes above 15 fall through and come back unchanged.
            return dlc;
        }
        
        /// <summary>
        /// Names follow the order of m_MeasList, which is DBC message order and then signal order
        /// within each message.
        /// </summary>
        public List<string> GetSignalNames()
        {
            List<string> Names = new List<string>();
            foreach (var item in m_MeasList)
            {
                Names.Add((item).Name);
            }
            return Names;
        }

        public void SetHardware(ushort hardware)
        {
            m_PcanHandle = hardware;
        }

        #region CAN_Operations
        public void SetBaudrate(TPCANBaudrate rate)
        {
            this.m_Baudrate = rate;
        }

        /// <summary>
        /// Reads one classic CAN frame; when the queue is not empty, the frame goes to the TPCANMsg
        /// overload of ProcessMessage, which leads to signal decoding.
        /// </summary>
        private TPCANStatus ReadMessage()
        {
            TPCANMsg CANMsg;			// Contains the message that is to be read
            TPCANTimestamp CANTimeStamp;	// Contains the time at which the message was received

            TPCANStatus stsResult = PCANBasic.Read(m_PcanHandle, out CANMsg, out CANTimeStamp);
            if (stsResult != TPCANStatus.PCAN_ERROR_QRCVEMPTY)
                ProcessMessage(CANMsg, CANTimeStamp); // Process the received message
            return stsResult;
        }

        /// <summary>
        /// Under the list's lock, updates the first entry with the same ID and message type, or
        /// hands the frame to InsertMsgEntry when none matches.
        /// </summary>
        private void ProcessMessage(TPCANMsgFD theMsg, UInt64 itsTimeStamp)
        {

            lock (m_LastMsgsList.SyncRoot)
            {
                foreach (MessageStatus msg in m_LastMsgsList)
                {
                    if ((msg.CANMsg.ID == theMsg.ID) && (msg.CANMsg.MSGTYPE == theMsg.MSGTYPE))
                    {
                        msg.Update(theMsg, itsTimeStamp);
                        return;
                    }
                }
                InsertMsgEntry(theMsg, itsTimeStamp);
            }
        }

        /// <summary>
        /// Copies a classic frame into an FD structure with a 64-byte buffer, so decoding needs
        /// only one message type; at most 8 data bytes are copied even if LEN says more.
        /// </summary>
        private void ProcessMessage(TPCANMsg theMsg, TPCANTimestamp itsTimeStamp)
        {
            //convert to FD-Message
            TPCANMsgFD fdMsg = new TPCANMsgFD();
            fdMsg.DATA = new Byte[64];
            fdMsg.ID = theMsg.ID;
            fdMsg.DLC = theMsg.LEN;
            for (int i = 0; i < ((theMsg.LEN <= 8)? theMsg.LEN : 8); i++)
                fdMsg.DATA[i] = theMsg.DATA[i];
            fdMsg.MSGTYPE = theMsg.MSGTYPE;

            ProcessData(fdMsg, itsTimeStamp);
            
        }

        private void ProcessData(TPCANMsgFD theMsg, TPCANTimestamp itsTimeStamp)
        {


            // The exact-equality check drops only pure status frames, not frames that carry the
            // status flag together with other flags.
            if (theMsg.MSGTYPE == TPCANMessageType.PCAN_MESSAGE_STATUS)
                return; // disable Status MSGs

            // Only the first DBC message with this CAN ID is used; frames with no matching ID are
            // ignored.
            DbcMsgModel msg = m_DbcMsgList.Find(x => x.DbcMsgCanId == theMsg.ID);
            if (msg != null)
            {
                //List of signals with corresponding to the received canmsg
                foreach (DbcSignalModel signal in msg.DbcMsgSignalList)
                {
                    if (signal.DbcSignalCanId == theMsg.ID)
                    {
                        CANSignalManipulation CAN_Data = new CANSignalManipulation();
                        //Match signal in measurement list and update value (the one that is plotted on graph)
                        Measurement meas = m_MeasList.Find(x => x.Name == signal.DbcSignalName);
                        if (meas != null)
                        {
                            // Overwrites the single current value; every sample is also kept in
                            // the point lists below until the next tick takes them.
                            meas.Value = CAN_Data.ExtractSignalValueFromCANMessage(theMsg.DATA, signal);
                        
                            m_iCANTimeout = 5;
                            // The first decoded sample fixes two origins, the hardware millisecond
                            // stamp and the wall-clock time of day, and later samples are placed
                            // relative to them.
                            if (!meas.IsPlotted)
                            {
                                meas.zeroTS = itsTimeStamp.millis;
                                meas.FirstValueReceived_TimeStamp = DateTime.Now.TimeOfDay;
                                meas.IsPlotted = true;
                            }
                            double diffTS = itsTimeStamp.millis - meas.zeroTS;
                            TimeSpan diff2 = meas.FirstValueReceived_TimeStamp - this.LiveData_Record_Timestamp;

                            // X is the record start time plus the wall-clock delay before the
                            // first sample plus the hardware time since then; for example, start
                            // 36000 s, first sample at 36002.5 s with zeroTS 1000, and a later
                            // frame at millis 1500 give 36000 + 2.5 + 0.5 = 36003.0.
                            meas.XList.Add((float)(this.LiveData_Record_Timestamp.TotalSeconds + diff2.TotalSeconds + diffTS / 1000.0));
                        
                            meas.YList.Add(meas.Value);
                        }
                    }
                }
            }
            else
            {
                // Unknown message
            }
        }

        /// <summary>
        /// Both the early return and the switch skip status-only frames; any other frame has all
        /// bytes of its data buffer written to the console as decimal values.
        /// </summary>
        private void InsertMsgEntry(TPCANMsgFD newMsg, UInt64 timeStamp)
        {
            if (newMsg.MSGTYPE == TPCANMessageType.PCAN_MESSAGE_STATUS)
                return; // disable Status MSGs

            switch (newMsg.MSGTYPE)
            {
                case TPCANMessageType.PCAN_MESSAGE_STATUS: return;

                default:
                    {
                        // Takes the same lock as ProcessMessage; the lock is reentrant on the same
                        // thread, so calling this from inside ProcessMessage does not block.
                        lock (m_LastMsgsList.SyncRoot)
                        {
                            string dataString = "";
                            foreach (byte b in newMsg.DATA)
                                dataString += b.ToString() + " ";
                            Console.WriteLine(dataString);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Called on the dispatcher thread each time the receive event fires, so all queued frames
        /// are handled in one pass.
        /// </summary>
        private void ReadMessages()
        {
            TPCANStatus stsResult;

            // We read at least one time the queue looking for messages.
            // If a message is found, we look again trying to find more.
            // If the queue is empty or an error occurr, we get out from
            // the dowhile statement.
            //
            do
            {
                stsResult = m_IsFD ? ReadMessageFD() : ReadMessage();
                if (stsResult == TPCANStatus.PCAN_ERROR_ILLOPERATION)
                    break;
            } while (Reading && (!(Convert.ToBoolean(stsResult & TPCANStatus.PCAN_ERROR_QRCVEMPTY))));
        }

        /// <summary>
        /// Reads one FD frame and returns only the driver status.
        /// </summary>
        private TPCANStatus ReadMessageFD()
        {
            TPCANMsgFD CANMsg;
            UInt64 CANTimeStamp;

            TPCANStatus stsResult = PCANBasic.ReadFD(m_PcanHandle, out CANMsg, out CANTimeStamp);
            return stsResult;
        }
        #endregion

        #region Form_Operations
        

        /// <summary>
        /// Must run before InitializeConnection: it creates the list, the delegate and the event
        /// that the read thread and ProcessMessage depend on.
        /// </summary>
        public void InitializeBasicComponents()
        {
            m_LastMsgsList = new System.Collections.ArrayList();
            
            m_ReadDelegate = new ReadDelegateHandler(ReadMessages);
            m_ReceiveEvent = new AutoResetEvent(false);
        }

        void CANReadThreadFunc()
        {
            // Passes the event's native handle to the driver as a 32-bit value, so the driver can
            // signal it when frames arrive.
            uint iBuffer = Convert.ToUInt32(m_ReceiveEvent.SafeWaitHandle.DangerousGetHandle().ToInt32());

            // Sets the handle of the Receive-Event.
            //
            TPCANStatus stsResult = PCANBasic.SetValue(m_PcanHandle, TPCANParameter.PCAN_RECEIVE_EVENT, ref iBuffer, sizeof(UInt32));

            // If there was an error, an error message is shown
            //
            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
            {
                MessageBox.Show(GetFormattedError(stsResult), "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            while (Reading)
            {
                try
                {
                    // We wait for 50 ms for event reception.
                    if (m_ReceiveEvent.WaitOne(50))
                    {
                        // Invoke is synchronous, so this thread waits until ReadMessages finishes
                        // on the dispatcher before waiting again.
                        this.Model.mainWindow.Dispatcher.Invoke(m_ReadDelegate, new object[] { });
                    }
                }
                catch
                {
                    return; // to avoid messing up when closing the app while reading
                }
            }
        }

        /// <summary>
        /// Uses a 256-character buffer for the driver's error text; if the lookup fails, the status
        /// code is shown in hex instead.
        /// </summary>
        private string GetFormattedError(TPCANStatus error)
        {
            StringBuilder strTemp; // Temporary error string

            // Creates a buffer big enough for a error-text
            //
            strTemp = new StringBuilder(256);

            // Gets the text using the GetErrorText API function.
            // If the function success, the translated error is returned. If it fails,
            // a text describing the current error is returned.
            //
            if (PCANBasic.GetErrorText(error, 0, strTemp) != TPCANStatus.PCAN_ERROR_OK)
                return string.Format("An error occurred. Error-code's text ({0:X}) couldn't be retrieved", error);
            else
                return strTemp.ToString();
        }

        /// <summary>
        /// Requires SetHardware, SetBaudrate and InitializeBasicComponents to have run first; the
        /// signature fits an event handler, but sender and e are not used.
        /// </summary>
        public void InitializeConnection(object sender, EventArgs e)
        {
            // Connects a selected PCAN-Basic channel
            TPCANStatus stsResult = PCANBasic.Initialize(m_PcanHandle, m_Baudrate, m_HwType, 100, 3);
            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
            {
                // Connection failure
                //
                if (stsResult == TPCANStatus.PCAN_ERROR_CAUTION)
                {
                    IncludeTextMessage("******************************************************");
                    IncludeTextMessage("The bitrate being used is different than the given one");
                    IncludeTextMessage("******************************************************");
                    // A caution status means the channel opened at a different bitrate, so it is
                    // logged and treated as success.
                    stsResult = TPCANStatus.PCAN_ERROR_OK;
                }
                else
                    MessageBox.Show(GetFormattedError(stsResult));
            }

            // Sets the reading flag.
            //
            Reading = true;

            // starts the Read-Thread
            //
            {
                ThreadStart theread = new ThreadStart(CANReadThreadFunc);
                // Runs as a background thread so it does not keep the process alive on exit.
                m_ReadThread = new System.Threading.Thread(theread);
                m_ReadThread.IsBackground = true;
                m_ReadThread.Start();
            }

            // Each call replaces the Tick handler of the timer.
            UpdateTimer.Tick -= m_TickHandler;
            m_TickHandler = (Sender, EArgs) =>
            {
                // Check for status of receive buffer
                this.CAN_Status = PCANBasic.GetStatus(m_PcanHandle);

                // Tests every defined status value against the current status; a value with no
                // bits set matches any status, so the level becomes at least 1 whenever such a
                // value is defined.
                Array ErrorStatus = Enum.GetValues(typeof(TPCANStatus));
                int lvl = 0;
                foreach (var item in ErrorStatus)
                {
                    TPCANStatus tpitem = (TPCANStatus)item;
                    
                    if ((CAN_Status & tpitem) == tpitem)
                    {
                        switch ((TPCANStatus)item)
                        {
                            case TPCANStatus.PCAN_ERROR_OK:
                                // Each case raises lvl only when it is below that case's ceiling,
                                // so the final lvl is the highest level matched: 1 for OK or empty
                                // queue, 2 for bus or queue trouble, 3 for hardware problems, 4
                                // for any other flag.
                                if (lvl < 2)
                                {
                                    lvl = 1;
                                }
                                break;
                            case TPCANStatus.PCAN_ERROR_QRCVEMPTY:
                                if (lvl < 2)
                                {
                                    lvl = 1;
                                }
                                break;
                            case TPCANStatus.PCAN_ERROR_BUSHEAVY:
                                if (lvl < 3)
                                {
                                    lvl = 2;
                                    // The counter grows once for each bus or queue flag matched
                                    // while the level is still below 3, so a hardware flag reached
                                    // earlier in the value order stops further counting in that
                                    // tick.
                                    ERROR_Counter++;
                                }
                                break;
                            case TPCANStatus.PCAN_ERROR_BUSLIGHT:
                                if (lvl < 3)
                                {
                                    lvl = 2;
                                    ERROR_Counter++;
                                }
                                break;
                            case TPCANStatus.PCAN_ERROR_BUSOFF:
                                if (lvl < 3)
                                {
                                    lvl = 2;
                                    ERROR_Counter++;
                                }
                                break;
                            case TPCANStatus.PCAN_ERROR_BUSPASSIVE:
                                if (lvl < 3)
                                {
                                    lvl = 2;
                                    ERROR_Counter++;
                                }
                                break;
                            case TPCANStatus.PCAN_ERROR_QXMTFULL:
                                if (lvl < 3)
                                {
                                    lvl = 2;
                                    ERROR_Counter++;
                                }
                                break;
                            case TPCANStatus.PCAN_ERROR_ILLHW:
                                if (lvl < 4)
                                    lvl = 3;
                                break;
                            case TPCANStatus.PCAN_ERROR_HWINUSE:
                                if (lvl < 4)
                                    lvl = 3;
                                break;
                            default:
                                // The ceiling of 5 is always met, so any other matched flag,
                                // including combined values whose bits are all set, sets level 4.
                                if (lvl < 5)
                                    lvl = 4;
                                break;
                        }
                    }
                    
                }
                ERROR_LVL = lvl;

                //Update Signal Values from measurement list
                List<BasicSignalContainer> ValuesUpdate = new List<BasicSignalContainer>();
                foreach (var item in m_MeasList)
                {
                    // Copies the points into a new container and then clears the source lists, so
                    // each tick delivers only samples received since the previous tick.
                    BasicSignalContainer tempBox = new BasicSignalContainer()
                    {
                        Name = item.Name,
                        Values = new List<float>(item.YList),
                        TimeStamps = new List<float>(item.XList)
                    };
                    
                    item.XList.Clear();
                    item.YList.Clear();

                    ValuesUpdate.Add(tempBox);
                }
                UpdateSignals(this, new UpdateSignalsEventArgs(ValuesUpdate));
            };
            UpdateTimer.Tick += m_TickHandler;
            // Tick period of 100 ms; with 50 ms waits on the read thread, points usually arrive in
            // small batches per tick.
            UpdateTimer.Interval = TimeSpan.FromMilliseconds(100);
            UpdateTimer.Start();

        }

        /// <summary>
        /// Replaces both the DBC message list and the measurement list, so any existing points and
        /// first-sample origins are discarded.
        /// </summary>
        public void SetDBC(string path)
        {
            this.m_DbcMsgList = DbcMessageExtractDataService.ReadFile(path);
            this.m_MeasList= PopulateMeasurementsList(m_DbcMsgList);
        }

        private void IncludeTextMessage(string strMsg)
        {
            Console.WriteLine(strMsg);
        }

        /// <summary>
        /// Stops the timer first so no tick runs against a released channel; the thread is aborted
        /// and joined so it is gone before Reading is cleared.
        /// </summary>
        public void CloseConnection()
        {
            UpdateTimer.Stop();
            PCANBasic.Uninitialize(m_PcanHandle);
            if (m_ReadThread != null)
            {
                m_ReadThread.Abort();
                m_ReadThread.Join();
                m_ReadThread = null;
            }
            Reading = false;
        }
        #endregion


        #region CSV-ImportDBC + Supporting Methods
        /// <summary>
        /// Builds one Measurement for each signal of type Meas, in message order; a signal is
        /// marked to plot when its first description entry equals "plot", ignoring case.
        /// </summary>
        public List<Measurement> PopulateMeasurementsList(List<DbcMsgModel> msglist)
        {
            List<Measurement> list = new List<Measurement>();

            foreach (DbcMsgModel item in msglist)
            {
                foreach (DbcSignalModel sIter in item.DbcMsgSignalList)
                {
                    Measurement meas = new Measurement();
                    //We are only interested in MEAS type of data.
                    if (sIter.DbcSignalVarType == DbcSignalModel.VarType.Meas)
                    {
                        //check Description for "plot"
                        if (string.Compare(sIter.DbcSignalDescription[0], "plot", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            meas.IsToPlot = true;
                        }
                        else
                        {
                            meas.IsToPlot = false;
                        }
                        meas.Name = sIter.DbcSignalName;
                        // Starts each measurement at zero and unplotted, so ProcessData records
                        // its time origins when the first sample arrives.
                        meas.Value = 0;
                        meas.IsPlotted = false;
                        list.Add(meas);
                    }
                }

            }
            return list;
        }
        #endregion
    }
}
