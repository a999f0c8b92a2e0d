/*
 * Keeps the overall standings of a timing session as two string-keyed maps, one of participant
 * details and one of active standing entries, and merges each incoming JSON fragment into them.
 * setProperties walks the fragment's top-level names and passes the "participantDetails" and
 * "active" objects on entry by entry. An existing entry is updated in place and an unknown key
 * gets a new object, so entries accumulate from message to message. Copy clones every entry
 * through that entry's own Copy, so one object can keep being merged while another is read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ALDAVEL.SSLTCP_Client.AlkamelObjectModels
{
    public class OverallObject
    {

        /// <summary>
        /// Keyed by the JSON property name of each participant-details entry; setProperties adds
        /// and updates entries here but never removes any.
        /// </summary>
        Dictionary<string, ParticipantDetailsObject> m_ParticipantDetails = new Dictionary<string, ParticipantDetailsObject>();

        /// <summary>
        /// Keyed the same way for the "active" section; like the details map, it only grows or gets
        /// updated through setProperties.
        /// </summary>
        Dictionary<string, StandingObject> m_Active = new Dictionary<string, StandingObject>();

        public Dictionary<string, ParticipantDetailsObject> ParticipantDetails { get { return this.m_ParticipantDetails; } }

        public Dictionary<string, StandingObject> Active { get { return this.m_Active; } }


        /// <summary>
        /// Merges an overall-standings fragment. Json.NET deserialises each nested JSON object in
        /// the map as a JObject, so the `as JObject` casts below hand entry objects to their own
        /// parsers, while a primitive value arrives there as null. Any exception, such as a null
        /// entry value reaching ToString, ends the whole merge at that point. Entries handled
        /// before it stay merged, and the error is only written to the console.
        /// </summary>
        public void setProperties(JObject item)
        {
            string itemstring = "";
            if (item != null) itemstring = item.ToString();
            Dictionary<string, Type> props = StaticHelpers.GetJSONPropertyNames(item);
            try
            {
                foreach (KeyValuePair<string, Type> prop in props)
                {
                    switch (prop.Key)
                    {
                        case "participantDetails":
                            Dictionary<string, object> npDetails = new JsonSerializer().Deserialize<Dictionary<string, object>>(item.SelectToken("participantDetails").CreateReader());

                            foreach (KeyValuePair<string, object> obj in npDetails)
                            {

                                string test = obj.Value.ToString();
                                // An existing key is updated in place, so any reference held
                                // elsewhere to that entry sees the new values. A new key gets a
                                // fresh object that is filled before it is added to the map.
                                if (this.m_ParticipantDetails.Keys.Contains(obj.Key))
                                {
                                    this.m_ParticipantDetails[obj.Key].setProperties(obj.Value as JObject);
                                }
                                else
                                {
                                    ParticipantDetailsObject participantDetail = new ParticipantDetailsObject();
                                    participantDetail.setProperties(obj.Value as JObject);

                                    this.m_ParticipantDetails.Add(obj.Key, participantDetail);
                                }
                            }
                            break;
                        case "active":
                            Dictionary<string, object> npData = new JsonSerializer().Deserialize<Dictionary<string, object>>(item.SelectToken("active").CreateReader());
                            foreach (KeyValuePair<string, object> obj in npData)
                            {

                                string test = obj.Value.ToString();
                                // The "active" section follows the same rule:
                                // StandingObject.SetValues updates a known key in place, and a new
                                // key gets its own StandingObject.
                                if (this.m_Active.Keys.Contains(obj.Key))
                                {
                                    this.m_Active[obj.Key].SetValues(obj.Value as JObject);
                                }
                                else
                                {
                                    StandingObject participantDetail = new StandingObject();
                                    participantDetail.SetValues(obj.Value as JObject);

                                    this.m_Active.Add(obj.Key, participantDetail);
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in StandingObject.OverallObject.setProperties");
            }
        }

        /// <summary>
        /// Prints only the participant count and the participant details; the active standings are
        /// not part of the text.
        /// </summary>
        public override string ToString()
        {
            string ret = "";
            ret += "----Overall----\n";
            ret += "Participant count = " + this.m_ParticipantDetails.Count.ToString() + "\n";
            foreach (KeyValuePair<string, ParticipantDetailsObject> pair in this.m_ParticipantDetails)
                ret += pair.Value?.ToString() + "\n---------------\n";
            return ret;
        }


        /// <summary>
        /// The values are cloned through their own Copy methods rather than shared, so the snapshot
        /// goes only as deep as those methods do. ParticipantDetailsObject.Copy, for one, shares
        /// its Sector objects.
        /// </summary>
        public OverallObject Copy()
        {
            OverallObject retSO = new OverallObject();

            foreach (KeyValuePair<string, StandingObject> act in this.m_Active)
                retSO.m_Active.Add(act.Key, act.Value.Copy());
            foreach (KeyValuePair<string, ParticipantDetailsObject> np in this.m_ParticipantDetails)
                retSO.m_ParticipantDetails.Add(np.Key, np.Value.Copy());
            return retSO;
        }
    
}
}
