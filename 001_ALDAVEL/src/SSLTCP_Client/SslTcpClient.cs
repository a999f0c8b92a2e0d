/*
 * Connects to a streaming server over TCP wrapped in TLS, logs in with a JSON payload and then
 * reads the server's CRLF-separated records in an asynchronous loop. Each record type is taken
 * from the text before its first colon. Timing records update m_timing and the per-driver lap
 * tables in LDM, GPS records update GPSParticipants and add position measurements to the driver
 * object for the current lap, and status replies are appended to m_Message for ReadMessage to
 * collect. ServerName, Port, UserName and Password must be set before RunClient, and JOIN only has
 * an effect after RunClient has created the stream. A DispatcherTimer sends a PING every 20
 * seconds while Connected is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using ALDAVEL.SSLTCP_Client.AlkamelObjectModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ALDAVEL.SSLTCP_Client
{
    public class SslTcpClient : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. In this class it is only called from the
        /// read loop, so handlers run on whatever thread completes that read, not necessarily the
        /// UI thread.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Holds DriversCurrentLap, the last lap seen per participant key, and DriverObjects, keyed
        /// "D{key}_L{lap}"; for example participant 7 on lap 13 is "D7_L13".
        /// </summary>
        private LIVE_Data_Model LDM = new LIVE_Data_Model();

        /// <summary>
        /// One entry per GPS participant key, in order of first appearance, with the value
        /// "lon,lat,lap,position". It starts as ",,," until a position is read.
        /// </summary>
        private List<KeyValuePair<string, string> > GPSParticipants = new List<KeyValuePair<string, string>>();

        public enum ALKAMEL_CHANNELS
        {
            GPS,
            Participant_Details
        }
        TimingObject m_timing = new TimingObject();
        /// <summary>
        /// Static, so it is shared by every instance. Alkamel is the enum's default value, so
        /// ReadCallback goes to ReadAlkamel unless this is changed.
        /// </summary>
        public static Protocols Protocol;

        /// <summary>
        /// Set only through SetRefreshNeeded. This class never clears it, so while it is true every
        /// read callback raises PropertyChanged.
        /// </summary>
        private static bool m_DataRefreshNeeded = false;
        /// <summary>
        /// Indicates whether new data has to be refreshed
        /// </summary>
        public static bool DataRefreshNeeded
        {
            get { return m_DataRefreshNeeded; }
        }

        /// <summary>
        /// Readonly getter for Timing
        /// </summary>
        public TimingObject Timing
        {
            get { return m_timing; }
        }

        /// <summary>
        /// Decoded text that has not been handled yet. It is kept across read callbacks, and each
        /// record is removed once it has been handled, so only an unfinished trailing record should
        /// remain.
        /// </summary>
        private StringBuilder readData = new StringBuilder();
        private int buffersize = 16384;
        /// <summary>
        /// RunClient allocates a new array if this one's length no longer matches buffersize.
        /// </summary>
        private byte[] buffer = new byte[16384];
        public string UserName = "";
        public string Password = "";
        public string ServerName = "";
        public int Port = -1;
        /// <summary>
        /// Started in the constructor and never restarted, so measurement timestamps are
        /// milliseconds since this client was created, not since connecting.
        /// </summary>
        Stopwatch watch = new Stopwatch();
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher of the thread that created it, so the client
        /// must be constructed on a thread with a running dispatcher.
        /// </summary>
        public DispatcherTimer ConnectionPingTimer;

        public enum Returnvalues
        {
            OK=0,
            SocketException=-1,
            Error=-2

        }
        public enum Protocols
        {
            Alkamel
        }

        /// <summary>
        /// Configures a 20-second ping timer but does not start it; RunClient starts it after
        /// sending the login.
        /// </summary>
        public SslTcpClient()
        {
            ConnectionPingTimer = new DispatcherTimer(DispatcherPriority.Background);
            ConnectionPingTimer.Interval = TimeSpan.FromSeconds(20f);
            ConnectionPingTimer.Tick += Ping;
            watch.Restart();
        }

        /// <summary>
        /// Stops the timer once the client is no longer connected, so no PING is written to a
        /// closed stream. The timer only runs again when RunClient is called.
        /// </summary>
        private void Ping(object s,EventArgs e)
        {
            if (!this.Connected)
            {
                ConnectionPingTimer.Stop();
                return;
            }
            string message = "PING:0::\r\n";
            WriteMessage(message);
        }

        private string m_Message = "";
        public string Message
        {
            // CompareExchange with "" as both value and comparand gives an atomic read: at most it
            // swaps in another empty string, so the content never changes.
            get { return Interlocked.CompareExchange(ref m_Message, "", ""); }
        }

      

        /// <summary>
        /// Stored as an int, 1 for connected and 0 otherwise, because Interlocked only works on
        /// numeric and reference types, not bool.
        /// </summary>
        private int m_Connected = 0;
        /// <summary>
        /// Readonly getter for Connection Info
        /// </summary>
        public bool Connected
        {
            // CompareExchange with the current value as both arguments just reads the flag
            // atomically. Only the value 1 counts as connected.
            get { if (Interlocked.CompareExchange(ref m_Connected, m_Connected, m_Connected) == 1) return true; else return false; }
        }

        

        private TcpClient client;
        private SslStream sslStream;

        /// <summary>
        /// Validates whether a certificate error occured
        /// </summary>
        public static bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            // Returning false for any policy error, such as a name mismatch or an untrusted chain,
            // makes AuthenticateAsClient throw an AuthenticationException, which RunClient
            // catches.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            Console.WriteLine("Certificate error: {0}", sslPolicyErrors);
            return false;
        }

        /// <summary>
        /// Runs a SSL connection to the streaming server
        /// </summary>
        public Returnvalues RunClient()
        {
            // Stopped first so no ping is sent while the stream is being replaced.
            ConnectionPingTimer.Stop();
            // Port starts at -1, so RunClient fails until the caller sets a port.
            if (Port < 0) return Returnvalues.Error;

            // The TcpClient constructor resolves the host and connects synchronously. A failed
            // connection is reported only as the SocketException return value.
            try { client = new TcpClient(ServerName, Port); }
            catch (SocketException ex)
            {
                string tempmessage = ex.Message;
                return Returnvalues.SocketException;
            }
            // Closes a stream left over from an earlier RunClient before it is replaced, so
            // reconnecting reuses the same client object.
            if (sslStream != null)
            {
                sslStream.Close();
            }
            sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);

            try
            {
                // ServerName is also the TLS target host, so it must match the name in the server
                // certificate.
                sslStream.AuthenticateAsClient(ServerName);
            }
            catch (AuthenticationException e)
            {
                Console.WriteLine("Exception: {0}", e.Message);
                if (e.InnerException != null)
                {
                    Console.WriteLine("Inner exception: {0}", e.InnerException.Message);
                }
                Console.WriteLine("Authentication failed - closing the connection.");
                client.Close();
                return Returnvalues.Error;
            }
            catch (IOException)
            {
                Console.WriteLine("Connection Error - closing the connection.");
                sslStream.Close();
                client.Close();
                return Returnvalues.SocketException;
            }
            catch (Exception)
            {

            }

            string message = "";
            message += "LOGIN:::";
            // JsonConvert.ToString quotes and escapes each value, so a quote or backslash in the
            // password still gives valid JSON, and a null user or password is sent as "". The line
            // ends with CRLF because the server separates records that way.
            string data= "{\"user\":" + JsonConvert.ToString(UserName ?? "") + ",\"password\":" + JsonConvert.ToString(Password ?? "") + ",\"app\":\"Alkamel_Test\",\"app_ver\":\"0.0.1\",\"protocol\":\"AKS V2 Protocol\",\"protocol_ver\":\"1.2.0\"}\r\n";
            message += data;

            WriteMessage(message);
            // OK here only means the TLS session is up and the login was sent. The server's answer
            // arrives later through the read loop as a LOGIN or ERROR record in Message.
            ConnectionPingTimer.Start();
            if (buffer == null || buffer.Length != this.buffersize)
                buffer = new byte[this.buffersize];
            // Starts the read loop. Each callback queues the next read, and the stream is passed
            // as the state so ReadAlkamel can call EndRead on it.
            sslStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReadCallback), sslStream);

            Interlocked.Exchange(ref m_Connected, 1);

            return Returnvalues.OK;

        }


        /// <summary>
        /// Returns the collected messages and clears them
        /// </summary>
        public string ReadMessage()
        {
            // Returns everything appended since the last call and then empties the text, so each
            // status line is handed out once.
            string messageCopy = this.Message;
            m_Message = "";
            return messageCopy;
        }

        /// <summary>
        /// Writes a message to the connected server
        /// </summary>
        public void WriteMessage(string message)
        {
            // Before the first RunClient there is no stream, and the message is dropped silently.
            if (sslStream == null) return;
            try
            {
                // Messages are sent as UTF-8 and flushed at once, so each command goes out without
                // waiting for more data. Any write failure closes the connection.
                byte[] msg = System.Text.Encoding.UTF8.GetBytes(message);
                sslStream.Write(msg);
                sslStream.Flush();
            }
            catch(Exception e)
            {
                Console.WriteLine("\nMessageTrace:\n"+e.Message+"\nStackTrace:\n"+e.StackTrace);
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Sends a JOIN Message to the connected Server
        /// </summary>
        public void JOIN(ALKAMEL_CHANNELS channel)
        {
            // Each channel maps to a fixed JOIN command. The server's reply comes back as a JOIN
            // record in Message, and a channel value not listed here sends nothing.
            switch(channel)
            {
                case ALKAMEL_CHANNELS.GPS:
                    WriteMessage("JOIN::gps:\r\n");
                    break;
                case ALKAMEL_CHANNELS.Participant_Details:
                    WriteMessage("JOIN::timing.session.standings.overall.participantDetails:\r\n");
                    break;

            }
            
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        public void CloseConnection()
        {
            // The branch depends only on whether a stream was ever created. Either way the flag is
            // cleared and a status line is appended, so Ping stops the timer on its next tick.
            if (sslStream != null)
            {
                sslStream.Close();
                client.Close();
                Interlocked.Exchange(ref m_Connected, 0);
                Interlocked.Exchange(ref m_Message, m_Message + "Connection closed\n");
            }
            else
            {
                Interlocked.Exchange(ref m_Connected, 0);
                Interlocked.Exchange(ref m_Message, m_Message + "Connection is already closed\n");
            }
        }

        /// <summary>
        /// After this the next GPS record counts as the first one again, so it only registers
        /// participant keys and no positions.
        /// </summary>
        public void ClearGPSParticipants()
        {
            GPSParticipants.Clear();
        }

        private void ReadCallback(IAsyncResult ar)
        { 
        // Only Alkamel is handled. For any other value no new read is queued, so the loop would
        // end.
        switch(Protocol)
            {
                case Protocols.Alkamel:
                    ReadAlkamel(ar);
                    break;
            }
        }
        /// <summary>
        /// Clears the internal Reading Buffer
        /// </summary>
        public void ClearBuffer()
        {
            // Drops any unfinished record kept between callbacks, so the next bytes are parsed as
            // the start of a new record.
            readData.Clear();
        }

        public static void SetRefreshNeeded(bool value)
        {
            m_DataRefreshNeeded = value;
        }

        /// <summary>
        /// returns the current Data parsed Data
        /// </summary>
        public TimingObject GetTiming()
        {
            // Gives callers the result of Copy on the timing object that the read loop keeps
            // updating.
            return Timing.Copy();
        }

        /// <summary>
        /// Parses Raw Data
        /// </summary>
        public void ReadAlkamel(IAsyncResult ar)
        {
            SslStream stream = (SslStream)ar.AsyncState;
            int count = -1;
          
            try
            {
                // EndRead returns the number of bytes read. Zero means the peer has closed the
                // stream, and the check near the end then stops the loop.
                count = stream.EndRead(ar);

                Decoder d = Encoding.UTF8.GetDecoder();
                // With zero bytes the array is empty and nothing is appended.
                char[] chars = new char[d.GetCharCount(buffer, 0, count)];
                if (chars.Length > 0)
                    d.GetChars(buffer, 0, count, chars, 0);
                readData.Append(chars);
                string message = this.readData.ToString();

                if (readData.Length > 0)
                {

                    // Text after the last CRLF becomes the final piece: it is "" when the data
                    // ends on CRLF, or a partial record otherwise. For example
                    // "ACK:::\r\nJSON::{\"ti" gives "ACK:::" and "JSON::{\"ti".
                    string[] data = readData.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None);

                    string tempString = readData.ToString();

                    if (data.Count() > 0)
                    {
                        int bufferL = readData.Length;

                        foreach (string dataForEach in data)
                        {
                            bool hasId = false;
                            // A record type not listed below matches no case and is not removed,
                            // so it stays in readData and is seen again on the next callback.
                            switch (dataForEach.Split(':')[0])
                            {
                                case "JSON":
                                    
                                    try
                                    {
                                        // The payload is the text between the first "::" and the
                                        // next one. A missing "::", cut-off JSON or a payload that
                                        // is not an object throws, and the catch below handles it.
                                        dynamic dynObj = JsonConvert.DeserializeObject(dataForEach.Split(new string[] { "::" }, StringSplitOptions.None)[1]);
                                        JObject json = dynObj as JObject;

                                        // Lap bookkeeping only runs for records with a "timing"
                                        // property at the top level, after that record has been
                                        // handed to m_timing.
                                        if (json.Properties().Where(x => x.Name == "timing").Count() == 1)
                                        {
                                            m_timing.setProperties(json);

                                            // For a known participant whose lap changed, the
                                            // sector times of its last sectors are summed and
                                            // divided by 1000. That value becomes the lap time of
                                            // the driver object for the new lap minus one, and a
                                            // new driver object is created for the new lap. For
                                            // example, if key 7 goes from lap 12 to 13 with
                                            // sectors 30500, 41200 and 28300, the sum is 100000,
                                            // "D7_L12" gets 100, and "D7_L13" is added.
                                            foreach(var entry in m_timing.Session.Standings.Overall.ParticipantDetails)
                                            {
                                                if(LDM.DriversCurrentLap.Keys.Contains(entry.Key))
                                                {
                                                    if(entry.Value.CurrentLap != LDM.DriversCurrentLap[entry.Key])
                                                    {
                                                        Console.WriteLine("D" + entry.Key + "_Lap Changed from " + LDM.DriversCurrentLap[entry.Key] +" to " + entry.Value.CurrentLap);
                                                        LDM.DriversCurrentLap[entry.Key] = entry.Value.CurrentLap;

                                                 

                                                        var LastDriverState = m_timing.Session.Standings.Overall.ParticipantDetails.Where(x => x.Key == (entry.Value.Participant.ToString() ?? "")).ToArray();

                                                        var sectors = LastDriverState[0].Value.LastSectors;
                                                        float lapTime = 0.0f;

                                                        foreach(var secTime in sectors)
                                                        {
                                                            lapTime += secTime.Value.Time;
                                                        }

                                                      
                                                        float res = ((float)lapTime / 1000f);

                                                        // The lookup uses the updated lap minus one, so
                                                        // after a jump from lap 10 to 13 it searches for lap
                                                        // 12 and may find nothing.
                                                        var previousLapDriver = LDM.DriverObjects.Where(x => x.Value.ID == (entry.Key ?? "") && x.Value.Lap == LDM.DriversCurrentLap[entry.Key] - 1).FirstOrDefault().Value;
                                                        if (previousLapDriver != null)
                                                            previousLapDriver.SetLapTime((float)res);

                                                        LDM.DriverObjects.Add("D" + entry.Key + "_L" + entry.Value.CurrentLap, new Driver() { Lap = entry.Value.CurrentLap, ID = entry.Key });

                                                    }
                                                }
                                                else
                                                {
                                                    // A participant seen for the first time gets its lap
                                                    // recorded and a driver object, but no lap time,
                                                    // because there is no earlier lap.
                                                    LDM.DriversCurrentLap.Add(entry.Key, entry.Value.CurrentLap);
                                                    LDM.DriverObjects.Add("D" + entry.Key + "_L" + entry.Value.CurrentLap, new Driver() { Lap = entry.Value.CurrentLap, ID = entry.Key });
                                                }
                                            }
                                        }


                                        if (json.Properties().Where(x => x.Name == "gps").Count() == 1)
                                        {
                                            // read JSON directly
                                            var serializer = new JsonSerializer();
                                            // Reads the "gps" object as participant key to field
                                            // map, with fields such as "lat" and "lon".
                                            var newobj = serializer.Deserialize<Dictionary<string, Dictionary<string, dynamic>> >(((JToken)json).SelectToken("gps").CreateReader());

                                            string outPutStr = "\nNew GPS Data:\n";

                                            bool waitForCurrentWholeConnection = false;
                                            if(GPSParticipants.Count == 0)
                                            {
                                                //If no  GPS yet, wait for entire LOGIN/JOIN process!
                                                waitForCurrentWholeConnection = true;
                                            }


                                            // New keys get a ",,," placeholder, so each
                                            // participant keeps its first-seen position in the
                                            // list.
                                            foreach (var key in newobj.Keys)
                                            {                                                
                                                if (GPSParticipants.Where(x => x.Key == key).Count() == 0)
                                                    GPSParticipants.Add(new KeyValuePair<string, string>(key, ",,,"));
                                            }
                                            // Lap and position default to "NA" when the
                                            // participant is missing from the timing data. Any
                                            // exception while looking them up also leaves "NA".
                                            for (int i = 0; i < GPSParticipants.Count; i++)
                                            {
                                                if (waitForCurrentWholeConnection) break;
                                                string tempOverallPosition = "NA";
                                                string tempCurrentDriverLap = "NA";

                                                try
                                                {
                                                    var temporary = m_timing.Session.Standings.Overall.ParticipantDetails.Where(x => x.Value.Participant.ToString() == GPSParticipants[i].Key).FirstOrDefault();
                                                    var tempPosition = m_timing.Session.Standings.Overall.Active.Where(x => x.Value.Participant == GPSParticipants[i].Key).FirstOrDefault();


                                                    if (temporary.Value != null)
                                                    {
                                                        tempCurrentDriverLap = "" + temporary.Value.CurrentLap;
                                                    }

                                                    if (tempPosition.Value != null)
                                                    {
                                                        tempOverallPosition = "" +  tempPosition.Value.Position;
                                                    }

                                                }
                                                catch(Exception)
                                                {

                                                }

                                                string key = GPSParticipants[i].Key;
                                                // Only participants present in this record are
                                                // updated. The others keep their previous string.
                                                if (newobj.Keys.Contains(key))
                                                {
                                                    var tempDict = newobj[key];
                                                    
                                                    outPutStr += key + " : \n";
                                                   
                                                    if (tempDict.Keys.Contains("lat") && tempDict.Keys.Contains("lon"))
                                                    {
                                                        var latTemp = tempDict["lat"].ToString();
                                                        // Coordinates are parsed as integers. A non-integer
                                                        // value throws, and the record is then handled by
                                                        // the catch below.
                                                        int latT = int.Parse(tempDict["lat"].ToString());
                                                        int lonT = int.Parse(tempDict["lon"].ToString());
                                                        
                                                        outPutStr += "lateral = " + latT+ "\nlnogitudinal = " + lonT + "\n\n";

                                                        // The stored order is lon, lat, lap, position. For
                                                        // example key 5 with lat 123, lon 456, lap 12 and
                                                        // position 3 gives "456,123,12,3".
                                                        GPSParticipants[i] = new KeyValuePair<string, string>(key, lonT +","+ latT+ "," + tempCurrentDriverLap + "," + tempOverallPosition);

                                                        //Add measurement
                                                        if (LDM.DriverObjects.Keys.Contains("D" + key + "_L" + tempCurrentDriverLap))
                                                        {
                                                            // A measurement is added only when a driver object
                                                            // exists for this participant's lap, so an "NA" lap
                                                            // records nothing.
                                                            LDM.DriverObjects["D" + key + "_L" + tempCurrentDriverLap].AddMeasurement((int)latT, (int)lonT, this.watch.ElapsedMilliseconds);
                                                        }

                                                        
                                                    }


                                                }
                                            }
                                        }

                                        // Removes the handled record and its CRLF from readData.
                                        // Replace removes every identical occurrence, not just the
                                        // first one.
                                        readData = readData.Replace(dataForEach + "\r\n", "");
                                    }
                                    catch (Exception)
                                    {
                                        // A record already followed by CRLF is complete, so one
                                        // that still fails is dropped instead of blocking the
                                        // records after it.
                                        if (readData.ToString().Contains(dataForEach + "\r\n"))
                                        {
                                            readData = readData.Replace(dataForEach + "\r\n", "");
                                            break;
                                        }
                                        // Stops the record loop so this unfinished record stays in
                                        // readData until more bytes arrive.
                                        hasId = true;
                                        // A piece cut off before its "::" has no payload yet.
                                        string test = dataForEach.Split(new string[] { "::" }, StringSplitOptions.None).Last();
                                        int size = test.Length;

                                        Interlocked.Exchange(ref m_Message, m_Message + "\n---Waiting for more Data---\nReadData.Length:" + size);
                                    }
                                    break;
                                // Empty pieces, including the one after a final CRLF, are left
                                // alone. The check after the loop clears readData when only CRLFs
                                // remain.
                                case "":

                                    break;
                                case "ACK":
                                    Console.WriteLine("ACK");
                                    // An ACK record marks the client connected again.
                                    Interlocked.Exchange(ref m_Connected, 1);
                                    readData = readData.Replace(dataForEach + "\r\n", "");
                                    break;
                                case "LOGIN":
                                    // LOGIN, JOIN and LEAVE replies are passed on to Message with
                                    // their CRLF put back, so ReadMessage returns them line by
                                    // line.
                                    Interlocked.Exchange(ref m_Message, m_Message + dataForEach + "\r\n");
                                    readData = readData.Replace(dataForEach + "\r\n", "");
                                    break;
                                case "JOIN":
                                    Interlocked.Exchange(ref m_Message, m_Message + dataForEach + "\r\n");
                                    readData = readData.Replace(dataForEach + "\r\n", "");

                                    break;
                                case "LEAVE":
                                    Interlocked.Exchange(ref m_Message, m_Message + dataForEach + "\r\n");
                                    readData = readData.Replace(dataForEach + "\r\n", "");

                                    break;
                                case "ERROR":
                                    Interlocked.Exchange(ref m_Message, m_Message + dataForEach + "\r\n");
                                    // Only an exact match of the record is recognised as the
                                    // invalid-login reply; it ends the connection.
                                    if (dataForEach == "ERROR:1::{\"reason\":\"user or password not valid\"}")
                                    {
                                        Interlocked.Exchange(ref m_Connected, 0);
                                        Interlocked.Exchange(ref m_Message, m_Message + "Connection closed\n");
                                    }
                                    // The ERROR record is removed whether or not it ended the
                                    // connection.
                                    readData = readData.Replace(dataForEach + "\r\n", "");

                                    break;

                            }
                            // hasId is set only for an unfinished JSON record, so this stops
                            // handling any pieces after it.
                            if (hasId) break;
                        }

                        int temp = readData.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None).Where(x => x.ToString() == "").Count();
                        int buffL = readData.ToString().Length;
                        // If readData holds only n CRLF pairs, the split gives n+1 empty pieces,
                        // and (n+1-1)*2 equals its length 2n. For example "\r\n\r\n" has length 4
                        // and gives 3 empty pieces, so (3-1)*2 = 4 and the buffer is cleared.
                        if ((((readData.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None).Where(x => x.ToString() == "").Count()) - 1) * 2) == readData.ToString().Length)
                        {
                            readData.Clear();
                        }
                    }
                }

                // The loop continues unless "<EOF>" appears in the leftover text or the read
                // returned zero bytes.
                if (this.readData.ToString().IndexOf("<EOF>") == -1 && count != 0)
                {
                    if (DataRefreshNeeded)
                        NotifyPropertyChanged("DataRefreshNeeded");

                    // The same buffer is reused for the next read, which is only safe because it
                    // is queued after this callback has decoded the current bytes.
                    stream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReadCallback), stream);
                }
                else
                {
                    if (DataRefreshNeeded)
                        NotifyPropertyChanged("DataRefreshNeeded");

                    // When the loop ends, any unparsed text left is passed to Message. No further
                    // read is queued, but Connected is not changed on this path.
                    Interlocked.Exchange(ref m_Message, m_Message + this.readData.ToString());
                }
            }
            catch (Exception e)
            {
                // An exception here skips BeginRead, so the read loop ends: the client is marked
                // not connected, which also stops the pings, and this message records why.
                Interlocked.Exchange(ref m_Connected, 0);
                Interlocked.Exchange(ref m_Message, m_Message + e.Message +"\n" + e.StackTrace);
            }
        }


        /// <summary>
        /// Returns a list of current signal names
        /// </summary>
        public List<string> GetSignalNames()
        {
            List<string> output = new List<string>();

            // LDM is set when the object is created and never reassigned here, so the list holds
            // LDM's signal names.
            if (LDM != null)
                output.AddRange(LDM.GetSignalNames());

            

            return output;
        }

        public Driver GetDriverByName(string name)
        {
            try
            {
                // Strips the signal suffixes to get the driver key. For example "D7_L13_speed"
                // becomes "D7_L13". Each Replace removes the text anywhere in the name, not only
                // at the end.
                name = name.Replace("_speed", "");
                name = name.Replace("_distance", "");
                name = name.Replace("_time", "");
                name = name.Replace("_lapTime", "");
                name = name.Replace("_X", "");
                name = name.Replace("_Y", "");
                // Returns null when no driver has that key. A null name throws in Replace and also
                // ends up returning null.
                if(LDM.DriverObjects.Keys.Contains(name))
                {
                    var temp = LDM.DriverObjects.Where(x => x.Key == name).First();
                    return temp.Value;
                }
                
                return null;
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR IN SSLTCPCLIENT GetDriverByName");
                return null;
            }

        }
    }
}
