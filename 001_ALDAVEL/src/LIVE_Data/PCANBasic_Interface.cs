/*
 * Connects the application to a PCAN-Basic CAN channel, reads frames on a background thread and
 * turns them into time-stamped signal samples for live plotting. After Initialize creates the
 * receive event and read delegate, and SetInterface and SetBaudRate choose the channel handle and
 * bitrate, InitializeConnection opens the channel and starts a thread that waits on the driver's
 * receive event and runs ReadMessages on the main window's dispatcher. ReadMessages drains the
 * receive queue: each frame is appended to ReceivedMessages and decoded by ProcessData, using the
 * manager's DBC message list, into the matching Measurement's X and Y lists. Update maps the
 * channel status to the manager's error level, moves every measurement's buffered samples into an
 * UpdateSignals event and clears them. The remaining methods list hardware channels, format a text
 * trace of received frames and report errors in dialogs.
 */
using System;
using System.Collections;
using System.Threading;
using TPCANHandle = System.UInt16;
using System.Windows;
using System.Linq;

using Peak.Can.Basic;
using System.Text;
using ALDAVEL.Custom_Windows;
using System.Collections.Generic;

namespace ALDAVEL.LIVE_Data
{
    /// <summary>
    /// Wraps one PCAN-Basic channel for a CAN_Manager, sharing the manager's measurement list, DBC
    /// message list, Reading flag and status fields with it.
    /// </summary>
    public class PCANBasic_Interface
    {
        #region Members

        private Thread m_ReadThread;
        /// <summary>
        /// Holds MessageStatus entries keyed by ID and message type; every access locks its
        /// SyncRoot, and it exists only after Initialize.
        /// </summary>
        private ArrayList m_LastMsgsList;
        /// <summary>
        /// The sixteen PCAN-USB channel handles that HarwareCheck and GetHWHandle scan in order.
        /// </summary>
        private TPCANHandle[] m_HandlesArray = new TPCANHandle[] { PCANBasic.PCAN_USBBUS1, PCANBasic.PCAN_USBBUS2, 
                                                                       PCANBasic.PCAN_USBBUS3, PCANBasic.PCAN_USBBUS4, PCANBasic.PCAN_USBBUS5,
                                                                       PCANBasic.PCAN_USBBUS6, PCANBasic.PCAN_USBBUS7, PCANBasic.PCAN_USBBUS8,
                                                                       PCANBasic.PCAN_USBBUS9, PCANBasic.PCAN_USBBUS10, PCANBasic.PCAN_USBBUS11,
                                                                       PCANBasic.PCAN_USBBUS12, PCANBasic.PCAN_USBBUS13, PCANBasic.PCAN_USBBUS14,
                                                                       PCANBasic.PCAN_USBBUS15, PCANBasic.PCAN_USBBUS16 };

        /// <summary>
        /// Stays at 0 until SetInterface finds a matching channel name.
        /// </summary>
        private TPCANHandle m_PcanHandle;
        public TPCANHandle[] HandlesArray { get { return m_HandlesArray; } }

        /// <summary>
        /// The setter forwards the status text to the manager only when the value actually changes,
        /// so repeated identical polls do not rewrite Manager.Status.
        /// </summary>
        private TPCANStatus CAN_Status
        {
            set
            {
                if (m_CAN_Status == value) return;
                m_CAN_Status = value;
                Manager.Status = value.ToString();
            }
            get { return m_CAN_Status; }
        }

        private CAN_Manager Manager;
        private TPCANType m_HwType;
        private TPCANBaudrate m_Baudrate;
        AutoResetEvent m_ReceiveEvent;
        private ReadDelegateHandler m_ReadDelegate;
        /// <summary>
        /// Every frame read by either read path is appended here, stamped with the PC clock;
        /// GetReceivedMessages and FormatLines read it.
        /// </summary>
        private List<TPCANMsgFD> ReceivedMessages = new List<TPCANMsgFD>();
        /// <summary>
        /// Starts as PCAN_ERROR_UNKNOWN so the first polled status that differs is pushed to the
        /// manager.
        /// </summary>
        TPCANStatus m_CAN_Status = TPCANStatus.PCAN_ERROR_UNKNOWN;
        int m_iCANTimeout = 0;
        #endregion



        #region Helper Classes

        /// <summary>
        /// Only stores the manager; Initialize must still be called before a connection is opened.
        /// </summary>
        public PCANBasic_Interface(CAN_Manager manager)
        {
            Manager = manager;
        }

