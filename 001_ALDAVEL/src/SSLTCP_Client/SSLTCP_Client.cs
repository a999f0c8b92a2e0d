/*
 * Stores per-driver GPS telemetry as parallel lists and derives a local X/Y position, a running
 * distance and a speed from each fix. AddMeasurement appends the raw latitude, longitude and time
 * first, then computes distance and then speed. Cursor lookups binary-search the time or distance
 * list to map a position back to a sample index. LIVE_Data_Model keeps drivers in a dictionary
 * keyed by string and builds five or six signal names for each.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ALDAVEL.SSLTCP_Client
{
    public class Driver
    {
        public string ID = "";
        //GPS
        public List<int> Latitude = new List<int>();
        public List<int> Longitude = new List<int>();
        public List<float> X = new List<float>();
        public List<float> Y = new List<float>();
        public List<float> TimeStamps = new List<float>();
        public int Lap = 0;
        public List<float> Distance = new List<float>();
        public List<float> Speed = new List<float>();
        public List<float> LapTime = new List<float>();
        public Driver()
        {

        }
        /// <summary>
        /// Adds the same Time once for each stored timestamp, so LapTime ends up with one entry per
        /// measurement taken so far.
        /// </summary>
        public void SetLapTime(float Time)
        {
            foreach (float stamp in TimeStamps)
                LapTime.Add(Time);
        }
        public void AddMeasurement(int lat, int lon, float TimeStamp)
        {
            Longitude.Add(lon);
            Latitude.Add(lat);
            TimeStamps.Add(TimeStamp);
            // Distance must be computed before speed, and both run after the raw lists grow, so
            // these helpers read the new fix through Last().
            Distance.Add(CALCULATE_DISTANCE());
            Speed.Add(CALCULATE_SPEED());
        }
        private float CALCULATE_DISTANCE()
        {
            // Distance is still one entry shorter than the raw lists here, so a non-empty Distance
            // means this is not the first fix; the first fix becomes the origin at 0,0.
            if (Distance.Count > 0)
            {
                // X and Y are offsets from the first fix on a flat approximation. Example: at
                // latitude 0 the radius is 6378000, and 1000 units (0.001 degrees) gives about 111
                // along X.
                float Rext = EARTH_Radius(Latitude.First());
                X.Add(CALCULATE_X(Latitude.Last(), Latitude.First(), Rext));
                Y.Add(CALCULATE_Y(Longitude.Last(), Longitude.First(), Latitude.First(), Rext));
                return CalculateGPS_Distance(X.Last(), Y.Last(), X[X.Count - 2], Y[Y.Count - 2], Distance.Last());
            }
            else
            {
                X.Add(0);
                Y.Add(0);
                return 0;
            }
        }
        private float CALCULATE_SPEED()
        {
            // Uses a window of samples rather than adjacent ones; the result is 0 until more than
            // five distances exist. Example: a change of 50 over a time change of 5 gives 3600 ×
            // 10 = 36000.
            if (Distance.Count > 5) return CalculateGPS_Speed(Distance.Last(), Distance[Distance.Count - 5], TimeStamps.Last(), TimeStamps[TimeStamps.Count - 5]);
            else return 0;
        }
        /// <summary>
        /// 0 selects the time axis, 1 selects distance, and any other value falls back to time.
        /// </summary>
        public int GetCursorIndex(float cursorPosition, int MeasurementType)
        {
            switch (MeasurementType)
            {
                case 0://TIME
                    return GetTimeIndex(cursorPosition);
                case 1://DISTANCE
                    return GetDistanceIndex(cursorPosition);
                default:
                    return GetTimeIndex(cursorPosition);
            }
        }
        private int GetTimeIndex(float TimeStamp)
        {
            int i = 0;
            float[] Axis = TimeStamps.ToArray();
            // Requires TimeStamps in ascending order. With no exact match, ~k is the insertion
            // point, so ~k − 1 is the last sample below the value. Example: [0,1,2] searched for
            // 1.5 gives 1, and a value before the first sample gives −1.
            int k = Array.BinarySearch(Axis, TimeStamp);
            if (k < 0)
            {
                i = ~k - 1;
            }
            else i = k;
            return i;
        }
        private int GetDistanceIndex(float Distance)
        {
            int i = 0;
            float[] Axis = this.Distance.ToArray();
            int k = Array.BinarySearch(Axis, Distance);
            if (k < 0)
            {
                i = ~k - 1;
            }
            else i = k;
            return i;
        }

        public static string getIDFromName(string name)
        {
            // Takes the text before the first underscore and drops its first character, so
            // "D12_L3" yields "12"; an empty first part makes Substring throw.
            return name.Split('_')[0].Substring(1, name.Split('_')[0].Length - 1);
        }
        public static int getLapFromName(string name)
        {
            // Parses the second underscore-separated part without its first character, so "D12_L3"
            // yields 3; a name without an underscore throws.
            return Int32.Parse(name.Split('_')[1].Substring(1, name.Split('_')[1].Length - 1));
        }
        private float CALCULATE_X(int lat, int lat0, double EarthRadius)
        {
            return (float)(EarthRadius * Radius((lat - lat0) / 1000000.0));
        }
        private float CALCULATE_Y(float lon, float lon0, float lat0, float R)
        {
            return (float)(R * Math.Cos(Radius(lat0 / 1000000)) * Radius((lon - lon0) / 1000000));
        }
        private static float EARTH_Radius(float lat0)
        {
            return (float)(6367000 + 11000 * Math.Cos(Radius(2.0 * lat0 / 1000000.0)));
        }
        private static double Radius(double X)
        {
            return X * Math.PI / 180;
        }
        public static float CalculateGPS_Distance(float x, float y, float lastX, float lastY, float dist_last)
        {
            float output = 0;
            output = (float)(dist_last + Math.Sqrt(Math.Pow(x - lastX, 2) + Math.Pow(y - lastY, 2)));
            return output;
        }
        public static float CalculateGPS_Speed(float dist, float prev_dist, float time, float prev_time)
        {
            float output = 0;
            output = 3600.0f * ((dist - prev_dist) / (time - prev_time));
            return output;
        }
        public Driver copy()
        {
            Driver d = new Driver();
            d.ID = this.ID;
            // The copy shares the same list instances, so adding measurements to either object
            // changes both.
            d.Latitude = this.Latitude;
            d.Longitude = this.Longitude;
            d.Speed = this.Speed;
            d.Distance = this.Distance;
            d.TimeStamps = this.TimeStamps;
            d.Lap = this.Lap;
            d.LapTime = this.LapTime;
            d.X = X;
            d.Y = Y;
            return d;
        }
    }
    class LIVE_Data_Model
    {
        public List<string> GetSignalNames()
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, Driver> d in DriverObjects)
            {
                names.Add(d.Key + "_speed");
                names.Add(d.Key + "_distance");
                names.Add(d.Key + "_time");
                names.Add(d.Key + "_X");
                names.Add(d.Key + "_Y");
                // The lapTime signal is listed only after SetLapTime has added at least one entry.
                if (d.Value.LapTime.Count > 0)
                    names.Add(d.Key + "_lapTime");
            }
            return names;
        }
        public Dictionary<string, int> DriversCurrentLap = new Dictionary<string, int>();
        public Dictionary<string, Driver> DriverObjects = new Dictionary<string, Driver>();
        public LIVE_Data_Model()
        {
            
        }

        public void GetData()
        {

        }
    }
}
