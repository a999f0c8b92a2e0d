/*
 * Holds the settings of one plotted channel as public fields, marked serializable, with colours
 * and enum states kept as strings. ID joins SourceGroup and Name with "#".
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ALDAVEL
{
    [Serializable()]
    public class ClusterForXML
    {
        /// <summary>
        /// With the defaults, an empty SourceGroup and Name "default" give "#default", so two
        /// channels share an ID only when both parts match.
        /// </summary>
        public string ID => SourceGroup + "#" + Name;
        public string WindowID = "default";
        public string Name = "default";
        public string DisplayName = "default";
        public string SourceGroup = "";
        public string YAxisKey = "default";
        public string YaxisTier = "default";
        public string Distribution = "default";
        public string Group = null;
        /// <summary>
        /// The range starts at the infinities, the widest float range, until a limit is set.
        /// </summary>
        public float AbsoluteMin = float.NegativeInfinity;
        public float AbsoluteMax = float.PositiveInfinity;
        public bool AxisChanged = false;
        public bool ShowYAxis = true;
        public bool Autodistribute = true;
        public string Unit = "default";
        public bool Visibility = true;
        public string Format = "default";
        public TextDecorationCollection TextDeco = new TextDecorationCollection();
        /// <summary>
        /// The colour is stored as the brush's string form, not as a Brush object.
        /// </summary>
        public string Color = Brushes.Black.ToString();
        public string DisplayColor = Brushes.CadetBlue.ToString();
        public bool ParallelMode = false;
        public bool Filter = false;
        public float CutOffFrequency = 1;
        public bool ShowWarning = false;
        public float MinWarning = 0;
        public float MaxWarning = 10;
        public int SegmentKey = -1;
        public int SegmentHeight = 1;
        public bool IsVirtualChannel = false;
        /// <summary>
        /// Enum states are stored as their names, here "DEFAULT".
        /// </summary>
        public string ShowPoints = BoolState.DEFAULT.ToString();
        public string SeriesType = SeriesTypes.DEFAULT.ToString();
        /// <summary>
        /// Returns Name, not DisplayName.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
