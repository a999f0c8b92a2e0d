/*
 * Holds one timestamped message and turns it into a single text line: the time down to
 * milliseconds, a space, then the message.
 */
using System;

namespace QuadaDor
{
    /// <summary>
    /// One entry of the player's log file.
    /// </summary>
    public class Log
    {
        public DateTime Time { get; private set; }
        public string Message { get; private set; }

        public Log(DateTime time, string message)
        {
            Time = time;
            Message = message;
        }

        public override string ToString()
        {
            return Time.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + Message;
        }
    }
}
