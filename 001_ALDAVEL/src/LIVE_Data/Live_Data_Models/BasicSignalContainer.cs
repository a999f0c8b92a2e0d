/*
 * Holds one signal as parallel lists of timestamps, distances and values, with a unit and with a
 * minimum and maximum that start as NaN. It can be built from a SignalDefinition. GetCursorIndex
 * maps a time or track position back to the sample at or before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALDAVEL.LIVE_Data.Live_Data_Models
{
    public class BasicSignalContainer : ALDAVEL.Objects.SignalDefinition
    {
        public List<float> TimeStamps = new List<float>();
        public List<float> Distance = new List<float>();
        public List<float> Values = new List<float>();

        public string Unit = "";

        public float Minimum = float.NaN;
        public float Maximum = float.NaN;

        public BasicSignalContainer()
        {
        }

        public BasicSignalContainer(ALDAVEL.Objects.SignalDefinition def)
        {
            Name = def.Name;
            EnumName = def.EnumName;
            SourceGroup = def.SourceGroup;
            IsVirtualChannel = def.IsVirtualChannel;

            // Group is assigned only for a custom group; otherwise it is left untouched here.
            if (def.HasCustomGroup)
                Group = def.Group;
        }

        //Returns index of cursorPosition
        public int GetCursorIndex(float cursorPosition, int MeasurementType)
        {
            switch (MeasurementType)
            {
                case 0: //time
                    if (this.TimeStamps != null)
                        return GetTimeIndex(cursorPosition);
                    break;
                case 1: //track
                    if (this.Distance != null)
                        return GetDistanceIndex(cursorPosition);
                    break;
                default:
                    if (this.TimeStamps != null)
                        return GetTimeIndex(cursorPosition);
                    break;
            }
            // Reached when the list chosen by the measurement type is null, and points at the
            // first sample.
            return 0;
        }

        private int GetTimeIndex(float TimeStamp)
        {
            int dataIndex = 0;
            // Needs ascending timestamps. A miss yields the sample just before the position, and a
            // position before the first sample yields -1.
            int index = Array.BinarySearch(this.TimeStamps.ToArray(), TimeStamp);
            if (index < 0)
            {
                dataIndex = ~index - 1;
            }
            else
                dataIndex = index;
            return dataIndex;
        }

        private int GetDistanceIndex(float Distance)
        {
            int dataIndex = 0;
            int index = Array.BinarySearch(this.Distance.ToArray(), Distance);
            if (index < 0)
            {
                dataIndex = ~index - 1;
            }
            else
                dataIndex = index;
            return dataIndex;
        }
    }
}
