/*
 * Tracks the current lap from a session status JSON fragment and raises SslTcpClient's
 * refresh-needed flag when that lap changes. All other status keys are recognised and passed over
 * without effect. Copy duplicates the single tracked value, giving a snapshot independent of later
 * updates.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ALDAVEL.SSLTCP_Client.AlkamelObjectModels
{
    public class StatusObject
    {
        /// <summary>
        /// -1 until the feed supplies a lap, so the first real lap always counts as a change.
        /// </summary>
        private int m_CurrentLap = -1;
        public int CurrentLap
        {
            get
            {
                return m_CurrentLap;
            }
        }
        /// <summary>
        /// One try wraps the loop. Any exception, such as a null fragment at CreateReader, a null
        /// lap value at ToString, or a lap beyond int range in int.Parse, ends the loop and is only
        /// written to the console. A lap stored before the failure stays stored.
        /// </summary>
        public void setProperties(Newtonsoft.Json.Linq.JObject item)
        {
            try
            {
                Dictionary<string, object> properties = new JsonSerializer().Deserialize<Dictionary<string, object>>(item.CreateReader());
                foreach (KeyValuePair<string, object> prop in properties)
                {
                    switch (prop.Key)
                    {
                        case "currentLap":
                            // Example: with -1 stored, a message carrying currentLap 12 stores 12
                            // and raises the flag, and a second 12 leaves both alone. Both
                            // branches end in break, so no case falls through.
                            int newCurrentLap = int.Parse(prop.Value.ToString());
                            if (this.m_CurrentLap != newCurrentLap)
                            {
                                this.m_CurrentLap = newCurrentLap;
                                SslTcpClient.SetRefreshNeeded(true);
                                break;
                            }
                            else break;
                        // These keys are accepted and dropped. Storing one would follow the
                        // currentLap pattern: parse, compare, write, raise the flag.
                        case "elapsedLaps":
                            break;
                        case "startedFromPit":
                            break;
                        case "currentFlag":
                            break;
                        case "currentFlagTime":
                            break;
                        case "elapsedLapsAfterTimeFinish":
                            break;
                        case "finalLaps":
                            break;
                        case "finalTime":
                            break;
                        case "finalType":
                            break;
                        case "isClosed":
                            break;
                        case "isFinished":
                            break;
                        case "isForcedLastLap":
                            break;
                        case "isSessionRunning":
                            break;
                        case "isTimeFinished":
                            break;
                        case "sessionStartTime":
                            break;
                        case "startTime":
                            break;
                        case "stopTime":
                            break;
                        case "stoppedSeconds":
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SessionObject.StatusObject.setPtoperties");
            }
        }

        public override string ToString()
        {
            string ret = "";
            ret += "----Status----\n";
            ret += "Current Lap = " + this.m_CurrentLap.ToString() + "\n";
            return ret;
        }
        public StatusObject Copy()
        {
            StatusObject retSO = new StatusObject();
            retSO.m_CurrentLap = this.m_CurrentLap;
            return retSO;
        }
    }
}
