/*
 * Wraps a key and height pair as a list item whose Percentage is its height's share of the summed
 * heights of a list of items it holds. Items built with the two-argument constructor can all point
 * at the same list, and TotalDivisor walks that list each time Percentage is read, so percentages
 * follow later height changes. ToString shows the key.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ALDAVEL.custom_Controls;

namespace ALDAVEL.custom_Controls
{
    internal class SegmentListValueItem
    {
        public int SegmentKey { get; set; } = -1;
        public int SegmentHeight { get; set; } = -1;
        public List<SegmentListValueItem> Segments;
        public int TotalDivisor
        {
            get
            {
                int sum = 0;
                foreach (var x in Segments)
                    sum += x.SegmentHeight;
                return sum;
            }
        }
        /// <summary>
        /// The height is turned into a double so the division keeps fractions: heights 1 and 3 make
        /// 25.0 for the first item.
        /// </summary>
        public string Percentage
        {
            get
            {
                double d = SegmentHeight;
                return (100*d / TotalDivisor).ToString("0.0");
            }
        }
        /// <summary>
        /// This constructor leaves Segments null, so TotalDivisor and Percentage throw until
        /// Segments is assigned.
        /// </summary>
        public SegmentListValueItem(KeyValuePair<int, int> Segment)
        {
            this.SegmentKey = Segment.Key;
            this.SegmentHeight = Segment.Value;
        }
        public SegmentListValueItem(KeyValuePair<int, int> Segment, List<SegmentListValueItem> Segments)
        {
            this.SegmentKey = Segment.Key;
            this.SegmentHeight = Segment.Value;
            this.Segments = Segments;
        }

        public override string  ToString()
        {
            return SegmentKey.ToString()??"";
        }
    }
}
