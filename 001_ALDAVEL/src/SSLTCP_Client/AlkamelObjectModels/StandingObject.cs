/*
 * Holds one standing entry (position, participant, lap number) read from a JSON object. SetValues
 * copies the recognised keys into private fields and flags SslTcpClient for a refresh only when a
 * value actually changes. Copy returns a separate snapshot that later updates to the original do
 * not touch.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace ALDAVEL.SSLTCP_Client.AlkamelObjectModels
{
    public class StandingObject
    {
        /// <summary>
        /// -1 and "" act as "not yet received", so the first differing value that arrives counts as
        /// a change.
        /// </summary>
        private int lapNumber = -1;
        private string participant = "";
        private int position = -1;

        public int LapNumber
        {
            get
            {
                return lapNumber;
            }
        }
        public string Participant
        {
            get
            {
                return participant;
            }
        }
        public int Position
        {
            get
            {
                return position;
            }
        }

        public void SetValues(JObject item)
        {
            string str = item.ToString();
            JsonSerializer serializer = new JsonSerializer();
            var reader = item.CreateReader();
            Dictionary<string, object> obj = serializer.Deserialize<Dictionary<string, object>>(reader);

            // A value that int.Parse rejects, or a null value, lands in the catch. Keys handled
            // before it keep their new values, and later keys are skipped.
            try
            {
                foreach (KeyValuePair<string, object> pair in obj)
                {
                    switch (pair.Key)
                    { 
                        case "position":
                            // Parsing via ToString accepts both a JSON number 3 and a string "3"
                            // as 3.
                            int temp = int.Parse(pair.Value.ToString());
                            if(position != temp)
                            {
                                position = temp;
                                // The flag is raised only on a real change, so repeated identical
                                // messages cause no refresh.
                                SslTcpClient.SetRefreshNeeded(true);
                            }        
                            break;
                        case "participant":
                            string temp2 = pair.Value.ToString();
                            if (temp2 != participant)
                            {
                                participant = temp2;
                                SslTcpClient.SetRefreshNeeded(true);
                            }
                            break;
                        case "lapNumber":
                            int temp3 = int.Parse(pair.Value.ToString());
                            if(temp3 != lapNumber)
                            {
                                lapNumber = temp3;
                                SslTcpClient.SetRefreshNeeded(true);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Error in standigObject setValues");
            }
        }

        /// <summary>
        /// Copying the fields is enough for independence because strings are immutable.
        /// </summary>
        public StandingObject Copy()
        {
            StandingObject copy = new StandingObject();
            copy.lapNumber = lapNumber;
            copy.participant = participant;
            copy.position = position;

            return copy;
        }
    }
}
