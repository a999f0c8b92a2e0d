/*
 * Holds the saved state of one scatter plot window in a layout page: the clusters on its two axes,
 * line visibility, range mode, legend columns and grid choices.
 */
using ALDAVEL.custom_Controls;
using System;
using System.Collections.Generic;

namespace ALDAVEL.XML_Window_Models
{
    /// <summary>
    /// A scatter plot window as saved in a layout page.
    /// </summary>
    [Serializable]
    public class ScatterPlotModel
    {
        public string WindowID { get; set; } = "";
        /// <summary>
        /// X and Y have no initializer, so they stay null until set.
        /// </summary>
        public ClusterForXML X { get; set; }
        public ClusterForXML Y { get; set; }
        public ScatterPlot.LineVisibilities LineVisibility { get; set; } = ScatterPlot.LineVisibilities.Default;
        public bool AlwaysFullRange { get; set; }
        public double LegendWidth { get; set; }
        public BoolState DefaultGridVisibility_X { get; set; } = BoolState.DEFAULT;
        public BoolState DefaultGridVisibility_Y { get; set; } = BoolState.DEFAULT;
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        public List<LegendHeaderModel> LegendHeader { get; set; } = new List<LegendHeaderModel>();

        public ScatterPlotModel()
        {
        }
    }
}
