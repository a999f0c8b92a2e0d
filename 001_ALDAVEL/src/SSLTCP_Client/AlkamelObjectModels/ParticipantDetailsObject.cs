/*
 * Models one participant's live timing entry: lap counters, participant number and a map of
 * last-sector results, each sector held in a nested Sector object. setProperties reads a JSON
 * fragment, parses the few keys it tracks and passes over the rest. It writes a field only when
 * the new value differs, raising SslTcpClient's refresh-needed flag for each such change, so a
 * repeated identical message raises nothing. Every numeric field starts at -1 until a message
 * supplies it. Copy builds a separate object that still shares its Sector instances with the
 * original.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALDAVEL.SSLTCP_Client.AlkamelObjectModels
{
    public class ParticipantDetailsObject
    {
        /// <summary>
        /// -1 marks a value not yet received. The first real lap number from the feed always
        /// differs from it, so it is stored and raises the refresh flag.
        /// </summary>
        private int elapsedLaps = -1;
        private int currentLap = -1;

        public int ElapsedLaps { get { return this.elapsedLaps; } }

        public int CurrentLap { get { return this.currentLap; } }

        /// <summary>
        /// One sector result from the participant's lastSectors map. Its fields start as false/-1,
        /// so the first fragment that sets any of them raises the refresh flag.
        /// </summary>
        public class Sector
        {
            private bool isValid = false;
            private int number = -1;
            private int time = -1;

            public bool IsValid { get { return this.isValid; } }
            public int Number { get { return this.number; } }
            public int Time { get { return this.time; } }


            /// <summary>
            /// Applies a sector fragment. Json.NET boxes booleans as bool and whole numbers as
            /// long, which is why numbers are read back through ToString and int.Parse. A single
            /// try wraps the whole loop, so a value that fails, such as a fractional number or one
            /// beyond int range, stops the remaining keys of this fragment. Keys applied before it
            /// keep their new values, and the error is dropped silently.
            /// </summary>
            public void setProperties(JObject item)
            {
                if (item == null) return;
                try
                {
                    Dictionary<string, object> properties = new JsonSerializer().Deserialize<Dictionary<string, object>>(item.CreateReader());
                    try
                    {
                        foreach (KeyValuePair<string, object> prop in properties)
                        {
                            // A null value skips only its key; the later fields in this fragment
                            // are still applied.
                            if (prop.Value == null)  continue;
                            Type datetype = prop.Value.GetType();
                           
                            switch (prop.Key)
                            {
                                case "isValid":
                                    // The direct cast needs a JSON boolean. A string such as
                                    // "true" throws InvalidCastException and ends this fragment.
                                    bool newbool = (bool)prop.Value;
                                    
                                    // Comparing before writing means an unchanged repeat leaves
                                    // the refresh flag alone; only a real change sets it.
                                    if (newbool != this.isValid)
                                    {
                                        this.isValid = newbool;
                                        SslTcpClient.SetRefreshNeeded(true);
                                    }
                               
                                    break;
                                case "number":
                                    int newnumber = int.Parse(prop.Value.ToString());
                                  
                                    if (newnumber != this.number)
                                    {
                                        this.number = newnumber;
                                        SslTcpClient.SetRefreshNeeded(true);
                                    }
                                
                                   
                                  break;
                                case "time":
                                    // Example: a time of 83456 parses to 83456. It differs from
                                    // the stored -1, so it is stored and the flag is raised; the
                                    // same 83456 in the next message changes nothing.
                                    int newtime = int.Parse(prop.Value.ToString());
                                   
                                    if (newtime != this.time)
                                    {
                                        this.time = newtime;
                                        SslTcpClient.SetRefreshNeeded(true);
                                    }
                                  break;
                            }
                        }
                    }
                    catch (Exception excp) { }

                }
                catch (Exception ex) { }
            }
            public override string ToString()
            {
                string ret = "";
                ret += "----Sector " + this.number.ToString() + "----\n";
                ret += "time =" + this.time.ToString() + "\n";
                ret += "isValid =" + this.isValid.ToString() + "\n";
                return ret;
            }

        }

        /// <summary>
        /// Keyed by the sector key sent in the feed. A key may map to null when the feed sent null
        /// for it, so readers must check each value before use.
        /// </summary>
        private Dictionary<string, Sector> lastSectors = new Dictionary<string, Sector>();
        /// <summary>
        /// -1 until a fragment carries the participant number.
        /// </summary>
        private int participant = -1;

        public Dictionary<string, Sector> LastSectors { get { return this.lastSectors; } }

        public int Participant { get { return this.participant; } }

        /// <summary>
        /// Merges a participant fragment. Unlike Sector, each key has its own try, so one bad value
        /// skips just that key while the others still apply; null values are skipped the same way.
        /// Keys listed with a bare break are recognised but not stored.
        /// </summary>
        public void setProperties(JObject item)
        {
            if (item == null) return;
            string itemstring = "";
            if (item != null) itemstring = item.ToString();
            try
            {
                Dictionary<string, object> properties = new JsonSerializer().Deserialize<Dictionary<string, object>>(item.CreateReader());
                foreach (String prop in properties.Keys)
                {
                    try
                    {
                        if (properties[prop] != null)
                        {
                            Type datetype = properties[prop].GetType();
                            switch (prop)
                            {
                                case "2ndBestLap":
                                    break;
                                case "bestLap":
                                    break;
                                case "bestSectors":
                                    break;
                                case "currentDriver":
                                    break;
                                case "currentLap":
                                    // int.Parse works on the text of the boxed long. A value
                                    // outside int range throws OverflowException, which the
                                    // per-key catch absorbs, leaving the old lap in place.
                                    int newCurrentLap = int.Parse(properties[prop].ToString());
                                   
                                    if (this.currentLap != newCurrentLap)
                                    {
                                        this.currentLap = newCurrentLap;
                                        SslTcpClient.SetRefreshNeeded(true);
                                    }
                                   
                                    break;
                                case "currentLapStartTime":
                                    break;
                                case "elapsedLaps":
                                    int newElapsed = int.Parse(properties[prop].ToString());
                                  

                                    if (this.elapsedLaps != newElapsed)
                                    {
                                        this.elapsedLaps = newElapsed;
                                        SslTcpClient.SetRefreshNeeded(true);
                                    }
                                   
                                    break;
                                case "hasSeenCheckered":
                                    break;
                                case "lastLap":
                                    break;
                                case "lastPassingTime":
                                    break;
                                // Merges sector by sector instead of replacing the map. Keys
                                // missing from this message keep their old Sector, a null value
                                // clears a slot, and a slot holding null gets a fresh Sector.
                                // Changes to the map itself raise no refresh flag; only field
                                // changes inside Sector.setProperties do, so clearing a slot to
                                // null triggers none.
                                case "lastSectors":
                                    try
                                    {
                                        // If lastSectors is not a JSON object, the as-cast gives
                                        // null and CreateReader throws. The catch below then skips
                                        // the rest of the sector update for this message.
                                        Dictionary<string, JObject> newSectors = new JsonSerializer().Deserialize<Dictionary<string, JObject>>((properties[prop] as JObject).CreateReader());
                                        foreach (KeyValuePair<string, JObject> sector in newSectors)
                                        {
                                            // This test gives the same answer as ContainsKey. A
                                            // key already present is handled inside and the loop
                                            // moves on, so the code after this block only sees new
                                            // keys.
                                            if (this.LastSectors.Where(x => x.Key == sector.Key).Count() > 0)
                                            {
                                                if (sector.Value == null)
                                                {
                                                    this.LastSectors[sector.Key] = null;
                                                    continue;
                                                }
                                                // An existing Sector is updated in place, so a copy
                                                // sharing that instance sees the change too.
                                                if (this.lastSectors[sector.Key] != null) this.lastSectors[sector.Key].setProperties(sector.Value);
                                                else
                                                {
                                                    Sector newSector = new Sector();
                                                    newSector.setProperties(sector.Value);
                                                    this.LastSectors[sector.Key] = newSector;
                                                }
                                                continue;
                                            }
                                            // A new key with a null value is still added, so the
                                            // key exists and a later non-null value goes through
                                            // the update branch above.
                                            if (sector.Value == null)
                                            {
                                                this.lastSectors.Add(sector.Key, null);
                                            }
                                            else
                                            {
                                                Sector newSector = new Sector();
                                                newSector.setProperties(sector.Value);
                                                this.lastSectors.Add(sector.Key, newSector);
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                    }
                                    break;
                                case "loopSectors":
                                    break;
                                case "notRunningCause":
                                    break;
                                case "participant":
                                    // As with the lap fields, the number goes through the text of
                                    // the boxed value, and a change raises the refresh flag.
                                    int newParticipant = int.Parse(properties[prop].ToString());
                                  

                                    if (this.participant != newParticipant)
                                    {
                                        this.participant = newParticipant;
                                        SslTcpClient.SetRefreshNeeded(true);
                                    }
                                    
                                    break;
                                case "pitStops":
                                    break;
                                case "running":
                                    break;
                                case "startedFromPit":
                                    break;
                                case "status":
                                    break;
                                case "transponderActive":
                                    break;
                                default:
                                    break;
                            }
                        }

                    }
                    catch (Exception excp) { }
                }

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// The lastSectors map is a new dictionary, but its values are the same Sector instances as
        /// in this object. In-place sector updates through setProperties therefore show up in the
        /// copy, while keys added or cleared later do not.
        /// </summary>
        public ParticipantDetailsObject Copy()
        {
            ParticipantDetailsObject retPDO = new ParticipantDetailsObject();
            retPDO.elapsedLaps = this.elapsedLaps;
            retPDO.currentLap = this.currentLap;

            foreach (KeyValuePair<string, Sector> pair in this.lastSectors)
                retPDO.lastSectors.Add(pair.Key, pair.Value);
            retPDO.participant = this.participant;
            return retPDO;
        }

        /// <summary>
        /// currentLap is not printed. A null sector contributes nothing because of the
        /// null-conditional call.
        /// </summary>
        public override string ToString()
        {
            string ret = "----Participant " + this.participant.ToString()+"----\n";
            ret += "elapsed Laps =" + this.elapsedLaps.ToString()+"\n";
            ret += "last Sectors :\n" ;
            foreach (KeyValuePair<string, Sector> pair in this.lastSectors)
                ret += pair.Value?.ToString();
            return ret;
        }
    }
}
