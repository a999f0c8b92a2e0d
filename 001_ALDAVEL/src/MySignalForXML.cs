/*
 * Describes one signal's display settings as public fields with defaults. The class is marked
 * obsolete in favour of ClusterForXML, and its only computed members are the identifier and the
 * string form.
 */
using ALDAVEL.Properties;
using System.Windows;
using System.Windows.Media;

namespace ALDAVEL
{
    [System.Obsolete("This Class is Obsolete. Please use ClusterForXML instead")]
    public class MySignalForXML
    {
        /// <summary>
        /// Joins source group and name with '#': group "Bus" and name "Speed" give "Bus#Speed", and
        /// an empty group gives "#Speed".
        /// </summary>
        public string ID => SourceGroup + "#" + Name;
        public override string ToString() => Name;

        public string WindowID = "default";
        public string Name = "default";
        public string SourceGroup = "";
        public string DisplayName = "default";
        public string YAxisKey = "default";
        public string YaxisTier = "default";
        public string Distribution = "default";
        /// <summary>
        /// Infinite defaults leave the value range unbounded on both sides until limits are set.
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
        /// Colours are kept as the string form of WPF brushes, not as brush objects.
        /// </summary>
        public string Color = Brushes.Black.ToString();
        public string DisplayColor = Brushes.CadetBlue.ToString();
        public bool ParallelMode = false;

    }
}
