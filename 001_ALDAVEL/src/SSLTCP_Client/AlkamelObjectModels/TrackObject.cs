/*
 * Models a track's information and merges a track JSON fragment into it, updating country and
 * sector count when they change and raising SslTcpClient's refresh-needed flag each time. Info
 * carries Json.NET name mappings for five fields, but setProperties reads the fragment by key and
 * fills only those two. Copy clones the Info, so a snapshot does not follow later merges.
 */
using Newtonsoft.Json;
using System.Collections.Generic;



namespace ALDAVEL.SSLTCP_Client.AlkamelObjectModels
{
        /// <summary>
        /// A top-level type in the namespace. Its JsonProperty attributes map the camelCase JSON
        /// names and skip nulls only when Json.NET serialises or deserialises Info directly.
        /// </summary>
        public class Info
        {
            [JsonProperty("country", NullValueHandling = NullValueHandling.Ignore)]
            public string Country { get; set; }

            [JsonProperty("length", NullValueHandling = NullValueHandling.Ignore)]
            public double? Length { get; set; }

            [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
            public string Name { get; set; }

            [JsonProperty("numberOfSectors", NullValueHandling = NullValueHandling.Ignore)]
            public long? NumberOfSectors { get; set; }

            [JsonProperty("shortName", NullValueHandling = NullValueHandling.Ignore)]
            public string ShortName { get; set; }

        /// <summary>
        /// Copies only Country and NumberOfSectors, the fields setProperties fills; Length, Name
        /// and ShortName are null in the copy.
        /// </summary>
        public Info Copy()
        {
            Info retInfo = new Info();
            retInfo.Country = this.Country;
            retInfo.NumberOfSectors = this.NumberOfSectors;
            return retInfo;
        }

    }
    public class TrackObject
    {
        [JsonProperty("info", NullValueHandling = NullValueHandling.Ignore)]
        private Info m_Info { get; set; } = new Info();

        public Info Info { get { return this.m_Info; } }

      

        /// <summary>
        /// There is no try. A missing "info" key throws KeyNotFoundException, a null one throws at
        /// GetType, and a null country or sector count throws at ToString, all reaching the caller
        /// through SessionObject.setProperties. An info value that is not an object is passed over.
        /// </summary>
        public void setProperties(Newtonsoft.Json.Linq.JObject item)
        {
            {
                Dictionary<string, object> properties = new JsonSerializer().Deserialize<Dictionary<string, object>>(item.CreateReader());
                if (properties["info"].GetType() == typeof(Newtonsoft.Json.Linq.JObject))
                {
                    Newtonsoft.Json.Linq.JObject info = properties["info"] as  Newtonsoft.Json.Linq.JObject;
                    Dictionary<string, object> infoproperties = new JsonSerializer().Deserialize<Dictionary<string, object>>(info.CreateReader());
                    foreach (KeyValuePair<string, object> prop in infoproperties)
                    {
                        switch (prop.Key)
                        {
                            case "numberOfSectors":
                                long newNumberOfSectors = long.Parse(prop.Value.ToString());
                             
                                // This compares a long? with a long. The initial null differs from
                                // any number, so the first count, say 3, is stored and raises the
                                // flag, while a later 3 does not.
                                if (this.m_Info.NumberOfSectors != newNumberOfSectors)
                                {
                                    this.m_Info.NumberOfSectors = newNumberOfSectors;
                                    SslTcpClient.SetRefreshNeeded(true);
                                }
                              
                                break;
                            case "country":
                                string newCountry = prop.Value.ToString();
                                if (this.m_Info.Country != newCountry)
                                {
                                    this.m_Info.Country = newCountry;
                                    SslTcpClient.SetRefreshNeeded(true);
                                }
                                
                                break;
                        }
                    }
                }
            }

        }

        public override string ToString()
        {
            string ret = "";
            ret += "---Track---\n";
            ret += "Country = " + this.m_Info.Country + "\n";
            // A count never received prints nothing after the equals sign, because
            // Nullable.ToString gives no text without a value.
            ret += "Number of Sectors = " + this.m_Info.NumberOfSectors.ToString() + "\n";

            return ret;
        }

        public TrackObject Copy()
        {
            TrackObject retSO = new TrackObject();
            retSO.m_Info = this.m_Info.Copy();
            return retSO;
        }

    }
}
