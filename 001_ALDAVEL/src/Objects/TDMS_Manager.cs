/*
 * Loads TDMS files into a LayerInfo in two stages. ReadFile optionally resets the layer, awaits
 * TDMS_CreateDefinitions, which scans groups and channels on a worker task and adds a
 * SignalDefinition per waveform channel, and then records the path in the layer's FilePaths.
 * ReadChannel later loads one channel's samples, choosing the file through FindChannelFile, and
 * swaps the definition in the layer's list for a BasicSignalContainer holding values and
 * timestamps. Enumerating_Groups_And_Channels writes a text listing of a file, and GetSignalNames
 * walks every channel of a file.
 */
using ALDAVEL.LIVE_Data;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using NationalInstruments.Tdms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ALDAVEL.Objects
{
    public class TDMS_Manager
    {      
        /// <summary>
        /// Returns a Task, so the caller waits for the definitions and file path before it goes on.
        /// </summary>
        public async Task ReadFile(string path, LayerInfo LAYER, bool ClearPrevious)
        {
          
            // When ClearPrevious is false, the layer keeps its definitions, title and paths and
            // this file's definitions are appended, so one layer can span several files.
            if (ClearPrevious)
            {

                LAYER.ClearLayer();
                LAYER.StructureType = Model.StructureTypes.TDMS;
                // The name is the text after the last backslash; e.g. a\b\run1.tdms gives
                // run1.tdms, and a path without backslashes is kept whole.
                string filename = path.Split('\\').Last();
                LAYER.FileName = filename;
                LAYER.Title = filename;
       
            }

            await TDMS_CreateDefinitions(LAYER, path);

            // The path is added only after definitions load, and FilePaths keeps load order, which
            // is the order FindChannelFile searches.
            LAYER.FilePaths.Add(path);
        }

        /// <summary>
        /// reads the .tdms file into defintions, one by one
        /// </summary>
        /// <param name="LAYER"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public async Task TDMS_CreateDefinitions(LayerInfo LAYER, string path)
        {
              


            MainWindow.ShowProgressBar(true);

            List<SignalDefinition> Definitions = new List<SignalDefinition>();

            Console.WriteLine("Loading TDMS File.. Progress Visibility = " + MainWindow.GlobalProgressBar.Visibility.ToString());


            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Loading File:\n" + path, 0));
            await Task.Delay(300);

            // BusyLoadingFile stays true for the whole scan and is set false afterwards whether
            // the scan completes or throws.
            LAYER.BusyLoadingFile = true;

            int TaskFinished = await Task.Run(() =>
            {
                // Both locks are held on the worker thread for the entire scan, so other code
                // locking the same LayerInfo waits until every definition has been added.
                lock (LAYER)
                {
                    lock (Definitions)
                    {
                        try
                        {

                            using (var file = new NationalInstruments.Tdms.File(path))
                            {
                                file.Open();

                                IDictionary<string, object> p = file.Properties;

                                IDictionary<string, Group> g = file.Groups;

                                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Groups:", 0));
                                int o = 0;
                                foreach (KeyValuePair<string, Group> G in g)
                                {
                                    // Integer percent of groups done; e.g. group 3 of 8 reports
                                    // 37.
                                    var tst = o * 100 / g.Count;
                                    MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Groups:\n" + o.ToString() + "/" + g.Count().ToString(), o * 100 / g.Count));
                                
                                    Group group = G.Value;
                                    string groupName = G.Key;


                                    foreach (KeyValuePair<string, Channel> S in group.Channels)
                                    {
                                       
                                       // Only waveform channels with start time and a positive
                                       // increment become definitions; condition_B repeats
                                       // condition_A so the indexer is never reached for a missing
                                       // key. A wf_increment that isn't a double throws
                                       // InvalidCastException, caught below.
                                       bool condition_A = S.Value.Properties.ContainsKey("wf_start_time") && S.Value.Properties.ContainsKey("wf_increment");
                                        bool condition_B = condition_A && (double)S.Value.Properties["wf_increment"] > 0;
                                       
                                        if (condition_A && condition_B)
                                        {
                                            SignalDefinition def = new SignalDefinition();
                                            def.SetSourceGroup(G.Key);
                                            def.Name = S.Key;

                                            Definitions.Add(def);
                                        }
                                    }
                                o++;
                                }

                                // Definitions reach the layer only after all groups are scanned,
                                // so a failure during the group scan adds nothing from this file.
                                foreach (var def in Definitions)
                                {
                                    var tst = Definitions.IndexOf(def) * 100 / Definitions.Count;
                                    // With 500 or more definitions, % binds before /, and since
                                    // the index is below Count the test reduces to index / 100 ==
                                    // 0, so only the first 100 report progress.
                                    if((Definitions.Count < 500) ||  ((Definitions.IndexOf(def)) % Definitions.Count /100 == 0)  )
                                    
                                    MainWindow.ProgressHandler.Report(new Tuple<string, int>("Adding Definitions:\n" + Definitions.IndexOf(def).ToString() + "/" + Definitions.Count().ToString(), 0));
                                    LAYER.SignalDefinitions.Add(def);

                                }
                            }
                        }
                        catch (Exception E)
                        {
                            // The failure is logged and loading stops; definitions already added
                            // to the layer remain.
                            Controller.LogError("ERROR in TDMS_Manager Read Data :\n" + E.Message);
                            LAYER.BusyLoadingFile = false;
                        }
                    }
                }

                LAYER.BusyLoadingFile = false;
                return 0;

            });
         
        }

        /// <summary>
        /// Turns a definition into a loaded BasicSignalContainer; any exception is logged and
        /// leaves the layer's entry unchanged, because the swap is the last step.
        /// </summary>
        public void ReadChannel(SignalDefinition def, LayerInfo LAYER)
        {


            try
            {

                var s = def as BasicSignalContainer;
                // An entry already loaded returns at once, so repeated calls don't reread the
                // file.
                if (s != null) return;
                s = new BasicSignalContainer();
                s.Name = def.Name;
                s.SetSourceGroup(def.SourceGroup);

               

                // Reads from the first file added to the layer that holds the definition's group
                // and channel.
                using (var file = new NationalInstruments.Tdms.File(FindChannelFile(LAYER, s.SourceGroup, s.Name)))
                {
                    file.Open();

                    IDictionary<string, object> p = file.Properties;

                    IDictionary<string, Group> g = file.Groups;

            

                    // Both lookups use the dictionary indexer, so a missing group or channel name
                    // throws KeyNotFoundException, which is caught below.
                    Group group = g[s.SourceGroup];
                    Channel signal = group.Channels[s.Name];
                    if (signal != null && signal.HasData)
                    {
                        bool condition_A = signal.Properties.ContainsKey("wf_start_time") && signal.Properties.ContainsKey("wf_increment");
                        bool condition_B = (double)signal.Properties["wf_increment"] > 0;

                        // unit_string, wf_start_time, wf_increment and wf_start_offset must all
                        // exist with these types; a missing key or another type throws and is
                        // logged.
                        var unit_string = signal.Properties["unit_string"].ToString();
                        

                        double Wf_start_time = ((DateTime)signal.Properties["wf_start_time"]).TimeOfDay.TotalSeconds; // we set this as start offset. so we can sync
                        double Wf_increment = (double)signal.Properties["wf_increment"];

                        double wf_start_offset = (double)signal.Properties["wf_start_offset"];

                        s.Unit = unit_string;

                        s.Values = Array.ConvertAll(signal.GetData<double>().ToArray(), x => (float)x).ToList();

                        // Timestamps are seconds of the day; e.g. start 12:00:00 is 43200 s, and
                        // with increment 0.01 sample 5 gets 43200.05.
                        for (int i = 0; i < signal.DataCount; i++)
                        {
                            float TimeStamp = (float)(Wf_start_time + (i * Wf_increment));
                            s.TimeStamps.Add(TimeStamp);
                        }
                    }
                }

                // The container takes the definition's place even when the channel had no data; a
                // definition not in the list gives index -1, and the indexer then throws.
                var index = LAYER.SignalDefinitions.IndexOf(def);
                LAYER.SignalDefinitions[index] = s;

            }
            catch (Exception ex)
            {
                Controller.LogError("ERROR in TDMS.Manager ReadChannel :\n" + ex.Message);
            }
        }

        /// <summary>
        /// Opens each path of the layer in turn and returns the first holding both the group and
        /// the channel.
        /// </summary>
        private static string FindChannelFile(LayerInfo LAYER, string groupName, string channelName)
        {
            foreach (var candidate in LAYER.FilePaths)
            {
                using (var f = new NationalInstruments.Tdms.File(candidate))
                {
                    f.Open();
                    Group grp;
                    if (f.Groups.TryGetValue(groupName, out grp) && grp.Channels.ContainsKey(channelName))
                        return candidate;
                }
            }
            // Without a match the first path is used, where ReadChannel's lookup then fails; an
            // empty FilePaths throws here.
            return LAYER.FilePaths[0];
        }



        public void Enumerating_Groups_And_Channels(string path)
        {
            // The listing goes to the TDMS path plus ".txt", replacing any file of that name.
            using (var writer = new StreamWriter(System.IO.File.Create(path + ".txt")))
            {


                    using (var file = new NationalInstruments.Tdms.File(path))
                    {
                        file.Open();

                        writer.WriteLine("Properties:");
                        foreach (var property in file.Properties)
                            writer.WriteLine("  {0}: {1}", property.Key, property.Value);
                        writer.WriteLine();

                        // Enumerate groups
                        foreach (Group group in file)
                        {
                            writer.WriteLine("    Group: {0}", group.Name);
                            foreach (var property in group.Properties)
                                writer.WriteLine("    {0}: {1}", property.Key, property.Value);
                            writer.WriteLine();

                            // Enumerate channels
                            foreach (Channel channel in group)
                            {
                                writer.WriteLine("        Channel: {0}", channel.Name);
                                foreach (var property in channel.Properties)
                                    writer.WriteLine("        {0}: {1}", property.Key, property.Value);
                                writer.WriteLine();
                            }
                        }

                        writer.WriteLine("Data:");
                        // Enumerate groups
                        foreach (Group group in file)
                        {
                            writer.WriteLine("    Group: {0}", group.Name);

                            // Enumerate channels
                            foreach (Channel channel in group)
                            {
                                writer.WriteLine("    Channel: {0} ({1} data points of type {2})", channel.Name, channel.DataCount, channel.DataType);
                                // At most 20 points per channel are written, with "..." marking
                                // that more exist.
                                foreach (object dataPoint in channel.GetData<object>().Take(20))
                                    writer.WriteLine("          {0}", dataPoint);
                                if (channel.DataCount > 20)
                                    writer.WriteLine("        ...");
                                writer.WriteLine();
                            }
                        }
                    }
                }

        }

        /// <summary>
        /// Unlike TDMS_CreateDefinitions, a definition is made for every channel without the
        /// waveform-property filter.
        /// </summary>
        public void GetSignalNames(string path)
        {
            List<SignalDefinition> Definitions = new List<SignalDefinition>();

            using (var file = new NationalInstruments.Tdms.File(path))
            {
                file.Open();

                IDictionary<string, object> p = file.Properties;

                IDictionary<string, Group> g = file.Groups;

                List<string> UnwantedGroups = new List<string>();

                // Enumerate groups
                foreach (KeyValuePair<string, Group> G in g)
                {
                    Group group = G.Value;
                    string groupName = G.Key;

                    // Enumerate channels
                    foreach (KeyValuePair<string, Channel> S in group.Channels)
                    {
                        SignalDefinition def = new SignalDefinition();
                        def.SetSourceGroup(G.Key);
                        def.Name = S.Key;
                        Definitions.Add(def);

                        string signalName = S.Key;

                        UnwantedGroups.Add(signalName);
                    }
                }
            }
        }
    }

  
}
