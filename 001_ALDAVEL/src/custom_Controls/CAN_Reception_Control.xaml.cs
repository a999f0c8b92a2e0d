/*
 * A WPF panel that shows CAN messages received on the layer picked in Layer_Box and sends messages
 * the user enters in a second grid. A DispatcherTimer polls the layer's PEAK or Kvaser interface,
 * folds new frames into one RecItems row per CAN ID, and remembers how far it has read in
 * readCount. Each send row owns its own timer; a timer tick raises a property change that the
 * panel handles by calling Send while the row's IsSending is on. The docking host's Hiding and
 * Closing events route into Close, which drops the panel from the model. ApplyLayoutData and
 * GetWindowmodel restore and capture column widths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using Xceed.Wpf.AvalonDock.Layout;
using ALDAVEL.XML_Window_Models;
using ALDAVEL.LIVE_Data;
using Peak.Can.Basic;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaction logic for CAN_Reception_Control.xaml
    /// </summary>
    public partial class CAN_Reception_Control : UserControl
    {
        #region public members

        /// <summary>
        /// Writing the same value again does nothing; any other value is pushed straight into the
        /// running poll timer's interval.
        /// </summary>
        public int RefreshInterval {
            get { return m_RefreshInterval; }
            set
            {
                if (m_RefreshInterval == value) return;
                m_RefreshInterval = value;
                RefreshTimer.Interval = System.TimeSpan.FromMilliseconds(value);
            }
        }
        public String Title { get; set; } = "CAN-Reception Window";
        private LayoutAnchorable m_HostWindow;
        /// <summary>
        /// Setting a non-null host hooks its hide and close events, so the host must be set before
        /// the user can close the panel.
        /// </summary>
        public LayoutAnchorable HostWindow
        {
            get { return m_HostWindow; }
            set {
                m_HostWindow = value;
                if(value != null)
                {
                    // Hiding is cancelled and turned into a real close, so hiding the pane also
                    // tears the panel down.
                    HostWindow.Hiding += (s, e) =>
                    {
            
                        e.Cancel = true;
                        HostWindow.Close();
                    };

                    // Removes the first model entry whose ContentID equals this panel's ContentID,
                    // then releases the panel's own resources through Close.
                    HostWindow.Closing += (s, e) =>
                    {
                        for (int i = 0; i < model.Reception_Controls.Count; i++)
                        {
                            if (model.Reception_Controls[i].ContentID.Equals(ContentID))
                            {
                                model.Reception_Controls.RemoveAt(i);
                                break;
                            }
                        }
                        Close();
                    };

                }
            }
        }

        /// <summary>
        /// Key that links this panel to its entry in model.Reception_Controls and to its saved
        /// layout; ApplyLayoutData overwrites it with the stored WindowID.
        /// </summary>
        public String ContentID = "CR-not-set-yet";

        #endregion
        
        #region private members

        private Model model;
        ObservableCollection<LayerInfo> Layers { get; set; } = null;
        List<char> HexValues = new List<char>() { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        /// <summary>
        /// Starts at 100 ms, but the constructor replaces this with the model's
        /// CAN_Reception_Refresh_Interval.
        /// </summary>
        private DispatcherTimer RefreshTimer = new DispatcherTimer() { Interval = System.TimeSpan.FromMilliseconds(100) };
        private int m_RefreshInterval = 100;
        /// <summary>
        /// Number of entries in the interface's received list that earlier ticks have already
        /// processed; the PEAK and Kvaser branches share it.
        /// </summary>
        private int readCount = 0;
        /// <summary>
        /// RecItems holds one read-only row per received CAN ID; SendItems holds the editable rows
        /// the user transmits.
        /// </summary>
        public ObservableCollection<CAN_Message_ViewItem> RecItems = new ObservableCollection<CAN_Message_ViewItem>();
        public ObservableCollection<CAN_Message_ViewItem> SendItems = new ObservableCollection<CAN_Message_ViewItem>();

        #endregion

        #region public methods

        public CAN_Reception_Control(Model model)
        {
            InitializeComponent();
            this.model = model;
            Layers = model.LayerInfos;
            DataContext = this;
            CAN_Rec_DataGrid.ItemsSource = RecItems;
            CAN_Send_DataGrid.ItemsSource = SendItems;
            Layer_Box.ItemsSource = Layers;
            // Goes through the property setter, so the poll timer interval is updated before the
            // timer starts below.
            RefreshInterval = model.CAN_Reception_Refresh_Interval;

            RefreshTimer.Tick += RefreshTick;
            RefreshTimer.Start();


            // Each added send row gets the handler that reacts to its timer, and each removed row
            // loses it, so a removed row can no longer trigger Send.
            SendItems.CollectionChanged += (s,e) => {
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) {
                CAN_Message_ViewItem addedItem = e.NewItems[0] as CAN_Message_ViewItem;
                addedItem.PropertyChanged += NotifyPropertyChanged_SendItems;
            } else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove) {
                CAN_Message_ViewItem removedItem = e.OldItems[0] as CAN_Message_ViewItem;
                removedItem.PropertyChanged -= NotifyPropertyChanged_SendItems;
                }
            };


        }

        

        /// <summary>
        /// Does nothing unless a CAN layer with a CAN manager is selected and that manager's
        /// interface type matches its selected API.
        /// </summary>
        private void RefreshTick(object sender, EventArgs e)
        {
            LayerInfo info = Layer_Box.SelectedItem as LayerInfo;
            if (info == null) return;
            if (info.CAN_Man == null) return;
            if(info.StructureType == Model.StructureTypes.CAN)
            {
                switch(info.CAN_Man.SelectedAPI)
                {

                    case VendorAPI.PEAK:
                        if(info.CAN_Man.CAN_Interface is PCANBasic_Interface)
                        {
                            PCANBasic_Interface pcan = (PCANBasic_Interface)info.CAN_Man.CAN_Interface;
                            // The interface returns its whole received history, so the entries
                            // already handled are skipped to process only the new tail.
                            List<TPCANMsgFD> peakList = pcan.GetReceivedMessages();                            
                            // On a null list the tick returns without touching readCount, so the
                            // next tick tries the same position again.
                            if (peakList == null) return;
                            int totalSize = peakList.Count;
                            // Example: if the last tick saw 40 frames and the list now holds 55,
                            // only the last 15 are processed. If the list has shrunk below
                            // readCount, nothing is processed and readCount is reset to the new
                            // size.
                            peakList = peakList.Skip(readCount).ToList();

                            // The new frames are grouped per ID, and each ID updates or creates
                            // exactly one row.
                            HashSet<UInt32> EntireListIDs = peakList.Select(x => x.ID).ToHashSet();

                            foreach (UInt32 ID in EntireListIDs)
                            {
                                // count is the number of new frames with this ID; msg is the
                                // newest one, whose length and data the row will show.
                                int count = peakList.Where(x => x.ID == ID).Count();
                                TPCANMsgFD msg = peakList.Where(x => x.ID == ID).LastOrDefault();

                                // An ID already shown has its counter increased and its data
                                // refreshed; an unseen ID gets a new read-only row.
                                if (RecItems.Where(x => x.CAN_ID == ID ).Count() > 0)
                                {
                                    CAN_Message_ViewItem observerItem = RecItems.Where(x => x.CAN_ID == ID ).FirstOrDefault();
                                    observerItem.Count += count;
                                    if (count > 1)
                                    {
                                        // With two or more new frames, the last two are taken.
                                        // Example: with count 3, Skip(1) leaves the second and
                                        // third.
                                        var msgLast = peakList.Where(x => x.ID == ID).Skip(count-2).ToArray();
                                        // Assigning the older timestamp first and then the newer
                                        // one leaves the row's previous and last receive times as
                                        // the two newest frames, so CycleTime shows the gap
                                        // between them.
                                        observerItem.LastReceived = msgLast[0].Timestamp;
                                        observerItem.LastReceived = msgLast[1].Timestamp;
                                    } else
                                    {
                                        observerItem.LastReceived = msg.Timestamp;
                                    }

                                    if (observerItem.Message_Length != msg.DLC) observerItem.Message_Length = msg.DLC;
                                    // Data is compared by content. The row is given the message's
                                    // array only when a byte differs, which raises change notices
                                    // for Message_Data and for every Byte column.
                                    if (!observerItem.Message_Data.SequenceEqual(msg.DATA))
                                    {
                                        observerItem.Message_Data = msg.DATA;
                                    }

                                }
                                else {
                                    RecItems.Add(new CAN_Message_ViewItem()
                                    {
                                        CAN_ID = ID,
                                        IsReadOnly = true,
                                        Message_Length = msg.DLC,
                                        Message_Data = msg.DATA,
                                        CAN_Type = msg.MSGTYPE.ToString(),
                                        Count = count
                                    });
                                }
                            }
                            // Marks the whole current list as read, so the next tick starts after
                            // it.
                            readCount = totalSize;
                            
                        }

                        break;

                    case VendorAPI.KVASER:
                        // Same update as the PEAK branch, using the Kvaser message fields. The
                        // Kvaser ID is an int, so it is cast when a row is created.
                        if (info.CAN_Man.CAN_Interface is KVaser_interface)
                        {
                            try
                            {
                                KVaser_interface kvaser = (KVaser_interface)info.CAN_Man.CAN_Interface;
                                List<KVaser_interface.KVaserCanMsg> kvaserList = kvaser.GetMessages();
                                if (kvaserList == null) return;
                                int totalSize = kvaserList.Count;
                                kvaserList = kvaserList.Skip(readCount).ToList();

                                HashSet<int> EntireListIDs = kvaserList.Select(x => x.ID).ToHashSet();

                                foreach (int ID in EntireListIDs)
                                {
                                    int count = kvaserList.Where(x => x.ID == ID).Count();
                                    var msg = kvaserList.Where(x => x.ID == ID).LastOrDefault();

                                    if (RecItems.Where(x => x.CAN_ID == ID).Count() > 0)
                                    {
                                        CAN_Message_ViewItem observerItem = RecItems.Where(x => x.CAN_ID == ID).FirstOrDefault();
                                        observerItem.Count += count;
                                        if (count > 1)
                                        {
                                            var msgLast = kvaserList.Where(x => x.ID == ID).Skip(count - 2).ToArray();
                                            observerItem.LastReceived = msgLast[0].ReceivedTimestamp;
                                            observerItem.LastReceived = msgLast[1].ReceivedTimestamp;
                                        }
                                        else
                                        {
                                            observerItem.LastReceived = msg.ReceivedTimestamp;
                                        }

                                        if (observerItem.Message_Length != (byte)msg.DLC) observerItem.Message_Length = (byte)msg.DLC;
                                        if (!observerItem.Message_Data.SequenceEqual(msg.DATA))
                                        {
                                            observerItem.Message_Data = msg.DATA;
                                        }

                                    }
                                    else
                                    {
                                        // Kvaser rows get an empty type string, because no message
                                        // type is read from the Kvaser message.
                                        RecItems.Add(new CAN_Message_ViewItem()
                                        {
                                            CAN_ID = (UInt32)ID,
                                            IsReadOnly = true,
                                            Message_Length = (byte)msg.DLC,
                                            Message_Data = msg.DATA,
                                            CAN_Type = "",
                                            Count = count

                                        });
                                    }
                                }
                                readCount = totalSize;
                            }
                            catch (Exception ex) { Controller.LogError("ERROR in CAN_Reception_Control RefreshTick KVaser: \n" + ex.Message); }

                        }

                        break;
                }



            }
        }

        /// <summary>
        /// Called when any subscribed send row raises a property change. Only the row's timer
        /// notice counts, and only while that row is set to send.
        /// </summary>
        private void NotifyPropertyChanged_SendItems(object s, PropertyChangedEventArgs e)
        {
            CAN_Message_ViewItem info = s as CAN_Message_ViewItem;
            if (e.PropertyName == "SendTimerElapsed")
            {
                if (info.IsSending)
                {
                    Send(info);
                }
            }
        }


        /// <summary>
        /// Updates both the text box and the poll timer, so the shown interval and the real one
        /// agree.
        /// </summary>
        public void SetInterval(int milliseconds)
        {
            Interval_Box.Text = milliseconds + "";
            RefreshInterval = milliseconds;
        }

        /// <summary>
        /// Tears the panel down. The host's Content is cleared, so HostWindow must not be null when
        /// this runs.
        /// </summary>
        public void Close()
        {
            // Flags the model layout as changed, because removing the panel alters the saved
            // window arrangement.
            model.hasLayoutChanged = true;
            RefreshTimer.Stop();
            // Rows are removed one at a time, from the end, so each removal raises a Remove change
            // and the constructor's handler detaches the row's timer handler. Clear would raise
            // Reset instead, which that handler ignores.
            for (int i = SendItems.Count - 1; i >= 0; i--)
            {
                SendItems.RemoveAt(i);
            }
            this.RemoveLogicalChild(this);
            this.DataContext = null;
            this.Content = null;
            HostWindow.Content = null;
            GC.Collect();
        }

        /// <summary>
        /// Sends every send row once, and only when the selected layer carries live data. Any
        /// exception ends the loop and is ignored.
        /// </summary>
        public void SendAll()
        {
            LayerInfo info = Layer_Box.SelectedItem as LayerInfo;
            if (info == null) return;
            if(info.IsLiveData)
            {
                try
                {
                    foreach (CAN_Message_ViewItem csi in SendItems)
                    {
                        Send(csi);
                    }
                } catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Restores the panel's ID and the saved widths of the receive and send grid columns; it is
        /// the counterpart of GetWindowmodel.
        /// </summary>
        public void ApplyLayoutData(CAN_Reception_Control_WindowModel WModel)
        {
            ContentID = WModel.WindowID;
            REC_ID_COL.Width = WModel.REC_ID_COL_WIDTH;
            REC_TYPE_COL.Width = WModel.REC_TYPE_COL_WIDTH;
            REC_LENGTH_COL.Width = WModel.REC_LENGTH_COL_WIDTH;
            REC_DATA_COL.Width = WModel.REC_DATA_COL_WIDTH;
            REC_CYCLETIME_COL.Width = WModel.REC_CYCLETIME_COL_WIDTH;
            REC_COUNT_COL.Width = WModel.REC_COUNT_COL_WIDTH;

            SND_ID_COL.Width = WModel.SND_ID_COL_WIDTH;
            SND_TYPE_COL.Width = WModel.SND_TYPE_COL_WIDTH;
            SND_LENGTH_COL.Width = WModel.SND_LENGTH_COL_WIDTH;
            SND_DATA_COL.Width = WModel.SND_DATA_COL_WIDTH;
            SND_CYCLETIME_COL.Width = WModel.SND_CYCLETIME_COL_WIDTH;
            SND_COUNT_COL.Width = WModel.SND_COUNT_COL_WIDTH;
            SND_TRIGGER_COL.Width = WModel.SND_TRIGGER_COL_WIDTH;
            SND_COMMENT_COL.Width = WModel.SND_COMMENT_COL_WIDTH;
        }

        /// <summary>
        /// Captures the ID and the rendered ActualWidth of each column, so ApplyLayoutData can
        /// rebuild the same layout later.
        /// </summary>
        public CAN_Reception_Control_WindowModel GetWindowmodel()
        {
            CAN_Reception_Control_WindowModel wModel = new CAN_Reception_Control_WindowModel();
            wModel.WindowID = ContentID;
            wModel.REC_ID_COL_WIDTH = REC_ID_COL.ActualWidth;
            wModel.REC_TYPE_COL_WIDTH = REC_TYPE_COL.ActualWidth;
            wModel.REC_LENGTH_COL_WIDTH = REC_LENGTH_COL.ActualWidth;
            wModel.REC_DATA_COL_WIDTH = REC_DATA_COL.ActualWidth;
            wModel.REC_CYCLETIME_COL_WIDTH = REC_CYCLETIME_COL.ActualWidth;
            wModel.REC_COUNT_COL_WIDTH = REC_COUNT_COL.ActualWidth;

            wModel.SND_ID_COL_WIDTH = SND_ID_COL.ActualWidth;
            wModel.SND_TYPE_COL_WIDTH = SND_TYPE_COL.ActualWidth;
            wModel.SND_LENGTH_COL_WIDTH = SND_LENGTH_COL.ActualWidth;
            wModel.SND_DATA_COL_WIDTH = SND_DATA_COL.ActualWidth;
            wModel.SND_CYCLETIME_COL_WIDTH = SND_CYCLETIME_COL.ActualWidth;
            wModel.SND_COUNT_COL_WIDTH = SND_COUNT_COL.ActualWidth;
            wModel.SND_TRIGGER_COL_WIDTH = SND_TRIGGER_COL.ActualWidth;
            wModel.SND_COMMENT_COL_WIDTH = SND_COMMENT_COL.ActualWidth;

            return wModel;
        }

        #endregion

        #region Peak Sending Related Methods

        /// <summary>
        /// Transmits one row through the selected layer's CAN manager, but only while that manager
        /// is reading. The row's Count goes up only after the send call returns; exceptions are
        /// ignored.
        /// </summary>
        public void Send(CAN_Message_ViewItem item)
        {
            if (item == null) return;
            LayerInfo info = Layer_Box.SelectedItem as LayerInfo;
            if (info == null) return;
            try
            {
                if ((info.CAN_Man != null) && info.CAN_Man.Reading)
                {
                    if (info.CAN_Man.SelectedAPI == VendorAPI.PEAK)
                    {
                        var msg = new TPCANMsg();
                        msg.ID = item.CAN_ID;
                        msg.DATA = item.Message_Data;
                        msg.LEN = item.Message_Length;
                        msg.DATA = new byte[8];
                        msg.DATA = item.Message_Data;
                        // IDs above 0x7FF do not fit the 11-bit standard CAN identifier, so they
                        // are marked extended. Example: 0x800 is sent as extended, while 0x7FF
                        // stays standard.
                        if(msg.ID > Convert.ToInt32("7FF", 16)) { msg.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_EXTENDED; }
                        info.CAN_Man.SendMessage_PCAN(msg);

                        item.Count++;
                    }
                    // A separate check rather than an else branch, but the two APIs are distinct
                    // values, so at most one of the two branches runs.
                    if (info.CAN_Man.SelectedAPI == VendorAPI.KVASER)
                    {
                        KVaser_interface.KVaserCanMsg msg = new KVaser_interface.KVaserCanMsg();
                        msg.ID = (int)item.CAN_ID;
                        msg.DATA = item.Message_Data;
                        msg.DLC = item.Message_Length;
                        msg.DATA = new byte[8];
                        msg.DATA = item.Message_Data;
                        info.CAN_Man.SendMessage_KVaser(msg);
                        item.Count++;
                    }
                }
            } catch (Exception)
            {

            }

        }

        #endregion

        #region Events

        /// <summary>
        /// Clicking the send label transmits only the currently selected send row, and only for a
        /// live-data layer.
        /// </summary>
        private void SendLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LayerInfo info = Layer_Box.SelectedItem as LayerInfo;
            if (info == null) return;
            if (info.IsLiveData)
            {
                try
                {
                    CAN_Message_ViewItem csi = CAN_Send_DataGrid.SelectedItem as CAN_Message_ViewItem;
                    if (csi != null) Send(csi);
                }
                catch (Exception)
                {

                }
            }
        }

        private void RecLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A new layer has its own received history, so the read position and the displayed rows
        /// start over and the next tick rebuilds them.
        /// </summary>
        private void Layer_Box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            readCount = 0;
            RecItems.Clear();
        }



        /// <summary>
        /// Enter applies the typed interval; text that is not an integer is replaced by the
        /// interval currently in effect.
        /// </summary>
        private void Interval_Box_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                var isParsable = Int32.TryParse((sender as TextBox).Text, out int result);
                if (isParsable) RefreshInterval = result;
                else (sender as TextBox).Text = RefreshInterval + "";
            }
        }

        private void TextBox_GotFocus_SelectAll(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// The first click focuses the box, which triggers the select-all handler. The event is
        /// marked handled so the click is not processed further by the text box.
        /// </summary>
        private void TextBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox.IsFocused) return;

            textBox.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Passes the selected layer, which may be null, to CAN_Manager.LogTrace.
        /// </summary>
        private void Exoort_Trace_Button_Click(object sender, RoutedEventArgs e)
        {
            CAN_Manager.LogTrace(Layer_Box.SelectedItem as LayerInfo);
        }

        #endregion

        #region CAN_Message_ViewItem

        /// <summary>
        /// Row model for both grids. A read-only row is a received ID whose CycleTime is measured
        /// between frames. An editable row is a send entry whose CycleTime is the configured period
        /// of its own DispatcherTimer.
        /// </summary>
        public class CAN_Message_ViewItem : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            /// <summary>
            /// Each new value moves the old one into m_PreviousReceived and announces CycleTime,
            /// because the displayed cycle time of read-only rows is derived from these two times.
            /// </summary>
            public DateTime LastReceived
            {
                get { return m_LastReceived; }
                set
                {
                    if (m_LastReceived == value) return;
                    m_PreviousReceived = m_LastReceived;
                    m_LastReceived = value;
                    NotifyPropertyChanged("CycleTime");
                }
            }
            /// <summary>
            /// The ID shown and edited as hex. Example: CAN_ID 419 displays as "1A3". Typing "7E0"
            /// sets CAN_ID to 2016, while text that fails to parse leaves the ID as it was.
            /// </summary>
            public String DisplayID
            {
                get => CAN_ID.ToString("X");
                set
                {
                    UInt32 val = 0;
                    try
                    {
                        val = Convert.ToUInt32(value,16);
                    } catch
                    {
                        return;
                    }
                    CAN_ID = val;
                }
            }            

            public UInt32 CAN_ID
            {
                get { return m_CAN_ID; }
                set
                {
                    if (m_CAN_ID == value) return;
                    m_CAN_ID = value;
                    
                }
            }
            public String CAN_Type { get; set; }
            public Byte Message_Length
            {
                get { return m_Message_Lenght; }
                set
                {
                    if (m_Message_Lenght == value) return;
                    m_Message_Lenght = value;
                    NotifyPropertyChanged("Message_Length");
                }
            }

            private bool m_IsSending = false;
            /// <summary>
            /// Turning sending on starts the row's timer, using the current CycleTime as the
            /// interval; turning it off stops the timer.
            /// </summary>
            public bool IsSending
            {
                get { return m_IsSending; }
                set
                {
                    if (m_IsSending == value) return;
                    m_IsSending = value;
                    if (value) {
                        SendTimer.Interval = System.TimeSpan.FromMilliseconds(CycleTime);
                        SendTimer.Start();
                    } else
                    {
                        SendTimer.Stop();
                    }                    
                    NotifyPropertyChanged("IsSending");
                }
            }
            
            /// <summary>
            /// One timer per row, so each send row repeats at its own rate.
            /// </summary>
            private DispatcherTimer SendTimer = new DispatcherTimer();

            private bool _IsReadOnly = false;
            public bool IsReadOnly
            {
                get { return _IsReadOnly; }
                set {
                    if (_IsReadOnly == value) return;
                    _IsReadOnly = value;
                    NotifyPropertyChanged("IsReadOnly");
                }
            }

            /// <summary>
            /// The Byte0 to Byte7 accessors index into this array directly, so it must hold at
            /// least eight bytes or those getters throw.
            /// </summary>
            Byte[] _Message_Data = new byte[8];
            public Byte[] Message_Data
            {
                get { return _Message_Data; }
                set {
                    if (_Message_Data == value) return;
                    _Message_Data = value;
                    NotifyPropertyChanged("Message_Data");
                    NotifyBytes();
                }
            }
            /// <summary>
            /// The Byte accessors show each data byte as two hex digits (10 shows as "0A"). Setters
            /// parse hex and write into the existing array in place.
            /// </summary>
            public String Byte0
            {
                get {return Message_Data[0].ToString("X2"); }
                set {
                    Byte change = ToByte(value);
                    if (Message_Data[0] == change) return;
                    Message_Data[0] = change;
                }
            }
            public String Byte1
            {
                get { return Message_Data[1].ToString("X2"); }
                set
                {
                    Byte change = ToByte(value);
                    if (Message_Data[1] == change) return;
                    Message_Data[1] = change;
                }
            }
            public String Byte2
            {
                get { return Message_Data[2].ToString("X2"); }
                set
                {
                    Byte change = ToByte(value);
                    if (Message_Data[2] == change) return;
                    Message_Data[2] = change;
                }
            }
            public String Byte3
            {
                get { return Message_Data[3].ToString("X2"); }
                set
                {
                    Byte change = ToByte(value);
                    if (Message_Data[3] == change) return;
                    Message_Data[3] = change;
                }
            }
            public String Byte4
            {
                get { return Message_Data[4].ToString("X2"); }
                set
                {
                    Byte change = ToByte(value);
                    if (Message_Data[4] == change) return;
                    Message_Data[4] = change;
                }
            }
            public String Byte5
            {
                get { return Message_Data[5].ToString("X2"); }
                set {
                    Byte change = ToByte(value);
                    if (Message_Data[5] == change) return;
                    Message_Data[5] = change;
                    }
            }
            public String Byte6
            {
                get { return Message_Data[6].ToString("X2"); }
                set
                {
                    Byte change = ToByte(value);
                    if (Message_Data[6] == change) return;
                    Message_Data[6] = change;
                }
            }
            public String Byte7
            {
                get { return Message_Data[7].ToString("X2"); }
                set
                {
                    Byte change = ToByte(value);
                    if (Message_Data[7] == change) return;
                    Message_Data[7] = change;
                }
            }
            /// <summary>
            /// Raised after Message_Data is replaced, so every byte column bound to the new array
            /// redraws.
            /// </summary>
            private void NotifyBytes()
            {
                NotifyPropertyChanged("Byte0");
                NotifyPropertyChanged("Byte1");
                NotifyPropertyChanged("Byte2");
                NotifyPropertyChanged("Byte3");
                NotifyPropertyChanged("Byte4");
                NotifyPropertyChanged("Byte5");
                NotifyPropertyChanged("Byte6");
                NotifyPropertyChanged("Byte7");
            }

            /// <summary>
            /// Parses up to two hex digits in either case; "ff" gives 255. Null or empty text gives
            /// 0. Text that is not hex, or that exceeds 255 such as "1FF", is logged to the console
            /// and also gives 0.
            /// </summary>
            private Byte ToByte(String hex)
            {
                byte parsed = 0;
                try
                {
                    if (!string.IsNullOrEmpty(hex))
                    {
                        byte result = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                        parsed = result;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error in ToByte\n{ex.Message}");
                }
                return parsed;
            }

            private DateTime m_LastReceived = new DateTime();
            private DateTime m_PreviousReceived = new DateTime();
            private UInt32 m_CAN_ID = 0;
            private Byte m_Message_Lenght = 0x00;
            private int m_CycleTime = 1000;
            /// <summary>
            /// Editable rows return the configured period, 1000 ms by default. Read-only rows
            /// return the milliseconds between the last two receptions, and 0 until a second frame
            /// has arrived. Example: frames at 10.000 s and 10.250 s give 250.
            /// </summary>
            public int CycleTime
            {
                get {
                    if (!IsReadOnly) return m_CycleTime;
                    else
                    {
                        int TimeDiffMillis = 0;
                        if (m_PreviousReceived != new DateTime()) TimeDiffMillis = (int)(LastReceived - m_PreviousReceived).TotalMilliseconds;
                        return TimeDiffMillis;
                    }
                    
                }
                set
                {
                    // A value of 0 is ignored, so a send timer never gets a zero period. A new
                    // value also retunes the timer even while it is running.
                    if (m_CycleTime == value || value == 0) return;
                    m_CycleTime = value;
                    SendTimer.Interval = System.TimeSpan.FromMilliseconds(value);
                    NotifyPropertyChanged("Cycletime");
                }
            }

            private int _Count = 0;
            public int Count {
                get { return _Count; }
                set {
                    if (value == _Count) return;
                    _Count = value;
                    NotifyPropertyChanged("Count");
                }
            }
            public String Trigger { get; set; }
            public String Comment { get; set; }

            /// <summary>
            /// Each tick of an editable row raises SendTimerElapsed, which the panel's handler
            /// turns into a Send call; read-only rows never raise it.
            /// </summary>
            public CAN_Message_ViewItem()
            {
                SendTimer.Tick += (s, e) => {
                    if (!IsReadOnly) NotifyPropertyChanged("SendTimerElapsed");
                };
            }
        }

        #endregion

    }
}
