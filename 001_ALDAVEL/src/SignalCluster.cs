/*
 * Groups one MySignal per layer under a shared set of display, axis, filter and warning settings,
 * and pushes many of these settings down to every non-null signal slot. Setters for axis and range
 * values raise the AxisChanged and MinMaxChanged flags, and filter setters raise
 * FilterParamChanged; nothing here clears them, so whoever consumes them must reset them.
 * Property-change notifications are raised only for Group, DisplayName, DisplayColor, Filter and
 * FilterTooltip. CalculateMinValue and CalculateMaxValue fold per-signal extremes into the cluster
 * limits and seed unset warnings from them, while CopyPropertiesFrom, generateCopy and
 * generateClusterForXML copy or flatten the settings.
 */
using ALDAVEL;
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace ALDAVEL
{
	public class SignalCluster : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Public so other code can raise notifications too; with no subscribers attached, the call
		/// does nothing.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// gibt an, ob der warning online geht oder nicht
		/// </summary>
		public bool IsWarningLocked { get; set; } = true;

		/// <summary>
		/// includes the signals that we want to plot
		/// if someone is null it will not be plotted
		/// </summary>
		public MySignal[] Signals { get; set; }

		string m_Name = "default Clusters -name- not set";
		/// <summary>
		/// Name of the cluster.
		/// should be equal to signal names
		/// when setting name display name is also set to equal value
		/// </summary>
		public string name {
			// Assigning name also overwrites DisplayName, so a custom display name must be set
			// after the name or it is lost.
			set
			{
				m_Name = value;
				DisplayName = value;
			}

			get { return m_Name; }
		}

		string m_Group = "";

		public string SourceGroup { get; set; } = "";

		public string Group
		{
			get
			{
				// A null or empty override makes Group fall back to SourceGroup, so assigning ""
				// restores the fallback.
				if (string.IsNullOrEmpty(m_Group)) return SourceGroup;
				else return m_Group;
			}
			set
			{
				if (m_Group == value) return;
				m_Group = value;
				OnPropertyChanged("Group");
			}
		}
		public string ID
		{
			get
			{
				// Built from name rather than DisplayName, e.g. SourceGroup "Engine" and name
				// "Speed" give "Engine#Speed"; an empty SourceGroup still keeps the leading '#'.
				return SourceGroup + "#" + name;
			}
		}

		string m_Displayname = "cluster default: DisplayName not set";
		public string DisplayName
		{
			set
			{
				// Skips equal values so that no redundant notification is raised.
				if (m_Displayname==value) return;
				m_Displayname = value;
				OnPropertyChanged("DisplayName");
			}
			get { return m_Displayname; }
		}

		bool m_IsVirtualChannel = false;
		/// <summary>
		/// Channel has been created through mathematic functions etc.
		/// thats why recalculation is required if data source has changes
		/// </summary>
		public bool IsVirtualChannel
		{
			set { m_IsVirtualChannel = value; }
			get { return m_IsVirtualChannel; }
		}

		/// <summary>
		/// indicates if state of filter property is changed, used in recalculation of plotDataCache Data
		/// attention: must be false every time a new plotDataCache Data has been retrieved
		/// </summary>
		public bool FilterParamChanged = false;
		bool m_Filter = false;
		/// <summary>
		/// indicates if the signal should be filtered after retrieving the measurement data from cluster 
		/// </summary>
		public bool Filter
		{
			set
			{
				m_Filter = value;

				// Requires Signals to be non-null. Each signal whose flag actually changes also
				// receives the cluster's current CutOffFrequency.
				foreach (var signalitem in Signals)
				{
					if (signalitem != null)
					{
						if (signalitem.Filter != value)
						{
							signalitem.Filter = value;
							signalitem.CutOffValue = CutOffFrequency;
							FilterParamChanged = true;
						}
					}
				}
				OnPropertyChanged("Filter");
				OnPropertyChanged("FilterTooltip");
				// Set unconditionally, so even assigning the unchanged value marks the filter
				// parameters as dirty.
				FilterParamChanged = true;
			}
			get { return m_Filter; }
		}

		public string FilterTooltip
		{
			get
			{
				// With a cutoff of 50 this gives "Low-Pass: 50 Hz"; the text is only re-notified
				// when Filter is set, not when the cutoff changes.
				return "Low-Pass: "+ CutOffFrequency.ToString()+" Hz";
			}
		}

		float m_CutOffFrequency = 0;

		public float CutOffFrequency
		{
			set { 
				m_CutOffFrequency = value;
				FilterParamChanged = true;
				// The cutoff is pushed to every non-null signal whether or not filtering is
				// enabled.
				foreach (var signalitem in Signals)
				{
					if (signalitem != null)
					{
						signalitem.CutOffValue = value;
						FilterParamChanged = true;
					}
				}
			}
			get { return m_CutOffFrequency; }
		}
		
		float m_MinWarning = float.NaN;
		public float MinWarning
		{
			set
			{
				try
				{
					// The value is rounded through Format, e.g. with "0.0" the value 3.14159
					// becomes "3.1" and then 3.1f; both conversions use the current culture.
					m_MinWarning = Convert.ToSingle(value.ToString(Format));
				}
				catch (Exception)
				{
					throw;
				}
			}
			get { return m_MinWarning; }
		}
		float m_MaxWarning = float.NaN;
		public float MaxWarning
		{
			set
			{
				try
				{
					// Rounded through Format in the same way as MinWarning.
					m_MaxWarning = Convert.ToSingle(value.ToString(Format));
				}
				catch (Exception)
				{
					throw;
				}
			}
			get { return m_MaxWarning; }
		}

		public bool ShowWarning { get; set; } = false;
		public BoolState ShowPoints { get; set; } = BoolState.DEFAULT;
		/// <summary>
		/// line style etc.
		/// </summary>
		public SeriesTypes SeriesType { get; set; } = SeriesTypes.DEFAULT;
		public int SegmentKey { get; set; } = -1;

		public int SegmentHeight { get; set; } = 1;

		Brush m_DisplayColor = Brushes.Transparent;
		public Brush DisplayColor{
			set
			{
				m_DisplayColor = value;
				OnPropertyChanged("DisplayColor");
			}
			get
			{
				return m_DisplayColor;
			}}
		/// <summary>
		/// Set by the axis-related setters and never cleared in this class; the consumer of the
		/// flag has to reset it.
		/// </summary>
		bool m_AxisChanged = false;
		public bool AxisChanged
		{ set { m_AxisChanged = value; }
			get { return m_AxisChanged; }
		}
		string m_YAxisKey = "-1";
		public string YAxisKey
		{
			set
			{
				m_YAxisKey = value;
				AxisChanged = true;
			}
			get
			{
				return m_YAxisKey;
			}
		}
		public string m_YAxisTier = "-1";
		public string YAxisTier
		{
			set
			{
				m_YAxisTier = value;
				AxisChanged = true;
			}
			get
			{
				return m_YAxisTier;
			}
		}

		bool m_ShowYAxis=false;
		public bool ShowYAxis { 
			set
			{
				m_ShowYAxis = value;
				AxisChanged = true;
			}
			get
			{
				return m_ShowYAxis;
			}}
		public string WindowID = "to be set";
		public System.Windows.TextDecorationCollection Textdeco { get; set; }

		string _Distribution = "0-100";
		public string Distribution
		{
			set
			{
				// Accepts only text made of digits and hyphens with non-empty parts on both sides
				// of the first '-': "20-80" is kept, while "20-", "-5" and "a-b" are ignored
				// without any error, leaving the previous value.
				bool m_newDistrib = true;
				
				if (!value.Contains("-"))
					m_newDistrib = false;
				 
				if (value.Split('-').Count() == 1 || value.Split('-')[0].Count() == 0 || value.Split('-')[1].Count() == 0)
					 m_newDistrib = false;

				for (int i = 0; i < value.Length; i++)
					if (!Regex.IsMatch(value[i].ToString(), "^[0123456789-]$"))
						m_newDistrib = false;

				if (m_newDistrib)
				{
					_Distribution = value;
					AxisChanged = true;
					MinMaxChanged = true;
				}
			}
			get
			{
				return _Distribution;
			}
		}

		bool m_Autodistribute { get; set; } = true;
		public bool AutoDistribute
		{ set {
				m_Autodistribute = value;
				AxisChanged = true;
		} get
			{
				return m_Autodistribute;
			} }

		bool m_ParallelMode = false;
		public bool ParallelMode
		{ set {
				m_ParallelMode = value;
				AxisChanged = true;
		}
			get {
				return m_ParallelMode;
			} 
		}

		string m_Unit = "";
		public string Unit {
			set 
			{
				m_Unit = value;
				// The unit is propagated to each non-null signal slot.
				for (int i = 0; i < Signals.Count(); i++)
				{
					if (Signals[i] != null)
						Signals[i].Unit = value;
				}
			}
			get { return m_Unit; }
		}

		string _Format="0.0";
		public string Format
		{
			set
			{
				// The pattern allows only zeros with an optional single dot, e.g. "0.00" passes
				// but "#.0" fails. An empty string skips the loop and is accepted.
				bool m_HasCorrectFormat = true;
				for (int i = 0; i < value.Length; i++)
					if (!Regex.IsMatch(value, "^[0]*[.]?[0]*$"))
						m_HasCorrectFormat = false;
				
				if (m_HasCorrectFormat)
					_Format = value;
				for (int i = 0; i < Signals.Count(); i++)
				{
					if (Signals[i] != null)
						Signals[i].Format = value;
				}
			}
			get { return _Format; }
		}

		bool m_Visibility = true;
		public bool Visibility
		{
			set
			{
				m_Visibility = value;
				// Visibility is pushed to each non-null signal's lowercase visibility member.
				foreach (var sig in Signals)
				{
					if(sig != null)
						sig.visibility = value;
				}
			}
			get { return m_Visibility; }
		}

		bool m_MinMaxChanged = false;
		public bool MinMaxChanged {
			set { m_MinMaxChanged = value; }
			get { return m_MinMaxChanged; }
		}
		float m_AbsoluteMinValue = float.NaN;
		/// <summary>
		/// The text view of the minimum is formatted with Format, so NaN or a rounded value may be
		/// shown. Unparsable text is swallowed and leaves the value and both flags unchanged, while
		/// Convert.ToSingle turns a null string into 0.
		/// </summary>
		public string AbsoluteMinimum
		{
			get { return Convert.ToSingle(m_AbsoluteMinValue).ToString(Format); }
			set {
				try
				{
					m_AbsoluteMinValue = Convert.ToSingle(value);
					AxisChanged = true;
					MinMaxChanged = true;
				}
				catch { };
			}
		}
		/// <summary>
		/// Unlike the string setter, this one sets neither AxisChanged nor MinMaxChanged.
		/// </summary>
		public float AbsoluteMinValue 
		{
			get { return m_AbsoluteMinValue; }
			set {
				try
				{
					m_AbsoluteMinValue = value;
				}
				catch { };
			}
		}
		float m_AbsoluteMaxValue = float.NaN;
		/// <summary>
		/// Mirrors AbsoluteMinimum for the upper limit.
		/// </summary>
		public string AbsoluteMaximum
		{
			get { return Convert.ToSingle(m_AbsoluteMaxValue).ToString(Format); }
			set {
				try
				{
					m_AbsoluteMaxValue = Convert.ToSingle(value);
					AxisChanged = true;
					MinMaxChanged = true;
				}
				catch { };
			}
		}
		public float AbsoluteMaxValue {
			set
			{
				try
				{
					m_AbsoluteMaxValue = value;
				}
				catch { };
			}
			get
			{
				return m_AbsoluteMaxValue;
			}
		}

		/// <summary>
		/// Provides a single empty slot; slots stay null, and so are skipped everywhere, until a
		/// signal is assigned.
		/// </summary>
		public SignalCluster()
		{
			Signals = new MySignal[1];
			name = "ClusterName not Set";
		}
		/// <summary>
		/// Creates one slot per active layer; a count of 0 gives an empty array, and the Calculate
		/// methods then do nothing.
		/// </summary>
		public SignalCluster(int activeLayers)
		{
			Signals = new MySignal[activeLayers];
			name = "ClusterName not Set";
		}


		/// <summary>
		/// Stores the ID and forwards it to each non-null signal.
		/// </summary>
		public void SetWindowID(string ContentID)
		{
			this.WindowID = ContentID;
			if (Signals != null && Signals.Count() > 0)
			{
				foreach (MySignal signalItem in Signals)
				{
					if (signalItem != null)
					{
						signalItem.WindowID = ContentID;
					}
				}
			}
		}

		/// <summary>
		/// Copies settings only; name, Signals, the Group override, WindowID and IsVirtualChannel
		/// are left untouched. The order matters: CutOffFrequency comes before Filter so the right
		/// cutoff reaches the signals, and Format comes before the warnings so they are rounded
		/// with the copied format. The setters for Distribution, axis keys, AutoDistribute and
		/// ParallelMode run after the flags are copied and set AxisChanged, and a valid
		/// Distribution sets MinMaxChanged, again.
		/// </summary>
		public void CopyPropertiesFrom(SignalCluster Cluster)
		{
			DisplayName = Cluster.DisplayName;
			Unit = Cluster.Unit;
			SourceGroup = Cluster.SourceGroup;
			AbsoluteMinimum = Cluster.AbsoluteMinimum;
			AbsoluteMaximum = Cluster.AbsoluteMaximum;
			MinMaxChanged = Cluster.MinMaxChanged;
			ShowYAxis = Cluster.ShowYAxis;
			AxisChanged = Cluster.AxisChanged;
			Distribution = Cluster.Distribution;
			AutoDistribute = Cluster.AutoDistribute;
			YAxisKey = Cluster.YAxisKey;
			YAxisTier = Cluster.YAxisTier;
			DisplayColor = Cluster.DisplayColor;
			Textdeco = Cluster.Textdeco;
			Visibility = Cluster.Visibility;
			ParallelMode = Cluster.ParallelMode;
			CutOffFrequency = Cluster.CutOffFrequency;
			Filter = Cluster.Filter;
			FilterParamChanged = Cluster.FilterParamChanged;
			Format = Cluster.Format;
			IsWarningLocked = Cluster.IsWarningLocked;
			MaxWarning = Cluster.MaxWarning;
			MinWarning = Cluster.MinWarning;
			ShowWarning = Cluster.ShowWarning;
			SegmentHeight = Cluster.SegmentHeight;
			SegmentKey = Cluster.SegmentKey;
			SeriesType = Cluster.SeriesType;
			ShowPoints = Cluster.ShowPoints;
			
		}

		public SignalCluster generateCopy()
		{
			SignalCluster cluster = new SignalCluster();
			// MemberwiseClone replaces the freshly constructed instance. It also copies the
			// PropertyChanged delegate, so the copy notifies the same subscribers and shares
			// brushes and text decorations.
			cluster = this.MemberwiseClone() as SignalCluster;
			// The array is cloned and each signal is copied through its own generateCopy, so the
			// two clusters do not share signals.
			cluster.Signals = (MySignal[])Signals.Clone();
			for (int i = 0; i < cluster.Signals.Count(); i++)
			{
				if (cluster.Signals[i] != null)
					cluster.Signals[i] = cluster.Signals[i].generateCopy();
			}
			return cluster;
		}

		/// <summary>
		/// Used for Automatic or Manual calculation of Axix Min.Max Values
		/// </summary>
		public void CalculateMinValue()
		{
			if (AbsoluteMinimum == null)
				AbsoluteMinimum = 0.ToString() ?? "";
			if (Signals.Count() > 0)
			{
				// Despite its name, m_maxvalue tracks the smallest signal minimum, e.g. minima 3
				// and -2 plus a null slot give -2. NaN minima never win the comparison, and if no
				// signal qualifies the cluster minimum stays unchanged.
				float m_maxvalue = Single.PositiveInfinity;
				for (int i = 0; i < Signals.Count(); i++)
				{
					if (Signals[i] != null && m_maxvalue > Signals[i].AbsoluteMinimum)
					{
						m_maxvalue = Signals[i].AbsoluteMinimum;
					}
				}
				if (m_maxvalue < Single.PositiveInfinity)
				{
					// This goes through the float setter, so AxisChanged and MinMaxChanged are not
					// raised.
					AbsoluteMinValue = m_maxvalue;
				}
				// An unset (NaN) warning is seeded from the minimum as rounded by Format.
				if (Single.IsNaN(MinWarning) && AbsoluteMinimum.Length>0)
					MinWarning = float.Parse(AbsoluteMinimum);
			}
		}
		/// <summary>
		/// Used for Automatic or Manual calculation of Axix Min.Max Values
		/// </summary>
		public void CalculateMaxValue()
		{
			if (Signals.Count() > 0)
			{
				// Keeps the largest non-null signal maximum, e.g. 10 and 42 give 42; when all
				// slots are null it stays at negative infinity and the cluster maximum is left
				// unchanged.
				float m_maxvalue = Single.NegativeInfinity;
				for (int i = 0; i < Signals.Count(); i++)
				{
					if (Signals[i] != null && m_maxvalue < Signals[i].AbsoluteMaximum)
					{
						m_maxvalue = Signals[i].AbsoluteMaximum;
					}
				}
				if (m_maxvalue > Single.NegativeInfinity)
				{
					AbsoluteMaxValue = m_maxvalue;
				}
				// Seeds an unset maximum warning from the formatted maximum.
				if (Single.IsNaN(MaxWarning) && AbsoluteMaximum.Length>0)
					MaxWarning = float.Parse(AbsoluteMaximum);
			}
			
		}

		public ClusterForXML generateClusterForXML()
		{
			ClusterForXML clusterForXML = new ClusterForXML();
			clusterForXML.Name = name;
			clusterForXML.SourceGroup = SourceGroup;
			if (AbsoluteMaximum == null)
				AbsoluteMaximum = 100.ToString() ?? "";
			// The limits are parsed back from the Format-rounded strings, so with "0.0" a maximum
			// of 12.345 is stored as 12.3.
			clusterForXML.AbsoluteMax = float.Parse(AbsoluteMaximum);
			clusterForXML.AbsoluteMin = float.Parse(AbsoluteMinimum);
			clusterForXML.Autodistribute = AutoDistribute;
			clusterForXML.AxisChanged = AxisChanged;
			// The colour is stored as the brush's string form.
			clusterForXML.Color = DisplayColor.ToString();
			clusterForXML.DisplayName = DisplayName;
			clusterForXML.Distribution = Distribution;
			clusterForXML.Format = Format;
			clusterForXML.ParallelMode = ParallelMode;
			clusterForXML.ShowYAxis = ShowYAxis;
			clusterForXML.TextDeco = Textdeco;
			clusterForXML.Unit = Unit;
			clusterForXML.Visibility = Visibility;
			clusterForXML.WindowID = WindowID;
			clusterForXML.YAxisKey = YAxisKey;
			clusterForXML.YaxisTier = YAxisTier;
			
			clusterForXML.Filter = Filter;
			clusterForXML.SegmentHeight = SegmentHeight;
			clusterForXML.SegmentKey = SegmentKey;
			clusterForXML.CutOffFrequency = CutOffFrequency;
			clusterForXML.ShowWarning = ShowWarning;
			clusterForXML.MinWarning = MinWarning;
			clusterForXML.MaxWarning = MaxWarning;
			// Enums are stored by their names.
			clusterForXML.ShowPoints = ShowPoints.ToString();
			clusterForXML.SeriesType = SeriesType.ToString();
			clusterForXML.IsVirtualChannel = IsVirtualChannel;
			return clusterForXML;
		}


	}
}
