/*
 * MySignal adds display state to a SignalDefinition for one plotted signal: the sample array,
 * number format, unit, colour, axis settings and visibility. It also exposes text statistics for
 * the table view: the value at the cursor, and the minimum, maximum, delta and average over a
 * range. The cursor index and the range indices come from the LayerInfo at model.LayerInfos[Layer
 * - 1], so Layer is a 1-based layer number. Axis-related setters raise the AxisChanged flag rather
 * than a change event. Display-related setters and the model's cursor events raise
 * PropertyChanged, so bound views read the derived strings again.
 */
using ALDAVEL.Objects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Diagnostics;
namespace ALDAVEL
{
    public class MySignal : SignalDefinition, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged on the calling thread and does nothing when no handler is
        /// attached. Every notification in this class goes through here, so the names passed must
        /// match property names exactly, or bindings never refresh.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {

            if (PropertyChanged != null)
            {
                // View: noitify ViewModel
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Source of LayerInfos, cursor positions and the enum workbook. It is shared with copies
        /// made by generateCopy and SignalCopy, so all copies read the same cursor and range state.
        /// </summary>
        Model model;
        Stopwatch watch = new Stopwatch();
        public string DisplayName { get; set; }
        /// <summary>
        /// 1-based layer number. Every lookup below indexes model.LayerInfos[Layer - 1], so Layer 1
        /// reads the first LayerInfo.
        /// </summary>
        public int Layer { get; set; }

        public string WindowID = "to be set";

        /// <summary>
        /// Like the other axis setters, this one raises no PropertyChanged event. It only sets
        /// AxisChanged, and that flag stays true until someone assigns false to it.
        /// </summary>
        public string YAxisKey { get { return m_YAxisKey; } set { m_YAxisKey = value; AxisChanged=true; } }

        public bool AxisChanged { get; set; } = false;

        public bool ShowYAxis { get; set; } = false;

        private bool m_ParallelMode = false;

        public string YAxisTier { get { return m_YAxisTier; } set { m_YAxisTier = value; AxisChanged = true; } }

        public bool ParallelMode { get { return m_ParallelMode; } set { m_ParallelMode = value; AxisChanged = true; } }

        private string _Distribution = "0-100";


        /// <summary>
        /// Accepts only text of the form "&lt;digits&gt;-&lt;digits&gt;". The value must contain
        /// '-', the first two '-'-separated parts must not be empty, and every character must be a
        /// digit or '-'. For example, "20-80" is stored, while "20-", "-80" and "a-b" are left out.
        /// "1-2-3" passes because only the first two parts are checked.
        /// </summary>
        public string Distribution
        {
            get { return _Distribution; }
            set
            {
                bool temp;
                temp = true;

                if (!value.Contains("-"))
                {
                    temp = false;

                }
                if (temp && (value.Split('-')[0].Count() == 0 || value.Split('-')[1].Count() == 0))
                {
                    temp = false;
                }
                for (int i = 0; i < value.Length; i++)
                {
                    if (!Regex.IsMatch(value[i].ToString(), "^[0123456789-]$"))
                    {
                        temp = false;
                    }
                }
                // A rejected value is dropped silently: the old range stays and AxisChanged is not
                // raised.
                if (temp)
                {
                    _Distribution = value;
                    AxisChanged = true;
                }

            }
        }
        bool m_Autodistribute { get; set; } = true;
        /// <summary>
        /// The backing member m_Autodistribute is a private auto-property initialised to true, so
        /// distribution is automatic unless it is switched off.
        /// </summary>
        public bool AutoDistribute { get { return m_Autodistribute; } set { m_Autodistribute = value; AxisChanged = true; } }

        private bool m_Filter = false;
        public bool Filter
        {
            get
            {
                return m_Filter;
            }
            set
            {
                // Returning when the value is unchanged avoids a PropertyChanged round trip when a
                // binding writes back the same value.
                if (m_Filter == value)
                    return;

                m_Filter = value;
                OnPropertyChanged("Filter");
            }
        }

        public float CutOffValue { get; set; } = 0;

        /// <summary>
        /// Gets or sets the signal values.
        /// </summary>
        float[] m_Values;

        public float[] Values
        {
            get
            {
                return m_Values;
            }
            set
            {
                // Besides Values itself, the setter notifies the derived strings that read the
                // array. Bound cells then show the new current value and range statistics without
                // waiting for a cursor event.
                m_Values = value;
                OnPropertyChanged("Values");

                OnPropertyChanged("CurrentValue");
                OnPropertyChanged("Delta");
                OnPropertyChanged("ActualMinimum");
                OnPropertyChanged("ActualMaximum");
            }
        }

        private string m_Unit = "";
        private string _Format = "0.0";
        private Brush m_Color = Brushes.Transparent;

        public string Unit
        {
            get
            {
                return m_Unit;
            }
            set
            {
                m_Unit = value;
                OnPropertyChanged("Unit");
            }
        }
        public string Format
        {
            get
            {
                return _Format;
            }
            set
            {
                bool temp;
                temp = true;
                // The whole string is tested against "zeros, optional point, zeros". "0.00" and
                // "000" are accepted, while "#.0" or "N2" are rejected and the old format is kept.
                // No PropertyChanged is raised either way.
                for (int i = 0; i < value.Length; i++)
                {
                    if (!Regex.IsMatch(value, "^[0]*[.]?[0]*$"))
                    {
                        temp = false;
                    }
                }
                if (temp)
                    _Format = value;
            }
        }

        /// <summary>
        /// Formatting infos
        /// </summary>
        public TextDecorationCollection Textdeco { get; set; }


        /// <summary>
        /// Gets the range min index
        /// </summary>
        public int MinRangeIndex
        {
            get
            {
                // The range is asked of the LayerInfo on every read; the Calculate methods read
                // these properties several times per call. A value of -1 at either end marks a
                // missing bound, and the Calculate methods handle it separately.
                return model.LayerInfos[Layer - 1].getMinRangeIndex(this.ID);
            }
        }

        /// <summary>
        /// Gets the range max index
        /// </summary>
        public int MaxRangeIndex
        {
            get
            {
                return model.LayerInfos[Layer - 1].getMaxRangeIndex(this.ID);
            }
        }

        //minimum, dir aus live data
        float m_AbsoluteMinimum;

        //max, dir aus live data
        float m_AbsoluteMaximum;

        /// <summary>
        /// Gets or sets the absolute minimum of the signal.
        /// </summary>
        public float AbsoluteMinimum
        {
            get
            {
                return m_AbsoluteMinimum;
            }
            set
            {
                m_AbsoluteMinimum = value;
                AxisChanged = true;
            }
        }

        /// <summary>
        /// Gets or sets the absolute maximum of the signal.
        /// </summary>
        public float AbsoluteMaximum
        {
            get
            {
                return m_AbsoluteMaximum;
            }
            set
            {
                m_AbsoluteMaximum = value;
                AxisChanged = true;
            }
        }

        /// <summary>
        /// Gets the minimum of the signal in the current range.
        /// </summary>
        public string ActualMinimum
        {
            get
            {
                // Computed again on each read from Values and the current range; nothing is
                // cached, so the string is only as fresh as the last PropertyChanged that made the
                // view read it.
                return CalculateMinValue();
            }
        }

        /// <summary>
        /// Gets the maximum of the signal in the current range.
        /// </summary>
        public string ActualMaximum
        {
            get
            {
                return CalculateMaxValue();
            }
        }

        /// <summary>
        /// Gets the delta of the signal between the min and max values.
        /// </summary>
        public string Delta
        {
            get
            {
                return CalculateDelta();
            }

        }

        /// <summary>
        /// Gets the average of the signal.
        /// </summary>
        public string Average
        {
            get
            {
                return CalculateAverage();
            }

        }

        /// <summary>
        /// Gets or sets whether the signal is shown.
        /// </summary>
        public bool visibility
        {

            get
            {
                return _visibility;
            }
            set
            {

                // Visible signals take their display colour from Color and have no text
                // decoration. Hidden signals are shown in dark gray with strikethrough. Textdeco
                // has no notifying setter, so its change is announced here by name.
                if (value == true)
                {
                    DisplayColor = this.Color;
                    Textdeco = new TextDecorationCollection();
                    _visibility = value;

                }
                else
                {
                    DisplayColor = Brushes.DarkGray;
                    Textdeco = TextDecorations.Strikethrough;
                    _visibility = value;

                }
                OnPropertyChanged("Textdeco");
                OnPropertyChanged("DisplayColor");

            }
        }


        /// <summary>
        /// Gets or sets the color of the Plot.
        /// </summary>
        public Brush Color
        {

            get
            {
                return m_Color;
            }
            // Changing Color does not update DisplayColor. Only the visibility setter copies Color
            // into DisplayColor, so a new colour reaches the table after visibility is assigned
            // again.
            set
            {
                m_Color = value;
                AxisChanged = true;
            }

        }
        private bool _visibility;
        private string m_YAxisKey = "-1";
        public string m_YAxisTier = "-1";
        private Brush m_DisplayColor = Brushes.Transparent;
        private int m_TimeVectorTag = -1;

        /// <summary>
        /// Gets or sets the color the signa is presented with in the DataTable.
        /// </summary>
        public Brush DisplayColor
        {
            get
            {
                return m_DisplayColor;
            }
            set
            {
                m_DisplayColor = value;
                OnPropertyChanged("DisplayColor");
            }

        }

        /// <summary>
        /// Gets the current value index at the cursor.
        /// </summary>
        public int CurrentIndex
        {
            get
            {
                // Returns -1 when there is no layer or no samples. Otherwise it returns the
                // layer's data index for this signal.
                if (Layer < 0)
                    return -1;
                if (Values == null)
                    return -1;

                if (Values.Count() == 0)
                    return -1;
                LayerInfo currentLayer = model.LayerInfos[Layer - 1];
                int index = currentLayer.GetDataIndex(this);
                return index;

            }

        }

        /// <summary>
        /// Gets the string containing the signals value and unit
        /// </summary>
        public string CurrentValue
        {
            get
            {
                // Returns null when there is nothing to show. "N.A" is returned when the layer's
                // index falls outside the sample array, so callers can tell "no data" from "cursor
                // off the data".
                string returnString = "N.A";
                if (Layer < 0)
                    return null;
                if (Values == null)
                    return null;

                if (Values.Count() == 0)
                    return null;
                LayerInfo currentLayer = model.LayerInfos[Layer - 1];
                switch (currentLayer.StructureType)
                {


                    // CAN layers use the live-data index directly, with no timestamp comparison.
                    case Model.StructureTypes.CAN:
                        {
                            int i = currentLayer.GetLiveDataIndex(this);
                            if (i > -1 && i < Values.Count())
                            {
                                returnString = Format_Value(Values[i]);
                            }
                            return returnString;
                        }

                    case Model.StructureTypes.ASCII_MultiRate:
                        {
                            int i = currentLayer.GetLiveDataIndex(this);

                            if (i > -1 && i < Values.Count())
                            {

                                // The layer's own definition with the same ID is looked up and
                                // cast to BasicSignalContainer to reach its TimeStamps.
                                // TimeStamps[i] is read with the same index as Values[i], so the
                                // two arrays are treated as parallel.
                                LIVE_Data.Live_Data_Models.BasicSignalContainer matchingSignal =
                                                    currentLayer.SignalDefinitions.Where(x => x.ID == ID).
                                                    FirstOrDefault() as LIVE_Data.Live_Data_Models.BasicSignalContainer;
                                float currentTimeStamp = matchingSignal.TimeStamps[i];
                                // The cursor is moved by the layer's TimeVectorOffset before it is
                                // compared with the sample's timestamp. This puts both values on
                                // the same time base before the following sample is considered.
                                if (model.cursorPosition - currentLayer.TimeVectorOffset > currentTimeStamp)
                                {
                                    if (Values.Count() > i + 1 && float.IsNaN(Values[i + 1]))
                                    {

                                        return Format_Value(Values[i + 1]);
                                    }
                                }
                                return Format_Value(Values[i]);
                            }
                            return returnString;
                        }

                    default:
                        {
                            // All other structure types use GetDataIndex instead of the live-data
                            // index. The timestamp comparison is the same as for ASCII_MultiRate.
                            int i = currentLayer.GetDataIndex(this);
                            if (i > -1 && i < Values.Count())
                            {
                                LIVE_Data.Live_Data_Models.BasicSignalContainer matchingSignal =
                                                   currentLayer.SignalDefinitions.Where(x => x.ID == ID).
                                                   FirstOrDefault() as LIVE_Data.Live_Data_Models.BasicSignalContainer;
                                float currentTimeStamp = matchingSignal.TimeStamps[i];
                                if (model.cursorPosition - currentLayer.TimeVectorOffset > currentTimeStamp)
                                {
                                    if (Values.Count() > i + 1 && float.IsNaN(Values[i + 1]))
                                    {

                                        return Format_Value(Values[i + 1]);
                                    }
                                }
                                return Format_Value(Values[i]);


                            }
                            else
                            {
                                return returnString;
                            }
                        }
                }

            }
        }

        /// <summary>
        /// Turns one sample into display text. Without an enum category, the text is the number in
        /// Format plus a space and the Unit; for example, 12.34 with "0.0" and "V" gives "12.3 V".
        /// When a category entry matches the value exactly, its Display text is returned instead,
        /// with no unit. Any exception inside the lookup is logged and turned into "ERROR".
        /// </summary>
        private string Format_Value(Double value)
        {
            LayerInfo currentLayer = model.LayerInfos[Layer - 1];
            if (currentLayer == null)
                return "ERROR";
            string newFormat;
            try
            {

                if (this.EnumName == "")
                {

                    return value.ToString(this.Format) + " " + this.Unit;
                }
                // Categories are matched by name against EnumName. When several share the name,
                // the first one wins; when none matches, the code falls back to the plain number.
                ALDAVEL.Objects.EnumCategory category = model.Workbook.EnumCategories.Where(x => x.Name == this.EnumName).FirstOrDefault();
                //Because categories with same entries may lead to equal names, the category is not returned implicitly, but through category.Name
                if (category == null)
                {
                    return value.ToString(this.Format) + " " + this.Unit;
                }
                // Entries are compared by exact value equality, so a sample of 2.0 matches an
                // entry with Value 2, while 2.0001 does not and falls back to the number text.
                ALDAVEL.Objects.Enumeration entry = category.Entries.Where(x => x.Value == value).FirstOrDefault();

                if (entry == null)
                {
                    return value.ToString(this.Format) + " " + this.Unit;

                }

                newFormat = entry.Display;

            }
            catch (Exception e)
            {
                Controller.LogError("Error in MySignal.FormatValue\n" + e.Message);
                return "ERROR";
            }

            return newFormat;
        }

        /// <summary>
        /// Gets or sets the Time vector tag ID.
        /// </summary>
        public int TimeVectorTag
        {
            get
            {
                return m_TimeVectorTag;
            }
            set
            {
                m_TimeVectorTag = value;
            }
        }

        /// <summary>
        /// Builds a signal with its own empty Model and no event subscriptions, so it never reacts
        /// to cursor or workbook changes. Assigning visibility last also sets DisplayColor from the
        /// Transparent Color.
        /// </summary>
        public MySignal()
        {

            model = new Model();
            Color = Brushes.Transparent;
            Textdeco = new TextDecorationCollection();
            visibility = true;
        }
        /// <summary>
        /// Binds the signal to a shared model. The handlers below capture this signal, so the model
        /// and its Workbook hold a reference to it for as long as they live.
        /// </summary>
        public MySignal(Model model)
        {

            this.model = model;
            model.Workbook.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "EnumCategories")
                {
                    // On each EnumCategories change, EnumName becomes the name of the first
                    // category whose AssignedSignals contain this ID. It becomes an empty name
                    // when categories exist but none contains it, and it is left unchanged when
                    // the collection is empty.
                    foreach (ALDAVEL.Objects.EnumCategory cat in model.Workbook.EnumCategories)
                    {
                        if (cat.AssignedSignals.Where(x => x.ID == this.ID).Count() > 0)
                        {
                            this.EnumName = cat.Name;
                            break;
                        }
                        else
                        {
                            this.EnumName = "";
                        }
                    }
                }
            };

