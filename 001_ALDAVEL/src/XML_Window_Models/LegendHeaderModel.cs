using System;
using System.Windows;

namespace ALDAVEL.XML_Window_Models
{
    /// <summary>
    /// One column of a window's legend as saved in a layout.
    /// </summary>
    [Serializable]
    public class LegendHeaderModel
    {
        public enum LegendHeaderType { None, Signal, Value, Min, Max, Delta, Average }

        public string Header { get; set; } = "";
        public LegendHeaderType Type { get; set; } = LegendHeaderType.None;
        public double Width { get; set; }
        public Visibility Visibility { get; set; } = Visibility.Visible;

        public LegendHeaderModel()
        {
        }
    }
}
