/*
 * Holds an ordered sequence of (index, height) pairs as two parallel lists, splitting each pair on
 * the way in and rebuilding pairs by position on the way out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace ALDAVEL
{
    [Serializable]
    public class SegmentInfo
    {
        /// <summary>
        /// Both lists must stay equal in length, since position i in each forms one pair.
        /// </summary>
        public List<int> indexes = new List<int>();
        public List<int> heights = new List<int>();
        public SegmentInfo(List<KeyValuePair<int, int>> SegmentList)
        {
            foreach (var segment in SegmentList)
            {
                indexes.Add(segment.Key);
                heights.Add(segment.Value);
            }
        }

        public SegmentInfo()
        {

        }

        public void addSegment(KeyValuePair<int, int> pair)
        {
            indexes.Add(pair.Key);
            heights.Add(pair.Value);
        }

        public
            KeyValuePair<int, int> getSegment(int index)
        {
            // An out-of-range index throws.
            return new KeyValuePair<int, int>(indexes[index], heights[index]);
        }
        public List<KeyValuePair<int, int>> getSegments()
        {
            // A new list is built on each call, so editing it leaves the stored pairs unchanged.
            List<KeyValuePair<int, int>> SegmentList = new List<KeyValuePair<int, int>>();
            for (int i = 0; i < indexes.Count; i++)
                SegmentList.Add(new KeyValuePair<int, int>(indexes[i], heights[i]));

            return SegmentList;
        }

    }
}