        /// <summary>
        /// Carries the batch of signals built by Update; it holds the list it is given, not a copy.
        /// </summary>
        public class UpdateSignalsEventArgs : EventArgs
        {
            private List<Live_Data_Models.BasicSignalContainer> m_Signals;
            public UpdateSignalsEventArgs(List<Live_Data_Models.BasicSignalContainer> ToUpdate)
            {
                m_Signals = ToUpdate;
            }

            public List<Live_Data_Models.BasicSignalContainer> Signals
            {
                get { return m_Signals; }
            }
        }

        public delegate void UpdateSignalsHandler(object source, UpdateSignalsEventArgs e);
        public event UpdateSignalsHandler UpdateSignals;

        /// <summary>
        /// Polls the channel status, turns it into an error level, then hands out all samples
        /// buffered since the previous call.
        /// </summary>
        public void Update(object Sender, EventArgs args)
        {
            CAN_Status = PCANBasic.GetStatus(m_PcanHandle);
            // These three values are used as bit masks against the polled status.
            TPCANStatus queueEmptyError = TPCANStatus.PCAN_ERROR_QRCVEMPTY, busError = TPCANStatus.PCAN_ERROR_ANYBUSERR, hardwareError = TPCANStatus.PCAN_ERROR_ILLHW;

            // The order of tests decides the level: a status carrying both hardware and bus bits
            // gives 3, a status with only the empty-queue bit gives 1, and a non-OK status
            // matching none of the masks gives 4.
            if (CAN_Status == TPCANStatus.PCAN_ERROR_OK)
                Manager.ERROR_LVL = 1;
            else if ((CAN_Status & hardwareError) != 0)
                Manager.ERROR_LVL = 3;
            else if ((CAN_Status & busError) != 0)
                Manager.ERROR_LVL = 2;
            else if ((CAN_Status & queueEmptyError) != 0)
                Manager.ERROR_LVL = 1;
            else Manager.ERROR_LVL = 4;


            List<Live_Data_Models.BasicSignalContainer> SignalList = new List<Live_Data_Models.BasicSignalContainer>();

            foreach (Measurement CAN_Measurement in Manager.m_MeasList)
            {
                // The X and Y lists are copied before they are cleared below, so subscribers keep
                // this batch while the measurement starts collecting a new one.
                Live_Data_Models.BasicSignalContainer temp = new Live_Data_Models.BasicSignalContainer()
                {
                    Name = CAN_Measurement.Name,
                    Values = new List<float>(CAN_Measurement.YList),
                    TimeStamps = new List<float>(CAN_Measurement.XList),
                    Minimum = CAN_Measurement.Minimum,
                    Maximum = CAN_Measurement.Maximum,
                    Unit = CAN_Measurement.Unit,
                    SourceGroup = CAN_Measurement.MessageHexID
                };
                CAN_Measurement.XList.Clear();
                CAN_Measurement.YList.Clear();
                SignalList.Add(temp);
            }
            // With no subscriber the batch is dropped, but the measurement lists have already been
            // cleared.
            if (UpdateSignals != null)
                UpdateSignals(this, new UpdateSignalsEventArgs(SignalList));
        }

        #endregion

        #region Methods
        /// <summary>
        /// Turns a DLC code into a byte count: 0 to 8 map to themselves, classic frames cap at 8,
        /// and FD codes 9 to 15 map to 12, 16, 20, 24, 32, 48 and 64; for example DLC 13 on an FD
        /// frame gives 32, and any code above 15 is returned unchanged.
        /// </summary>
        public static int GetLengthFromDLC(int dlc, bool isSTD)
        {
            if (dlc <= 8) return dlc;

            // return length for non-FD messages
            //
            if (isSTD) return 8;

            // After 8 all values up to 15 are only for FD
            //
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

            return dlc;
        }

        /// <summary>
        /// Writes one classic frame on the selected channel; the status from Write stays local to
        /// this method.
        /// </summary>
        public void SendMessage(TPCANMsg message)
        {
            TPCANStatus result = PCANBasic.Write(this.m_PcanHandle, ref message);
        }

