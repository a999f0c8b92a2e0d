/*
 * Reads, decodes and sends frames on a PCAN channel through the PCANBasic library. SetInterface
 * picks a channel handle by matching one of the names HarwareCheck builds. ReadMessages drains the
 * receive queue, and each frame is copied into a CANMessage, decoded against the manager's DBC
 * message list, and appended as time/value points to the matching Measurement. Update is the
 * periodic consumer: it maps the channel status to Manager.ERROR_LVL, moves each measurement's
 * buffered points into BasicSignalContainer packages, clears those buffers and raises
 * UpdateSignals. The CAN_Manager given to SetManager supplies the measurement and DBC lists, the
 * Reading flag and FD mode, and receives status text, so SetManager must run before any read or
 * Update.
 */
using ALDAVEL.LIVE_Data.Live_Data_Models;
using Peak.Can.Basic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ALDAVEL.LIVE_Data
{
    public class PCAN_Interface : CANInterface
    {

        /// <summary>
        /// Carries one batch of signal packages to UpdateSignals subscribers; it keeps the list it
        /// is given rather than a copy of it.
        /// </summary>
        public class UpdateSignalsEventArgs : EventArgs
        {
            private List<BasicSignalContainer> m_Signals;

            public UpdateSignalsEventArgs(List<BasicSignalContainer> ToUpdate)
            {
                m_Signals = ToUpdate;
            }

            public List<BasicSignalContainer> Signals
            {
                get { return m_Signals; }
            }

        }

        public string GetCANType()
        {
            return "PCAN";
        }


        private delegate void ReadDelegateHandler();

        private ArrayList m_LastMsgsList;


        private ReadDelegateHandler m_ReadDelegate;
        private AutoResetEvent m_ReceiveEvent;
        /// <summary>
        /// Handle of the chosen channel; it stays 0 until SetInterface finds a matching hardware
        /// name, and every read, write, status query and uninitialize uses it.
        /// </summary>
        private UInt16 m_PcanHandle;


        /// <summary>
        /// Every processed frame is appended here, and GetMessages hands out this same list, so
        /// callers see later additions and the list grows for as long as frames arrive.
        /// </summary>
        private List<CANMessage> CANMessages = new List<CANMessage>();

        private int m_iCANTimeout = 0;

        public void Initialize()
        {

            m_LastMsgsList = new System.Collections.ArrayList();

            m_ReadDelegate = new ReadDelegateHandler(ReadMessages);
            m_ReceiveEvent = new AutoResetEvent(false);

        }

        public void UnInitialize()
        {
            // The channel is released first; then the reader thread, if one exists, is aborted and
            // joined before its reference is dropped.
            PCANBasic.Uninitialize(m_PcanHandle);
            if (m_ReadThread != null)
            {
                m_ReadThread.Abort();
                m_ReadThread.Join();
                m_ReadThread = null;
            }
        }



        public event UpdateSignalsHandler UpdateSignals;

        public delegate void UpdateSignalsHandler(object source, UpdateSignalsEventArgs e);

        public List<CANMessage> GetMessages()
        {
            return CANMessages;
        }
        private TPCANStatus m_CAN_Status = TPCANStatus.PCAN_ERROR_UNKNOWN;
        /// <summary>
        /// The setter forwards the status name to Manager.Status only when the value changes, so
        /// repeated polls that return the same status don't rewrite it.
        /// </summary>
        private TPCANStatus CAN_Status
        {
            get
            {
                return m_CAN_Status;
            }
            set
            {
                if (m_CAN_Status == value) return;
                m_CAN_Status = value;

                Manager.Status = value.ToString();
            }
        }
        public void Update(CANMessage CANMsg, TimeSpan Timestamp)
        {

            CAN_Status = PCANBasic.GetStatus(m_PcanHandle);

            // Each flag is tested with a bitwise AND, so a status carrying several flags takes the
            // first matching branch below; a nonzero status matching none of these masks maps to
            // level 4.
            TPCANStatus txQueueError = TPCANStatus.PCAN_ERROR_QRCVEMPTY;
            TPCANStatus transmitterActive = TPCANStatus.PCAN_ERROR_ANYBUSERR;
            TPCANStatus busErr_noActiveConnection = TPCANStatus.PCAN_ERROR_ILLHW;



            // ok - order is important..
            // because error LVL 2 = 'any' level 3
            if (CAN_Status == TPCANStatus.PCAN_ERROR_OK)
                Manager.ERROR_LVL = 1;

            else if ((CAN_Status & busErr_noActiveConnection) != 0)
                Manager.ERROR_LVL = 3;

            else if ((CAN_Status & transmitterActive) != 0)
                Manager.ERROR_LVL = 2;

            else if ((CAN_Status & txQueueError) != 0)
                Manager.ERROR_LVL = 1;

            else
                Manager.ERROR_LVL = 4;



            List<BasicSignalContainer> UpdatableSignals = new List<BasicSignalContainer>();
            // Each measurement's buffered points are copied into a new package before its lists
            // are cleared, so the package survives the clear and each point reaches subscribers
            // once; e.g. 3 points gathered since the last Update give a package of 3 values and
            // leave both lists empty.
            foreach (Measurement Meas in Manager.m_MeasList)
            {

                BasicSignalContainer SignalPackage = new BasicSignalContainer()
                {

                    Name = Meas.Name,
                    Values = new List<float>(Meas.YList),
                    TimeStamps = new List<float>(Meas.XList),
                    Minimum = Meas.Minimum,
                    Maximum = Meas.Maximum,
                    Unit = Meas.Unit,
                    SourceGroup = Meas.MessageHexID

                };
                Meas.XList.Clear();
                Meas.YList.Clear();

                UpdatableSignals.Add(SignalPackage);
               
            }


            // Raised on every Update, even with an empty list; nothing happens when no handler is
            // attached.
            if (UpdateSignals != null)
                UpdateSignals(this, new UpdateSignalsEventArgs(UpdatableSignals));


        }

        public void SetInterface(SelectedItem HW_Item)
        {


            // The handle changes only if the label is among the names found now; otherwise the
            // previous handle, 0 at first, is kept.
            var ChList = HarwareCheck();

            if (ChList.Contains(HW_Item.label))
                m_PcanHandle = GetHWHandle(HW_Item.label);

        }




        /// <summary>
        /// Both HarwareCheck and GetHWHandle walk the channels in this order and build names the
        /// same way, so a listed name maps back to its handle.
        /// </summary>
        private ushort[] m_HandlesArray = new ushort[]
        {
            PCANBasic.PCAN_USBBUS1,
            PCANBasic.PCAN_USBBUS2,
            PCANBasic.PCAN_USBBUS3,
            PCANBasic.PCAN_USBBUS4,
            PCANBasic.PCAN_USBBUS5,
            PCANBasic.PCAN_USBBUS6,
            PCANBasic.PCAN_USBBUS7,
            PCANBasic.PCAN_USBBUS8,
            PCANBasic.PCAN_PCIBUS9,
            PCANBasic.PCAN_PCIBUS10,
            PCANBasic.PCAN_PCIBUS11,
            PCANBasic.PCAN_PCIBUS12,
            PCANBasic.PCAN_PCIBUS13,
            PCANBasic.PCAN_PCIBUS14,
            PCANBasic.PCAN_PCIBUS15,
            PCANBasic.PCAN_PCIBUS16
        };




        public ushort[] HandlesArray
        {
            get
            {
                return m_HandlesArray;
            }
        }

        public List<string> HarwareCheck()
        {
            List<string> HardwareNamesList = new List<string>();
            try
            {
                UInt32 DutyAvailable;


                for (int i = 0; i < m_HandlesArray.Length; i++)
                {
                    // Handles at or below PCAN_DNGBUS1 are listed without asking the driver
                    // whether they are present and are always named as non-FD; higher handles
                    // appear only when reported available, with the FD flag taken from the
                    // features query.
                    if (m_HandlesArray[i] <= PCANBasic.PCAN_DNGBUS1)
                        HardwareNamesList.Add(FormatChannelName(m_HandlesArray[i], false));
                    else
                    {
                        TPCANStatus Status;
                        bool IsFD;
                        Status = PCANBasic.GetValue(m_HandlesArray[i], TPCANParameter.PCAN_CHANNEL_CONDITION, out DutyAvailable, sizeof(UInt32));
                        if (Status == TPCANStatus.PCAN_ERROR_OK && ((DutyAvailable & PCANBasic.PCAN_CHANNEL_AVAILABLE) == PCANBasic.PCAN_CHANNEL_AVAILABLE))
                        {
                            Status = PCANBasic.GetValue(m_HandlesArray[i], TPCANParameter.PCAN_CHANNEL_FEATURES, out DutyAvailable, sizeof(UInt32));
                            IsFD = (Status == TPCANStatus.PCAN_ERROR_OK) && ((DutyAvailable & PCANBasic.FEATURE_FD_CAPABLE) == PCANBasic.FEATURE_FD_CAPABLE);
                            HardwareNamesList.Add(FormatChannelName(m_HandlesArray[i], IsFD));
                        }
                    }
                }
            }
            catch (DllNotFoundException)
            {
                // If the PCANBasic DLL can't be loaded, a dialog owned by the main window is shown
                // and the names gathered before the failing call are still returned.
                var box = new Custom_Windows.CustomMessageBox("ERROR in PCANBasic_Interface:\nUnable to find the library: PCANBasic.dll !", System.Windows.MessageBoxImage.Error) { Owner = System.Windows.Application.Current.MainWindow };
                box.ShowDialog();
            }
            return HardwareNamesList;
        }




        public List<string> GetBaudRates()
        {
            // The enum member names are offered as choices, and SetBaudRate parses a chosen name
            // back.
            return Enum.GetNames(typeof(TPCANBaudrate)).ToList();        
        }

        private TPCANBaudrate m_Baudrate;



        public void SetBaudRate(SelectedItem baudRate)
        {
            TPCANBaudrate btr;
            // A label that isn't a member name makes TryParse fail and leaves btr at the enum's
            // default value, which is stored anyway.
            Enum.TryParse(baudRate.label, out btr);
            m_Baudrate = btr;
        }


        /// <summary>
        /// ID and DLC pass through their string form, so a negative ID or a DLC above 255 makes
        /// Parse throw OverflowException; only the low byte of FLAGS becomes the message type, and
        /// the DATA array is handed over as it is.
        /// </summary>
        public void SendMessage(CANMessage Msg)
        {
            TPCANMsg theMessage;
            theMessage = new TPCANMsg();
            theMessage.DATA = Msg.DATA;
            theMessage.ID = uint.Parse(Msg.ID.ToString());
            theMessage.LEN = byte.Parse(Msg.DLC.ToString());
            theMessage.MSGTYPE = (TPCANMessageType)(byte)(Msg.FLAGS);

            PCANBasic.Write(m_PcanHandle, ref theMessage);
        }

        private Thread m_ReadThread;

        private void ReadMessages()
        {
            TPCANStatus stsResult;

            // We read at least one time the queue looking for messages
            // If a message is found, we look again trying to find more.
            // If the queue is empty or an error occurr, we get out from
            // the dowhile statement.

            do
            {

                // Manager.m_IsFD selects the FD or the classic read for every pass of the loop.
                stsResult = Manager.m_IsFD ? ReadMessageFD() : ReadMessage();

                // An illegal-operation status ends the loop at once; the loop also stops when
                // Manager.Reading turns false between reads.
                if (stsResult == TPCANStatus.PCAN_ERROR_ILLOPERATION)
                    break;


            } while (Manager.Reading && !Convert.ToBoolean(stsResult & TPCANStatus.PCAN_ERROR_QRCVEMPTY));



        }

        /// <summary>
        /// Function for reading CAN messages on normal CAN devices
        /// </summary>
        /// <returns>A TPCANStatus error code</returns>
        private TPCANStatus ReadMessage()
        {
            TPCANMsg CANMsg;
            TPCANTimestamp CANTimeStamp;

            // We execute the "Read" function of the PCANBasic               
            TPCANStatus stsResult = PCANBasic.Read(m_PcanHandle, out CANMsg, out CANTimeStamp);

            // Only an empty queue skips processing; any other status, error codes included, passes
            // the frame to ProcessMessage.
            if (stsResult != TPCANStatus.PCAN_ERROR_QRCVEMPTY)
                ProcessMessage(CANMsg, CANTimeStamp);

            return stsResult;
        }

        private TPCANStatus ReadMessageFD()
        {
            TPCANMsgFD CANMsg;
            UInt64 CANTimeStamp;

            // We execute the "Read" function of the PCANBasic               
            TPCANStatus stsResult = PCANBasic.ReadFD(m_PcanHandle, out CANMsg, out CANTimeStamp);

            return stsResult;
        }

        /// <summary>
        /// Function for Process the received message
        /// </summary>
        /// <param name="theMsg">The message to process</param>
        /// <param name="itsTimeStamp">The time when the message was received</param>
        private void ProcessMessage(TPCANMsg theMsg, TPCANTimestamp itsTimeStamp)
        {


            CANMessage CANMsg = new CANMessage();

            // The buffer holds 64 bytes, but at most the first 8 are copied and the rest stay
            // zero; e.g. LEN 12 copies 8 bytes and LEN 3 copies 3.
            CANMsg.DATA = new byte[64];
            CANMsg.ID = int.Parse(theMsg.ID.ToString());
            CANMsg.DLC = theMsg.LEN;
            CANMsg.FLAGS = (int)theMsg.MSGTYPE;
            // This is host wall-clock time; the hardware timestamp is passed on to ProcessData
            // separately.
            CANMsg.ReceivedTimestamp = System.DateTime.Now;



            for (int i = 0; i < (CANMsg.DLC > 8 ? 8 : CANMsg.DLC); i++)
                CANMsg.DATA[i] = theMsg.DATA[i];


            CANMessages.Add(CANMsg);





            ProcessData(CANMsg, itsTimeStamp);



        }


        private void ProcessData(CANMessage theMsg, TPCANTimestamp itsTimeStamp)
        {
            // Driver status frames are skipped; every other frame is decoded.
            if (theMsg.FLAGS == (int)TPCANMessageType.PCAN_MESSAGE_STATUS)
            {
            }


            else
            {
                DbcMsgModel msg = Manager.m_DbcMsgList.Find(x => x.DbcMsgCanId == theMsg.ID); // quicker, but wont find signals with multiple belongings
       


                if (msg != null)
                {
                    foreach (DbcSignalModel signal in msg.DbcMsgSignalList)
                    {
                        // Only signals whose own CAN id equals the frame id are decoded, and each
                        // needs a Measurement with the same name or it is ignored.
                        if (signal.DbcSignalCanId == theMsg.ID)
                        {
                            CANSignalManipulation SignalConverter = new CANSignalManipulation();

                            Measurement CurrentMeas =  Manager.m_MeasList.Find(x => x.Name == signal.DbcSignalName);

                            if (CurrentMeas != null)
                            {
                                CurrentMeas.Value = SignalConverter.ExtractSignalValueFromCANMessage(theMsg.DATA, signal);
                                m_iCANTimeout = 5;

                                // On a measurement's first value, the hardware time in
                                // milliseconds and the wall-clock time of day are recorded, and
                                // every later point is measured from them.
                                if (!CurrentMeas.IsPlotted)
                                {
                                    CurrentMeas.zeroTS = (uint)ConvertCANTimeToTimespan(itsTimeStamp).TotalMilliseconds;


                                    CurrentMeas.FirstValueReceived_TimeStamp = DateTime.Now.TimeOfDay;
                                    CurrentMeas.IsPlotted = true;

                                }

                                // Hardware milliseconds since this measurement's first value; e.g.
                                // zeroTS 1000 and a frame at 1750 ms give TS 750.
                                uint TS = (uint)ConvertCANTimeToTimespan(itsTimeStamp).TotalMilliseconds - CurrentMeas.zeroTS;

                                var OffSetCheck = CurrentMeas.FirstValueReceived_TimeStamp - Manager.LiveData_Record_Timestamp;

                                var time = (float)(Manager.LiveData_Record_Timestamp.TotalSeconds + OffSetCheck.TotalSeconds + TS / 1000.0);
                                var realTimeStamp = TimeSpan.FromMilliseconds(TS);
                                // The record start and offset cancel to the first value's
                                // wall-clock time of day, so the X value is that time plus
                                // hardware-elapsed seconds; e.g. start 36000 s, first value at
                                // 36002.5 s and TS 750 give 36003.25.
                                CurrentMeas.XList.Add((float)(Manager.LiveData_Record_Timestamp.TotalSeconds + OffSetCheck.TotalSeconds + TS / 1000.0));

                                CurrentMeas.YList.Add(CurrentMeas.Value);
                            }
                        }
                    }
                }
            }
        }

   
        private TimeSpan ConvertCANTimeToTimespan(TPCANTimestamp time)
        {
            // Microseconds are summed from micros, millis and millis_overflow, where each overflow
            // counts 2^32 ms, then integer-divided to whole milliseconds; e.g. millis 1500, micros
            // 250, no overflow gives 1500250 µs, then 1500 ms.
            TimeSpan timeSpan = TimeSpan.FromMilliseconds((time.micros + (ulong)1000 * time.millis + (ulong)0x100000000 * 1000 * time.millis_overflow) / 1000);

            return timeSpan;
        }

        /// <summary>
        /// Rebuilds each name as HarwareCheck does and returns the first handle whose name equals
        /// HWName, or 0 when none does.
        /// </summary>
        private ushort GetHWHandle(string HWName)
        {
            UInt32 DutyAvailable;
            string HWNameConversion = "";
            for (int i = 0; i < m_HandlesArray.Length; i++)
            {
                bool IsFD;

                if (m_HandlesArray[i] <= PCANBasic.PCAN_DNGBUS1)
                    HWNameConversion = FormatChannelName(m_HandlesArray[i], false);
                else
                {
                    TPCANStatus Status;
                    Status = PCANBasic.GetValue(m_HandlesArray[i], TPCANParameter.PCAN_CHANNEL_CONDITION, out DutyAvailable, sizeof(UInt32));
                    if (Status == TPCANStatus.PCAN_ERROR_OK && ((DutyAvailable & PCANBasic.PCAN_CHANNEL_AVAILABLE) == PCANBasic.PCAN_CHANNEL_AVAILABLE))
                    {
                        Status = PCANBasic.GetValue(m_HandlesArray[i], TPCANParameter.PCAN_CHANNEL_FEATURES, out DutyAvailable, sizeof(UInt32));
                        IsFD = (Status == TPCANStatus.PCAN_ERROR_OK) && ((DutyAvailable & PCANBasic.FEATURE_FD_CAPABLE) == PCANBasic.FEATURE_FD_CAPABLE);

                        HWNameConversion = FormatChannelName(m_HandlesArray[i], IsFD);
                    }
                }

                if (HWNameConversion == HWName)
                    return m_HandlesArray[i];
            }


            return 0;

        }

        private string FormatChannelName(ushort handle, bool isFD)
        {
            TPCANDevice devDevice;
            byte byChannel;
            // Handles below 0x100 keep the device code in the high nibble and the channel in the
            // low nibble; e.g. 0x53 gives device value 5, channel 3 and the suffix "(53h)"; larger
            // handles split by byte instead.
            if (handle < 0x100)
            {
                devDevice = (TPCANDevice)(handle >> 4);
                byChannel = (byte)(handle & 0xF);
            }
            else
            {
                devDevice = (TPCANDevice)(handle >> 8);
                byChannel = (byte)(handle & 0xFF);
            }

            if (isFD)
                return string.Format("{0}:FD {1} ({2:X2}h)", devDevice, byChannel, handle);
            else
                return string.Format("{0} {1} ({2:X2}h)", devDevice, byChannel, handle);
        }

        public void SetManager(CAN_Manager Man)
        {
            Manager = Man;
        }

        /// <summary>
        /// Read by every decode and status path without a null check.
        /// </summary>
        private CAN_Manager Manager;
    }
}
