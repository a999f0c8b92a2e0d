/*
 * Holds one timing session split into track, status and standings parts, and routes the matching
 * sub-objects of a session JSON object to each part's own setProperties. Properties records the
 * top-level names of the latest fragment and decides what ToString prints and in which order. The
 * three parts persist across calls, so their state accumulates. Copy clones all three parts and
 * the name list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace ALDAVEL.SSLTCP_Client.AlkamelObjectModels
{
    public class SessionObject
    {
        /// <summary>
        /// Replaced, not merged, on every setProperties call, so it reflects only the latest
        /// fragment.
        /// </summary>
        public Dictionary<string, Type> Properties = new Dictionary<string, Type>();

        //Properties
        private TrackObject m_Track = new TrackObject();
        public TrackObject Track { get { return this.m_Track; } }

        private StatusObject m_Status = new StatusObject();
        public StatusObject Status { get { return this.m_Status; } }

        private StandingsObject m_Standings = new StandingsObject();
        public StandingsObject Standings { get { return this.m_Standings; } }

        public void setProperties(JObject item)
        {
            this.Properties = StaticHelpers.GetJSONPropertyNames(item);
            // There is no try here. A null property value makes GetType throw, and exceptions from
            // parts that do not catch their own, such as the track parser, also reach the caller.
            Dictionary<string, object> properties = new JsonSerializer().Deserialize<Dictionary<string, object>>(item.CreateReader());
            foreach (String prop in properties.Keys)
            {
                Type datetype = properties[prop].GetType();
                // Only object-valued keys are routed. A track, status or standings key holding a
                // primitive or an array is passed over.
                if (datetype == typeof(JObject))
                {
                    switch (prop)
                    {
                        case "track":
                            this.m_Track.setProperties(properties["track"] as JObject);
                            break;
                        case "status":
                            this.m_Status.setProperties(properties["status"] as JObject);
                            break;
                        case "standings":

                            this.m_Standings.setProperties(properties["standings"] as JObject);
                            break;
                    }

                }
            }
        }


        /// <summary>
        /// Walks Properties, so a part is printed only if the latest fragment named it. Names
        /// without a part are listed on their own.
        /// </summary>
        public override string ToString()
        {
            string ret = "";
            ret += "---Session---\n";
            ret += "Properties Count= " + this.Properties.Count.ToString() + "\n";
            foreach (String prop in this.Properties.Keys)
            {
                switch (prop)
                {
                    case "track":
                        ret += this.m_Track?.ToString() + "\n";
                        break;
                    case "status":
                        ret += this.m_Status?.ToString() + "\n";
                        break;
                    case "standings":
                        ret += this.m_Standings?.ToString() + "\n";
                        break;
                    default:
                        ret += prop + "\n";
                        break;
                }
            }
            return ret;
        }

        public SessionObject Copy()
        {
            SessionObject retSO = new SessionObject();
            foreach (KeyValuePair<string, Type> prop in this.Properties)
                retSO.Properties.Add(prop.Key, prop.Value);

            retSO.m_Standings = this.m_Standings.Copy();
            retSO.m_Status = this.m_Status.Copy();
            retSO.m_Track = this.m_Track.Copy();
            return retSO;
        }
    }
}
