/*
 * Wraps the overall standings and forwards the "overall" object of a standings fragment to
 * OverallObject for merging. The same OverallObject persists across calls, so participant entries
 * accumulate. Copy returns a separate standings object built on OverallObject.Copy.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALDAVEL.SSLTCP_Client.AlkamelObjectModels
{
    public class StandingsObject
    {

        private OverallObject m_Overall = new OverallObject();
        public OverallObject Overall { get { return this.m_Overall; } }

        public void setProperties(JObject item)
        {

            string itemstring = "";
            if (item != null) itemstring = item.ToString();
            Dictionary<string, Type> props = StaticHelpers.GetJSONPropertyNames(item);

            if (props.Keys.Contains("overall"))
            {
                Dictionary<string, object> properties = new JsonSerializer().Deserialize<Dictionary<string, object>>(JObject.Parse(item.SelectToken("overall").ToString()).CreateReader());
                // Re-parsing the token's text gives a detached JObject. A null or non-object
                // overall value makes JObject.Parse throw, and nothing here catches it.
                JObject npData = JObject.Parse(((JObject)item).SelectToken("overall").ToString());
                if (this.m_Overall == null) this.m_Overall = new OverallObject();
                this.m_Overall.setProperties(npData);
            }

        }

        public override string ToString()
        {
            string ret = "";
            ret += "----Standings----\n";
            ret+= this.m_Overall?.ToString();
            return ret;
        }

        public StandingsObject Copy()
        {
            StandingsObject retSO = new StandingsObject();
            retSO.m_Overall = this.m_Overall.Copy();
            return retSO;
        }
    }
}
