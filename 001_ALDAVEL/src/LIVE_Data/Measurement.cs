using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ALDAVEL.LIVE_Data
{
    /// <summary>
    /// One plotted signal. It is built from a signal definition and holds its latest value and the
    /// collected plot points.
    /// </summary>
    public class Measurement : INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the Measurement
        /// </summary>
        public string Name { get; set; }

        public uint zeroTS = 0;
        public DateTime currentTime = new DateTime();
        public DateTime initialTime = new DateTime();

        /// <summary>
        /// Property containing the current actual value of the Measurement
        /// </summary>
        private float m_Value;
        public float Value
        {
            get { return m_Value; }
            set
            {
                // There is no equality check, so every assignment raises Value, even an unchanged
                // one. Listeners see each received sample.
                m_Value = value;
                OnPropertyChanged("Value");
            }
        }
        /// <summary>
        /// Notifies handler when the Measurement value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// OnPropertyChanged notifying method to raise the PropertyChanged event.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
          PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Returns or sets the minimum expected value of the Measurement.
        /// It's NaN (Not a Number) when not set.
        /// </summary>
        public float Minimum = float.NaN;

        /// <summary>
        /// Returns or sets the maximum expected value of the Measurement.
        /// It's NaN (Not a Number) when not set.
        /// </summary>
        public float Maximum = float.NaN;

        /// <summary>
        /// Physical unit of the measured value
        /// </summary>
        public string Unit = "";

        /// <summary>
        /// List of the X values for the plot: Time [ms]
        /// </summary>
        public List<float> XList = new List<float>();

        /// <summary>
        /// List of the Y values for the plot. Measurement values
        /// </summary>
        public List<float> YList = new List<float>();
        
        public TimeSpan FirstValueReceived_TimeStamp = new TimeSpan();

        public string MessageID { get; set; }

        /// <summary>
        /// Reads MessageID as a decimal number, then formats it as at least two hex digits with "h"
        /// appended. For example, "500" gives "1F4h" and "10" gives "0Ah". Non-numeric or null
        /// input gives null.
        /// </summary>
        public string MessageHexID
        {
            get
            {
                if (MessageID == null)
                    return null;

                int temp;
                bool isInt = Int32.TryParse(MessageID, out temp);
                if(isInt)
                    return temp.ToString("X2") + "h";
                else
                    return null;
            }
        }

        public bool IsPlotted { get; set; }

        public bool IsToPlot { get; set; }
    }
}
