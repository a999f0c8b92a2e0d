/*
 * Moves live signal data between the program's layers and files: MAT-file export and import
 * through csmatio, on-demand loading of single signals, parsing of DSpace CSV exports, and saving
 * of session files. On export each signal becomes a structure with Values, Time, Unit and MinMax
 * fields, written either at top level or nested inside one structure per group, after a file-type
 * marker, and handed to MatFileWriter. Import walks the top-level structures as groups whose
 * fields are signal structures, turns every numeric array into a float list, and only then clears
 * and refills the LayerInfo. LoadSignalFromData resolves a "Group#Name" ID and hands the work to a
 * loader chosen by structure type and file version, then puts the loaded container in the
 * definition's place in the layer. The CSV loader parses on a worker task while holding a lock on
 * the layer, and reports progress as (text, percent) tuples through MainWindow.ProgressHandler.
 */
using ALDAVEL.LIVE_Data.Live_Data_Models;
using csmatio.common;
using csmatio.io;
using csmatio.types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace ALDAVEL.Objects
{
    public static class IO_Manager
    {
        // BackgroundWorker to handle all long taking processes such as importing/exporting files or parsing.
        private static BackgroundWorker backgroundWorker;

        // Update the progressbar when the BackgroundWorker changes the progress
        private static void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState must be non-null here, because its text becomes the progress label shown
            // next to the percentage.
            MainWindow.SetProgressBarValues(e.UserState.ToString(), e.ProgressPercentage);
        }

        #region LiveData
        // Export the selected signals to a Matlab file.
        // Gets the signals marked for export and the location as parameters
        // iterates through all the signals and converts the signals to proper format (values, time, units)
        // Attaches all values to one structure with the Name of that structure being the name of the signals
        // attaches all the separate strucutres to one datalist and saves them to a matlab file.






        public static bool Export_LIVE_Data(List<BasicSignalContainer> BasicSignals,
                                            string Path,
                                            float StartX,
                                            float EndX)
        {
            // Starts false so that any exception caught below reports failure to the caller; the
            // caller gets a bool, not the exception.
            bool Sucess = false;
            try
            {
                List<MLArray> FileData = new List<MLArray>();

                // The marker string goes in first as a plain char array; Import_LIVE_Data_File
                // reads only structures, so it steps over this entry.
                FileData.Add(new MLChar("AldavelFileType", "LIVE-CAN"));


                foreach (var signal in BasicSignals)
                {
                    int index_Min = 0;
                    // For an empty signal this gives -1; the range is handed to
                    // AddLiveSignalToFileData, which writes the full Values list anyway.
                    int index_Max = signal.Values.Count - 1;

                    // Each signal becomes its own top-level structure named after the signal, so
                    // two signals with the same name produce two entries with that name.
                    AddLiveSignalToFileData(FileData, signal, index_Min, index_Max);
                }

                // Building the writer writes the whole list to Path at once; the false argument
                // turns off compression.
                new MatFileWriter(Path, FileData, false);
                Sucess = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in Export_LIVE_Data in IO_Manager\n"+ ex.Message);
                Sucess = false;
            }
            return Sucess;
        }


        private static void AddLiveSignalToFileData(List<MLArray> FileData,
                                                    BasicSignalContainer signal,
                                                    int startX,
                                                    int endX)
        {
            try
            {
                // create structure for the signal
                MLStructure SignalData = new MLStructure(signal.Name, new int[] { 1, 1, 1, 1 });
                // add fields.
                MLChar Unit = new MLChar("Unit", signal.Unit);
                MLSingle Values = new MLSingle("Values", signal.Values.ToArray(), signal.Values.Count);
                // When a signal has no timestamps, its values are written as the Time field too,
                // so both fields always have the same length.
                List<float> TimeStamps = signal.TimeStamps ?? signal.Values;
                MLSingle Time = new MLSingle("Time", TimeStamps.ToArray(), TimeStamps.Count);
                // Stored as a two-element array, minimum first, which is the order
                // Read_BasicSignal_From_MatStruct reads back.
                MLSingle MinMax = new MLSingle("MinMax", new float[] { signal.Minimum, signal.Maximum }, 2);

                SignalData["Values", 0] = Values;
                SignalData["Time", 0] = Time;
                SignalData["Unit", 0] = Unit;
                SignalData["MinMax", 0] = MinMax;

                // Reached only if every conversion above succeeded; if one throws, the empty catch
                // drops this signal and the export goes on with the rest.
                FileData.Add(SignalData);
            }
            catch (Exception ex)
            {
            }
        }




        public static bool Export_LIVE_Data_WithGroups(List<BasicSignalContainer> BasicSignals,
                                                       string Path,
                                                       float StartX,
                                                       float EndX)
        {
            bool Sucess = false;
            try
            {
                List<MLArray> FileData = new List<MLArray>();

                // Same marker as the flat export; only the layout of the signals after it differs.
                FileData.Add(new MLChar("AldavelFileType", "LIVE-CAN"));


                // Create a list of all the source groups
                List<string> Groups = new List<string>();
                foreach (var signal in BasicSignals)
                {
                    // Keeps groups in the order they first appear and drops repeats, e.g. signal
                    // groups A, B, A give [A, B]; a null group is collected like any other value.
                    if (!Groups.Contains(signal.Group))
                        Groups.Add(signal.Group);
                }


                // For every Group: create a structure in the file, with all the sources as substructures.
                foreach (var group in Groups)
                {
                    int index_Min = 0;
                    // The index range is passed along unchanged through AddGroupToFileData to
                    // AddLiveSignalToGroup.
                    int index_Max = int.MaxValue;

                    // Each call filters the full signal list again for its group, so the work
                    // grows with groups times signals.
                    AddGroupToFileData(FileData, group, BasicSignals, index_Min, index_Max);
                }
                new MatFileWriter(Path, FileData, false);
                Sucess = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in Export_LIVE_Data in IO_Manager\n" + ex.Message);
                Sucess = false;
            }
            return Sucess;
        }


        private static void AddGroupToFileData(List<MLArray> FileData,
                                               string GroupName,
                                               List<BasicSignalContainer> Signals,
                                               int startX,
                                               int endX)
        {
            try
            {
                // get all the livesignals connected to this group.
                List<BasicSignalContainer> GroupSignals = Signals.Where(x => x.Group == GroupName).ToList();

                // create structure for the group
                int[] dim = new int[] { GroupSignals.Count(), 1 };
                // The structure is sized with one row per signal in the group, but
                // AddLiveSignalToGroup stores every signal as a field of element 0.
                MLStructure SignalData = new MLStructure(GroupName, dim);


                // go through all the signals and add them to the group.
                foreach (var signal in GroupSignals)
                {
                    // A signal that fails to convert is skipped inside AddLiveSignalToGroup, so
                    // the group still gets written with the remaining signals.
                    AddLiveSignalToGroup(SignalData, signal, startX, endX);

                }
                // If anything above throws, the empty catch leaves this group out of the file, and
                // the export still reports success.
                FileData.Add(SignalData);
            }
            catch (Exception ex)
            {
            }
        }


        private static void AddLiveSignalToGroup(MLStructure Group,
                                                 BasicSignalContainer signal,
                                                 int startX,
                                                 int endX)
        {
            try
            {
                // create structure for the signal
                MLStructure SignalData = new MLStructure(signal.Name, new int[] {1, 1, 1, 1 });
                // add fields.
                MLChar Unit = new MLChar("Unit", signal.Unit);
                // Field layout matches AddLiveSignalToFileData, so a signal reads back the same
                // way whether it was written flat or inside a group.
                MLSingle Values = new MLSingle("Values", signal.Values.ToArray(), signal.Values.Count);
                List<float> TimeStamps = signal.TimeStamps ?? signal.Values;
                MLSingle Time = new MLSingle("Time", TimeStamps.ToArray(), TimeStamps.Count);
                MLSingle MinMax = new MLSingle("MinMax", new float[] { signal.Minimum, signal.Maximum }, 2);



                SignalData["Values", 0] = Values;
                SignalData["Time", 0] = Time;
                SignalData["Unit", 0] = Unit;
                SignalData["MinMax", 0] = MinMax;

                // The signal's name becomes the field name in the group; a second signal with the
                // same name in one group overwrites the first.
                Group[signal.Name,0] = SignalData;
            }
            catch (Exception ex)
            {
            }
        }



        // Importing LiveData Files
        public static bool Import_LIVE_Data_File(LayerInfo LAYER, string Path)
        {
            // All reading happens before the layer is touched, so a file that fails to parse
            // leaves the current layer contents in place.
            bool sucess = false;

            try
            {
                // Divider between structure names.
                string Divider = "#";


                // The reader parses the whole file at construction; its Data holds the top-level
                // arrays in file order.
                MatFileReader myreader = new MatFileReader(Path);
                List<BasicSignalContainer> LiveSignals = new List<BasicSignalContainer>();

                List<string> SignalNames = new List<string>();
                List<string> IDs = new List<string>();

                // Go through all groups.
                foreach (var group in myreader.Data)
                {
                    // An exact type check: only top-level structures count as groups, so the
                    // file-type marker and any plain arrays are skipped.
                    Type DataType = group.GetType();
                    // Stucture with fiels that contain signals
                    if (DataType == typeof(MLStructure))
                    {
                        // Expects the layout written by Export_LIVE_Data_WithGroups, where each
                        // field of the group is itself a signal structure.
                        List<BasicSignalContainer> LiveSignalsInGroup = Read_Group_From_MatStructure(group as MLStructure);
                        foreach (BasicSignalContainer signal in LiveSignalsInGroup)
                        {
                            // The name of the top-level structure becomes the signal's source
                            // group, whether or not the signal carried its own Group field.
                            signal.SetSourceGroup(group.Name);

                            LiveSignals.Add(signal);
                            SignalNames.Add(signal.Name);
                            // Builds the "Group#Name" form, the same separator that
                            // LoadSignalFromData splits IDs on.
                            IDs.Add(signal.Group + Divider + signal.Name);
                        }
                    }
                }

                // The layer is cleared only after the file has been read completely, then refilled
                // from the collected lists.
                LAYER.ClearLayer();
                LAYER.StructureType = Model.StructureTypes.ASCII_MultiRate;
                LAYER.FilePaths.Add(Path);
                // FileName is the text after the last backslash, e.g. "C:\data\run.mat" gives
                // "run.mat"; a path using forward slashes stays whole.
                LAYER.FileName = Path.Split('\\')[Path.Split('\\').Length - 1];
                LAYER.Title = LAYER.FileName;
                LAYER.SignalNames = SignalNames;

                foreach (var signal in LiveSignals)
                {
                    // Signals are added in file order, group by group, matching the order of
                    // SignalNames set above.
                    LAYER.AddSignalValueContainer(signal);

                }
                sucess = true;


            }
            catch (Exception ex)
            {
                // Returns false on any failure, with the message written only to the console.
                Console.WriteLine("Error in Export_LIVE_Data in IO_Manager\n" + ex.Message);
                sucess = false;
            }
            return sucess;
        }


        private static List<BasicSignalContainer> Read_Group_From_MatStructure(MLStructure structure)
        {
            List<BasicSignalContainer> Signals = new List<BasicSignalContainer>();

            byte[] SIGNAL_STRUCTURENAMES = structure.GetKeySetToByteArray();
            try
            {
                // Every field of the group is read as a signal structure; a field that is not a
                // structure comes through as null, the read throws, and the catch returns the
                // signals collected before it.
                foreach (MLArray SIGNAL_STRUCTURE in structure.AllFields)
                {
                    Signals.Add(Read_BasicSignal_From_MatStruct(SIGNAL_STRUCTURE as MLStructure));
                }
            }
            catch (Exception ex)
            {
            }
            return Signals;
        }
        private static BasicSignalContainer Read_BasicSignal_From_MatStruct(MLStructure structure)
        {
            BasicSignalContainer NewBasicSignal = new BasicSignalContainer();

            // The structure's own name, which is the field name it was stored under, becomes the
            // signal name.
            NewBasicSignal.Name = structure.Name;

            foreach (MLArray fields in structure.AllFields)
            {
                // Fields are matched by exact name and any unknown field is ignored, so extra data
                // in the file does no harm.
                switch (fields.Name)
                {
                    case "Values":
                        NewBasicSignal.Values = GetValuesFromMLArray(fields);
                        break;

                    case "Time":
                        // Time can be any numeric class; GetValuesFromMLArray turns it into floats
                        // just like Values.
                        NewBasicSignal.TimeStamps =GetValuesFromMLArray(fields);
                        break;
                    case "Unit":
                        MLChar sss = fields as MLChar;
                        // Reads row 0 of the char array as the unit text.
                        NewBasicSignal.Unit = sss.GetString(0);
                        break;
                    case "MinMax":
                        List<float> MinMax = GetValuesFromMLArray(fields);
                        // Needs at least two values, minimum then maximum; a shorter array throws
                        // and the whole group read stops in the caller's catch.
                        NewBasicSignal.Minimum = MinMax[0];
                        NewBasicSignal.Maximum = MinMax[1];
                        break;
                    case "Group":
                        // A Group field that is not a char array is caught here, so the signal
                        // keeps whatever Group it had before and is still returned.
                        try
                        {
                            MLChar GroupMatLab = fields as MLChar;

                            NewBasicSignal.Group = GroupMatLab.GetString(0);
                        }
                        catch (Exception ex)
                        {
                        }
                        break;
                    default:
                        break;

                }
            }


            return NewBasicSignal;
        }



        private static List<float> GetValuesFromMLArray(MLArray field)
        {
            float[] Values = null;
            // Compares exact runtime types, so each csmatio numeric class needs its own branch
            // below.
            Type DataType = field.GetType();
            // Signal with values type double
            if (DataType == typeof(MLDouble))
            {
                MLDouble VALUES = field as MLDouble;
                // Each branch flattens the 2-D array through Helpers.Array2DTo1D and then casts
                // every element to float.
                Values = Array.ConvertAll(Helpers.Array2DTo1D(VALUES.GetArray()), x => (float)x);
            }
            // Signal with values type single
            else if (DataType == typeof(MLSingle))
            {
                MLSingle VALUES = field as MLSingle;
                Values = Helpers.Array2DTo1D(VALUES.GetArray());
            }
            // Signal with values type int_8
            else if (DataType == typeof(MLInt8))
            {
                MLInt8 VALUES = field as MLInt8;
                Values = Array.ConvertAll(Helpers.Array2DTo1D(VALUES.GetArray()), x => (float)x);
            }
            // Signal with values type int_16
            else if (DataType == typeof(MLInt16))
            {
                MLInt16 VALUES = field as MLInt16;
                Values = Array.ConvertAll(Helpers.Array2DTo1D(VALUES.GetArray()), x => (float)x);
            }
            // Signal with values type int_32
            else if (DataType == typeof(MLInt32))
            {
                MLInt32 VALUES = field as MLInt32;
                Values = Array.ConvertAll(Helpers.Array2DTo1D(VALUES.GetArray()), x => (float)x);
            }
            // Signal with values type int_64
            else if (DataType == typeof(MLInt64))
            {
                MLInt64 VALUES = field as MLInt64;
                // Float holds integers exactly only up to 16,777,216 (2^24), so larger 32- and
                // 64-bit values, and doubles with more digits, are rounded.
                Values = Array.ConvertAll(Helpers.Array2DTo1D(VALUES.GetArray()), x => (float)x);
            }
            // Signal with values type uint_8
            else if (DataType == typeof(MLUInt8))
            {
                MLUInt8 VALUES = field as MLUInt8;
                Values = Array.ConvertAll(Helpers.Array2DTo1D(VALUES.GetArray()), x => (float)x);
            }
            // Signal with values type uint_16
            else if (DataType == typeof(MLUInt16))
            {
                MLUInt16 VALUES = field as MLUInt16;
                Values = Array.ConvertAll(Helpers.Array2DTo1D(VALUES.GetArray()), x => (float)x);
            }
            // Signal with values type uint_32
            else if (DataType == typeof(MLUInt32))
            {
                MLUInt32 VALUES = field as MLUInt32;
                Values = Array.ConvertAll(Helpers.Array2DTo1D(VALUES.GetArray()), x => (float)x);
            }
            // Signal with values type uint_64
            else if (DataType == typeof(MLUInt64))
            {
                MLUInt64 VALUES = field as MLUInt64;
                Values = Array.ConvertAll(Helpers.Array2DTo1D(VALUES.GetArray()), x => (float)x);
            }

            // For any other array class Values is still null here and ToList throws, which the
            // import handles through its catch blocks.
            return Values.ToList();
        }

        #endregion


        #region SignalStuff
        public static async void LoadData(string Path, LayerInfo LAYER)
        {
        }
        #endregion








        public static void LoadSignalFromData(string ID, LayerInfo LAYER)
        {
            // IDs without the "Group#Name" separator are ignored without any logging.
            if (!ID.Contains('#'))
                return;
            try
            {

                // Only non-virtual definitions can be loaded from the file; virtual channels with
                // the same ID are skipped.
                SignalDefinition found = LAYER.SignalDefinitions.Where(x => x.ID == ID && !x.IsVirtualChannel).FirstOrDefault();
                if (found != null)
                {
                    // A definition that is already a BasicSignalContainer counts as loaded, so
                    // repeat calls return without reading the file again.
                    if (found is BasicSignalContainer)
                        return;
                }
                else
                {
                    // create new basic signal container(SignalDefinition)
                    found = new BasicSignalContainer();
                    // An ID must split into exactly two parts, e.g. "Engine#RPM" gives group
                    // "Engine" and name "RPM"; "A#B#C" yields three parts and returns.
                    string[] parts = ID.Split('#');
                    if (parts.Count() == 2)
                    {
                        found.SourceGroup = parts[0];
                        found.Name = parts[1];
                        found.IsVirtualChannel = false;
                    }
                    else
                        return;
                }


                AldavelMatIO MATIO = new AldavelMatIO();
                // The loaders below fill this copy, not the definition that was found, except for
                // TDMS, which reads into found itself.
                BasicSignalContainer SignalContainer = new BasicSignalContainer(found);

                if (LAYER.StructureType == Model.StructureTypes.TDMS)
                {
                    TDMS_Manager TDMS = new TDMS_Manager();
                    TDMS.ReadChannel(found, LAYER);
                }

                else if (LAYER.FileVersion >= 7.3)
                {
                    // USES HDF5
                    switch (LAYER.StructureType)
                    {
                        case Model.StructureTypes.DSpace:
                            AldavelMatIO.HDF5_DSpace_LoadSignal(SignalContainer, LAYER);
                            break;
                        case Model.StructureTypes.DataLog:
                            AldavelMatIO.HDF5_Datalog_LoadSignal(SignalContainer, LAYER);
                            // The loaded copy takes the definition's place in the list; a
                            // definition created above from the ID is not in the list, so IndexOf
                            // gives -1 and nothing is replaced.
                            int index = LAYER.SignalDefinitions.IndexOf(found);
                            if (index >= 0)
                                LAYER.SignalDefinitions[index] = SignalContainer;
                            break;
                        case Model.StructureTypes.Concat:
                            AldavelMatIO.LoadSignal_Concat(SignalContainer, LAYER);
                            int index1 = LAYER.SignalDefinitions.IndexOf(found);
                            if (index1 >= 0)
                                LAYER.SignalDefinitions[index1] = SignalContainer;
                            break;
                        default:
                            AldavelMatIO.HDF5_Default_LoadSignal(SignalContainer, LAYER);
                            int index2 = LAYER.SignalDefinitions.IndexOf(found);
                            if (index2 >= 0)
                                LAYER.SignalDefinitions[index2] = SignalContainer;
                            break;
                    }
                }
                else
                {
                    // USES CSMATLIO
                    switch (LAYER.StructureType)
                    {
                        // ASCII layouts load every signal when the file is opened, so there is
                        // nothing to load here.
                        case Model.StructureTypes.ASCII:
                            // see csv file.
                            break;
                        case Model.StructureTypes.ASCII_MultiRate:
                            // see csv file.
                            break;
                        case Model.StructureTypes.DSpace:
                            AldavelMatIO.CSMatIO_DSpace_LoadSignalFromData(SignalContainer, LAYER);
                            break;
                        case Model.StructureTypes.Atlas:
                            AldavelMatIO.CSMatIO_ATLAS_LoadSignalFromData(SignalContainer, LAYER);
                            break;
                        case Model.StructureTypes.DataLog:
                            AldavelMatIO.CSMatIO_Datalog_LoadSignalFromData(SignalContainer, LAYER);
                            break;
                        case Model.StructureTypes.Concat:
                            AldavelMatIO.LoadSignal_Concat(SignalContainer, LAYER);
                            break;
                        default:
                            AldavelMatIO.CSMatIO_Default_LoadSignalFromData(SignalContainer, LAYER);
                            break;
                    }
                    // Applies the same in-place swap as the HDF5 branch to every csmatio structure
                    // type.
                    if (found != null)
                    {
                        int index = LAYER.SignalDefinitions.IndexOf(found);
                        if (index >= 0)
                            LAYER.SignalDefinitions[index] = SignalContainer;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Failures are written to the console and to the error log, and the layer keeps
                // the definition it had before.
                Controller.LogError("Error in IOManager LoadSignalsFromData-DSpace:\n " + ex.Message);
            }
        }
        public static async Task Load_DSpace_CSV(string path, LayerInfo LAYER)
        {
            try
            {
                // Progress goes out as (label, percent) tuples; this first report shows the path
                // at 0%.
                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Loading File:\n" + path, 0));

                // this container holds all time vectors (there could made be more than 1)
                List<float[]> NewTimeVectors = new List<float[]>();
                List<string> Names = new List<string>();

                // Cells stay as strings until a block ends, then each column is parsed into floats
                // at once.
                List<string[]> SignalValues = new List<string[]>();

                int valueSize = 0;
                string line = "";
                int BlockNr = 0;

                int valueCounter = 0;

                if (File.Exists(path))
                {
                    // this inner function creates a task used to read the data.
                    bool headerSkipped = false;
                    // The busy flag is set and the layer cleared on the calling thread before the
                    // parse task starts.
                    LAYER.BusyLoadingFile = true;
                    LAYER.ClearLayer();
                    // The parse runs on a pool thread; the method returns at this await and
                    // continues once the task finishes.
                    int TaskDone = await Task.Run(() =>
                      {
                          // The layer stays locked for the whole parse, so other code that locks
                          // on the same layer waits until loading is done.
                          lock (LAYER)
                          {
                              StreamReader ALLLINES = new StreamReader(path);
                              int PreviousProgress = 0;
                              while ((line = ALLLINES.ReadLine()) != null)
                              {
                                  if (ALLLINES.BaseStream.Length > 0)
                                  {
                                      // Percent of bytes consumed, e.g. position 512 of 2048 gives
                                      // 25; the reader buffers ahead, so this advances in steps of
                                      // the buffer size.
                                      int progress = (int)((ALLLINES.BaseStream.Position * 100) / ALLLINES.BaseStream.Length);

                                      // Reports only when the whole-number percentage rises, which
                                      // keeps UI updates to about one hundred per file.
                                      if (PreviousProgress < progress)
                                      {
                                          MainWindow.ProgressHandler.Report(new Tuple<string, int>("Parsing File:\n", progress));
                                          PreviousProgress = progress;
                                      }
                                  }


                                  string[] LineElements = line.Split(',');
                                  // Despite its name, this flag is true when the line has at least
                                  // one non-empty cell.
                                  bool EmptyLine = false;
                                  // Check if the line contains values.
                                  for (int i = 0; i < LineElements.Count(); i++)
                                  {
                                      if (LineElements[i].Length > 0)
                                      {
                                          EmptyLine = true;
                                          break;
                                      }
                                  }

                                  // Line is empty and first header was skipped, means a new block was read.
                                  if (EmptyLine == false)
                                  {
                                      // new timerow
                                      if (headerSkipped)
                                      {
                                          // save previous values.
                                          for (int i = 0; i < Names.Count; i++)
                                          {
                                              // Each closed block adds one container per name, all
                                              // sharing that block's time vector.
                                              BasicSignalContainer NEW = new BasicSignalContainer();
                                              NEW.Name = Names[i];
                                              NEW.TimeStamps = NewTimeVectors[BlockNr].ToList<float>();

                                              // float.Parse reads the invariant culture and throws on
                                              // a null cell, so a block with fewer value rows than
                                              // trace_size ends the whole load through the outer
                                              // catch.
                                              NEW.Values = Array.ConvertAll(SignalValues[i], x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToList<float>();

                                              LAYER.AddBasicSignalContainer(NEW);
                                          }

                                          // Clearing names and values before the next block keeps
                                          // columns from different blocks apart, while the time
                                          // vectors are kept and indexed by BlockNr.
                                          Names.Clear();
                                          SignalValues.Clear();
                                          BlockNr++;
                                      }
                                      else if (headerSkipped == false)
                                          headerSkipped = true;
                                  }

                                  // Line contains something and the first empty header was skipped.
                                  if (headerSkipped && EmptyLine)
                                  {
                                      // Line contains the number of values in a block.
                                      if (LineElements[0].Length > 0 && LineElements[0] == "trace_size")
                                      {
                                          // A "trace_size,3" line starts a block of three value
                                          // rows and resets the row counter.
                                          valueSize = System.Convert.ToInt32(LineElements[1]);
                                          // every value row occupies at least one byte of the file
                                          if (valueSize < 0 || valueSize > ALLLINES.BaseStream.Length)
                                              throw new InvalidDataException("Invalid trace_size in " + path);
                                          // A new time vector is appended per block, so its
                                          // position in the list matches the current BlockNr.
                                          NewTimeVectors.Add(new float[valueSize]);
                                          valueCounter = 0;
                                      }
                                      // Line contains the signal names.
                                      if (LineElements[0].Length > 0 && LineElements[0] == "trace_names")
                                      {
                                          // Names begin in the third column, e.g.
                                          // "trace_names,,Speed,Torque" yields Speed and Torque;
                                          // empty cells are skipped.
                                          for (int i = 2; i < LineElements.Length; i++)
                                          {
                                              if (LineElements[i].Length > 0)
                                              {
                                                  // every value cell is preceded by a separator in the file
                                                  if ((long)(SignalValues.Count + 1) * valueSize > ALLLINES.BaseStream.Length)
                                                      throw new InvalidDataException("Block size exceeds file size in " + path);
                                                  Names.Add(LineElements[i]);
                                                  SignalValues.Add(new string[valueSize]);
                                              }
                                          }
                                      }
                                      // Line is empty or contains values.
                                      else if (LineElements[0].Length == 0 || LineElements[0] == "trace_values")
                                      {
                                          // Check if there is a line with time and signal values.
                                          if (valueCounter < valueSize)
                                          {
                                              // Example: ",0.1,5,7" stores time 0.1 and the
                                              // strings "5" and "7" for the first and second names
                                              // at the current row.
                                              NewTimeVectors[BlockNr][valueCounter] = System.Convert.ToSingle(LineElements[1], System.Globalization.CultureInfo.InvariantCulture);
                                          }

                                          for (int i = 2; i < LineElements.Length; i++)
                                          {
                                              // Extra columns without a matching name are dropped;
                                              // a row past the trace_size count throws on the
                                              // array index and ends the load through the outer
                                              // catch.
                                              if (i - 2 < SignalValues.Count())
                                                  SignalValues[i - 2][valueCounter] = LineElements[i];
                                          }
                                          valueCounter++;
                                      }
                                  }

                              }
                              ALLLINES.Close();


                              // Flushes the last block, which has no trailing separator line; if
                              // the file did end with one, Names is already empty and nothing is
                              // added.
                              for (int i = 0; i < Names.Count; i++)
                              {
                                  BasicSignalContainer NEW = new BasicSignalContainer();
                                  NEW.Name = Names[i];
                                  NEW.TimeStamps = NewTimeVectors[BlockNr].ToList<float>();

                                  NEW.Values = Array.ConvertAll(SignalValues[i], x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToList<float>();

                                  LAYER.AddBasicSignalContainer(NEW);
                              }

                              LAYER.FilePaths.Add(path);
                              LAYER.FileName = path.Split('\\')[path.Split('\\').Length - 1];
                              // The layer is marked as DSpace only after all blocks have been
                              // added.
                              LAYER.StructureType = Model.StructureTypes.DSpace;

                              // The longest time vector across all blocks, e.g. blocks of 100 and
                              // 250 rows give 250, is recorded as the layer's maximum time index.
                              int MAXvalue = 0;
                              foreach (var time in NewTimeVectors)
                                  MAXvalue = Math.Max(MAXvalue, time.Length);

                              LAYER.MaxTimeIndexes.Add(MAXvalue);
                          }
                          return 0;
                      });
                    // end inner function

                    LAYER.BusyLoadingFile = false;
                    LAYER.DeActivate(true);
                }
            }
            catch (Exception ex)
            {
                Controller.LogError("Error in IOManager Load_DSpace_CSV:\n " + ex.Message);
                // On failure the layer is cleared so that no partly parsed blocks stay in it, and
                // the busy flag is reset.
                LAYER.ClearLayer();
                LAYER.BusyLoadingFile = false;
            }
        }


        public static void SaveSessionFile(LayerInfo LAYER)
        {
            // The version and unmodified flag are set before writing, so the saved session already
            // records them.
            LAYER.sessionInfo.Version = Model.CurrentVersion();
            LAYER.sessionInfo.IsModified = false;
            // Requires at least one file path; the session is stored beside the first loaded file.
            DirectoryInfo Info = new DirectoryInfo(LAYER.FilePaths[0]);

            // Replaces the extension, e.g. "C:\data\run.mat" becomes "C:\data\run.apxs"; a path
            // with no extension just gets ".apxs" added.
            string Path = Info.FullName.Substring(0, Info.FullName.Length - Info.Extension.Length);
            Path += ".apxs";

            // Save Session File
            // Save Current sessionInfo to file
            Model.WriteToBinaryFile(Path, LAYER.sessionInfo, false);
        }
    }
}
