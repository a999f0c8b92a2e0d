using System;

namespace ALDAVEL.LIVE_Data
{
    /// <summary>
    /// CAN Message data object
    /// </summary>
    public class CANMessage
    {
        public int ID;
        public int DLC;
        public int FLAGS;
        public byte[] DATA;
        public long TIME;
        /// <summary>
        /// Local system time at reception, not the adapter's timestamp.
        /// </summary>
        public DateTime ReceivedTimestamp; // context of system time
    }
}