        /// <summary>
        /// Reads one FD frame; an empty queue is returned to the caller without touching any list,
        /// and any other status leads to the frame being stored and decoded.
        /// </summary>
        private TPCANStatus ReadMessageFD()
        {
            TPCANMsgFD CANMsg;
            ulong CANTimeStamp;


            TPCANStatus result = PCANBasic.ReadFD(this.m_PcanHandle, out CANMsg, out CANTimeStamp);
            if (result != TPCANStatus.PCAN_ERROR_QRCVEMPTY)
            {
                // The PC clock time is stored for FormatLines, separately from the hardware
                // timestamp used for plotting.
                CANMsg.Timestamp = DateTime.Now;
                ReceivedMessages.Add(CANMsg);
                TPCANTimestamp splitTime = new TPCANTimestamp();
                // The microsecond timestamp is split into milliseconds, their bits above 32, and
                // the microsecond remainder; for 5,000,123 µs this gives millis 5000,
                // millis_overflow 0 and micros 123.
                splitTime.millis = (uint)(CANTimeStamp / 1000);
                splitTime.millis_overflow = (ushort)((CANTimeStamp / 1000) >> 32);
                splitTime.micros = (ushort)(CANTimeStamp % 1000);
                ProcessData(CANMsg, splitTime);
            }

            return result;
        }


        /// <summary>
        /// Rebuilds the total microsecond count from the three fields and divides it down to whole
        /// milliseconds, dropping the sub-millisecond part: millis 5000 and micros 123 give 5000
        /// ms.
        /// </summary>
        private TimeSpan ConvertCANTimeToTimespan(TPCANTimestamp time)
        {
            TimeSpan CANTime = TimeSpan.FromMilliseconds((Int64)(time.micros + 1000L * time.millis + 0x100000000 * 1000 * time.millis_overflow) / 1000);
            return CANTime;
        }

        /// <summary>
        /// Classic counterpart of ReadMessageFD; the driver returns the timestamp already split, so
        /// it goes straight to ProcessMessage.
        /// </summary>
        private TPCANStatus ReadMessage()
        {
            TPCANMsg CANMsg;
            TPCANTimestamp CANTimeStamp;

            TPCANStatus result = PCANBasic.Read(this.m_PcanHandle, out CANMsg, out CANTimeStamp);
            if (result != TPCANStatus.PCAN_ERROR_QRCVEMPTY)
            {
                ProcessMessage(CANMsg, CANTimeStamp);
            }
            return result;
        }

        /// <summary>
        /// Updates the MessageStatus whose ID and message type both match the frame; the first
        /// match wins and ends the search, otherwise the frame goes to InsertMsgEntry, all under
        /// the list lock.
        /// </summary>
        private void ProcessMessage(TPCANMsgFD theMsg, ulong itsTimeStamp)
        {
            lock (m_LastMsgsList.SyncRoot)
            {
                foreach (MessageStatus msg in m_LastMsgsList)
                {
                    //if the message has already been recorded we update it
                    if ((msg.CANMsg.ID == theMsg.ID) && (msg.CANMsg.MSGTYPE == theMsg.MSGTYPE))
                    {
                        msg.Update(theMsg, itsTimeStamp);
                        return; // no need to go any further
                    }
                }

                InsertMsgEntry(theMsg, itsTimeStamp);
            }
        }

        /// <summary>
        /// Copies a classic frame into an FD structure with a 64-byte buffer so both read paths
        /// share one storage and decoding path; at most 8 data bytes are copied and DLC takes the
        /// classic length.
        /// </summary>
        private void ProcessMessage(TPCANMsg theMsg, TPCANTimestamp itsTimeStamp)
        {
            TPCANMsgFD fdMess = new TPCANMsgFD();
            fdMess.DATA = new byte[64];

            fdMess.ID = theMsg.ID;
            fdMess.DLC = theMsg.LEN;
            for (int i = 0; i < Math.Min((int)theMsg.LEN, 8); i++)
            {
                fdMess.DATA[i] = theMsg.DATA[i];
            }
            fdMess.MSGTYPE = theMsg.MSGTYPE;
            fdMess.Timestamp = DateTime.Now;
            ReceivedMessages.Add(fdMess);
            ProcessData(fdMess, itsTimeStamp);
        }

        /// <summary>
        /// Status frames are dropped; any other frame has its data buffer written to the console as
        /// decimal byte values separated by spaces, while the list lock is held.
        /// </summary>
        private void InsertMsgEntry(TPCANMsgFD newMsg, ulong timeStamp)
        {
            if (newMsg.MSGTYPE == TPCANMessageType.PCAN_MESSAGE_STATUS)
                return;

            switch (newMsg.MSGTYPE)
            {
                case TPCANMessageType.PCAN_MESSAGE_STATUS:
                    break;
                default:
                    {

                        lock (m_LastMsgsList.SyncRoot)
                        {
                            string msg = "";
                            foreach (var item in newMsg.DATA)
                                msg += item + " ";
                            Console.WriteLine(msg);
                        }
                        break;
                    }
            }
        }


