/*
 * Holds the saved state of one plot window in a layout page as plain settable properties, with a
 * parameterless constructor so a serializer can create the object and then fill it.
 */
using System;
using System.Collections.Generic;

namespace ALDAVEL.XML_Window_Models
{
    /// <summary>
    /// A plot window as saved in a layout page.
    /// </summary>
    [Serializable]
    public class LightningPlotModel
    {
        public string WindowID { get; set; } = "";
        public string AxisLayout { get; set; } = "";
        /// <summary>
        /// These three display choices and ShowSelectedSignalsAxes start at BoolState.DEFAULT
        /// instead of a fixed value.
        /// </summary>
        public BoolState CustomYGridVisibility { get; set; } = BoolState.DEFAULT;
        public BoolState DefaultGridVisibility_X { get; set; } = BoolState.DEFAULT;
        public BoolState DefaultGridVisibility_Y { get; set; } = BoolState.DEFAULT;
        public BoolState ShowSelectedSignalsAxes { get; set; } = BoolState.DEFAULT;
        public bool IsPlotWidthLinked { get; set; }
        public double LegendWidth { get; set; }
        public SegmentInfo SegmentInfo { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so a freshly constructed model can be added to
        /// without a null check.
        /// </summary>
        public List<ClusterForXML> SignalClusters { get; set; } = new List<ClusterForXML>();
        public List<LegendHeaderModel> LegendHeader { get; set; } = new List<LegendHeaderModel>();

        public LightningPlotModel()
        {
        }
    }
}
