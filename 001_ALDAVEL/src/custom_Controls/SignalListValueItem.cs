/*
 * Holds an editable copy of one SignalCluster's display settings for binding, and writes the edits
 * back to a cluster. The constructor copies every setting from the cluster and the given segment
 * list. ApplySettings pushes the values out and sets MinMaxChanged or FilterParamChanged only when
 * bounds or series type differ. Several values are stored in forms suited to controls: the
 * "min-max" distribution string becomes two integers, AutoDistribute becomes its inverse
 * YAxisLock, and series type, point state and segment are exposed as list indexes. Only properties
 * with backing fields raise PropertyChanged; auto-properties change silently.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Linq;
using MessageBox = System.Windows.MessageBox;

namespace ALDAVEL.custom_Controls
{
    class SignalListValueItem: INotifyPropertyChanged
    {
        /// <summary>
        /// This event starts null, so NotifyPropertyChanged checks for subscribers before raising
        /// it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Copied from the cluster in the constructor; ApplySettings does not write it back but
        /// sets the cluster's flag itself when the bounds differ.
        /// </summary>
        public bool MinMaxChanged;

        /// <summary>
        /// Both brushes are looked up in application resources on each read; a resource of another
        /// type yields null through the as cast.
        /// </summary>
        private SolidColorBrush SignalFontBrush
        {
            get { return Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush; }
        }

        private SolidColorBrush VCFontBrush
        {
            get { return Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush; }
        }

        public SolidColorBrush FontColor
        {
            get { if (IsVirtualChannel) return VCFontBrush; else return SignalFontBrush; }
        }
        /// <summary>
        /// Combines group and name; group "G1" and name "Speed" give "G1#Speed".
        /// </summary>
        public string ID
        {
            get { return SourceGroup + "#" + name; }
        }
        public string name { get; set; }
        public string DisplayName { get; set; }
        public string SourceGroup { get; set; }
        /// <summary>
        /// The bounds are kept as strings next to the float AbsoluteMinValue and AbsoluteMaxValue;
        /// only the strings are compared and written back in ApplySettings.
        /// </summary>
        public string AbsoluteMinimum
        {
            get { return m_AbsoluteMinimum; }
            set
            {
                m_AbsoluteMinimum = value;
                NotifyPropertyChanged("AbsoluteMinimum");
            }
        }

        public string AbsoluteMaximum
        {
            get { return m_AbsoluteMaximum;}
            set {
                m_AbsoluteMaximum = value;
                NotifyPropertyChanged("AbsoluteMaximum");
            }
        }
        public float AbsoluteMinValue { get; set; }
        public float AbsoluteMaxValue { get; set; }

        /// <summary>
        /// True means the axis range is fixed; it is always the inverse of the cluster's
        /// AutoDistribute.
        /// </summary>
        public bool YAxisLock
        {
            get { return m_YAxisLock; }
            set
            {
                m_YAxisLock = value;
                NotifyPropertyChanged("YAxisLock");
            }
        }
        public bool AxisChanged { get; set; }
        public float CutOffFrequency { get; set; }
        public Brush DisplayColor { get; set; }

        public bool Filter
        {
            get { return m_Filter; }
            set
            {
                m_Filter = value;
                NotifyPropertyChanged("Filter");
            }
        }
        public string Format { get; set; }
        public float MinWarning { get; set; }
        public float MaxWarning { get; set; }
        public bool ShowWarning
        {
            get { return m_ShowWarning; }
            set {
                m_ShowWarning = value;
                NotifyPropertyChanged("ShowWarning");
            }
        }
        bool m_ShowWarning { get; set; }
        public bool ParallelMode { get; set; }
        public bool ShowYAxis
        {
            get { return m_ShowYAxis; }
            set
            {
                m_ShowYAxis = value;
                NotifyPropertyChanged("ShowYAxis");
            }
        }
        /// <summary>
        /// Assigned the cluster's array reference, so elements are shared with the cluster.
        /// </summary>
        public MySignal[] Signals { get; set; }
        /// <summary>
        /// DistMin and DistMax are the two ends of the cluster's "min-max" Distribution string, and
        /// default to 0 and 100 until the constructor parses it.
        /// </summary>
        public int DistMin
        {
            get
            {
                return m_DistMin;
            }
            set
            {
                m_DistMin = value;
                NotifyPropertyChanged("DistMin");
            }
        }
        public int DistMax
        {
            get
            {
                return m_DistMax;
            }
            set
            {
                m_DistMax = value;
                NotifyPropertyChanged("DistMax");
            }
        }
        public TextDecorationCollection Textdeco { get; set; }
        public string Unit { get; set; }
        public bool Visibility { get; set; }
        public string WindowID { get; set; }
        public string YAxisKey { get; set; }
        public string YAxisTier { get; set; }
        public SeriesTypes SeriesType { get; set; }        
        public BoolState ShowPoints { get; set; }
        /// <summary>
        /// Maps SeriesType to its position in SeriesTypes for a selection control; StraightLine
        /// gives 2, and a type not in the list resets SeriesType to DEFAULT through the setter and
        /// reports 0.
        /// </summary>
        public int SelectedSeriesType
        {
            get
            {
                try
                {
                    for(int i = 0; i < SeriesTypes.Count; i++)
                    {
                        if(SeriesTypes[i] == SeriesType)
                        {
                            return i;
                        }
                    }
                }catch(Exception e)
                {
                    string errmsg = e.Message;
                }
                SelectedSeriesType = 0;
                return 0;
            }
            // An index past the last entry is ignored, and SeriesType stays unchanged.
            set
            {
                if (SeriesTypes.Count - 1 >= value)
                    SeriesType = SeriesTypes[value];
            }
        }

        /// <summary>
        /// Builds a new list on every read; its order DEFAULT, StairStep, StraightLine fixes the
        /// meaning of each index.
        /// </summary>
        public List<SeriesTypes> SeriesTypes
        {
            get
            {
                List<SeriesTypes> Instance = new List<SeriesTypes>();
                Instance.Add(ALDAVEL.SeriesTypes.DEFAULT);
                Instance.Add(ALDAVEL.SeriesTypes.StairStep);
                Instance.Add(ALDAVEL.SeriesTypes.StraightLine);
                return Instance;
            }
        }

        /// <summary>
        /// Same index mapping for ShowPoints over BoolStates; FALSE gives 2, and an unmatched state
        /// reports 0.
        /// </summary>
        public int SelectedShowPointsState
        {
            get
            {
                try
                {
                    for (int i = 0; i < BoolStates.Count; i++)
                    {
                        if (BoolStates[i] == ShowPoints)
                        {
                            return i;
                        }
                    }
                }
                catch (Exception e)
                {
                    string errmsg = e.Message;
                }
                SelectedSeriesType = 0;
                return 0;
            }
            set
            {
                if (BoolStates.Count - 1 >= value)
                    ShowPoints = BoolStates[value];
            }
        }

        public List<BoolState> BoolStates
        {
            get
            {
                List<BoolState> Instance = new List<BoolState>();
                Instance.Add(BoolState.DEFAULT);
                Instance.Add(BoolState.TRUE);
                Instance.Add(BoolState.FALSE);
                return Instance;
            }
        }


        /// <summary>
        /// Starts empty so index lookups still work when the constructor receives no segment list.
        /// </summary>
        public List<SegmentListValueItem> Segments { get; set; } = new List<SegmentListValueItem>();
        public int SegmentKey { get; set; }
        public int SegmentHeight { get; set; }
        private int m_SelectedSegment = 0;
        /// <summary>
        /// Index of the segment whose key equals SegmentKey; when none matches, the setter moves
        /// SegmentKey to the first segment's key, or leaves it alone if Segments is empty because
        /// Count - 1 is then -1.
        /// </summary>
        public int SelectedSegment
        {
            get
            {                
                try {
                    for (int i = 0; i < Segments.Count; i++) {
                        if (Segments[i].SegmentKey == SegmentKey) {
                            return i;
                        }
                    }
                }catch(Exception e)
                {
                    string errmsg = e.Message;
                }
                SelectedSegment = 0;
                return 0;
            }
            set
            {
                try {
                }catch(Exception e)
                {
                    string errmsg = e.Message;
                }
                if (Segments.Count-1 >= value)
                    SegmentKey = Segments[value].SegmentKey;
            }
        }

        public bool IsVirtualChannel { get; set; } = false;


        /// <summary>
        /// Copies each setting from the cluster; the given segment list is kept by reference and
        /// replaces the empty default only when not null.
        /// </summary>
        public SignalListValueItem(SignalCluster cluster, List<SegmentListValueItem> Segments)
        {
            IsVirtualChannel = cluster.IsVirtualChannel;

            SegmentKey = cluster.SegmentKey;
            SegmentHeight = cluster.SegmentHeight;
            name = cluster.name;
            DisplayName = cluster.DisplayName;
            AbsoluteMinimum = cluster.AbsoluteMinimum;
            AbsoluteMaximum = cluster.AbsoluteMaximum;
            AbsoluteMinValue = cluster.AbsoluteMinValue;
            AbsoluteMaxValue = cluster.AbsoluteMaxValue;
            YAxisLock = !cluster.AutoDistribute;
            AxisChanged = cluster.AxisChanged;
            CutOffFrequency = cluster.CutOffFrequency;
            DisplayColor = cluster.DisplayColor;
            // Distribution is split on '-', so "20-80" gives DistMin 20 and DistMax 80; the string
            // needs two integer parts or int.Parse or the index throws.
            DistMin = int.Parse(cluster.Distribution.Split('-')[0]);
            DistMax = int.Parse(cluster.Distribution.Split('-')[1]);
            Filter = cluster.Filter;
            Format = cluster.Format;
            MinMaxChanged = cluster.MinMaxChanged;
            MinWarning = cluster.MinWarning;
            MaxWarning = cluster.MaxWarning;
            ParallelMode = cluster.ParallelMode;
            ShowWarning = cluster.ShowWarning;
            ShowYAxis = cluster.ShowYAxis;
            Signals = cluster.Signals;
            Textdeco = cluster.Textdeco;
            Unit = cluster.Unit;
            Visibility = cluster.Visibility;
            WindowID = cluster.WindowID;
            YAxisKey = cluster.YAxisKey;
            YAxisTier = cluster.YAxisTier;
            ShowPoints = cluster.ShowPoints;
            SeriesType = cluster.SeriesType;
            SourceGroup = cluster.SourceGroup;

            if (Segments != null)
                this.Segments = Segments;
        }

        /// <summary>
        /// Some fields are assigned only when they differ, so the change flags set here reflect
        /// real edits.
        /// </summary>
        public void ApplySettings(SignalCluster cluster)
        {
            cluster.name = name;
            cluster.DisplayName = DisplayName;

            cluster.Format = Format;
            cluster.Unit = Unit;
            // Runs only when the two are equal, that is, when AutoDistribute does not yet hold the
            // inverse of YAxisLock.
            if(cluster.AutoDistribute == YAxisLock)
                cluster.AutoDistribute = !YAxisLock;
            // Either bound differing rewrites both and sets MinMaxChanged on the cluster.
            if (cluster.AbsoluteMinimum != AbsoluteMinimum || cluster.AbsoluteMaximum != AbsoluteMaximum) {
                cluster.AbsoluteMaximum = AbsoluteMaximum;
                cluster.AbsoluteMinimum = AbsoluteMinimum;
                cluster.MinMaxChanged = true;
            }
            // An empty or reversed range such as 50-50 or 70-30 is dropped, and the cluster keeps
            // its previous distribution.
            if (DistMin < DistMax)
                cluster.Distribution = DistMin.ToString() + "-" + DistMax.ToString();
            cluster.DisplayColor = DisplayColor;
            // Each non-null signal takes the cluster colour; a signal's own DisplayColor is
            // overwritten only when the cluster holds exactly one signal.
            foreach(MySignal sig in cluster.Signals)
            {
                if (sig == null)
                    continue;
                sig.Color = cluster.DisplayColor;
                if(cluster.Signals.Count() == 1)
                    sig.DisplayColor = cluster.DisplayColor;
            }
            cluster.ShowYAxis = ShowYAxis;
            cluster.SegmentHeight = SegmentHeight;
            cluster.YAxisKey = YAxisKey;
            cluster.SegmentKey = SegmentKey;
            if (cluster.Filter != Filter) {
                cluster.Filter = Filter;
            }
            if(cluster.CutOffFrequency != CutOffFrequency)
                cluster.CutOffFrequency = CutOffFrequency;
            cluster.ShowWarning = ShowWarning;
            cluster.MinWarning = MinWarning;
            cluster.MaxWarning = MaxWarning;            
            cluster.ShowPoints = ShowPoints;
            // Only a real change of series type sets FilterParamChanged.
            if(cluster.SeriesType != SeriesType)
            {
                cluster.SeriesType = SeriesType;
                cluster.FilterParamChanged = true;
            }
        }


        private bool m_YAxisLock = false;
        private bool m_Filter = false;
        private bool m_ShowYAxis = false;
        private int m_DistMin = 0;
        private int m_DistMax = 100;
        private string m_AbsoluteMinimum = "";
        private string m_AbsoluteMaximum = "";
    }
}