            Color = Brushes.Transparent;
            Textdeco = new TextDecorationCollection();
            visibility = true;

            //Event handlers to propagate changes within the data
            model.PropertyChanged += (s, e) =>
            {
                // A move of the layer's value index changes both the cursor value and the range
                // statistics. Exceptions thrown by subscribers during these notifications are
                // swallowed here.
                if (e.PropertyName.Equals("LayerValueIndex"))
                {

                    try
                    {
                        OnPropertyChanged("CurrentValue");
                        OnPropertyChanged("ActualMinimum");
                        OnPropertyChanged("ActualMaximum");
                        OnPropertyChanged("Delta");
                        OnPropertyChanged("Average");

                    }
                    catch (Exception e1)
                    {
                    }

                }
                // PlotActualMax changes the visible range but not the cursor, so CurrentValue is
                // not raised.
                if (e.PropertyName.Equals("PlotActualMax"))
                {

                    try
                    {
                        OnPropertyChanged("ActualMinimum");
                        OnPropertyChanged("ActualMaximum");
                        OnPropertyChanged("Delta");
                        OnPropertyChanged("Average");

                    }
                    catch (Exception e1)
                    {
                    }
                }
            };
            // Moving the reference cursor changes the range and the sign of Delta. Unlike the
            // handler above, subscriber exceptions are not caught here.
            model.RefCursorPositionChanged += (s, e) =>
            {
                OnPropertyChanged("ActualMinimum");
                OnPropertyChanged("ActualMaximum");
                OnPropertyChanged("Delta");
                OnPropertyChanged("Average");



            };






        }
        /// <summary>
        /// Produces a shallow copy. The copy shares the Values array, the brushes, Textdeco and the
        /// model with this signal. Because MemberwiseClone also copies the PropertyChanged delegate
        /// field, handlers attached to the original also receive the copy's notifications. Use
        /// SignalCopy when the sample data must be independent.
        /// </summary>
        public MySignal generateCopy()
        {
            MySignal newSignal = new MySignal(this.model);
            newSignal = this.MemberwiseClone() as MySignal;
            // needed, because MySignal also uses LayerInfo
            newSignal.model = this.model;


            return newSignal;
        }
        /// <summary>
        /// Name is the text used wherever the signal is converted to a string.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }


        /// <summary>
        /// Returns the maximum of Values[MinRangeIndex..MaxRangeIndex], inclusive, as formatted
        /// text. It returns null for an empty array and "NaN" when the range is missing, starts at
        /// the last sample or is reversed. For example, Values {1, 5, 3, 2} with range 1..2 takes
        /// {5, 3} and gives "5.0" with format "0.0".
        /// </summary>
        private string CalculateMaxValue()
        {
            try
            {
                if (Values.Count() == 0)
                    return null;

                // Only a range missing at both ends is rejected here. A single -1 end reaches the
                // arithmetic below.
                if (this.MinRangeIndex == -1 && this.MaxRangeIndex == -1)
                {
                    return "NaN";
                }
                if (this.MinRangeIndex == Values.Count() - 1)
                {
                    return "NaN";
                }
                if (this.MaxRangeIndex - this.MinRangeIndex > -1)
                {
                        int length = this.MaxRangeIndex - this.MinRangeIndex;
                    // A one-sample range reads that sample directly, as long as it lies inside the
                    // array.
                    if (length == 0)
                    {
                        if (Values.Count() > this.MaxRangeIndex)
                            return Values[MaxRangeIndex].ToString(this.Format);

                        else
                            return "NaN";
                    }
                    if (MinRangeIndex < Values.Count() - 1)
                    {
                        // Take(length + 1) makes the upper index inclusive and stops at the end of
                        // the array, so a MaxRangeIndex beyond the data only shortens the slice.
                        float maxTemp1 = Values.Skip(this.MinRangeIndex).Take(length + 1).ToArray().Max();
                        if (maxTemp1 != float.PositiveInfinity)
                            return maxTemp1.ToString(this.Format);

                        else
                            return "NaN";

                    }
                }
                return "NaN";
            }
            catch (Exception e)
            { 
                Console.WriteLine("ERROR in Calculate Max in MySignal");
                return "ERROR"; }
        }
        /// <summary>
        /// Maximum over the whole array rather than the range; an empty array gives NaN.
        /// </summary>
        public float CalculateAbsMaxValue()
        {

            if (Values.Count() > 0)
                return Values.Max();
            else
                return Single.NaN;
        }

        /// <summary>
        /// Copies only Name, SourceGroup and IsVirtualChannel into a new plain definition. All
        /// display state and values are dropped.
        /// </summary>
        public SignalDefinition GetBaseDefinition()
        {
            SignalDefinition basicSignal = new SignalDefinition { Name = this.Name, SourceGroup = this.SourceGroup, IsVirtualChannel = this.IsVirtualChannel };
            return basicSignal;
        }

        /// <summary>
        /// Mirrors CalculateMaxValue over the same inclusive range but has no separate one-sample
        /// branch. For example, Values {4, NaN, 2, 7} with range 0..2 yields {4, 2} after
        /// filtering, giving "2.0".
        /// </summary>
        private string CalculateMinValue()
        {

            try
            {
                if (Values.Count() == 0)
                    return null;
                if (this.MinRangeIndex == -1 && this.MaxRangeIndex == -1)
                {
                    return "NaN"; ;
                }
                if (this.MinRangeIndex == Values.Count() - 1)
                {
                    return "NaN"; ;

                }
                if (this.MaxRangeIndex - this.MinRangeIndex > -1)
                {
                    int length = this.MaxRangeIndex - this.MinRangeIndex;
                    if (Values.Count() > this.MinRangeIndex)
                    {
                            // NaN samples are filtered out because LINQ Min over floats returns
                            // NaN as soon as one is present. DefaultIfEmpty(NaN) keeps Min from
                            // throwing when every sample in the range is NaN.
                            float minTemp1 = Values.Skip(this.MinRangeIndex).Take(length + 1).Where(v => !float.IsNaN(v)).DefaultIfEmpty(float.NaN).Min();

                        if (minTemp1 != float.PositiveInfinity)
                            return minTemp1.ToString(this.Format);

                        else
                            return "NaN";

                    }
                    return "NaN"; ;
                }
                return "NaN"; ;
            }
            catch (Exception e)
            { 
                Console.WriteLine("ERROR in Calculate Min in MySignal");
                return "ERROR"; }


        }
        /// <summary>
        /// Minimum over the whole array, ignoring NaN samples. An array with no numbers gives NaN,
        /// and any exception, for example from a null array, is returned as NaN too.
        /// </summary>
        public float CalculateAbsMinValue()
        {
            try
            {
                var values = Values.Where(n => !float.IsNaN(n)).ToArray();
                return ((values.Count() > 0) ? values.Min() : Single.NaN);
            }
            catch (Exception)
            {

                return Single.NaN;

            }
        }
        /// <summary>
        /// Returns the difference between the samples at the two range ends. Unlike the other
        /// statistics, it gives "NaN" as soon as either end is -1.
        /// </summary>
        private string CalculateDelta()
        {
            try
            {
                if (Values.Count() == 0)
                    return null;
                if (this.MinRangeIndex == -1 || this.MaxRangeIndex == -1)
                {
                    return "NaN"; ;
                }
                if (this.MinRangeIndex == Values.Count() - 1)
                {
                    return "NaN"; ;

                }
                if (Values == null || Values.Length == 0)
                {
                    return "NaN";
                }
                int val1;
                int val2;
                // With the reference cursor active, the subtraction order depends on which cursor
                // is earlier. For Values {10, 15, 30} and range 0..2, the result is 10 - 30 = -20
                // when the cursor is before the reference cursor, and 30 - 10 = 20 otherwise.
                if (model.isRefFlagOn)
                {
                    if (model.cursorPosition < model.RefCursorPosition)
                    {
                        val1 = MinRangeIndex;
                        val2 = MaxRangeIndex;
                    }
                    else
                    {
                        val1 = MaxRangeIndex;
                        val2 = MinRangeIndex;
                    }
                    if (val1 >= Values.Count() || val2 >= Values.Count())
                    {
                        return "NaN";
                    }
                    return (Values[val1] - Values[val2]).ToString(this.Format);
                }
                // Without the reference cursor, the result is always the sample at the upper index
                // minus the sample at the lower index.
                val1 = this.MinRangeIndex;
                val2 = this.MaxRangeIndex;
                //Correction for being too early or late
                if (val1 == -1)
                {
                    val1 = 0;
                }
                if (val2 == -1)
                {
                    val2 = Values.Count() - 1;
                }
                if (val1 >= Values.Count() || val2 >= Values.Count())
                {
                    return "NaN";
                }
                return (Values[val2] - Values[val1]).ToString(this.Format); ;

            }
            catch
            {
                return "ERROR";
            }
        }
        /// <summary>
        /// Arithmetic mean over the inclusive range. For example, Values {2, 4, 6, 8} with range
        /// 1..3 gives (4 + 6 + 8) / 3 = "6.0". A single NaN sample inside the range makes the whole
        /// result NaN, because the sum is taken without filtering.
        /// </summary>
        private string CalculateAverage()
        {
            try
            {
                if (Values.Count() == 0)
                    return null;


                if (this.MinRangeIndex == -1 && this.MaxRangeIndex == -1)
                {
                    return "NaN"; ;
                }
                if (this.MinRangeIndex == Values.Count() - 1)
                {
                    return "NaN"; ;

                }

                float avg = 0;
                if (Values.Count() == 0)
                    return null;
                // A missing lower end starts at sample 0 and a missing upper end runs to the last
                // sample. For example, range -1..1 over {2, 4, 6, 8} averages {2, 4} to 3.
                int pos = this.MinRangeIndex;
                int maxpos = this.MaxRangeIndex;
                if (pos == -1)
                    pos = 0;
                if (maxpos == -1)
                    maxpos = Values.Count() - 1;
                int numPoints = 0;

                // Indices past the end of the array are skipped, so numPoints counts only the
                // samples actually summed.
                for (int i = pos; i <= maxpos; i++)
                {
                    if (Values.Count() > i)
                    {

                        avg += Values[i];
                        numPoints++;
                    }

                }
                // When nothing was summed, for example when the range is reversed such as 3..1,
                // the sample at the lower index is returned if it exists; otherwise the result is
                // NaN.
                if (numPoints > 0)
                    avg = avg / numPoints;
                else if (Values.Count() > pos)
                    avg = Values[pos];
                else
                    avg = float.NaN;
                return avg.ToString(this.Format);

            }
            catch (Exception e)
            {
                return "ERROR";
            }
        }

        /// <summary>
        /// Builds an independent signal on the same model, with its own event subscriptions and its
        /// own copy of the sample array. Later edits to either array do not affect the other.
        /// </summary>
        public MySignal SignalCopy()
        {
            MySignal newSignal = new MySignal(this.model);
            //Values have to be copied 1 to 1, because they get passed via reference otherwise
            if (this.Values != null)
            {
                // Assigning through the Values setter raises the value and statistic notifications
                // on the new signal before its other properties are copied.
                newSignal.Values = new float[this.Values.Count()];
                this.Values.CopyTo(newSignal.Values, 0);
                newSignal.CalculateAbsMaxValue();
                newSignal.CalculateAbsMinValue();
            }
            newSignal.AutoDistribute = this.AutoDistribute;
            newSignal.AxisChanged = this.AxisChanged;
            newSignal.Color = this.Color;
            newSignal.CutOffValue = this.CutOffValue;
            newSignal.DisplayColor = this.DisplayColor;
            newSignal.DisplayName = this.DisplayName;
            // Distribution and Format go through their validating setters, so the copy keeps the
            // defaults wherever the stored value does not pass the checks.
            newSignal.Distribution = this.Distribution;
            newSignal.Filter = this.Filter;
            newSignal.Format = this.Format;
            newSignal.Layer = this.Layer;
            newSignal.Name = this.Name;
            newSignal.ParallelMode = this.ParallelMode;
            newSignal.ShowYAxis = this.ShowYAxis;
            newSignal.Textdeco = this.Textdeco;
            newSignal.TimeVectorTag = this.TimeVectorTag;
            newSignal.Unit = this.Unit;
            // Assigned after Color, DisplayColor and Textdeco, so the visibility setter overwrites
            // those two. The copy shows its new Color when visible, or gray strikethrough when
            // hidden.
            newSignal.visibility = this.visibility;
            newSignal.YAxisKey = this.YAxisKey;
            newSignal.YAxisTier = this.YAxisTier;
            newSignal.AbsoluteMinimum = this.AbsoluteMinimum;
            newSignal.AbsoluteMaximum = this.AbsoluteMaximum;
            newSignal.EnumName = this.EnumName;
            newSignal.IsVirtualChannel = this.IsVirtualChannel;
            newSignal.Group = this.Group;
            newSignal.SourceGroup = this.SourceGroup;
            return newSignal;
        }
    }
}
