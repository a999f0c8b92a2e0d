using System;
using System.Collections.Generic;

namespace ALDAVEL.XML_Window_Models
{
    /// <summary>
    /// A value display window as saved in a layout page.
    /// </summary>
    [Serializable]
    public class ValueDisplayModel
    {
        public string WindowID { get; set; } = "";
        public string BackgroundBrush { get; set; } = "";
        public List<ClusterForXML> SignalClusters { get; set; } = new List<ClusterForXML>();
        public List<LegendHeaderModel> LegendHeader { get; set; } = new List<LegendHeaderModel>();

        public ValueDisplayModel()
        {
        }
    }
}
