/*
 * Stores a GPS track as parallel lists of integer latitude and longitude, projected X/Y offsets,
 * cumulative distance and speed, filled one sample at a time by AddMeasurement. Each new fix is
 * projected onto a flat plane around the first fix, and its step length is added to the running
 * distance. Speed is taken over the last four sample intervals. Cursor lookups map a time or
 * distance back to a sample index.
 */
using ALDAVEL.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALDAVEL.LIVE_Data.Live_Data_Models
{
    internal class AlkamelDataModel : BasicSignalContainer
    {
        /// <summary>
        /// Values are divided by 1,000,000 before the degree-to-radian conversion, so each entry
        /// holds millionths of a degree.
        /// </summary>
        public List<int> Latitude = new List<int>();
        public List<int> Longitude = new List<int>();

        public List<float> X = new List<float>();
        public List<float> Y = new List<float>();

        public int Lap = 0;
        public List<float> LapTime = new List<float>();

        public AlkamelDataModel()
        {

        }

        /// <summary>
        /// Appends Time once for each timestamp already stored, so calling it a second time appends
        /// another full set.
        /// </summary>
        public void SetLapTime(float Time) 
        {
            foreach (float t in base.TimeStamps) LapTime.Add(Time);
        }

        /// <summary>
        /// The order matters: coordinates and timestamp must be in place before CALCULATE_DISTANCE
        /// reads them, and Distance must grow before CALCULATE_SPEED reads its last entry.
        /// </summary>
        public void AddMeasurement(int lat, int lon, float TimeStamp)
        {
            Longitude.Add(lon);
            Latitude.Add(lat);
            TimeStamps.Add(TimeStamp);
            Distance.Add(CALCULATE_DISTANCE());
            Values.Add(CALCULATE_SPEED());
        }

        private float CALCULATE_DISTANCE()
        {
            // An empty Distance means this is the first fix, which becomes the origin at X = 0, Y
            // = 0.
            if (base.Distance.Count > 0)
            {
                float R = EARTH_Radius(Latitude.First());
                X.Add(CALCULATE_X(Latitude.Last(), Latitude.First(), R));
                Y.Add(CALCULATE_Y(Longitude.Last(), Longitude.First(), Latitude.First(), R));
                return CalculateGPS_Distance(X.Last(), Y.Last(), X[X.Count - 2], Y[Y.Count - 2], Distance.Last());
            }
            else
            {
                X.Add(0.0F);
                Y.Add(0.0F);
                return 0.0F;
            }
        }

        private float CALCULATE_SPEED()
        {
            // Needs at least six distances, and compares the last entry with the one four places
            // earlier. Example: distances 100 and 120 with timestamps 10 and 12 give 3600 * 20 / 2
            // = 36000. The first five samples get 0.
            if (base.Distance.Count > 5)
                return CalculateGPS_Speed(base.Distance.Last(), base.Distance[base.Distance.Count - 5], base.TimeStamps.Last(), base.TimeStamps[base.TimeStamps.Count - 5]);
            else return 0.0F;
        }

        //Returns index of cursorPosition
        public int GetCursorIndex(float cursorPosition, int MeasurementType)
        {
            switch (MeasurementType)
            {
                case 0: //time
                    return GetTimeIndex(cursorPosition);
                case 1: //track
                    return GetDistanceIndex(cursorPosition);
            }
            return GetTimeIndex(cursorPosition);
        }

        private int GetTimeIndex(float TimeStamp)
        {
            int dataIndex = 0;
            // BinarySearch needs ascending timestamps. A miss returns the complement of the
            // insertion point, so ~index - 1 is the sample just before the position: in [0, 1, 2],
            // 1.5 gives 1, and a position before the first sample gives -1.
            int index = Array.BinarySearch(base.TimeStamps.ToArray(), TimeStamp);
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
            // Cumulative distance never decreases, so the same lookup as GetTimeIndex holds.
            int index = Array.BinarySearch(base.Distance.ToArray(), Distance);
            if (index < 0)
            {
                dataIndex = ~index - 1;
            }
            else
                dataIndex = index;
            return dataIndex;
        }

        public static string getIDFromName(string name)
        {
            // Drops the first character of the text before the first underscore, so "A12_L3" gives
            // "12".
            return name.Split('_')[0].Substring(1, name.Split('_')[0].Length - 1);
        }

        public static int getLapFromName(string name)
        {
            // For "A12_L3" this gives 3. A name without an underscore, or a non-numeric part,
            // throws.
            return int.Parse(name.Split('_')[1].Substring(1, name.Split('_')[1].Length - 1));
        }

        private float CALCULATE_X(int lat, int lat0, double EarthRadius)
        {
            return (float)(EarthRadius * Radius((double)(lat - lat0) / 1000000d));
        }

        private float CALCULATE_Y(float lon, float lon0, float lat0, float R)
        {
            return (float)(R * Math.Cos(Radius(lat0 / 1000000)) * Radius((lon - lon0) / 1000000));
        }

        private static float EARTH_Radius(float lat0)
        {
            return (float)(6367.0f * 1000d + 11.0f * 1000 * Math.Cos(Radius((double)(2d * lat0 / 1000000d))));
        }

        private static double Radius(double X)
        {
            return X * Math.PI / 180;
        }

        public static float CalculateGPS_Distance(float x, float y, float lastX, float lastY, float dist_last)
        {
            float dist = 0.0f;
            dist = (float)(dist_last + Math.Sqrt(Math.Pow(x - lastX, 2) + Math.Pow(y - lastY, 2)));
            return dist;
        }

        public static float CalculateGPS_Speed(float dist, float prev_dist, float time, float prev_time)
        {
            float speed = 0.0f;
            speed = 3600f * ((dist - prev_dist) / (time - prev_time));
            return speed;
        }

        public AlkamelDataModel copy()
        {
            AlkamelDataModel model = new AlkamelDataModel();
            model.Name = this.Name;
            // Assigns the same list instances, so the copy and the original share their data.
            // Unit, Minimum and Maximum are not carried over.
            model.Latitude = this.Latitude;
            model.Longitude = this.Longitude;
            model.Values = this.Values;
            model.Distance = this.Distance;
            model.TimeStamps = this.TimeStamps;
            model.Lap = this.Lap;
            model.LapTime = this.LapTime;
            model.X = this.X;
            model.Y = this.Y;
            return model;
        }
    }
}
