/*
 * Entry point of the timing model. It takes a message whose "timing" property holds the timing
 * object, records that object's top-level names and hands its "session" object to SessionObject,
 * which passes parts further down. The same SessionObject receives every message, so state builds
 * up across calls, and Copy gives a separate snapshot of the whole tree.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace ALDAVEL.SSLTCP_Client.AlkamelObjectModels
{
    public class TimingObject
    {


        //Properties
        public Dictionary<string, Type> Properties = new Dictionary<string, Type>();
    
        private SessionObject m_Session = new SessionObject();
        public SessionObject Session { get { return this.m_Session; } }

        /// <summary>
        /// There is no try. A missing "timing" property throws at timing.ToString, a null top-level
        /// value throws at GetType, and exceptions that escape the session parsers reach the
        /// caller.
        /// </summary>
        public void setProperties(JObject item)
        {
            JToken timing = item.SelectToken("timing");
            string whole = item.ToString();
            JObject newTimingObject = JObject.Parse(timing.ToString());
            this.Properties = StaticHelpers.GetJSONPropertyNames(newTimingObject);
            // Deserialising into JObject values means a string or number among timing's top-level
            // values makes this call throw before any key is routed.
            Dictionary<string, JObject> subobjects = new JsonSerializer().Deserialize<Dictionary<string, JObject>>(newTimingObject.CreateReader());
            Dictionary<string, object> properties = new JsonSerializer().Deserialize<Dictionary<string, object>>(newTimingObject.CreateReader());

            foreach (String prop in properties.Keys)
            {
                Type datetype = properties[prop].GetType();


                switch (prop) {
                    case "session":
                    if (datetype == typeof(JObject))
                    { 
                        JObject session = subobjects["session"];
                          this.m_Session.setProperties(session);

                    }
                        break;
                    case "analysis":

                       
                        break;
                    case "liveEvents":
                        string livEventsStr = subobjects["liveEvents"].ToString();
                        break;
                }
            }
        }

        

        public override string ToString()
        {
            string ret = "";
            ret += "Timing\n";
            ret += "Property Number :" + this.Properties.Count.ToString() + "\n";
            foreach (KeyValuePair<string, Type> prop in this.Properties)
                ret += prop.Key+" : " + prop.Value?.ToString()+"\n";
           

            ret += this.m_Session?.ToString() + "\n";
            return ret;
        }

        public TimingObject Copy()
        {
            TimingObject retSO = new TimingObject();
            foreach (KeyValuePair<string,Type> prop in this.Properties)
                retSO.Properties.Add(prop.Key, prop.Value);
            
            retSO.m_Session = this.m_Session.Copy();
          
            return retSO;
        }
    }
}