        /// <summary>
        /// Decodes every signal of the frame's DBC message into its Measurement and appends one
        /// time/value sample; status frames and IDs with no DBC entry are ignored.
        /// </summary>
        private void ProcessData(TPCANMsgFD theMsg, TPCANTimestamp itsTimeStamp)
        {
            if (theMsg.MSGTYPE == TPCANMessageType.PCAN_MESSAGE_STATUS)
                return;

            // Find returns the first DBC message with this ID, so a duplicate ID later in the list
            // is never used.
            DbcMsgModel DBCMsg = Manager.m_DbcMsgList.Find(x => x.DbcMsgCanId == theMsg.ID);
            if (DBCMsg != null)
            {
                foreach (DbcSignalModel signal in DBCMsg.DbcMsgSignalList)
                {
                    // Even inside the matching message, a signal is decoded only when its own CAN
                    // ID equals the frame's ID.
                    if (signal.DbcSignalCanId == theMsg.ID)
                    {
                        CANSignalManipulation CANSignal = new CANSignalManipulation();

                        Measurement CAN_Value = Manager.m_MeasList.Find(x => x.Name == signal.DbcSignalName);

                        if (CAN_Value != null)
                        {
                            // The measurement name must match the DBC signal name exactly;
                            // otherwise the signal is skipped without decoding.
                            CAN_Value.Value = CANSignal.ExtractSignalValueFromCANMessage(theMsg.DATA, signal);

                            m_iCANTimeout = 5;

                            // The first sample of a measurement fixes two zero points: the
                            // hardware time in ms and the PC time of day, which anchor every later
                            // X value.
                            if (!CAN_Value.IsPlotted)
                            {
                                CAN_Value.zeroTS = (uint)ConvertCANTimeToTimespan(itsTimeStamp).TotalMilliseconds;
                                CAN_Value.FirstValueReceived_TimeStamp = DateTime.Now.TimeOfDay;
                                CAN_Value.IsPlotted = true;
                            }

                            // The X value is the PC time of day of the first sample plus the
                            // hardware time elapsed since it: a recording started at 36000 s, a
                            // first sample at 36002.5 s and 1500 ms of hardware time since then
                            // give 36000 + 2.5 + 1.5 = 36004.0 s.
                            uint result = (uint)ConvertCANTimeToTimespan(itsTimeStamp).TotalMilliseconds - CAN_Value.zeroTS;

                            TimeSpan M1 = CAN_Value.FirstValueReceived_TimeStamp - Manager.LiveData_Record_Timestamp;

                            CAN_Value.XList.Add((float)(Manager.LiveData_Record_Timestamp.TotalSeconds + M1.TotalSeconds + result / 1000.0));
                            CAN_Value.YList.Add(CAN_Value.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher and reads frames until the queue reports
        /// empty, reading stops, or the driver returns PCAN_ERROR_ILLOPERATION; the manager's
        /// m_IsFD flag picks the FD or classic read for each frame.
        /// </summary>
        private void ReadMessages()
        {
            TPCANStatus stsResult;
            do
            {
                if (Manager.m_IsFD)
                {
                    stsResult = ReadMessageFD();
                }
                else
                {
                    stsResult = ReadMessage();
                }
                if (stsResult == TPCANStatus.PCAN_ERROR_ILLOPERATION)
                    break;
            } while (Manager.Reading && (!Convert.ToBoolean(stsResult & TPCANStatus.PCAN_ERROR_QRCVEMPTY)));
        }

        /// <summary>
        /// Must run before InitializeConnection, because the read thread uses the event and the
        /// delegate created here.
        /// </summary>
        public void Initialize()
        {
            m_LastMsgsList = new ArrayList();
            m_ReadDelegate = new ReadDelegateHandler(ReadMessages);
            m_ReceiveEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Opens the channel with the stored handle and bitrate, then starts the background read
        /// thread.
        /// </summary>
        public void InitializeConnection()
        {
            TPCANStatus stsResult;
            stsResult = PCANBasic.Initialize(this.m_PcanHandle, m_Baudrate, m_HwType, 100, 3);
            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
            {
                // PCAN_ERROR_CAUTION means the channel opened at a different bitrate; it is logged
                // to the console and treated as success, while any other error is shown in a modal
                // dialog.
                if (stsResult != TPCANStatus.PCAN_ERROR_CAUTION)
                {
                    String strMsg = "ERROR in PCANBasicInterface init:\n" + GetFormattedError(stsResult);
                    CustomMessageBox CMB = new CustomMessageBox(strMsg, MessageBoxImage.Error)
                    {
                        Owner = System.Windows.Application.Current.MainWindow
                    };
                    CMB.ShowDialog();
                }
                else
                {
                    IncludeTextMessage("******************************************************");
                    IncludeTextMessage("The bitrate being used is different than the given one");
                    IncludeTextMessage("******************************************************");

                    stsResult = TPCANStatus.PCAN_ERROR_OK;
                }
            }
            // The read thread is started whatever the initialization result was.
            ThreadStart CANThreadStart = new ThreadStart(CANReadThreadFunc);
            m_ReadThread = new Thread(CANThreadStart)
            {
                IsBackground = true
            };
            m_ReadThread.Start();
        }


        /// <summary>
        /// Registers the receive event with the driver, then waits on it until the manager's
        /// Reading flag turns false; a registration failure shows a dialog and ends the thread
        /// without reading.
        /// </summary>
        private void CANReadThreadFunc()
        {
            uint iBuffer;
            TPCANStatus stsResult;

            // Sets the handle of the Receive-Event.
            //
            iBuffer = Convert.ToUInt32(m_ReceiveEvent.SafeWaitHandle.DangerousGetHandle().ToInt32());
            // Hands the driver the native handle of m_ReceiveEvent, narrowed to 32 bits, so the
            // driver signals that event when frames arrive.
            stsResult = PCANBasic.SetValue(m_PcanHandle, TPCANParameter.PCAN_RECEIVE_EVENT, ref iBuffer, sizeof(UInt32));

            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
            {
                try
                {
                    CustomMessageBox CMB = new CustomMessageBox("ERROR in PCANBasicInterface ReadThread:\n" + GetFormattedError(stsResult), MessageBoxImage.Error)
                    {
                        Owner = System.Windows.Application.Current.MainWindow
                    };
                    CMB.ShowDialog();
                }
                catch { }
            }


            else while (Manager.Reading)
                {
                    try
                    {
                        // Waiting for Receive-Event
                        if (m_ReceiveEvent.WaitOne(50))
                        {
                            //read and execute in other thread
                            Manager.Model.mainWindow.Dispatcher.Invoke(m_ReadDelegate);
                        }
                    }
                    catch
                    {
                        // Any exception ends the read thread.
                        return;
                    }
                }
        }

        /// <summary>
        /// Writes the text to the console only.
        /// </summary>
        private void IncludeTextMessage(string strMsg)
        {
            Console.WriteLine(strMsg);
        }

        /// <summary>
        /// Releases the channel in the driver; the thread reference only decides whether the
        /// Reading flag is cleared.
        /// </summary>
        public void Uninitialize()
        {
            PCANBasic.Uninitialize(this.m_PcanHandle);
            if (m_ReadThread != null)
            {
                // The read loop ends at its next check; the UI thread does not wait for it, since the
                // thread may be waiting in Dispatcher.Invoke on the UI thread.
                Manager.Reading = false;
                m_ReadThread = null;
            }
        }

        /// <summary>
        /// Asks the driver for the error text with language parameter 0 into a 256-character
        /// buffer; if that call fails, a fallback message with the code in hex is returned.
        /// </summary>
        private string GetFormattedError(TPCANStatus error)
        {
            StringBuilder strTemp = new StringBuilder(256);

            if (PCANBasic.GetErrorText(error, 0, strTemp) != TPCANStatus.PCAN_ERROR_OK)
                return string.Format("An error occurred. Error-code's text ({0:X}) couldn't be retrieved", error);

            else return strTemp.ToString();
        }

        /// <summary>
        /// Returns a snapshot copy of the received frames; on any exception the error is logged and
        /// null is returned.
        /// </summary>
        public List<TPCANMsgFD> GetReceivedMessages()
        {
            try
            {
                // The count is read once, so frames appended during the copy are not included.
                int I = ReceivedMessages.Count;
                List<TPCANMsgFD> ToReturn = new List<TPCANMsgFD>();
                for (int i = 0; i < I; i++)
                {
                    ToReturn.Add(ReceivedMessages[i]);
                }

                return ToReturn;
            }
            catch(Exception Ex)
            {
                Controller.LogError(("ERROR in PCANBasic_Interface GetReceivedMessages :\n" + Ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Builds a text trace of all received frames: a stepped header whose labels point down at
        /// their columns, an underline, then one row per frame; any exception returns the lines
        /// built so far, including when the snapshot is null.
        /// </summary>
        internal List<string> FormatLines()
        {
            List<string> ToReturn = new List<string>();
            try
            {
                List<TPCANMsgFD> Received_Messages = GetReceivedMessages();
                if (Received_Messages.Count > 0)
                {
                    TPCANMsgFD First_Message = Received_Messages.FirstOrDefault();

                    string Space_cancel = "  ";
                    // The index column is as wide as the digit count of the frame total; 250
                    // frames give a width of 3.
                    int pos1_Len = (Received_Messages.Count.ToString() ?? "").Length;

                    // The time column width comes from the string length of the latest frame's PC
                    // timestamp.
                    TPCANMsgFD last_message = Received_Messages.OrderByDescending(x => x.Timestamp).First();
                    int Timestamp_Len = last_message.Timestamp.ToString().Length;
                    string topStr = "; ";
                    string bottomStr = "; ";

                    // One dash per column character goes into the underline; at the middle
                    // character a header line with the label is emitted and a bar is added, so
                    // each label sits on its own line above its column; with width 3 the bar lands
                    // at index 1.
                    for (int i = 0; i < pos1_Len; i++)
                    {
                        bottomStr += "-";
                        if (i == pos1_Len / 2)
                        {
                            ToReturn.Add(topStr + "Message Number");
                            topStr += "|";
                        }
                        else topStr += " ";
                    }

                    topStr += Space_cancel;
                    bottomStr += Space_cancel;

                    for (int i = 0; i < Timestamp_Len; i++)
                    {
                        bottomStr += "-";
                        if (i == Timestamp_Len / 2)
                        {
                            ToReturn.Add(topStr + "Time Offset (ms)");
                            topStr += "|";
                        }
                        else topStr += " ";
                    }

                    topStr += Space_cancel;
                    bottomStr += Space_cancel;


                    ToReturn.Add(topStr + "   ID (Hex)");
                    topStr += "   |    " + Space_cancel;
                    ToReturn.Add(topStr + "Data Length");
                    topStr += "|" + Space_cancel;
                    ToReturn.Add(topStr + "Data Bytes (Hex)");
                    topStr += "|";
                    ToReturn.Add(topStr);

                    // Fixed underline widths: 8 for the ID, 1 for the length and eight two-digit
                    // byte fields.
                    bottomStr += "--------" + Space_cancel + "-" + Space_cancel + "-- -- -- -- -- -- -- --";
                    ToReturn.Add(bottomStr);



                    foreach (TPCANMsgFD Message in Received_Messages)
                    {
                        // The array covers the whole data buffer but only the first DLC entries
                        // are filled; the rest are null, which string.Join writes as empty
                        // strings, and DLC is used directly as the byte count.
                        string[] DataArray = new string[Message.DATA.Length];
                        for (int i = 0; i < Message.DLC; i++)
                            DataArray[i] = Message.DATA[i].ToString("X2");

                        // Each row holds the frame's list index, its PC-time offset in ms from the
                        // first frame in the list, the ID in hex right-aligned to 8, the DLC and
                        // the data bytes.
                        ToReturn.Add
                            (
                            Space_cancel + string.Format("{0," + pos1_Len.ToString() + "}", Received_Messages.IndexOf(Message))
                            + Space_cancel + string.Format("{0," + Timestamp_Len.ToString() + "}", (Message.Timestamp - First_Message.Timestamp).TotalMilliseconds)
                            + Space_cancel + string.Format("{0," + 8.ToString() + "}", Message.ID.ToString("X2"))
                            + Space_cancel + Message.DLC
                            + Space_cancel + (string.Join(" ", DataArray))
                            );

                    }

                }
            }
            catch (Exception Ex)
            {
            }
            return ToReturn;
        }

        /// <summary>
        /// Splits a handle into device and channel: below 0x100 the high nibble is the device and
        /// the low nibble the channel, so 0x51 gives device 5, channel 1; larger handles split into
        /// high and low bytes.
        /// </summary>
        private string FormatChannelName(TPCANHandle handle, bool isFD)
        {
            uint devDevice;
            byte byChannel;

            // Gets the owner device and channel for a 
            // PCAN-Basic handle
            //
            if (handle < 0x100)
            {
                devDevice = (byte)(handle >> 4);
                byChannel = (byte)(handle & 0xF);
            }
            else
            {
                devDevice = (byte)(handle >> 8);
                byChannel = (byte)(handle & 0xFF);
            }

            // Constructs the PCAN-Basic Channel name and return it
            //
            if (isFD)
                return string.Format("{0}:FD {1} ({2:X2}h)", (TPCANDevice)devDevice, byChannel, handle);
            else
                return string.Format("{0} {1} ({2:X2}h)", (TPCANDevice)devDevice, byChannel, handle);
        }

        /// <summary>
        /// Lists the display names of usable channels; handles up to 0x31 are listed as non-FD
        /// without querying the driver, the others only when the driver reports them available,
        /// with the FD tag taken from their feature bits.
        /// </summary>
        public List<string> HarwareCheck()
        {
            List<string> ToReturn = new List<string>();
            try
            {
                uint iChannelCondition;
                TPCANStatus stsResult;
                bool isFD;

                // Check for every possible PCAN-USB Channels
                //
                for (int i = 0; i < m_HandlesArray.Length; i++)
                {
                    if (m_HandlesArray[i] <= 0x31)
                    {
                        ToReturn.Add(FormatChannelName(m_HandlesArray[i],false));
                    }
                    else
                    {
                        // Check if channels availables
                        //
                        stsResult = PCANBasic.GetValue(m_HandlesArray[i], TPCANParameter.PCAN_CHANNEL_CONDITION, out iChannelCondition, sizeof(uint));
                        if ((stsResult == TPCANStatus.PCAN_ERROR_OK) && ((iChannelCondition & PCANBasic.PCAN_CHANNEL_AVAILABLE) == PCANBasic.PCAN_CHANNEL_AVAILABLE))
                        {
                            // Check if the channel is a FD capable one
                            //
                            stsResult = PCANBasic.GetValue(m_HandlesArray[i], TPCANParameter.PCAN_CHANNEL_FEATURES, out iChannelCondition, sizeof(uint));
                            isFD = (stsResult == TPCANStatus.PCAN_ERROR_OK) && ((iChannelCondition & PCANBasic.FEATURE_FD_CAPABLE) == PCANBasic.FEATURE_FD_CAPABLE);
                            // The channel is detected and can be used
                            //
                            ToReturn.Add(FormatChannelName(m_HandlesArray[i],isFD));
                        }
                    }
                }
            }
            catch (System.DllNotFoundException)
            {
                CustomMessageBox CMB = new CustomMessageBox("ERROR in PCANBasic_Interface:\nUnable to find the library: PCANBasic.dll !", MessageBoxImage.Hand)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                CMB.ShowDialog();

            }
            return ToReturn;
        }

        /// <summary>
        /// Rebuilds the channel names exactly as HarwareCheck does and returns the first handle
        /// whose name equals HWName.
        /// </summary>
        private TPCANHandle GetHWHandle(string HWName)
        {
            uint iChannelCondition;
            TPCANStatus stsResult;
            bool isFD;
            string ChannelName = "";

            for (int i = 0; i < m_HandlesArray.Length; i++)
            {
                if (m_HandlesArray[i] <= 0x31)
                {
                    ChannelName = FormatChannelName(m_HandlesArray[i],false);
                }
                else
                {
                    // Check if channels availables
                    //
                    stsResult = PCANBasic.GetValue(m_HandlesArray[i], TPCANParameter.PCAN_CHANNEL_CONDITION, out iChannelCondition, sizeof(uint));
                    if ((stsResult == TPCANStatus.PCAN_ERROR_OK) && ((iChannelCondition & PCANBasic.PCAN_CHANNEL_AVAILABLE) == PCANBasic.PCAN_CHANNEL_AVAILABLE))
                    {
                        // Check if the channel is a FD capable one
                        //
                        stsResult = PCANBasic.GetValue(m_HandlesArray[i], TPCANParameter.PCAN_CHANNEL_FEATURES, out iChannelCondition, sizeof(uint));
                        isFD = (stsResult == TPCANStatus.PCAN_ERROR_OK) && ((iChannelCondition & PCANBasic.FEATURE_FD_CAPABLE) == PCANBasic.FEATURE_FD_CAPABLE);
                        // The channel is detected and can be used
                        //
                        ChannelName = FormatChannelName(m_HandlesArray[i],isFD);
                    }
                }
                if (ChannelName == HWName)
                {
                    return m_HandlesArray[i];
                }
            }
            // 0 is returned when no channel name matches.
            return 0;
        }
        /// <summary>
        /// Returns the enum member names, which SetBaudRate parses back, so a name from this list
        /// round-trips to the same value.
        /// </summary>
        public List<string> GetBaudRates()
        {
            return Enum.GetNames(typeof(TPCANBaudrate)).ToList();
        }
        /// <summary>
        /// The handle changes only if the label appears in a fresh hardware scan; otherwise the
        /// previous handle is kept.
        /// </summary>
        public void SetInterface(SelectedItem hW)
        {
            List<string> HarwareIF = HarwareCheck();
            if (HarwareIF.Contains(hW.label))
            {
                m_PcanHandle = GetHWHandle(hW.label);
            }
        }
        public void SetBaudRate(SelectedItem br)
        {
            TPCANBaudrate tPCANBaudrate;
            // The parse result is ignored: a label that is not an enum name leaves the default
            // enum value, which is then stored.
            Enum.TryParse<TPCANBaudrate>(br.label, out tPCANBaudrate);
            m_Baudrate = tPCANBaudrate;
        }
        #endregion


        #region Delegates
        /// <summary>
        /// Signature of ReadMessages, used to pass it to Dispatcher.Invoke.
        /// </summary>
        private delegate void ReadDelegateHandler();
        #endregion
        /// <summary>
        /// Property bag for a DBC message: its CAN ID as a number and as hex and decimal text,
        /// frame type, DLC and signal list.
        /// </summary>
        public class DbcMsglModel
        {
            public UInt32 DbcMsgCanId { get; set; }
            public string DbcMsgCanIdTextHex { get; set; }
            public string DbcMsgCanIdTextDec { get; set; }
            public TPCANMessageType DbcMsgType { get; set; }
            public byte DbcMsgDLC { get; set; }
            public List<DbcSignalModel> DbcMsgSignalList { get; set; }
        }
        /// <summary>
        /// Tracks the latest frame for one ID and type, with its current and previous timestamps, a
        /// receive count and a changed flag, and formats them for display.
        /// </summary>
        private class MessageStatus
        {
            private TPCANMsgFD m_Msg;
            private ulong m_TimeStamp;
            private ulong m_oldTimeStamp;
            private int m_iIndex;
            private int m_Count;
            private bool m_bShowPeriod;
            private bool m_bWasChanged;

            public MessageStatus(TPCANMsgFD canMsg, ulong canTimestamp, int listIndex)
            {
                m_Msg = canMsg;
                m_TimeStamp = canTimestamp;
                m_oldTimeStamp = canTimestamp;
                m_iIndex = listIndex;
                m_Count = 1;
                m_bShowPeriod = true;
                m_bWasChanged = false;
            }

            /// <summary>
            /// Replaces the stored frame, shifts the current timestamp into the previous one,
            /// counts the frame and marks the entry changed.
            /// </summary>
            public void Update(TPCANMsgFD canMsg, ulong canTimestamp)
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

            public ulong Timestamp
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
                    // The XOR is true only when the new value differs, so setting the same value
                    // does not mark the entry changed.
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
            /// Divides the timestamp by 1000 and, in period mode, subtracts the previous one the
            /// same way; timestamps 5000 and 3000 give "2.0", or "5.0" with period mode off.
            /// </summary>
            private string GetTimeString()
            {
                double fTime;

                fTime = m_TimeStamp / 1000.0;
                if (m_bShowPeriod)
                    fTime -= (m_oldTimeStamp / 1000.0);

                return fTime.ToString("F1");
            }

            /// <summary>
            /// Remote requests carry no data, so a fixed text replaces the bytes; otherwise the
            /// byte count comes from GetLengthFromDLC, treating frames without the FD bit as
            /// classic.
            /// </summary>
            private string GetDataString()
            {
                string strTemp;

                strTemp = "";

                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_RTR) == TPCANMessageType.PCAN_MESSAGE_RTR)
                    return "Remote Request";
                else
                    for (int i = 0; i < PCANBasic_Interface.GetLengthFromDLC(m_Msg.DLC, (m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_FD) == 0); i++)
                        strTemp += string.Format("{0:X2} ", m_Msg.DATA[i]);


                return strTemp;
            }

            /// <summary>
            /// Extended IDs are padded to 8 hex digits and standard IDs to 3, each with an "h"
            /// suffix.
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
            /// Status and error frames return at once; otherwise the text is EXT or STD, with
            /// "/RTR" for remote frames.
            /// </summary>
            private string GetMsgTypeString()
            {
                string strTemp;

                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_STATUS) == TPCANMessageType.PCAN_MESSAGE_STATUS)
                    return "STATUS";

                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_ERRFRAME) == TPCANMessageType.PCAN_MESSAGE_ERRFRAME)
                    return "ERROR";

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
    }
}
