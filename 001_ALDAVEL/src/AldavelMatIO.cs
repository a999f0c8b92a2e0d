using ALDAVEL.Custom_Windows;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using ALDAVEL.Objects;
using csmatio.common;
using csmatio.io;
using csmatio.types;
using HDF.PInvoke;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace ALDAVEL
{
    /// <summary>
    /// Static members do the loading. Instances are created only to reach the instance HDF5 readers
    /// such as HDF5_DSpace_getNames and HDF5_getDataSetContent, and the class has no instance
    /// fields, so every instance is interchangeable.
    /// </summary>
    public class AldavelMatIO
    {
        /// <summary>
        /// Candidate names of the shared time vector, searched in this order by the HDF5 default
        /// paths, where the first one present wins: a file holding both "Time" and "t" uses "Time".
        /// The csmatio methods build local lists with the same names in the same order, so a change
        /// here must be repeated there.
        /// </summary>
        static List<string> TimeNames = new List<string>() { "Time", "T", "time", "t" , "TimeOfDay", "TimeIntoExport" };



        /// <summary>
        /// Numbers of the data-element type tags of the level 5 MAT format that csmatio reads. The
        /// gaps at 8, 10 and 11 have no member, and the explicit values must match the tags in the
        /// file.
        /// </summary>
        public enum MatLabTypes : int
        {
            MInt8 = 1,      // 8 bit, signed
            MUInt8 = 2,     // 8 bit, unsigned
            MInt16 = 3,     // 16-bit, signed
            MUInt16 = 4,    // 16-bit, unsigned
            MInt32 = 5,     // 32-bit, signed
            MUInt32 = 6,    // 32-bit, unsigned
            MSingle = 7,    // IEEE 754 single format
            MDouble = 9,    // IEEE 754 double format
            MInt64 = 12,    // 64-bit, signed
            MUInt64 = 13,   // 64-bit, unsigned
            MMatrix = 14,   // array
            MCompressed = 15, // Compressed Data
            MUTF8 = 16,	   // Unicode UTF-8 Encoded Character Data
            MUTF16 = 17,	   // Unicode UTF-16 Encoded Character Data
            MUTF32 = 18 // Unicode UTF-32 Encoded Character Data
        }


        /// <summary>
        /// Array class codes of the level 5 MAT format. The numbering differs from MatLabTypes:
        /// double is 6 here but 9 there. The two enums therefore cannot be cast into each other.
        /// </summary>
        public enum MatlabArrayClasses : int
        {
            MCellArray = 1, // Cell array
            MStructure = 2, // Structure
            MObject = 3,    // Object
            MChar = 4,      // Character array
            MSparse = 5,    // Sparse array
            MDouble = 6,    // Double precision array
            MSingle = 7,    // Single precision (floating point) array
            MInt8 = 8,      // 8-bit, signed integer
            MUInt8 = 9,     // 8-bit, unsigned integer
            MInt16 = 10,    // 16-bit, signed integer
            MUInt16 = 11,   // 16-bit, unsigned integer
            MInt32 = 12,    // 32-bit, signed integer
            MUInt32 = 13,   // 32-bit, unsigned integer
            MInt64 = 14,    // 64-bit, signed integer
            MUInt64 = 15,   // 64-bit, unsigned integer
        }



        /// <summary>
        /// Returns 9.0 for a path containing ".h5". It returns -1 for a path longer than four
        /// characters that names neither ".mat" nor ".tks" (checked in lower case). Otherwise it
        /// returns the number after the first space of the 128-byte text header: a header starting
        /// "MATLAB 5.0 MAT-file" gives 5.0. Callers treat 7.3 and above as HDF5.
        /// </summary>
        public static float GetMatFileVersion(String path)
        {
            // The ".h5" test is case-sensitive and comes first. A path with ".h5" anywhere
            // therefore gets 9.0 without the file being opened, and since 9.0 is at least 7.3 it
            // takes the HDF5 route.
            if (path.Contains(".h5"))
                return 9.0f;


            // A path of four characters or fewer passes this filter and is opened anyway.
            if (path.Length > 4 && !path.ToLower().Contains(".mat") && !path.ToLower().Contains(".tks"))
                return -1.0f;
            



            float version = -1.0f;
            try
            {
                using (FileStream fmat = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader reader = new BinaryReader(fmat))
                    {
                        // A MAT file starts with a 128-byte header whose text names the format and
                        // its version. Only those bytes are read here; fewer are returned if the
                        // file is shorter.
                        Byte[] byteArray = reader.ReadBytes(128);
                        var text = Encoding.UTF8.GetString(byteArray);
                        // Splits on single spaces and parses token 1 with the invariant culture,
                        // so "7.3" parses in any locale. A header with no space, or with no number
                        // in that position, throws and ends in the catch below.
                        version = float.Parse(Encoding.UTF8.GetString(byteArray).Split(' ')[1], CultureInfo.InvariantCulture);
                        reader.Close();
                        fmat.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure the user sees a modal message box owned by the main window, and
                // the error is logged. The method then returns -1, which is below 7.3 and so leads
                // callers to the csmatio route.
                var errorMessageWindow = new CustomMessageBox("Error reading Matfile version", MessageBoxImage.Error) { Owner = Application.Current.MainWindow };
                errorMessageWindow.ShowDialog();
                Controller.LogError("Error Appeared in GetMatFileVersion :\n" + e.Message);
            }
            return version;           
        }

        /// <summary>
        /// Reports whether the keys look like an Atlas export. It tests the indices 0 to 19 and
        /// returns true once at least one index i has a key containing "_t" followed by i, such as
        /// "speed_t0". The substring test also matches longer numbers: "_t1" is found in
        /// "speed_t12".
        /// </summary>
        public static bool Atlas_Structure_Check(List<string> DataKeys)
        {
            bool value = false;
            int number = 0;
            // The bound also uses DataKeys.Count, so a file with three keys tests only the indices
            // 0, 1 and 2.
            for (int i = 0; i < DataKeys.Count && i < 20; i++)
            {
                if (DataKeys.Where(x => x == ("t" + i.ToString())) != null && DataKeys.Where(x => x.Contains("_t" + i.ToString())).FirstOrDefault() != null)
                {
                    number++;
                }
            }

            if (number >= 1)
                value = true;
            return value;
        }
        /// <summary>
        /// Loads one file as the layer's only file. The layer is cleared, a MatFile entry is added
        /// as DataFiles[0], and the loader that matches the version fills the definitions; then the
        /// file name, path list and version are set. Exceptions are logged and not rethrown, so a
        /// failed load returns normally, keeping whatever state was reached.
        /// </summary>
        public static async Task LoadMatFile(string Path , LayerInfo LAYER)
        {
	      try { 
                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Loading File:\n" + Path, 0));

                MatFile dataFile = new MatFile();
                bool v7_3 = false;
                // -1 from a failed header read is below 7.3 and therefore falls to the csmatio
                // route.
                float MatfileVersion =  GetMatFileVersion(Path);
                if (MatfileVersion >= 7.3) // load for v 7.3 files.
                    v7_3 = true;

                // Clearing first makes the new MatFile DataFiles[0]. The HDF5 call below and the
                // single-file LoadSignal methods read that entry.
                LAYER.ClearLayer();


                dataFile.Path = Path;
                // The entry keeps its own version because the csmatio loader looks the MatFile up
                // by path and checks this value.
                dataFile.MatFileVersion = GetMatFileVersion(Path);
                dataFile.FileType = FILETYPES.MAT;

                // This must happen before the loader runs. CSMatIO_LoadMatFile finds its MatFile
                // by searching DataFiles for this path and returns silently if the entry is
                // absent.
                LAYER.DataFiles.Add(dataFile);


                if (v7_3)
                {
                    LAYER.FileVersion = MatfileVersion;
                    // HDF5_LoadMatFile fills the definitions and LAYER.HDF5_IndexTable. The later
                    // HDF5_Default_LoadSignal and HDF5_Datalog_LoadSignal calls require
                    // FileVersion above 7.2, which is set just before this call and again at the
                    // end.
                    await HDF5_LoadMatFile(LAYER.DataFiles[0] as MatFile, LAYER);
                }
                else
                {
                    // The csmatio loader keeps its parsed MatFileReader on the MatFile, so signals
                    // can later be read without parsing the file again.
                    await CSMatIO_LoadMatFile(Path , LAYER);
                }

                // Takes the text after the last backslash: "C:\data\run1.mat" gives "run1.mat". A
                // path written with forward slashes only keeps its full text.
                LAYER.FileName = Path.Split('\\')[Path.Split('\\').Length-1];

                LAYER.FilePaths.Clear();
                LAYER.FilePaths.Add(Path);

                

                // Resets MaxTimeIndexes for the single-file case. LoadMatFile_Concat does not
                // touch this list.
                LAYER.MaxTimeIndexes.Clear();

                LAYER.FileVersion = MatfileVersion;
            }
            catch (System.Exception EX)
            {
                Controller.LogError("ERROR in AldavelMatIO LoadMatFile:\n" + EX.Message);
            }
        }
        /// <summary>
        /// Loads several files one after another into one layer, in list order. That order also
        /// becomes the order of DataFiles, FilePaths and MaxTimeValues, and therefore of the time
        /// offsets used when signals are joined. Exceptions are logged, and the files after a
        /// failing one are not loaded.
        /// </summary>
        public static async Task LoadMatFile_Concat(List<string> FilePaths, LayerInfo LAYER)
        {
            try
            {
                LAYER.ClearLayer();
                // StructureType is set once, before any file. The concat definition builders do
                // not change it, and HDF5_Default_LoadSignal_Concat reads nothing unless it equals
                // Concat.
                LAYER.StructureType = Model.StructureTypes.Concat;
                foreach (string Path in FilePaths)
                {
                    MainWindow.ProgressHandler.Report(new Tuple<string, int>("Loading File:\n" + Path, 0));

                    bool v7_3 = false;
                    // Unlike LoadMatFile, this method reads the version once and reuses it for the
                    // MatFile entry.
                    float MatfileVersion = GetMatFileVersion(Path);
                    if (MatfileVersion >= 7.3) // load for v 7.3 files.
                        v7_3 = true;


                    MatFile dataFile = new MatFile();


                    dataFile.Path = Path;
                    dataFile.MatFileVersion = MatfileVersion;
                    dataFile.FileType = FILETYPES.MAT;

                    // Each MatFile is appended, so its position in DataFiles is the fileindex that
                    // LoadSignal_Concat later passes to the *_Concat loaders.
                    LAYER.DataFiles.Add(dataFile);


                    LAYER.FileVersion = MatfileVersion;
                    if (v7_3)
                    {
                       // Each HDF5 concat builder appends one index table to
                       // LAYER.HDF5_IndexTables for this file. HDF5_TableIndex relies on that when
                       // it finds a file's table by counting the earlier HDF5 files.
                       await HDF5_LoadMatFile_Concat(dataFile, LAYER);
                    }
                    else
                    {
                       await CSMatIO_LoadMatFile_Concat(Path, LAYER);
                    }
                    // FileName is overwritten for each file, so after the loop it holds the last
                    // file's name.
                    LAYER.FileName = Path.Split('\\')[Path.Split('\\').Length - 1];

                    // The path is added only after the file is loaded, so while a file is loading,
                    // FilePaths holds only the earlier files.
                    LAYER.FilePaths.Add(Path);



                    LAYER.FileVersion = MatfileVersion;
                }

                // Hides the progress bar once, after the last file. An exception jumps to the
                // catch and skips this call.
                MainWindow.ShowProgressBar(false);
            }
            catch (System.Exception EX)
            {
                Controller.LogError("ERROR in AldavelMatIO LoadMatFile:\n" + EX.Message);
            }
        }


        #region CSMat+HDF5_IO
        /// <summary>
        /// Flattens a numeric csmatio array into a float list, choosing the branch by exact runtime
        /// type. Any other type, such as a char array or a structure, gives an empty list, and null
        /// throws on GetType. Values are narrowed to float, so integers and doubles above 2^24 can
        /// lose digits: 16777217 becomes 16777216.
        /// </summary>
        private static List<float> ConvertMLArrayToList(MLArray Data)
        {
            List<float> tempList = new List<float>();
            Type itemType = Data.GetType();
            if (itemType == typeof(MLDouble))
            {
                MLDouble TempData = Data as MLDouble;
                tempList = Array.ConvertAll(Helpers.Array2DTo1D(TempData.GetArray()), x => (float)x).ToList();
            }
            else if (itemType == typeof(MLSingle))
            {
                MLSingle TempData = Data as MLSingle;
                // Single arrays already hold floats and need no per-element conversion.
                tempList = Helpers.Array2DTo1D(TempData.GetArray()).ToList();
            }
            else if (itemType == typeof(MLInt8))
            {
                MLInt8 TempData = Data as MLInt8;
                tempList = Array.ConvertAll(Helpers.Array2DTo1D(TempData.GetArray()), x => (float)x).ToList();
            }
            else if (itemType == typeof(MLInt16))
            {
                MLInt16 TempData = Data as MLInt16;
                tempList = Array.ConvertAll(Helpers.Array2DTo1D(TempData.GetArray()), x => (float)x).ToList();
            }
            else if (itemType == typeof(MLInt32))
            {
                MLInt32 TempData = Data as MLInt32;
                tempList = Array.ConvertAll(Helpers.Array2DTo1D(TempData.GetArray()), x => (float)x).ToList();
            }
            else if (itemType == typeof(MLInt64))
            {
                MLInt64 TempData = Data as MLInt64;
                tempList = Array.ConvertAll(Helpers.Array2DTo1D(TempData.GetArray()), x => (float)x).ToList();
            }
            else if (itemType == typeof(MLUInt8))
            {
                MLUInt8 TempData = Data as MLUInt8;
                tempList = Array.ConvertAll(Helpers.Array2DTo1D(TempData.GetArray()), x => (float)x).ToList();
            }
            else if (itemType == typeof(MLUInt16))
            {
                MLUInt16 TempData = Data as MLUInt16;
                tempList = Array.ConvertAll(Helpers.Array2DTo1D(TempData.GetArray()), x => (float)x).ToList();
            }
            else if (itemType == typeof(MLUInt32))
            {
                MLUInt32 TempData = Data as MLUInt32;
                tempList = Array.ConvertAll(Helpers.Array2DTo1D(TempData.GetArray()), x => (float)x).ToList();
            }
            else if (itemType == typeof(MLUInt64))
            {
                MLUInt64 TempData = Data as MLUInt64;
                tempList = Array.ConvertAll(Helpers.Array2DTo1D(TempData.GetArray()), x => (float)x).ToList();
            }
            return tempList;
        }




        #region CSMatIO

        /// <summary>
        /// Accepts the ten numeric classes that ConvertMLArrayToList can convert, so any array that
        /// passes yields values there. Char arrays, cells and structures are rejected, and a null
        /// array throws.
        /// </summary>
        private static bool CSMatIO_IsDatatypeOK(MLArray Data)
        {
            if (Data.IsDouble || Data.IsSingle || Data.IsInt16 || Data.IsInt32 || Data.IsInt64 || Data.IsInt8 || Data.IsUInt8 || Data.IsUInt16 || Data.IsUInt32 || Data.IsUInt64)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Parses a pre-7.3 file with csmatio, tags its MatFile with a layout and builds
        /// definitions for that layout. The MatFile for Path must already be in DataFiles, and the
        /// parsed reader is kept on it for the LoadSignal methods. BusyLoadingFile is true from
        /// parsing until the end; the early returns leave before it is set.
        /// </summary>
        private static async Task CSMatIO_LoadMatFile(string Path , LayerInfo LAYER)
        {
           try
            {
                var DataFile = LAYER.DataFiles.Where(x => x.Path == Path).FirstOrDefault();
                if (DataFile == null)
                    return;
                if ((DataFile as MatFile).MatFileVersion >= 7.4)
                    return;

                LAYER.BusyLoadingFile = true;

                MainWindow.ShowProgressBar(true);

                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Loading File:\n" + Path, 0));
                await Task.Delay(300);


                // The MatFileReader constructor parses the whole file, so Content and Data are
                // complete before any layout test or definition runs.
                var reader = new MatFileReader(Path);
                var DataKeys = reader.Content.Keys.ToList();


                bool DSpace = false;
                bool DataLog = false;
                bool AtlasExport = false;


                // The tags are set in this order, and the last match wins. A file with a "rec" key
                // that also passes Atlas_Structure_Check is tagged ATLAS, while the branch below
                // still builds DSpace definitions, because it follows the flags.
                if (DataKeys.Contains("rec"))
                {
                    DSpace = true;
                    (DataFile as MatFile).MAT_File_Type = MatFile.MATFILETYPES.DSPACE;
                }
                if (DataKeys.Contains("DataLog"))
                {
                    DataLog = true;
                    (DataFile as MatFile).MAT_File_Type = MatFile.MATFILETYPES.DATALOG;

                }
                AtlasExport = Atlas_Structure_Check(DataKeys);
                if (AtlasExport)
                    (DataFile as MatFile).MAT_File_Type = MatFile.MATFILETYPES.ATLAS;
                
                if (!DSpace && !DataLog && !AtlasExport)
                {
                    (DataFile as MatFile).MAT_File_Type = MatFile.MATFILETYPES.DEFAULT;
                }

                LAYER.FileVersion = GetMatFileVersion(Path);
                // Branch priority is DSpace, then DataLog, then Atlas, then default. The Atlas
                // branch also needs a "t0" key, so an Atlas-tagged file without "t0" gets default
                // definitions while its MAT_File_Type stays ATLAS.
                if (DSpace)
                {

                    // The reader is stored only after the definitions are built. If a builder
                    // throws, CSMatIO_Reader stays unset, and the LoadSignal methods that test it
                    // for null return without data.
                    await CSMatIO_DSpace_CreateDefinitions(reader, LAYER);
                    (DataFile as MatFile).CSMatIO_Reader = reader; 
                    LAYER.StructureType = Model.StructureTypes.DSpace;
                }
                else if(DataLog)
                {
                    await CSMatIO_Datalog_CreateDefinitions(reader, LAYER);
                    (DataFile as MatFile).CSMatIO_Reader = reader;
                    LAYER.StructureType = Model.StructureTypes.DataLog;
                    
                }
                else if(AtlasExport &&DataKeys.Contains("t0"))
                {
                    await CSMatIO_ATLAS_CreateDefinitions(reader, LAYER);
                    (DataFile as MatFile).CSMatIO_Reader = reader;
                    LAYER.StructureType = Model.StructureTypes.Atlas; 
                }
                else
                {
                    await CSMatIO_Default_CreateDefinitions(reader, LAYER);
                    (DataFile as MatFile).CSMatIO_Reader = reader;
                    LAYER.StructureType = Model.StructureTypes.Default; 

                }
            }
            catch (System.Exception EX)
            {
                // Any failure shows a modal error box and is logged. Execution then falls through
                // to clear BusyLoadingFile.
                var errorMessageWindow = new CustomMessageBox("Error Loading Matfile", MessageBoxImage.Error) { Owner = Application.Current.MainWindow }; 
                errorMessageWindow.ShowDialog();
                Controller.LogError("Error Appeared in CSMatIO_LoadMatFile :\n" + EX.Message);
            }
            LAYER.BusyLoadingFile = false;
        }
        /// <summary>
        /// Concat form of CSMatIO_LoadMatFile. Detection is the same, but it calls the _Concat
        /// builders, which also add to LAYER.MaxTimeValues, and it leaves LAYER.StructureType at
        /// Concat.
        /// </summary>
        private static async Task CSMatIO_LoadMatFile_Concat(string Path, LayerInfo LAYER)
        {
            try
            {
                var DataFile = LAYER.DataFiles.Where(x => x.Path == Path).FirstOrDefault();
                if (DataFile == null)
                    return;
                // Here 7.3 files are refused as well, matching the threshold LoadMatFile_Concat
                // uses to choose HDF5.
                if ((DataFile as MatFile).MatFileVersion >= 7.3)
                    return;

                LAYER.BusyLoadingFile = true;

                MainWindow.ShowProgressBar(true);

                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Loading File:\n" + Path, 0));
                await Task.Delay(300);


                var reader = new MatFileReader(Path);
                var DataKeys = reader.Content.Keys.ToList();


                bool DSpace = false;
                bool DataLog = false;
                bool AtlasExport = false;


                if (DataKeys.Contains("rec"))
                {
                    DSpace = true;
                    (DataFile as MatFile).MAT_File_Type = MatFile.MATFILETYPES.DSPACE;
                }
                if (DataKeys.Contains("DataLog"))
                {
                    DataLog = true;
                    (DataFile as MatFile).MAT_File_Type = MatFile.MATFILETYPES.DATALOG;

                }
                AtlasExport = Atlas_Structure_Check(DataKeys);
                if (AtlasExport)
                    (DataFile as MatFile).MAT_File_Type = MatFile.MATFILETYPES.ATLAS;

                if (!DSpace && !DataLog && !AtlasExport)
                {
                    (DataFile as MatFile).MAT_File_Type = MatFile.MATFILETYPES.DEFAULT;
                }

                LAYER.FileVersion = GetMatFileVersion(Path);
                if (DSpace)
                {

                    await CSMatIO_DSpace_CreateDefinitions_Concat(reader, LAYER);
                    (DataFile as MatFile).CSMatIO_Reader = reader;
                }
                else if (DataLog)
                {
                    await CSMatIO_Datalog_CreateDefinitions_Concat(reader, LAYER);
                    (DataFile as MatFile).CSMatIO_Reader = reader;

                }
                else if (AtlasExport && DataKeys.Contains("t0"))
                {
                    // A file tagged ATLAS is later routed by LoadSignal_Concat to
                    // CSMatIO_ATLAS_LoadSignalFromData_Concat. That happens even when it had no
                    // "t0" key and went through the default builder.
                    await CSMatIO_ATLAS_CreateDefinitions_Concat(reader, LAYER);
                    (DataFile as MatFile).CSMatIO_Reader = reader;
                }
                else
                {
                    await CSMatIO_Default_CreateDefinitions_Concat(reader, LAYER);
                    (DataFile as MatFile).CSMatIO_Reader = reader;


                }
            }
            catch (System.Exception EX)
            {
                var errorMessageWindow = new CustomMessageBox("Error Loading Matfile", MessageBoxImage.Error) { Owner = Application.Current.MainWindow }; 
                errorMessageWindow.ShowDialog();
                Controller.LogError("Error Appeared in CSMatIO_LoadMatFile :\n" + EX.Message);
            }
            LAYER.BusyLoadingFile = false;
        }
        /// <summary>
        /// Builds Atlas definitions on a worker thread. Each key containing "_t" is split at its
        /// last underscore into a signal name and a time-vector name, so "speed_t3" gives "speed"
        /// and "t3". A definition is added when the array is numeric and a key named "t3" exists.
        /// Failures are logged and turned into a -1 result that only this method sees.
        /// </summary>
        private static async Task CSMatIO_ATLAS_CreateDefinitions(MatFileReader reader, LayerInfo LAYER)
        {
            int TaskFinished = await Task.Run(() =>
            {
                // Locks the layer first, then the reader. Every csmatio builder here takes the two
                // locks in this same order.
                lock (LAYER)
                {
                    lock (reader)
                    {
                        try
                        {
                            var Signalnames = reader.Content.Keys.Where(x => x.Contains("_t")).ToList();

                            for (int i = 0; i < Signalnames.Count(); i++)
                            {
                                // Percent done by integer division: i = 250 of 1000 names gives
                                // 25.
                                int c = i * 100 / Signalnames.Count();
                                {
                                    // Small files report every item. From 500 names up, only every
                                    // (count / 100)-th item reports, for example every 10th for
                                    // 1000 names. The modulo runs only when the count is at least
                                    // 500, so its divisor is at least 5.
                                    if (Signalnames.Count() < 500 || i % (Signalnames.Count / 100) == 0)
                                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + "/" + Signalnames.Count(), c));
                                }
                                int lastIndex = Signalnames[i].LastIndexOf('_');
                                // A key whose last underscore is at position 0, such as "_t1", has
                                // no signal name and is skipped.
                                if (lastIndex < 1)
                                    continue;
                                string name = Signalnames[i].Substring(0, lastIndex);
                                string timeName = Signalnames[i].Substring(lastIndex+1);

                                // Looks the array up in reader.Data by name, which is a linear
                                // search for each key.
                                MLArray  Data = reader.Data.Where(x => x.Name == Signalnames[i]).FirstOrDefault();
                                if (CSMatIO_IsDatatypeOK(Data))
                                {
                                    // The time vector must exist as its own top-level key. A
                                    // signal whose time key is missing gets no definition.
                                    if (reader.Content.Keys.Contains(timeName))
                                    {
                                        SignalDefinition SD = new SignalDefinition() { Name = name };
                                        LAYER.AddSignalDefinition(SD);
                                    }
                                }
                            }
                            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + Signalnames.Count() + "/" + Signalnames.Count(), 100));
                        }
                        catch (Exception EX)
                        {
                            Controller.LogError("ERROR in CSMatIO_ATLAS_CreateDefinitions:\n" + EX.Message);
                            return -1;
                        }
                    }
                }
                return 0;

            });
        }
        /// <summary>
        /// Concat form of the Atlas builder. It also takes the largest timestamp of every time
        /// vector it meets and appends that maximum to LAYER.MaxTimeValues as this file's entry.
        /// </summary>
        private static async Task CSMatIO_ATLAS_CreateDefinitions_Concat(MatFileReader reader, LayerInfo LAYER)
        {
            int TaskFinished = await Task.Run(() =>
            {
                lock (LAYER)
                {
                    lock (reader)
                    {
                        try
                        {
                            var Signalnames = reader.Content.Keys.Where(x => x.Contains("_t")).ToList();
                            // maxTime starts at 0, so a file whose timestamps are all negative
                            // records 0.
                            float maxTime = 0;
                            for (int i = 0; i < Signalnames.Count(); i++)
                            {
                                int c = i * 100 / Signalnames.Count();
                                {
                                    if (Signalnames.Count() < 500 || i % (Signalnames.Count / 100) == 0)
                                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + "/" + Signalnames.Count(), c));
                                }
                                int lastIndex = Signalnames[i].LastIndexOf('_');
                                if (lastIndex < 1)
                                    continue;
                                string name = Signalnames[i].Substring(0, lastIndex);
                                string timeName = Signalnames[i].Substring(lastIndex + 1);

                                MLArray  Data =  reader.Data.Where(x => x.Name == Signalnames[i]).FirstOrDefault();
                                // The full time vector is converted again for every signal, even
                                // when many signals share it. Its maximum feeds maxTime before the
                                // datatype check, so time vectors of rejected signals count too.
                                List<float> Timestamps = ConvertMLArrayToList(reader.Data.Where(x => x.Name == timeName).FirstOrDefault());
                                maxTime = Math.Max(maxTime, Timestamps.Max());
                                if (CSMatIO_IsDatatypeOK(Data))
                                {
                                    if (reader.Content.Keys.Contains(timeName))
                                    {
                                        SignalDefinition SD = new SignalDefinition() { Name = name };
                                        LAYER.AddSignalDefinition(SD);
                                    }
                                }
                            }
                            // Exactly one value per file is appended, after all keys have been
                            // checked. An exception above skips it.
                            LAYER.MaxTimeValues.Add(maxTime);
                            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + Signalnames.Count() + "/" + Signalnames.Count(), 100));
                        }
                        catch (Exception EX)
                        {
                            Controller.LogError("ERROR in CSMatIO_ATLAS_CreateDefinitions:\n" + EX.Message);
                            return -1;
                        }
                    }
                }
                return 0;

            });
        }

        /// <summary>
        /// Adds one definition per numeric top-level array, named after the array. Every numeric
        /// array except one called "OffsetVideo" qualifies, and time vectors such as "Time" are
        /// included.
        /// </summary>
        private static async Task CSMatIO_Default_CreateDefinitions(MatFileReader reader, LayerInfo LAYER)
        {
            int OperationSuccess = await Task.Run(() =>
            {
                lock (LAYER)
                {
                    lock (reader)
                    {
                        try
                        {
                            // A local copy of the static TimeNames, with the same names in the
                            // same order.
                            List<string> TimeNames = new List<string>();
                            TimeNames.Add("Time");
                            TimeNames.Add("T");
                            TimeNames.Add("time");
                            TimeNames.Add("t");
                            TimeNames.Add("TimeOfDay");
                            TimeNames.Add("TimeIntoExport");
                            for (int i = 0; i < reader.Data.Count; i++)
                            {
                                // With integer N / 3, this works out to ((i + 3) / 3) / (N / 3) ×
                                // 100 in doubles. For N = 30 it gives 10 at i = 0 and 100 at i =
                                // 27. The counter in the text also uses N / 3.
                                int c = (int)((reader.Data.Count() / 3 - (double)(reader.Data.Count() / 3 - (i + 3) / 3d)) / (reader.Data.Count() / 3) * 100d);
                                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + "/" + (reader.Data.Count / 3), c));
                                if (CSMatIO_IsDatatypeOK(reader.Data[i]))
                                {
                                    if (reader.Data[i].Name != "OffsetVideo" || TimeNames.Contains(reader.Data[i].Name))
                                    {
                                        SignalDefinition SD = new SignalDefinition() { Name = reader.Data[i].Name };
                                        LAYER.AddSignalDefinition(SD);
                                    }
                                }
                            }
                            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + (reader.Data.Count / 3) + "/" + (reader.Data.Count / 3), 100));
                        }
                        catch (Exception EX)
                        {
                            Controller.LogError("ERROR in CSMatIO_Default_CreateDefinitions:\n" + EX.Message);
                            return -1;
                        }
                    }
                }
                return 0;
            });
            await Task.Delay(300);
        }
        /// <summary>
        /// Same as CSMatIO_Default_CreateDefinitions, but it first records, as this file's entry in
        /// LAYER.MaxTimeValues, the maximum of the first time vector found in TimeNames order. A
        /// file containing none of those names adds no entry.
        /// </summary>
        private static async Task CSMatIO_Default_CreateDefinitions_Concat(MatFileReader reader, LayerInfo LAYER)
        {
            int OperationSuccess = await Task.Run(() =>
            {
                lock (LAYER)
                {
                    lock (reader)
                    {
                        try
                        {
                            List<string> TimeNames = new List<string>();
                            TimeNames.Add("Time");
                            TimeNames.Add("T");
                            TimeNames.Add("time");
                            TimeNames.Add("t");
                            TimeNames.Add("TimeOfDay");
                            TimeNames.Add("TimeIntoExport");
                            foreach (string name in TimeNames)
                            {
                                // The break stops at the first name present, so only one time
                                // vector per file contributes a maximum.
                                if (reader.Content.ContainsKey(name))
                                {
                                    List<float> Timestamps = ConvertMLArrayToList(reader.Content[name]);
                                    LAYER.MaxTimeValues.Add(Timestamps.Max());
                                    break;
                                }
                            }
                            for (int i = 0; i < reader.Data.Count; i++)
                            {
                                int c = (int)((reader.Data.Count() / 3 - (double)(reader.Data.Count() / 3 - (i + 3) / 3d)) / (reader.Data.Count() / 3) * 100d);
                                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + "/" + (reader.Data.Count / 3), c));
                                if (CSMatIO_IsDatatypeOK(reader.Data[i]))
                                {
                                    if (reader.Data[i].Name != "OffsetVideo" || TimeNames.Contains(reader.Data[i].Name))
                                    {
                                        SignalDefinition SD = new SignalDefinition() { Name = reader.Data[i].Name };
                                        LAYER.AddSignalDefinition(SD);
                                    }
                                }
                            }
                            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + (reader.Data.Count / 3) + "/" + (reader.Data.Count / 3), 100));
                        }
                        catch (Exception EX)
                        {
                            Controller.LogError("ERROR in CSMatIO_Default_CreateDefinitions:\n" + EX.Message);
                            return -1;
                        }
                    }
                }
                return 0;
            });
            await Task.Delay(300);
        }

        /// <summary>
        /// Fills a container from the stored reader of DataFiles[0]. Values come from the top-level
        /// array named like the container, TimeStamps from the first time vector present in
        /// TimeNames order, and Minimum/Maximum from the values. It returns at once for a
        /// concatenated layer. Exceptions are swallowed: an empty array throws in Min after Values
        /// and TimeStamps are already set, so the container keeps the lists but gets no bounds.
        /// </summary>
        public static void CSMatIO_Default_LoadSignalFromData(BasicSignalContainer Container, LayerInfo LAYER)
        {
            if (LAYER.DataFiles.Count < 0)
                return;
            try
            {
                if (LAYER.isConcatenated)
                {
                    return;
                }
                List<string> TimeNames = new List<string>();
                TimeNames.Add("Time");
                TimeNames.Add("T");
                TimeNames.Add("time");
                TimeNames.Add("t");
                TimeNames.Add("TimeOfDay");
                TimeNames.Add("TimeIntoExport");

                var matfile = LAYER.DataFiles[0] as MatFile;
                var reader = matfile.CSMatIO_Reader;
                if (reader==null)
                    return;
                // A name that is not a top-level key leaves the container untouched.
                if (!reader.Content.Keys.Contains(Container.Name))
                    return;
                List<float> VALUES = new List<float>();
                List<float> TIMES = new List<float>();
                VALUES = ConvertMLArrayToList(reader.Content[Container.Name]);

                // Values is assigned before the time lookup, so the container holds its values
                // even if a later step throws.
                Container.Values = VALUES;
 
                // If no time name exists, TimeStamps becomes an empty list while Values is still
                // filled.
                foreach (string name in TimeNames)
                {
                    if (reader.Content.ContainsKey(name))
                    {
                        TIMES = ConvertMLArrayToList(reader.Content[name]);
                        break;
                    }
                }
                Container.TimeStamps = TIMES;
                if (VALUES != null)
                {
                    Container.Minimum = Container.Values.Min();
                    Container.Maximum = Container.Values.Max();
                }

            }
            catch (Exception EX)
            {

            }
        }

        /// <summary>
        /// Appends one file's share of a signal to the container. The first file's samples go in as
        /// they are. For a later file, a separator point at offset - 0.5 with value NaN comes
        /// first, and every timestamp is shifted by LAYER.GetMaxTimeOffset(fileindex). For example,
        /// with offset 120 and file times 0, 0.1, it adds (119.5, NaN), then (120, v0) and (120.1,
        /// v1). The container's lists must already exist.
        /// </summary>
        public static void CSMatIO_Default_LoadSignalFromData_Concat(BasicSignalContainer Container, LayerInfo LAYER , int fileindex)
        {
            // Returns for an index past the end of DataFiles, or for an entry that is null or not
            // a MatFile.
            if (LAYER.DataFiles.Count <= fileindex || LAYER.DataFiles[fileindex] == null ||  LAYER.DataFiles[fileindex] as MatFile == null) return;
            try
            {
                List<string> TimeNames = new List<string>();
                TimeNames.Add("Time");
                TimeNames.Add("T");
                TimeNames.Add("time");
                TimeNames.Add("t");
                TimeNames.Add("TimeOfDay");
                TimeNames.Add("TimeIntoExport");

                var matfile = LAYER.DataFiles[fileindex] as MatFile;
                var reader = matfile.CSMatIO_Reader;
                if (reader == null)
                    return;
                if (!reader.Content.Keys.Contains(Container.Name))
                    return;
                List<float> VALUES = new List<float>();
                List<float> TIMES = new List<float>();

                foreach (string name in TimeNames)
                {
                    if (reader.Content.ContainsKey(name))
                    {
                        TIMES = ConvertMLArrayToList(reader.Content[name]);
                        break;
                    }
                }

                // The separator and the shift apply only after the first file; file 0 keeps its
                // own time base.
                if (fileindex > 0)
                {
                    float offset = LAYER.GetMaxTimeOffset(fileindex);
                    Container.TimeStamps.Add(offset -0.5f);
                    Container.Values.Add(float.NaN);
                    for (int i = 0; i < TIMES.Count(); i++)
                    {
                        TIMES[i] += offset;
                    }
                }
                // Timestamps go in before the values are converted. If the conversion throws, the
                // container keeps more timestamps than values.
                Container.TimeStamps.AddRange(TIMES);


                VALUES = ConvertMLArrayToList(reader.Content[Container.Name]);

                Container.Values.AddRange(VALUES);



            
            
                

                if (VALUES != null)
                {
                    // Min and Max run over the whole accumulated list. The NaN separators are
                    // left out of the minimum.
                    Container.Minimum = Container.Values.Where(v => !float.IsNaN(v)).Min();
                    Container.Maximum = Container.Values.Max();
                }

            }
            catch (Exception EX)
            {

            }
        }







        /// <summary>
        /// Reads DataLog.Data as a flat field list in groups of three: name, time step, samples. It
        /// adds a definition for each group whose sample array is numeric. The bound Count - 2
        /// keeps i + 2 inside the list, so a trailing group with fewer than three fields is
        /// ignored. Errors are logged inside the worker.
        /// </summary>
        private static async Task CSMatIO_Datalog_CreateDefinitions(MatFileReader reader, LayerInfo LAYER)
        {
            MainWindow.ShowProgressBar(true); // Enable Progress bar
            int TaskFinished = await Task.Run(() =>
            {

                lock (LAYER)
                {
                    lock (reader)
                    {
                        try
                        {
                            if (reader.Content.Keys.Contains("DataLog"))
                            {
                                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));

                                MLStructure Datacontent = (reader.Content["DataLog"] as MLStructure)["Data"] as MLStructure;
                                for (int i = 0; i < Datacontent.AllFields.Count - 2; i += 3)
                                {

                                    // Weight is a quarter of the field count and is used only to
                                    // thin progress reports. Below 500, every group reports; from
                                    // 500 up, only groups whose field index is a multiple of
                                    // Weight / 100.
                                    int Weight = Datacontent.AllFields.Count / 4;
                                    // Equals ((i + 3) / 3) / (F / 3) × 100, with integer F / 3.
                                    // For F = 30 fields it gives 10 at i = 0 and 100 at i = 27.
                                    int Progress = (int)((Datacontent.AllFields.Count() / 3 - (double)(Datacontent.AllFields.Count() / 3 - (i + 3) / 3d)) / (Datacontent.AllFields.Count() / 3) * 100d);
                                    if (Weight < 500 || i % (Weight / 100) == 0)
                                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + (i / 3) + "/" + (Datacontent.AllFields.Count / 3), Progress));


                                    if (CSMatIO_IsDatatypeOK(Datacontent.AllFields[i + 2]))
                                    {

                                        string name = "";
                                        MLChar signalname = Datacontent.AllFields[i] as MLChar;  // get name of signal
                                        // Reads the name character by character down column 0. The
                                        // load methods use ExportChar instead, and both must give
                                        // the same text for Container.Name to match.
                                        for (int j = 0; j < signalname.Size; j++)
                                            name += (signalname.GetChar(j, 0)).ToString();

                                        SignalDefinition SD = new SignalDefinition() { Name = name };
                                        LAYER.AddSignalDefinition(SD);

                                    }
                                }

                            }
                        }
                        catch (Exception EX)
                        {
                            Controller.LogError("ERROR in CSMatIO_Datalog_CreateDefinitions:\n" + EX.Message);
                            return -1;
                        }

                    }
                }
                return 0;
            });

        }
        /// <summary>
        /// Concat form of the DataLog builder. It also records this file's maximum time as the
        /// first group's time step times the element count of its sample array, for example 0.01 ×
        /// 5000 = 50. The lengths of the other signals are not considered.
        /// </summary>
        private static async Task CSMatIO_Datalog_CreateDefinitions_Concat(MatFileReader reader, LayerInfo LAYER)
        {
            MainWindow.ShowProgressBar(true); // Enable Progress bar
            int TaskFinished = await Task.Run(() =>
            {

                lock (LAYER)
                {
                    lock (reader)
                    {
                        try
                        {
                            if (reader.Content.Keys.Contains("DataLog"))
                            {
                                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));

                                MLStructure Datacontent = (reader.Content["DataLog"] as MLStructure)["Data"] as MLStructure;

                                // Field 1 is cast straight to MLDouble, so a time step stored in
                                // another class throws, is logged, and no definitions are added
                                // for this file.
                                float TimeScale = (float)((MLDouble)Datacontent.AllFields[1]).GetArray()[0][0];
                                int count =Datacontent.AllFields[2].Size;
                                float MaxTime = TimeScale * count;
                                LAYER.MaxTimeValues.Add(MaxTime);
                                for (int i = 0; i < Datacontent.AllFields.Count - 2; i += 3)
                                {

                                    int Weight = Datacontent.AllFields.Count / 4;
                                    int Progress = (int)((Datacontent.AllFields.Count() / 3 - (double)(Datacontent.AllFields.Count() / 3 - (i + 3) / 3d)) / (Datacontent.AllFields.Count() / 3) * 100d);
                                    if (Weight < 500 || i % (Weight / 100) == 0)
                                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + (i / 3) + "/" + (Datacontent.AllFields.Count / 3), Progress));


                                    if (CSMatIO_IsDatatypeOK(Datacontent.AllFields[i + 2]))
                                    {

                                        string name = "";
                                        MLChar signalname = Datacontent.AllFields[i] as MLChar;  // get name of signal
                                        for (int j = 0; j < signalname.Size; j++)
                                            name += (signalname.GetChar(j, 0)).ToString();

                                        SignalDefinition SD = new SignalDefinition() { Name = name };
                                        LAYER.AddSignalDefinition(SD);

                                    }
                                }

                            }
                        }
                        catch (Exception EX)
                        {
                            Controller.LogError("ERROR in CSMatIO_Datalog_CreateDefinitions:\n" + EX.Message);
                            return -1;
                        }

                    }
                }
                return 0;
            });

        }

        /// <summary>
        /// Finds the DataLog group whose name matches the container. It sets Values from the
        /// group's samples and TimeStamps to multiples of its time step: step 0.01 with four
        /// samples gives 0, 0.01, 0.02, 0.03. Minimum and Maximum are not set here, and with no
        /// try/catch any error reaches the caller.
        /// </summary>
        public static void CSMatIO_Datalog_LoadSignalFromData(BasicSignalContainer Container, LayerInfo LAYER)
        {
            if (LAYER.DataFiles.Count == 0 || LAYER.DataFiles[0] == null || LAYER.DataFiles[0] as MatFile == null) return;
            var matfile = LAYER.DataFiles[0] as MatFile;
            var reader = matfile.CSMatIO_Reader;
            if (reader.Content.Keys.Contains("DataLog"))
            {
                MLStructure Datacontent = (reader.Content["DataLog"] as MLStructure)["Data"] as MLStructure;
                
                for (int i = 0; i < Datacontent.AllFields.Count - 2; i += 3)
                {
                    
                    if (CSMatIO_IsDatatypeOK(Datacontent.AllFields[i + 2]))
                    {
                        
                        MLChar signalname = Datacontent.AllFields[i] as MLChar;  // get name of signal
                        string name = "";
                        
                        // ExportChar yields the whole char array, which is turned into the name
                        // compared with Container.Name.
                        name = new string(signalname.ExportChar());

                        if (Container.Name == name)
                        {
                            List<float> Values = ConvertMLArrayToList(Datacontent.AllFields[i + 2]);
                            float TimeScale = (float)((MLDouble)Datacontent.AllFields[i + 1]).GetArray()[0][0];
                            float[] Time = new float[Values.Count];
                            for (int j = 0; j < Time.Count(); j++)
                            {
                                Time[j] = j * TimeScale;
                            }
                            Container.Values = Values;
                            Container.TimeStamps = Time.ToList();
                            // Stops at the first group with this name.
                            break;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Concat form of the DataLog loader. It appends the matching group's samples, and for a
        /// file after the first it adds the NaN separator at offset - 0.5 and shifts every
        /// timestamp by LAYER.GetMaxTimeOffset(fileindex).
        /// </summary>
        public static void CSMatIO_Datalog_LoadSignalFromData_Concat(BasicSignalContainer Container, LayerInfo LAYER, int fileindex)
        {
            if (LAYER.DataFiles.Count < fileindex || LAYER.DataFiles[fileindex] == null || LAYER.DataFiles[fileindex] as MatFile == null) return;
            var matfile = LAYER.DataFiles[fileindex] as MatFile;
            var reader = matfile.CSMatIO_Reader;
            if (reader.Content.Keys.Contains("DataLog"))
            {
                MLStructure Datacontent = (reader.Content["DataLog"] as MLStructure)["Data"] as MLStructure;

                for (int i = 0; i < Datacontent.AllFields.Count - 2; i += 3)
                {

                    if (CSMatIO_IsDatatypeOK(Datacontent.AllFields[i + 2]))
                    {

                        MLChar signalname = Datacontent.AllFields[i] as MLChar;  // get name of signal
                        string name = "";

                        name = new string(signalname.ExportChar());

                        if (Container.Name == name)
                        {
                            List<float> Values = ConvertMLArrayToList(Datacontent.AllFields[i + 2]);
                            float TimeScale = (float)((MLDouble)Datacontent.AllFields[i + 1]).GetArray()[0][0];
                            float[] Time = new float[Values.Count];
                            for (int j = 0; j < Time.Count(); j++)
                            {
                                Time[j] = j * TimeScale;
                            }
                            // The offset is applied to the local timestamps before they are
                            // appended, so the container never holds unshifted times from a later
                            // file.
                            if (fileindex > 0)
                            {
                                float offset = LAYER.GetMaxTimeOffset(fileindex);
                                Container.TimeStamps.Add(offset-0.5f);
                                Container.Values.Add(float.NaN);
                                for (int j = 0; j < Time.Count(); j++)
                                {
                                    Time[j] += offset;
                                }
                            }
                            Container.Values.AddRange(Values);
                            Container.TimeStamps.AddRange(Time.ToList());
                           
                            break;
                        }
                    }
                }
            }

        }











        /// <summary>
        /// Loads an ATLAS signal. It takes the first key whose part before the last '_' equals the
        /// container name.
        /// </summary>
        internal static void CSMatIO_ATLAS_LoadSignalFromData(BasicSignalContainer container, LayerInfo LAYER)
        {
            if (LAYER.DataFiles.Count == 0 || LAYER.DataFiles[0] == null || LAYER.DataFiles[0] as MatFile == null) return;
            var matfile = LAYER.DataFiles[0] as MatFile;
            var reader = matfile.CSMatIO_Reader;
            // A key matches only when the container name is its prefix and the key's last
            // underscore sits right after that prefix. For "speed", the key "speed_t3" matches,
            // but "speedX_t3" and "speed_a_t3" do not.
            string signalInfo = reader.Content.Keys.Where(x => x.StartsWith(container.Name) && x.LastIndexOf('_') == container.Name.Length).FirstOrDefault();
            if (!string.IsNullOrEmpty(signalInfo))
            {
                var SplitInfo = signalInfo.Split('_'); //0 = Name , 1= Time            
                if (SplitInfo.Length < 2)
                    return;
                // The last piece after splitting on underscores is the time vector's name. This
                // also works for container names containing underscores: "a_b_t1" gives "t1".
                string timeName = SplitInfo.Last();
                // Both arrays are found by a linear search of reader.Data. Minimum and Maximum are
                // not set here.
                List<float> values = ConvertMLArrayToList(reader.Data.Where(x => x.Name == signalInfo).FirstOrDefault());
                List<float> times = ConvertMLArrayToList(reader.Data.Where(x => x.Name == timeName).FirstOrDefault());
                container.Values = values;
                container.TimeStamps = times;
            }
        }
        /// <summary>
        /// Concat form of the Atlas loader. For a file after the first, it adds the NaN separator
        /// at offset - 0.5 and shifts the file's timestamps by LAYER.GetMaxTimeOffset(fileindex)
        /// before appending.
        /// </summary>
        internal static void CSMatIO_ATLAS_LoadSignalFromData_Concat(BasicSignalContainer container, LayerInfo LAYER, int fileindex)
        {
            if (LAYER.DataFiles.Count < fileindex || LAYER.DataFiles[fileindex] == null || LAYER.DataFiles[fileindex] as MatFile == null) return;
            var matfile = LAYER.DataFiles[fileindex] as MatFile;
            var reader = matfile.CSMatIO_Reader;
            string signalInfo = reader.Content.Keys.Where(x => x.StartsWith(container.Name) && x.LastIndexOf('_') == container.Name.Length).FirstOrDefault();
            if (!string.IsNullOrEmpty(signalInfo))
            {
                var SplitInfo = signalInfo.Split('_'); //0 = Name , 1= Time            
                if (SplitInfo.Length < 2)
                    return;
                string timeName = SplitInfo.Last();
                List<float> values = ConvertMLArrayToList(reader.Data.Where(x => x.Name == signalInfo).FirstOrDefault());
                List<float> times = ConvertMLArrayToList(reader.Data.Where(x => x.Name == timeName).FirstOrDefault());
                // The shift is applied to the local list before AddRange, so values and timestamps
                // of this file are appended together.
                if (fileindex > 0)
                {
                    float offset = LAYER.GetMaxTimeOffset(fileindex);
                    container.TimeStamps.Add(offset - 0.5f);
                    container.Values.Add(float.NaN);
                    for (int j = 0; j < times.Count; j++)
                    {
                        times[j] += offset;
                    }
                }
                container.Values.AddRange(values);
                container.TimeStamps.AddRange(times);
            }
        }


        /// <summary>
        /// Treats rec's second and third fields as the X and Y structures, and reads Y's flattened
        /// fields in steps of 16, taking each signal name from the first field of a step. Names
        /// already defined in the layer are skipped, so a name repeated in Y gives one definition.
        /// There is no try/catch inside the worker, so an exception faults the awaited task and
        /// reaches the catch in CSMatIO_LoadMatFile.
        /// </summary>
        private static async Task CSMatIO_DSpace_CreateDefinitions(MatFileReader reader, LayerInfo LAYER)
        {
            int TaskFinished = await Task.Run(() =>
            {
                lock (LAYER)
                {
                    lock (reader)
                    {

                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creeating Definitions:", 0));

                        List<string> ContentKeys = reader.Content.Keys.ToList();
                        MLStructure X = (reader.Content["rec"] as MLStructure).AllFields[1] as MLStructure;
                        MLStructure Y = (reader.Content["rec"] as MLStructure).AllFields[2] as MLStructure;

                        // Weight is the number of 16-field steps in Y, and it is the total shown
                        // in the progress text.
                        int Weight = Y.AllFields.Count / 16;
                        for (int i = 0; i < Y.AllFields.Count; i += 16)
                        {
                            int Progress = i * 100 / Weight;
                            if (Weight < 500 || i % (Weight / 100) == 0)
                                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creeating Definitions:\n" + i + "/" + Weight, Progress));

                            string name = "";
                            for (int j = 0; j < (Y.AllFields[i] as MLChar).N; j++)
                            {
                                // GetChar(0, j) reads along row 0, while the DataLog builders read
                                // down column 0.
                                name += (Y.AllFields[i] as MLChar).GetChar(0, j).ToString();
                            }

                            SignalDefinition SD = new SignalDefinition();
                            SD.Name = name;
                            // This is a linear search over all existing definitions for each name,
                            // so the cost grows with the square of the signal count.
                            if (LAYER.SignalDefinitions.Where(x => x.Name == name).Count() == 0)
                                LAYER.AddSignalDefinition(SD);
                        }
                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creeating Definitions:\n" + Weight + "/" + Weight, 100));

                    }


                }
                return 0;
            });


        }
        /// <summary>
        /// Concat form of the DSpace builder. Before adding definitions, it takes the largest time
        /// value across all X entries, reading entry i's time vector at field 5i + 2, and appends
        /// it to LAYER.MaxTimeValues. An X entry with an empty time vector throws in Max, and the
        /// exception reaches CSMatIO_LoadMatFile_Concat.
        /// </summary>
        private static async Task CSMatIO_DSpace_CreateDefinitions_Concat(MatFileReader reader, LayerInfo LAYER)
        {
            int TaskFinished = await Task.Run(() =>
            {
                lock (LAYER)
                {
                    lock (reader)
                    {

                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creeating Definitions:", 0));

                        float TimeMax = 0;

                        List<string> ContentKeys = reader.Content.Keys.ToList();
                        MLStructure X = (reader.Content["rec"] as MLStructure).AllFields[1] as MLStructure;

                        // X.Size is the number of X entries. The code takes five flattened fields
                        // per entry, so entry i's fields are 5i to 5i + 4.
                        for (int i = 0; i < X.Size; i++)
                        {
                            var dsds = X.AllFields[i * 5 + 2];
                            var wds = ConvertMLArrayToList(X.AllFields[i * 5 + 2]);
                            TimeMax = Math.Max(TimeMax, wds.Max());
                        }
                        LAYER.MaxTimeValues.Add(TimeMax);
                        MLStructure Y = (reader.Content["rec"] as MLStructure).AllFields[2] as MLStructure;
                        int Weight = Y.AllFields.Count / 16;
                        for (int i = 0; i < Y.AllFields.Count; i += 16)
                        {
                            int Progress = i * 100 / Weight;
                            if (Weight < 500 || i % (Weight / 100) == 0)
                                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creeating Definitions:\n" + i + "/" + Weight, Progress));
                            string name = "";
                            for (int j = 0; j < (Y.AllFields[i] as MLChar).N; j++)
                            {
                                name += (Y.AllFields[i] as MLChar).GetChar(0, j).ToString();
                            }

                            SignalDefinition SD = new SignalDefinition();
                            SD.Name = name;
                            // Names already defined, including those from an earlier file in the
                            // concatenation, are not added again. Each signal therefore appears
                            // once across all files.
                            if (LAYER.SignalDefinitions.Where(x => x.Name == name).Count() == 0)
                                LAYER.AddSignalDefinition(SD);
                        }
                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creeating Definitions:\n" + Weight + "/" + Weight, 100));
                    }
                }
                return 0;
            });

        }

        /// <summary>
        /// Looks up the Y entry whose name matches the container, then finds its time base by
        /// comparing the entry's field 4, as text, with the label at field 5j + 4 of each X entry.
        /// The first X entry that matches gives TimeStamps from field 5j + 2. Values come from the
        /// Y entry's field 2, and Minimum/Maximum are set when there is at least one value. The
        /// method returns null when the layer or reader is missing, and the same container
        /// otherwise.
        /// </summary>
        public static BasicSignalContainer CSMatIO_DSpace_LoadSignalFromData(BasicSignalContainer Container, LayerInfo LAYER)
        {
            if (LAYER.DataFiles.Count == 0 || LAYER.DataFiles[0] == null || LAYER.DataFiles[0] as MatFile == null) return null;
            var matfile = LAYER.DataFiles[0] as MatFile;
            var reader = matfile.CSMatIO_Reader;
            if (reader == null) return null;
            List<string> ContentKeys = reader.Content.Keys.ToList();
            MLStructure X = (reader.Content["rec"] as MLStructure).AllFields[1] as MLStructure;
            MLStructure Y = (reader.Content["rec"] as MLStructure).AllFields[2] as MLStructure;


            string[] sigXVectors = new string[X.Size];
            for (int i = 0; i < X.Size; i++)
            {
                // The X labels are converted to text once, up front, so each Y entry can be
                // matched against them by string comparison.
                sigXVectors[i] = (string)(((X.AllFields[i * 5 + 4] as MLChar).ContentToString()));
            }
            // The scan continues after a match, so if a name occurs twice in Y, the later entry's
            // data is what remains in the container.
            for (int i = 0; i < Y.AllFields.Count; i += 16)
            {
                string name = "";
                for (int j = 0; j < (Y.AllFields[i] as MLChar).N; j++)
                {
                    name += (Y.AllFields[i] as MLChar).GetChar(0, j).ToString();
                }

                if (Container.Name == name)
                {

                    for (int j = 0; j < X.Size; j++)
                    {
                        // When no X label matches, TimeStamps keeps its earlier value while Values
                        // is still replaced.
                        if ((Y.AllFields[i + 4]).ContentToString() == sigXVectors[j])
                        {
                            var Data = X.AllFields[j * 5 + 2];
                            Container.TimeStamps = ConvertMLArrayToList(X.AllFields[j * 5 + 2]);
                            break;
                        }
                    }

                    Container.Values = ConvertMLArrayToList(Y.AllFields[i + 2]);
                    if (Container.Values!=null&&Container.Values.Count()>0)
                    {
                        Container.Minimum = Container.Values.Min();
                        Container.Maximum = Container.Values.Max();
                    }
                }
            }
            return Container;
        }
        /// <summary>
        /// Concat form of the DSpace loader. It matches the Y entry and its X time base the same
        /// way, but appends instead of replacing. For a file after the first, it adds the NaN
        /// separator at offset - 0.5 and shifts the timestamps by
        /// LAYER.GetMaxTimeOffset(fileindex).
        /// </summary>
        public static BasicSignalContainer CSMatIO_DSpace_LoadSignalFromData_Concat(BasicSignalContainer Container, LayerInfo LAYER, int fileindex)
        {
            if (!(LAYER.DataFiles.Count > fileindex && LAYER.DataFiles[fileindex] != null) || LAYER.DataFiles[fileindex] as MatFile == null) return null;
            var matfile = LAYER.DataFiles[fileindex] as MatFile;
            var reader = matfile.CSMatIO_Reader;
            if (reader == null) return null;
            List<string> ContentKeys = reader.Content.Keys.ToList();
            MLStructure X = (reader.Content["rec"] as MLStructure).AllFields[1] as MLStructure;
            MLStructure Y = (reader.Content["rec"] as MLStructure).AllFields[2] as MLStructure;


            string[] sigXVectors = new string[X.Size];
            for (int i = 0; i < X.Size; i++)
            {
                sigXVectors[i] = (string)(((X.AllFields[i * 5 + 4] as MLChar).ContentToString()));
            }
            for (int i = 0; i < Y.AllFields.Count; i += 16)
            {
                string name = "";
                for (int j = 0; j < (Y.AllFields[i] as MLChar).N; j++)
                {
                    name += (Y.AllFields[i] as MLChar).GetChar(0, j).ToString();
                }

                if (Container.Name == name)
                {
                    // Starts empty, so a Y entry whose label matches no X entry appends its values
                    // with no timestamps.
                    List<float> Timestamps = new List<float>();

                    for (int j = 0; j < X.Size; j++)
                    {
                        if ((Y.AllFields[i + 4]).ContentToString() == sigXVectors[j])
                        {
                            var Data = X.AllFields[j * 5 + 2];
                            Timestamps = ConvertMLArrayToList(X.AllFields[j * 5 + 2]);
                            break;
                        }
                    }

                    if (fileindex > 0)
                    {
                        float offset = LAYER.GetMaxTimeOffset(fileindex);
                        Container.TimeStamps.Add(offset - 0.5f);
                        Container.Values.Add(float.NaN);
                        for (int j = 0; j < Timestamps.Count(); j++)
                        {
                            Timestamps[j] += offset;
                        }

                    }

                    Container.TimeStamps.AddRange(Timestamps);

                    Container.Values.AddRange(ConvertMLArrayToList(Y.AllFields[i + 2]));
                    if (Container.Values != null && Container.Values.Count() > 0)
                    {
                        // NaN separators are filtered out for the minimum, and DefaultIfEmpty
                        // makes an all-NaN list give NaN instead of throwing.
                        Container.Minimum = Container.Values.Where(v => !float.IsNaN(v)).DefaultIfEmpty(float.NaN).Min();
                        Container.Maximum = Container.Values.Max();
                    }
                    // Stops at the first matching Y entry, unlike the single-file form.
                    break;
                }
            }
            return Container;
        }

        #endregion

        #region HDF5


        internal static void HDF5_DSpace_LoadSignal(BasicSignalContainer container, LayerInfo LAYER)
        {
            AldavelMatIO Matio = new AldavelMatIO();
            string file = LAYER.FilePaths[0];

            SignalDefinition sigDef = LAYER.SignalDefinitions.Where(x => (container.ID == x.ID)).FirstOrDefault();
            var indexTable = LAYER.HDF5_IndexTable.Where(x => x.Item1 == container.ID).FirstOrDefault();
            // A container whose ID has no index entry is left untouched.
            if (indexTable == null)
                return;
            long DataIndex = indexTable.Item2;
            // Each of these helpers opens and closes the file on its own, and every X time vector
            // is read although only one is used.
            List<float[]> Times = Matio.HDF5_DSpace_getTime(file);
            List<int> xIndex = Matio.HDF5_DSpace_getXIndex(file);
            // IndexOf finds the position of the first entry with this ID, which is the entry found
            // above.
            int I = LAYER.HDF5_IndexTable.IndexOf(LAYER.HDF5_IndexTable.Where(x => x.Item1 == container.ID).FirstOrDefault());
            float[] a = Matio.HDF5_DSpace_getData(file, I);
            container.TimeStamps = Times[xIndex[I] - 1].ToList();
            container.Values = a.ToList();

            // Replacing the definition with the loaded container keeps the samples in the layer's
            // list. A container whose definition is not found is filled but not stored.
            int sigDefIndex = LAYER.SignalDefinitions.IndexOf(sigDef);
            if (sigDefIndex >= 0)
                LAYER.SignalDefinitions[sigDefIndex] = container;
        }
        /// <summary>
        /// This is the concatenation version. It uses this file's own index table from
        /// HDF5_IndexTables (see HDF5_TableIndex).
        /// </summary>
        internal static void HDF5_DSpace_LoadSignal_Concat(BasicSignalContainer container, LayerInfo LAYER,int FileIndex)
        {
            AldavelMatIO Matio = new AldavelMatIO();
            string file = LAYER.FilePaths[FileIndex];

            SignalDefinition sigDef = LAYER.SignalDefinitions.Where(x => (container.ID == x.ID)).FirstOrDefault();
            var indexTables = LAYER.HDF5_IndexTables[HDF5_TableIndex(LAYER, FileIndex)];
            var indexTable = indexTables.Where(x => x.Item1 == container.ID).FirstOrDefault();
            if (indexTable == null)
                return;
            long DataIndex = indexTable.Item2;
            List<float[]> Times = Matio.HDF5_DSpace_getTime(file);
            List<int> xIndex = Matio.HDF5_DSpace_getXIndex(file);
            int I = indexTables.IndexOf(indexTable);
            float[] values = Matio.HDF5_DSpace_getData(file, I);

            // XIndex is one-based, hence the - 1, for example XIndex 1 selects the first time
            // vector.
            List<float> Timestamps = Times[xIndex[I]-1].ToList();
            if (FileIndex > 0)
            {
                // For a file after the first, a separator point at Offset - 0.5 with NaN goes in
                // before the shifted timestamps.
                float Offset = LAYER.GetMaxTimeOffset(FileIndex);
                container.TimeStamps.Add(Offset-0.5f);
                container.Values.Add(float.NaN);
                for (int j = 0; j < Timestamps.Count(); j++)
                {
                    Timestamps[j] += Offset;
                }
            }
            container.TimeStamps.AddRange(Timestamps);
            container.Values.AddRange(values.ToList());

            int sigDefIndex = LAYER.SignalDefinitions.IndexOf(sigDef);
            if (sigDefIndex >= 0)
                LAYER.SignalDefinitions[sigDefIndex] = container;
        }

        #region HDF5 Helper

        /// <summary>
        /// Position in HDF5_IndexTables of the file at FileIndex; only v7.3 files add a table.
        /// </summary>
        private static int HDF5_TableIndex(LayerInfo LAYER, int FileIndex)
        {
            // For example, with files of versions 5.0, 7.3, 5.0, 7.3 and FileIndex 3, one of the
            // first three files is above 7.2, so the table is HDF5_IndexTables[1]. This holds only
            // while each HDF5 concat load adds exactly one table.
            return LAYER.DataFiles.Take(FileIndex).Count(x => x is MatFile matFile && matFile.MatFileVersion > 7.2);
        }

        /// <summary>
        /// Opens the given file; if the first attempt fails it tries once more.
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        private static long HDF5_AsyncOpenFile(string Path)
        {
            try
            {
                // Flags 0 open the file read-only with default access properties. A failed open
                // returns a negative id instead of throwing, and the retry runs only when the
                // result is exactly -1.
                long ID = H5F.open(Path, 0, (long)0);
                if (ID == -1)
                    ID = H5F.open(Path, 0, (long)0);


                return ID;
            }
            catch (Exception e)
            {
                return -1;
            }
        }
        #endregion

        #region HDF5 - DataLoaders
        /// <summary>
        /// Opens a 7.3 file and walks every object with H5O.visit to collect dataset and group
        /// paths. It tags the MatFile from the groups, with "rec" taking priority over "DataLog"
        /// and no Atlas case, and then runs the matching definition builder. The id opened here
        /// serves only the walk; each builder opens the file again by path.
        /// </summary>
        private static async Task HDF5_LoadMatFile(MatFile dataFile , LayerInfo LAYER)
        {          
            LAYER.BusyLoadingFile = true;
            var matIO = new AldavelMatIO();
            bool DataLog = false;
            bool DSpace = false;
            long fileId = -1;
            var datasetNames = new List<string>();
            var groupNames = new List<string>();
     
            try
            {
                // HDF5_AsyncOpenFile returns -1 instead of throwing when the open fails. H5O.visit
                // then finds nothing on that id, no group matches, and the file is given the
                // default layout.
                fileId = HDF5_AsyncOpenFile(dataFile.Path);
            }
            catch (Exception e)
            {
                Controller.LogError("Error Appeared in HDF5_LoadMatFile while  ishdf5 check :\n" + e.Message);
            }
            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Checking Filetype", 0));
            // Visit passes paths relative to the root, so a top-level group shows up as "rec" and
            // a nested dataset as "rec/Y/Data". The checks below match exact top-level names only.
            H5O.visit(fileId, H5.index_t.NAME, H5.iter_order_t.INC, (long id, IntPtr namePtr, ref H5O.info_t info, IntPtr op_data) =>
            {
                var name = Marshal.PtrToStringAnsi(namePtr);
                H5O.info_t datasetInfo = new H5O.info_t();
                H5O.get_info_by_name(id, name, ref datasetInfo);

                if (datasetInfo.type == H5O.type_t.DATASET)
                {
                    datasetNames.Add(name);
                }
                else if (datasetInfo.type == H5O.type_t.GROUP)
                {
                    groupNames.Add(name);
                }

                return 0;
            }, IntPtr.Zero);

            if (groupNames.Contains("rec"))
            {
                dataFile.MAT_File_Type = MatFile.MATFILETYPES.DSPACE;
                DSpace = true;
            }
            else if (groupNames.Contains("DataLog"))
            {
                dataFile.MAT_File_Type = MatFile.MATFILETYPES.DATALOG;
                DataLog = true;
            }
            else
                dataFile.MAT_File_Type = MatFile.MATFILETYPES.DEFAULT;

            if(DSpace)
            {
                await HDF5_DSpace_CreateDefinitions(dataFile.Path, LAYER);
                LAYER.StructureType = Model.StructureTypes.DSpace;
            }
            else if(DataLog)
            {
                await HDF5_Datalog_CreateDefinitions(dataFile.Path, LAYER);
                LAYER.StructureType = Model.StructureTypes.DataLog;
            }
            else
            { 
                await HDF5_Default_CreateDefinitions(dataFile.Path , LAYER);
                LAYER.StructureType = Model.StructureTypes.Default;
            }


            // There is no try/finally, so if a builder throws, BusyLoadingFile stays true and the
            // exception goes on to LoadMatFile's catch.
            LAYER.BusyLoadingFile = false;        
        }
        /// <summary>
        /// Performs the same walk and detection as HDF5_LoadMatFile, but calls the _Concat
        /// builders, which add a per-file index table and maximum time, and it leaves StructureType
        /// at Concat.
        /// </summary>
        private static async Task HDF5_LoadMatFile_Concat(MatFile dataFile, LayerInfo LAYER)
        {
            LAYER.BusyLoadingFile = true;
            var matIO = new AldavelMatIO();
            bool DataLog = false;
            bool DSpace = false;
            long fileId = -1;
            var datasetNames = new List<string>();
            var groupNames = new List<string>();

            try
            {
                fileId = HDF5_AsyncOpenFile(dataFile.Path);
            }
            catch (Exception e)
            {
                Controller.LogError("Error Appeared in HDF5_LoadMatFile while  ishdf5 check :\n" + e.Message);
            }
            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Checking Filetype", 0));
            H5O.visit(fileId, H5.index_t.NAME, H5.iter_order_t.INC, (long id, IntPtr namePtr, ref H5O.info_t info, IntPtr op_data) =>
            {
                var name = Marshal.PtrToStringAnsi(namePtr);
                H5O.info_t datasetInfo = new H5O.info_t();
                H5O.get_info_by_name(id, name, ref datasetInfo);

                if (datasetInfo.type == H5O.type_t.DATASET)
                {
                    datasetNames.Add(name);
                }
                else if (datasetInfo.type == H5O.type_t.GROUP)
                {
                    groupNames.Add(name);
                }

                return 0;
            }, IntPtr.Zero);

            if (groupNames.Contains("rec"))
            {
                dataFile.MAT_File_Type = MatFile.MATFILETYPES.DSPACE;
                DSpace = true;
            }
            else if (groupNames.Contains("DataLog"))
            {
                dataFile.MAT_File_Type = MatFile.MATFILETYPES.DATALOG;
                DataLog = true;
            }
            else
                dataFile.MAT_File_Type = MatFile.MATFILETYPES.DEFAULT;

            if (DSpace)
            {
                await HDF5_DSpace_CreateDefinitions_Concat(dataFile.Path, LAYER);
            }
            else if (DataLog)
            {
                await HDF5_Datalog_CreateDefinitions_Concat(dataFile.Path, LAYER);
            }
            else
            {

                await HDF5_Default_CreateDefinitions_Concat(dataFile.Path, LAYER);
            }


            LAYER.BusyLoadingFile = false;
        }



        /// <summary>
        /// Builds dSPACE definitions from the names in rec/Y/Name, pairing each name with the
        /// object id opened from the matching rec/Y/Data reference, in the same order, as index
        /// entry "#" + name. Both lists are built on a worker thread and added to the layer after
        /// the awaits. The entries are appended to LAYER.HDF5_IndexTable, whereas
        /// HDF5_Default_CreateDefinitions replaces that table.
        /// </summary>
        private static async Task HDF5_DSpace_CreateDefinitions(string path,  LayerInfo LAYER)
        {
            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));
            
            MainWindow.ShowProgressBar(true);
            List<SignalDefinition> NewDefs = new List<SignalDefinition>();
            List<Tuple<string, long>> NewIndexes = new List<Tuple<string, long>>();
            int TaskFinished = await Task.Run(() =>
            {
                AldavelMatIO Matio = new AldavelMatIO();
                var names = Matio.HDF5_DSpace_getNames(path);
                var dataSetIDs = Matio.HDF5_DSpace_GetDataSetIDs(path);
                int PrevRepPercent = 0;
                for (int i = 0; i < names.Count; i++)
                {
                    SignalDefinition SD = new SignalDefinition() { Name = names[i] };
                    NewDefs.Add(SD);
                    NewIndexes.Add(new Tuple<string, long>("#" + names[i], dataSetIDs[i]));

                    // Percent is (i + 1) × 100 / count, and a report is sent only when its integer
                    // part rises. With 200 names, the first report comes at i = 1, showing 1%.
                    double RepPercent = (i + 1d) / (names.Count() / (100d));

                    if ((int)RepPercent > PrevRepPercent)
                    {
                        PrevRepPercent = (int)RepPercent;
                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + "/" + names.Count(), (int)RepPercent));
                    }
                }
                return 1;
            });

            // This task holds a worker in a loop for about one second and reports only its opening
            // message.
            await Task.Run(() =>
            {
                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Adding Definitions", 0));

                int PrevRepPercent2 = 0;
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                while ((int)stopwatch.Elapsed.TotalMilliseconds < 1000)
                {
                    if (((int)stopwatch.Elapsed.TotalMilliseconds / 10) > PrevRepPercent2)
                    {
                        PrevRepPercent2 = (int)(stopwatch.Elapsed.TotalMilliseconds / 10);
                    }

                }

                stopwatch.Stop();
                return 1;
            });
            // The definitions are added in one call through AddSignalDefinitions, while the
            // DataLog builders add to SignalDefinitions directly.
            LAYER.AddSignalDefinitions(NewDefs);
            foreach (var entry in NewIndexes)
                LAYER.HDF5_IndexTable.Add(entry);

        }
        /// <summary>
        /// Concat form of the HDF5 dSPACE builder. It first records the file's maximum time, then
        /// builds names and data ids the same way and adds the index list as this file's table in
        /// HDF5_IndexTables.
        /// </summary>
        private static async Task HDF5_DSpace_CreateDefinitions_Concat(string path,  LayerInfo LAYER)
        {
            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));

            MainWindow.ShowProgressBar(true);
            List<SignalDefinition> NewDefs = new List<SignalDefinition>();
            List<Tuple<string, long>> NewIndexes = new List<Tuple<string, long>>();
            int TaskFinished = await Task.Run(() =>
            {
                AldavelMatIO Matio = new AldavelMatIO();

                // The maximum time is the largest last element among the X time vectors, so each
                // vector is taken to end with its largest value. An empty vector throws in Last.
                var times = Matio.HDF5_DSpace_getTime(path);
                float maxTime = 0;
                foreach (float[] curTime in times)
                {
                    maxTime = Math.Max(maxTime, curTime.Last());  
                }
                LAYER.MaxTimeValues.Add(maxTime);
                var names = Matio.HDF5_DSpace_getNames(path);
                var dataSetIDs = Matio.HDF5_DSpace_GetDataSetIDs(path);
                int PrevRepPercent = 0;
                for (int i = 0; i < names.Count; i++)
                {
                    SignalDefinition SD = new SignalDefinition() { Name = names[i] };
                    NewDefs.Add(SD);
                    NewIndexes.Add(new Tuple<string, long>("#" + names[i], dataSetIDs[i]));

                    double RepPercent = (i + 1d) / (names.Count() / (100d));

                    if ((int)RepPercent > PrevRepPercent)
                    {
                        PrevRepPercent = (int)RepPercent;
                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + "/" + names.Count(), (int)RepPercent));
                    }
                }
                return 1;
            });

            await Task.Run(() =>
            {
                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Adding Definitions", 0));
                return 1;
            });
            LAYER.AddSignalDefinitions(NewDefs);
            // The whole list becomes this file's table. HDF5_DSpace_LoadSignal_Concat finds it
            // through HDF5_TableIndex.
            LAYER.HDF5_IndexTables.Add(NewIndexes);

        }

        /// <summary>
        /// Reads the object-reference array at rec/Y/Name. For each reference it opens the
        /// referenced dataset by address and joins that dataset's characters into one name, in
        /// array order. That order is what ties the names to the data references read by
        /// HDF5_DSpace_GetDataSetIDs. A non-reference dataset at that path gives an empty list.
        /// </summary>
        public List<string> HDF5_DSpace_getNames(string file)
        {
            var matio = new AldavelMatIO();
            List<string> names = new List<string>();

            string RecYDataPath = @"rec/Y/Name";

            long fileId = -1, spaceId = -1, dataId = -1, refs = -1;

            fileId = H5F.open(file, 0, (long)0);
            dataId = H5D.open(fileId, RecYDataPath);
            spaceId = H5D.get_space(dataId);
            refs = H5O.open(fileId, "#refs#");


            long objType = H5D.get_type(dataId);
            long objNativeType = H5T.get_native_type(objType, H5T.direction_t.ASCEND);
            H5T.class_t objClass = H5T.get_class(objNativeType);
            long npoints = H5S.get_simple_extent_npoints(spaceId);


            if (objClass == H5T.class_t.REFERENCE)
            {
                // Reference values are read as 64-bit integers and then passed to H5O.open_by_addr
                // as object addresses.
                long[] rdata = new long[npoints];
                // Pinning keeps the array at a fixed address while the native read writes into it,
                // and the handle is freed after the loop.
                var pinnedRdata = GCHandle.Alloc(rdata, GCHandleType.Pinned);
                var rstatus = H5D.read(dataId, objNativeType, H5S.ALL, H5S.ALL, 0, pinnedRdata.AddrOfPinnedObject());

                for (int i = 0; i < rdata.Length; i++)
                {
                    long ObjectId = H5O.open_by_addr(fileId, (ulong)rdata[i]);

                    // HDF5_getDataSetContent closes the object id it is given, so each referenced
                    // object is closed once its name has been read.
                    char[] NameReader = matio.HDF5_getDataSetContent<char>(ObjectId);
                    string name = "";
                    foreach (char c in NameReader)
                    {
                        name += c.ToString();
                    }
                    names.Add(name);
                }
                pinnedRdata.Free();
            }

            H5S.close(spaceId);
            H5T.close(objNativeType);
            H5T.close(objType);
            H5D.close(dataId);
            H5F.close(fileId);
            return names;
        }
        /// <summary>
        /// Returns one open object id per reference in rec/Y/Data, in array order. Unlike the other
        /// readers here, it leaves these objects open, and they are what
        /// HDF5_DSpace_CreateDefinitions stores as index values.
        /// </summary>
        public List<long> HDF5_DSpace_GetDataSetIDs(string file)
        {
            var matio = new AldavelMatIO();
            List<long> signals = new List<long>();

            string RecYDataPath = @"rec/Y/Data";

            long fileId = -1, spaceId = -1, dataId = -1;

            fileId = H5F.open(file, 0, (long)0);
            dataId = H5D.open(fileId, RecYDataPath);
            spaceId = H5D.get_space(dataId);



            long objType = H5D.get_type(dataId);
            long objNativeType = H5T.get_native_type(objType, H5T.direction_t.ASCEND);
            H5T.class_t objClass = H5T.get_class(objNativeType);
            long npoints = H5S.get_simple_extent_npoints(spaceId);


            if (objClass == H5T.class_t.REFERENCE)
            {
                long[] rdata = new long[npoints];
                var pinnedRdata = GCHandle.Alloc(rdata, GCHandleType.Pinned);
                var rstatus = H5D.read(dataId, objNativeType, H5S.ALL, H5S.ALL, 0, pinnedRdata.AddrOfPinnedObject());
                foreach (var val in rdata)
                    signals.Add(H5O.open_by_addr(fileId, (ulong)val));
                GC.Collect(0);
                pinnedRdata.Free();
            }



            H5S.close(spaceId);
            H5T.close(objNativeType);
            H5T.close(objType);
            H5D.close(dataId);
            H5F.close(fileId);

            return signals;
        }
        /// <summary>
        /// H5.close shuts down the HDF5 library as a whole, closing every open HDF5 object in the
        /// process, not just one file.
        /// </summary>
        internal static void CloseHDF5_File()
        {
            H5.close();
        }
        /// <summary>
        /// Returns the X time vectors: one float array per reference when rec/X/Data holds
        /// references, or a single array when it is a float dataset. Any other class gives an empty
        /// list. Values are converted to float whatever their stored type.
        /// </summary>
        public List<float[]> HDF5_DSpace_getTime(string file)
        {
            List<float[]> times = new List<float[]>();
            string RecTimePath = @"rec/X/Data";

            long fileId = -1, spaceId = -1, dataId = -1, refs = -1;

            fileId = H5F.open(file, 0, (long)0);
            dataId = H5D.open(fileId, RecTimePath);
            spaceId = H5D.get_space(dataId);
            refs = H5O.open(fileId, "#refs#");


            long datatype = H5D.get_type(dataId);
            long objNativeType = H5T.get_native_type(datatype, H5T.direction_t.ASCEND);
            H5T.class_t objClass = H5T.get_class(objNativeType);
            long npoints = H5S.get_simple_extent_npoints(spaceId);
            if (objClass == H5T.class_t.REFERENCE)
            {
                long[] rdata = new long[npoints];
                var pinnedRdata = GCHandle.Alloc(rdata, GCHandleType.Pinned);
                var rstatus = H5D.read(dataId, objNativeType, H5S.ALL, H5S.ALL, 0, pinnedRdata.AddrOfPinnedObject());

                for (int i = 0; i < rdata.Length; i++)
                {
                    long ObjectId = H5O.open_by_addr(fileId, (ulong)rdata[i]);
                    float[] ArrayReader = HDF5_getDataSetContent<float>(ObjectId);
                    times.Add(ArrayReader);
                }
                pinnedRdata.Free();
            }
            else if (objClass == H5T.class_t.FLOAT)
            {
                // In this branch, HDF5_getDataSetContent closes dataId itself after reading it.
                float[] ArrayReader = HDF5_getDataSetContent<float>(dataId);
                times.Add(ArrayReader);
            }

            H5S.close(spaceId);
            H5T.close(objNativeType);
            H5T.close(datatype);
            H5D.close(dataId);
            H5F.close(fileId);

            return times;


        }
        /// <summary>
        /// Returns the first element of each dataset referenced from rec/Y/XIndex, one per Y entry.
        /// Callers subtract 1 before using these values as positions in the list from
        /// HDF5_DSpace_getTime.
        /// </summary>
        public List<int> HDF5_DSpace_getXIndex(string file)
        {
            List<int> x = new List<int>();

            string YDataPath = @"rec/Y/XIndex";

            long fileId = -1, spaceId = -1, dataId = -1, refs = -1;

            fileId = H5F.open(file, 0, (long)0);
            dataId = H5D.open(fileId, YDataPath);
            spaceId = H5D.get_space(dataId);
            refs = H5O.open(fileId, "#refs#");


            long datatype = H5D.get_type(dataId);
            long objNativeType = H5T.get_native_type(datatype, H5T.direction_t.ASCEND);
            H5T.class_t objClass = H5T.get_class(objNativeType);
            long npoints = H5S.get_simple_extent_npoints(spaceId);
            if (objClass == H5T.class_t.REFERENCE)
            {
                long[] rdata = new long[npoints];
                var pinnedRdata = GCHandle.Alloc(rdata, GCHandleType.Pinned);
                var rstatus = H5D.read(dataId, objNativeType, H5S.ALL, H5S.ALL, 0, pinnedRdata.AddrOfPinnedObject());

                for (int i = 0; i < rdata.Length; i++)
                {
                    long ObjectId = H5O.open_by_addr(fileId, (ulong)rdata[i]);
                    int[] pos = HDF5_getDataSetContent<int>(ObjectId);
                    x.Add(pos[0]);
                }
                pinnedRdata.Free();
            }

            H5S.close(spaceId);
            H5T.close(objNativeType);
            H5T.close(datatype);
            H5D.close(dataId);
            H5F.close(fileId);

            return x;
        }
        /// <summary>
        /// Dereferences only the reference at index in rec/Y/Data and returns that dataset as
        /// floats. A non-reference dataset returns null, and an index outside the reference array
        /// throws.
        /// </summary>
        public float[] HDF5_DSpace_getData(string file, int index)
        {
            float[] x = null;
            string YDataPath = @"rec/Y/Data";

            long fileId = -1, spaceId = -1, dataId = -1;

            fileId = H5F.open(file, 0, (long)0);
            dataId = H5D.open(fileId, YDataPath);
            spaceId = H5D.get_space(dataId);


            long datatype = H5D.get_type(dataId);
            long objNativeType = H5T.get_native_type(datatype, H5T.direction_t.ASCEND);
            H5T.class_t objClass = H5T.get_class(objNativeType);
            long npoints = H5S.get_simple_extent_npoints(spaceId);
            if (objClass == H5T.class_t.REFERENCE)
            {
                long[] rdata = new long[npoints];
                var pinnedRdata = GCHandle.Alloc(rdata, GCHandleType.Pinned);
                var rstatus = H5D.read(dataId, objNativeType, H5S.ALL, H5S.ALL, 0, pinnedRdata.AddrOfPinnedObject());
                int i = index;
                long ObjectId = H5O.open_by_addr(fileId, (ulong)rdata[i]);
                x = HDF5_getDataSetContent<float>(ObjectId);
                GC.Collect(0);
                pinnedRdata.Free();
            }
            H5S.close(spaceId);
            H5T.close(objNativeType);
            H5T.close(datatype);
            H5D.close(dataId);
            H5F.close(fileId);


            return x;


        }


        /// <summary>
        /// Reads the name and data reference arrays of DataLog/Data, opens each pair by address,
        /// reads the name, and adds a definition plus an index entry "#" + name with value 0. Entry
        /// i matches reference i in DataLog/Data/Data, which HDF5_Datalog_LoadSignal relies on when
        /// it maps an ID back to a position. Definitions go straight into LAYER.SignalDefinitions
        /// rather than through AddSignalDefinition.
        /// </summary>
        private static async Task HDF5_Datalog_CreateDefinitions(string Path, LayerInfo LAYER)
        {
            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));
            int TaskFinished = await Task.Run(() =>
            {
                lock (LAYER)
                {
                    AldavelMatIO matio = new AldavelMatIO();
                    long OldVersionFileId = H5F.open(Path, 0, 0);
                    long Elements = H5D.open(OldVersionFileId, $@"DataLog/Data/ObjName");
                    long Datasets = H5D.open(OldVersionFileId, $@"DataLog/Data/Data");

                    // Reference datasets come back as longs because HDF5_getDataSetContent reads
                    // references as 64-bit values. It also closes Elements and Datasets here.
                    long[] dataSetContent = matio.HDF5_getDataSetContent<long>(Elements);
                    long[] dataSetReferneceArray = matio.HDF5_getDataSetContent<long>(Datasets);

                    for (int i = 0; i < dataSetContent.Length; i++)
                    {
                       int Progress = i * 100 / dataSetContent.Length;
                        if (dataSetContent.Length < 500 || i % (dataSetContent.Length / 100) == 0)
                            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + "/" + dataSetContent.Length, Progress));

                        long Element = H5O.open_by_addr(OldVersionFileId, (ulong)dataSetContent[i]);
                        long DataSet = H5O.open_by_addr(OldVersionFileId, (ulong)dataSetReferneceArray[i]);

                        long datatype = H5D.get_type(DataSet);
                        // Every pair gets a definition, whatever ArrayType turns out to be.
                        int ArrayType = matio.HDF5_GetDataType(datatype);

                        char[] NameReader = matio.HDF5_getDataSetContent<char>(Element);
                        string name = String.Join("", NameReader.Select(o => o.ToString()));

                        LAYER.SignalDefinitions.Add(new SignalDefinition() { Name = name});
                        LAYER.HDF5_IndexTable.Add(new Tuple<string, long>("#"+name, 0));
                        H5O.close(DataSet);
                        H5O.close(Element);
                    }
                    MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + dataSetContent.Length + "/" + dataSetContent.Length, 100));


                    H5D.close(Elements);
                    H5D.close(Datasets);
                    H5F.close(OldVersionFileId);
                    return 0;
                }
            });


        }
        /// <summary>
        /// Concat form of the HDF5 DataLog builder. It also reads the Rate references, and the
        /// file's maximum time is the largest rate[0] × element count over all signals: a rate of
        /// 0.001 with 20000 samples gives 20. The index entries go into a new list that becomes
        /// this file's table.
        /// </summary>
        private static async Task HDF5_Datalog_CreateDefinitions_Concat(string Path, LayerInfo LAYER)
        {
            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));
            int fileIndex = LAYER.FilePaths.IndexOf(Path);
            List<Tuple<string, long>> NewIndexes = new List<Tuple<string, long>>();
            int TaskFinished = await Task.Run(() =>
            {
                lock (LAYER)
                {
                    AldavelMatIO matio = new AldavelMatIO();
                    long OldVersionFileId = H5F.open(Path, 0, 0);
                    long Elements = H5D.open(OldVersionFileId, $@"DataLog/Data/ObjName");
                    long Datasets = H5D.open(OldVersionFileId, $@"DataLog/Data/Data");
                    long DeltaXArray = H5D.open(OldVersionFileId, $@"DataLog/Data/Rate");

                    long[] dataSetContent = matio.HDF5_getDataSetContent<long>(Elements);
                    long[] dataSetReferneceArray = matio.HDF5_getDataSetContent<long>(Datasets);

                    long[] dataSetDeltaXArray = matio.HDF5_getDataSetContent<long>(DeltaXArray);

                    float MaxTime = 0;
                    for (int i = 0; i < dataSetContent.Length; i++)
                    {
                        int Progress = i * 100 / dataSetContent.Length;
                        if (dataSetContent.Length < 500 || i % (dataSetContent.Length / 100) == 0)
                            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + "/" + dataSetContent.Length, Progress));
                        
                        long Element = H5O.open_by_addr(OldVersionFileId, (ulong)dataSetContent[i]);
                        long DataSet = H5O.open_by_addr(OldVersionFileId, (ulong)dataSetReferneceArray[i]);
                        long DeltaX = H5O.open_by_addr(OldVersionFileId, (ulong)dataSetDeltaXArray[i]);

                        long datatype = H5D.get_type(DataSet);
                        int ArrayType = matio.HDF5_GetDataType(datatype);

                        char[] NameReader = matio.HDF5_getDataSetContent<char>(Element);
                        string name = String.Join("", NameReader.Select(o => o.ToString()));

                        float[] Deltax = matio.HDF5_getDataSetContent<float>(DeltaX);

                        // HDF5_getDataSetSize returns the element count of the dataset, not its
                        // size in bytes.
                        long DatasetSize = AldavelMatIO.HDF5_getDataSetSize(DataSet);

                        MaxTime = Math.Max(MaxTime, (Deltax[0] * DatasetSize));

                        LAYER.SignalDefinitions.Add(new SignalDefinition() { Name = name });
                        NewIndexes.Add(new Tuple<string, long>("#"+name, 0));
                        H5O.close(DataSet);
                        H5O.close(Element);
                    }
                    // HDF5_IndexTables and MaxTimeValues receive this file's entries only after
                    // every signal has been read.
                    LAYER.HDF5_IndexTables.Add(NewIndexes);
                    LAYER.MaxTimeValues.Add(MaxTime);
                    MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + dataSetContent.Length + "/" + dataSetContent.Length, 100));


                    H5D.close(Elements);
                    H5D.close(Datasets);
                    H5F.close(OldVersionFileId);
                    return 0;
                }
            });


        }
        /// <summary>
        /// Runs only for a single-file DataLog layer of version 7.3 or above. The container's
        /// position in HDF5_IndexTable picks reference i in the Data and Rate arrays. The samples
        /// are read as floats, and the timestamps are j × rate[0]: rate 0.002 gives 0, 0.002,
        /// 0.004. An ID missing from the table gives position -1, the array access throws, and
        /// there is no catch here.
        /// </summary>
        public static void HDF5_Datalog_LoadSignal(BasicSignalContainer Container, LayerInfo LAYER)
        {
            if (LAYER.SignalDefinitions.Where(x => x.ID == Container.ID).FirstOrDefault() == null)
                return; // invalid ID
            AldavelMatIO Matio = new AldavelMatIO();
            if (LAYER.FileVersion > 7.2 && LAYER.StructureType == Model.StructureTypes.DataLog)
            {
                float[] time = null;
                float[] values = null;
                long fileId = H5F.open(LAYER.FilePaths[0], 0, 0);
                long nameArrayId = H5D.open(fileId, @"DataLog/Data/ObjName");
                long dataSetRefArrayID = H5D.open(fileId, @"DataLog/Data/Data");
                long DeltaXArrayID = H5D.open(fileId, @"DataLog/Data/Rate");

                long[] nameArray = Matio.HDF5_getDataSetContent<long>(nameArrayId);
                long[] dataSetRefArray = Matio.HDF5_getDataSetContent<long>(dataSetRefArrayID);
                long[] DeltaXArray = Matio.HDF5_getDataSetContent<long>(DeltaXArrayID);

                int i = LAYER.HDF5_IndexTable.IndexOf(LAYER.HDF5_IndexTable.Where(x => x.Item1 == Container.ID).FirstOrDefault());
                long SigID = H5O.open_by_addr(fileId, (ulong)DeltaXArray[i]);
                long dataId = H5O.open_by_addr(fileId, (ulong)dataSetRefArray[i]);

                // The first element of the referenced Rate dataset is the step between samples.
                float deltaX = Matio.HDF5_getDataSetContent<float>(SigID)[0];
                values = Matio.HDF5_getDataSetContent<float>(dataId);
                time = new float[values.Length];
                for (int j = 0; j < values.Length; j++)
                    time[j] = j * deltaX;
                Container.TimeStamps = time.ToList();
                Container.Values = values.ToList();
                H5O.close(SigID);
                H5O.close(dataId);
                H5D.close(nameArrayId);
                H5D.close(dataSetRefArrayID);
                H5D.close(DeltaXArrayID);
                H5F.close(fileId);
            }
        }
        /// <summary>
        /// Concat form of the HDF5 DataLog loader. It looks the ID up in this file's own table,
        /// found through HDF5_TableIndex, and appends the samples with the NaN separator and time
        /// shift for files after the first.
        /// </summary>
        public static void HDF5_Datalog_LoadSignal_Concat(BasicSignalContainer container, LayerInfo LAYER, int FileIndex)
        {
            if (LAYER.SignalDefinitions.Where(x => x.ID == container.ID).FirstOrDefault() == null)
                return; // invalid ID
            AldavelMatIO Matio = new AldavelMatIO();
            // Only the file's own version is checked here. The layer's StructureType is not
            // checked, unlike in the single-file form.
            if ((LAYER.DataFiles[FileIndex] as MatFile).MatFileVersion > 7.2)
            {
                float[] time = null;
                float[] values = null;
                long fileId = H5F.open(LAYER.FilePaths[FileIndex], 0, 0);
                long nameArrayId = H5D.open(fileId, @"DataLog/Data/ObjName");
                long dataSetRefArrayID = H5D.open(fileId, @"DataLog/Data/Data");
                long DeltaXArrayID = H5D.open(fileId, @"DataLog/Data/Rate");

                long[] nameArray = Matio.HDF5_getDataSetContent<long>(nameArrayId);
                long[] dataSetRefArray = Matio.HDF5_getDataSetContent<long>(dataSetRefArrayID);
                long[] DeltaXArray = Matio.HDF5_getDataSetContent<long>(DeltaXArrayID);

                var indexTables = LAYER.HDF5_IndexTables[HDF5_TableIndex(LAYER, FileIndex)];
                int i = indexTables.IndexOf(indexTables.Where(x => x.Item1 == container.ID).FirstOrDefault());
                long SigID = H5O.open_by_addr(fileId, (ulong)DeltaXArray[i]);
                long dataId = H5O.open_by_addr(fileId, (ulong)dataSetRefArray[i]);

                float deltaX = Matio.HDF5_getDataSetContent<float>(SigID)[0];
                values = Matio.HDF5_getDataSetContent<float>(dataId);
                time = new float[values.Length];
                for (int j = 0; j < values.Length; j++)
                    time[j] = j * deltaX;
                if (FileIndex > 0)
                {
                    float Offset = LAYER.GetMaxTimeOffset(FileIndex);
                    container.TimeStamps.Add(Offset - 0.5f);
                    container.Values.Add(float.NaN);
                    for (int j = 0; j < time.Count(); j++)
                    {
                        time[j] += Offset;
                    }
                }
                container.TimeStamps.AddRange(time.ToList());
                container.Values.AddRange(values.ToList());
                H5O.close(SigID);
                H5O.close(dataId);
                H5D.close(nameArrayId);
                H5D.close(dataSetRefArrayID);
                H5D.close(DeltaXArrayID);
                H5F.close(fileId);
            }
        }

        /// <summary>
        /// Walks every object of the file, then handles each dataset whose HDF5 type maps to a
        /// numeric code 0–9. A dataset whose full path is a time name, such as a top-level "Time",
        /// gets an index entry only. Any other gets both an index entry and a definition named by
        /// its full path, such as "group/speed". Character (10) and unrecognised (-1) types are
        /// skipped. LAYER.HDF5_IndexTable is replaced by the new list.
        /// </summary>
        private static async Task HDF5_Default_CreateDefinitions(string Path, LayerInfo LAYER)
        {
            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));
            MainWindow.ShowProgressBar(true);
            var matIO = new AldavelMatIO();
            long fileId = -1;
            var datasetNames = new List<string>();
            var groupNames = new List<string>();
      
            try
            {
                // fileId stays open through both tasks and is closed only at the end of the
                // method, because the dataset loop opens datasets through it.
                fileId = H5F.open(Path, 0, 0);
            }
            catch (Exception e)
            {
                Controller.LogError("Error Appeared in HDF5_Default_CreateDefinitions while  ishdf5 check :\n" + e.Message);
            }
            int TaskFinished = await Task.Run(() =>
            {
                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));

                try
                {
                    // Exceptions from the walk are swallowed, and whatever was collected before
                    // them stays in the lists.
                    H5O.visit(fileId, H5.index_t.NAME, H5.iter_order_t.INC, (long id, IntPtr namePtr, ref H5O.info_t info, IntPtr op_data) =>
                    {
                        var name = Marshal.PtrToStringAnsi(namePtr);
                        H5O.info_t datasetInfo = new H5O.info_t();
                        H5O.get_info_by_name(id, name, ref datasetInfo);

                        if (datasetInfo.type == H5O.type_t.DATASET)
                        {
                            datasetNames.Add(name);
                        }
                        else if (datasetInfo.type == H5O.type_t.GROUP)
                        {
                            groupNames.Add(name);
                        }

                        return 0;
                    }, IntPtr.Zero);

                }
                catch (Exception e)
                {

                }
                return 1;
            });

            List<Tuple<string, long>> IndexTable = new List<Tuple<string, long>>();
            List<SignalDefinition> NewDefs = new List<SignalDefinition>();
            MainWindow.ShowProgressBar(true);
            TaskFinished = await Task.Run(() =>
            {

                foreach (var dataset in datasetNames)
                {
                    // TimeNames is matched against the full path, so only top-level time datasets
                    // are treated as time. A nested "data/Time" becomes a signal.
                    if (TimeNames.Contains(dataset))
                    {
                       
                            long DataId = H5D.open(fileId, dataset);
                            // H5D.get_type gives the stored type, which H5T.equal compares exactly
                            // against the native types. A dataset stored with a non-native byte
                            // order therefore maps to -1 and is skipped.
                            int ArrayType = matIO.HDF5_GetDataType(H5D.get_type(DataId));
                            if (ArrayType < 10 && ArrayType > -1)
                            {
                                var DatasetSplitted = dataset.Split('/');
                                string currentDatasetname = DatasetSplitted[DatasetSplitted.Length - 1];

                                // DataId is stored and then closed right away.
                                // HDF5_Default_LoadSignal reopens datasets by the path in Item1,
                                // so this number is not used for reading.
                                IndexTable.Add(new Tuple<string, long>("#" + dataset, DataId));
                                
                            }
                            H5D.close(DataId);                       

                    }
                    else
                    {
                        long DataId = H5D.open(fileId, dataset);
                        int ArrayType = matIO.HDF5_GetDataType(H5D.get_type(DataId));
                        var ds = H5S.get_simple_extent_npoints(H5D.get_space(DataId));
                        if (ArrayType < 10 && ArrayType > -1)
                        {
                            var DatasetSplitted = dataset.Split('/');
                            string currentDatasetname = DatasetSplitted[DatasetSplitted.Length - 1];
                            IndexTable.Add(new Tuple<string, long>("#" + dataset, DataId));
                            NewDefs.Add(new SignalDefinition() { Name = dataset });

                        }
                        H5D.close(DataId);

                    }

                    int i = datasetNames.IndexOf(dataset);
                    // Equals (i + 1) / count × 100, which gives 50 for i = 24 of 50 datasets. i
                    // comes from IndexOf, which for the unique paths from the walk is the loop
                    // position.
                    int DatasetPercent = (int)(((double)datasetNames.Count() - (double)(datasetNames.Count() - (i + 1))) / datasetNames.Count() * 100d);
                    int DatasetTick = (int)(datasetNames.Count() / 100);
                    if (DatasetTick == 0)
                        DatasetTick = 1;

                    // Below 500 datasets every one reports. From 500 up, only every (count /
                    // 100)-th reports, and the divisor is then at least 5.
                    if (datasetNames.Count() < 500 || i % (datasetNames.Count() / 100) == 0)
                    {
                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + " of " + datasetNames.Count(), DatasetPercent));
                    }
                }

                return 1;
            });
            TaskFinished = await Task.Run(() =>
            {
                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Adding Definitions" , 100));
                return 1;
            });

            LAYER.AddSignalDefinitions(NewDefs);
            // The table is replaced rather than appended to, so any earlier table on the layer is
            // dropped.
            LAYER.HDF5_IndexTable = IndexTable;

            H5F.close(fileId);
        }

        /// <summary>
        /// Same as HDF5_Default_CreateDefinitions, but each accepted top-level time dataset also
        /// appends its maximum value to LAYER.MaxTimeValues. The index list becomes this file's
        /// table in HDF5_IndexTables instead of replacing HDF5_IndexTable.
        /// </summary>
        private static async Task HDF5_Default_CreateDefinitions_Concat(string Path, LayerInfo LAYER)
        {
            MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));
            MainWindow.ShowProgressBar(true);
            var matIO = new AldavelMatIO();
            long fileId = -1;
            var datasetNames = new List<string>();
            var groupNames = new List<string>();

            try
            {
                fileId = H5F.open(Path, 0, 0);
            }
            catch (Exception e)
            {
                Controller.LogError("Error Appeared in HDF5_Default_CreateDefinitions while  ishdf5 check :\n" + e.Message);
            }
            int TaskFinished = await Task.Run(() =>
            {
                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:", 0));

                try
                {
                    H5O.visit(fileId, H5.index_t.NAME, H5.iter_order_t.INC, (long id, IntPtr namePtr, ref H5O.info_t info, IntPtr op_data) =>
                    {
                        var name = Marshal.PtrToStringAnsi(namePtr);
                        H5O.info_t datasetInfo = new H5O.info_t();
                        H5O.get_info_by_name(id, name, ref datasetInfo);

                        if (datasetInfo.type == H5O.type_t.DATASET)
                        {
                            datasetNames.Add(name);
                        }
                        else if (datasetInfo.type == H5O.type_t.GROUP)
                        {
                            groupNames.Add(name);
                        }

                        return 0;
                    }, IntPtr.Zero);

                }
                catch (Exception e)
                {

                }
                return 1;
            });


            List<Tuple<string, long>> IndexTable = new List<Tuple<string, long>>();
            List<SignalDefinition> NewDefs = new List<SignalDefinition>();
            MainWindow.ShowProgressBar(true);
            TaskFinished = await Task.Run(() =>
            {

                foreach (var dataset in datasetNames)
                {
                    if (TimeNames.Contains(dataset))
                    {
                        
                            long DataId = H5D.open(fileId, dataset);
                            int ArrayType = matIO.HDF5_GetDataType(H5D.get_type(DataId));
                            if (ArrayType < 10 && ArrayType > -1)
                            {
                                var DatasetSplitted = dataset.Split('/');
                                string currentDatasetname = DatasetSplitted[DatasetSplitted.Length - 1];

                                IndexTable.Add(new Tuple<string, long>("#" + dataset, DataId));


                                // Reading through HDF5_getDataSetContent closes DataId. If a file
                                // has several top-level time datasets, such as "Time" and "t",
                                // each one adds its own maximum.
                                float[] Times = matIO.HDF5_getDataSetContent<float>(DataId);
                                LAYER.MaxTimeValues.Add(Times.Max());


                            }

                            H5D.close(DataId);

                        

                    }
                    else
                    {
                        long DataId = H5D.open(fileId, dataset);
                        int ArrayType = matIO.HDF5_GetDataType(H5D.get_type(DataId));
                        var ds = H5S.get_simple_extent_npoints(H5D.get_space(DataId));
                        if (ArrayType < 10 && ArrayType > -1)
                        {
                            var DatasetSplitted = dataset.Split('/');
                            string currentDatasetname = DatasetSplitted[DatasetSplitted.Length - 1];
                            IndexTable.Add(new Tuple<string, long>("#" + dataset, DataId));
                            NewDefs.Add(new SignalDefinition() { Name = dataset });

                        }
                        H5D.close(DataId);

                    }

                    int i = datasetNames.IndexOf(dataset);
                    int DatasetPercent = (int)(((double)datasetNames.Count() - (double)(datasetNames.Count() - (i + 1))) / datasetNames.Count() * 100d);
                    int DatasetTick = (int)(datasetNames.Count() / 100);
                    if (DatasetTick == 0)
                        DatasetTick = 1;

                    if (datasetNames.Count() < 500 || i % (datasetNames.Count() / 100) == 0)
                    {
                        MainWindow.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions:\n" + i + " of " + datasetNames.Count(), DatasetPercent));
                    }
                }

                return 1;
            });
            TaskFinished = await Task.Run(() =>
            {
                MainWindow.ProgressHandler.Report(new Tuple<string, int>("Adding Definitions", 100));
                return 1;
            });

            LAYER.AddSignalDefinitions(NewDefs);
            LAYER.HDF5_IndexTables.Add(IndexTable);

            H5F.close(fileId);
        }

        /// <summary>
        /// Loads a signal from a single-file default layer of version 7.3 or above. It takes the
        /// time dataset from the first index entry whose name after '#' is a time name, opens that
        /// dataset and the one named by the container's path, and reads both as float. If either
        /// open fails, whatever did open is closed and the container is left unchanged. Errors go
        /// to the console, not to the log.
        /// </summary>
        internal static void HDF5_Default_LoadSignal(BasicSignalContainer container, LayerInfo LAYER)
        {
            try
            {
                AldavelMatIO Matio = new AldavelMatIO();
                if (LAYER.FileVersion > 7.2 && LAYER.StructureType == Model.StructureTypes.Default)
                {
                    float[] time = null;
                    float[] values = null;
                    string name = "";
                    long fileId = H5F.open(LAYER.FilePaths[0], 0, 0);
                    // An entry name is "#" + path, so Split('#')[1] recovers the path: "#Time"
                    // gives "Time".
                    var TimeTuple = LAYER.HDF5_IndexTable.Where(x => TimeNames.Contains(x.Item1.Split('#')[1])).FirstOrDefault();
                    if (TimeTuple != null)
                    {
                        name = TimeTuple.Item1.Split('#')[1];
                    }
                    // With no time entry, the name stays empty, the open fails with a negative id,
                    // and the guard below returns.
                    long TimeId = H5D.open(fileId, name);
                    long SigID = H5D.open(fileId, container.Name);

                    if (TimeId < 0 || SigID < 0)
                    {
                        if (TimeId >= 0)
                            H5D.close(TimeId);
                        if (SigID >= 0)
                            H5D.close(SigID);
                        H5F.close(fileId);
                        return;
                    }
                    values = Matio.HDF5_getDataSetContent<float>(SigID);
                    time = Matio.HDF5_getDataSetContent<float>(TimeId);

                    container.TimeStamps = time.ToList();
                    container.Values = values.ToList();



                    H5D.close(SigID);
                    H5D.close(TimeId);
                    H5F.close(fileId);
                }
            }
            catch (Exception EX)
            {
                Console.WriteLine("ERROR in AldavelMatIO, HDF5_Default_LoadSignal:\n" + EX.Message);
            }
        }
        /// <summary>
        /// Builds a signal across all files of a concatenated layer. For each file in DataFiles
        /// order, it calls the _Concat loader chosen by version (above 7.2 means HDF5) and by
        /// MAT_File_Type. Each loader appends, so earlier files' samples come first. Atlas applies
        /// to csmatio files only, because the HDF5 loader never tags a file ATLAS. The container's
        /// lists must exist and normally start empty.
        /// </summary>
        internal static void LoadSignal_Concat(BasicSignalContainer container, LayerInfo LAYER)
        {
            
            // The foreach casts every entry to MatFile, so an entry of another type throws here,
            // while a null entry is skipped.
            foreach (MatFile dataFile in LAYER.DataFiles)
            {
                if (dataFile != null)
                {
                    // IndexOf gives the first position of this object, which is its own position
                    // unless the same MatFile appears twice.
                    int fileindex = LAYER.DataFiles.IndexOf(dataFile);
                    if (dataFile.MatFileVersion > 7.2)
                    {
                        switch (dataFile.MAT_File_Type)
                        {
                            case MatFile.MATFILETYPES.DEFAULT:
                                HDF5_Default_LoadSignal_Concat(container, LAYER,fileindex);
                                break;
                            case MatFile.MATFILETYPES.DSPACE:
                                HDF5_DSpace_LoadSignal_Concat(container, LAYER, fileindex);
                                break;
                            case MatFile.MATFILETYPES.DATALOG:
                                HDF5_Datalog_LoadSignal_Concat(container, LAYER, fileindex);
                                break;
                        }
                    }
                    else
                    {
                        switch (dataFile.MAT_File_Type)
                        {
                            case MatFile.MATFILETYPES.DEFAULT:

                                CSMatIO_Default_LoadSignalFromData_Concat(container, LAYER , fileindex);
                                break;
                            case MatFile.MATFILETYPES.DSPACE:
                                CSMatIO_DSpace_LoadSignalFromData_Concat(container, LAYER, fileindex);
                                break;
                            case MatFile.MATFILETYPES.DATALOG:
                                CSMatIO_Datalog_LoadSignalFromData_Concat(container, LAYER, fileindex);
                                break;
                            case MatFile.MATFILETYPES.ATLAS:
                                CSMatIO_ATLAS_LoadSignalFromData_Concat(container, LAYER, fileindex);
                                break;
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Concat form of the HDF5 default loader. It needs StructureType Concat, which
        /// LoadMatFile_Concat sets, and otherwise does nothing. It appends with the NaN separator
        /// and time shift for files after the first.
        /// </summary>
        internal static void HDF5_Default_LoadSignal_Concat(BasicSignalContainer container, LayerInfo LAYER,int fileIndex)
        {
            try
            {
                AldavelMatIO Matio = new AldavelMatIO();
                if ((LAYER.DataFiles[fileIndex] as MatFile).MatFileVersion > 7.2 && LAYER.StructureType == Model.StructureTypes.Concat)
                {
                    float[] time = null;
                    float[] values = null;
                    string name = "";
                    long fileId = H5F.open(LAYER.FilePaths[fileIndex], 0, 0);
                    // Searches only this file's table, found through HDF5_TableIndex.
                    var TimeTuple = LAYER.HDF5_IndexTables[HDF5_TableIndex(LAYER, fileIndex)].Where(x => TimeNames.Contains(x.Item1.Split('#')[1])).FirstOrDefault();
                    if (TimeTuple != null)
                    {
                        name = TimeTuple.Item1.Split('#')[1];
                    }
                    long TimeId = H5D.open(fileId, name);
                    long SigID = H5D.open(fileId, container.Name);

                    if (TimeId < 0 || SigID < 0)
                    {
                        if (TimeId >= 0)
                            H5D.close(TimeId);
                        if (SigID >= 0)
                            H5D.close(SigID);
                        H5F.close(fileId);
                        return;
                    }
                    values = Matio.HDF5_getDataSetContent<float>(SigID);
                    time = Matio.HDF5_getDataSetContent<float>(TimeId);
                    if (fileIndex > 0)
                    {
                        float Offset = LAYER.GetMaxTimeOffset(fileIndex);
                        container.TimeStamps.Add(Offset - 0.5f);
                        container.Values.Add(float.NaN);
                        for (int j = 0; j < time.Count(); j++)
                        {
                            time[j] += Offset;
                        }
                    }
                    container.TimeStamps.AddRange(time.ToList());
                    container.Values.AddRange(values.ToList());
                    H5D.close(SigID);
                    H5D.close(TimeId);
                    H5F.close(fileId);
                }
            }
            catch (Exception EX)
            {
                Console.WriteLine("ERROR in AldavelMatIO, HDF5_Default_LoadSignal:\n" + EX.Message);
            }
        }

        #region HDF5 Helper
        /// <summary>
        /// Returns the dataset's element count from its dataspace, for example 5000 for a 1×5000
        /// array. The storage size, class and type code are computed along the way but do not
        /// change the result.
        /// </summary>
        public static long HDF5_getDataSetSize(long DataSet_ID)
        {
            long datatype = H5D.get_type(DataSet_ID);
            AldavelMatIO Matio = new AldavelMatIO();

            long objNativeType = H5T.get_native_type(datatype, H5T.direction_t.ASCEND);
            H5T.class_t objClass = H5T.get_class(objNativeType);
            ulong StorageSize = H5D.get_storage_size(DataSet_ID);
            long dspace = H5D.get_space(DataSet_ID);
            long datasetLength = H5S.get_simple_extent_npoints(dspace);

            if (objClass == H5T.class_t.FLOAT)
                StorageSize = (ulong)(8 * datasetLength);
            int ArrayType = Matio.HDF5_GetDataType(datatype);

            return (datasetLength);
        }

        /// <summary>
        /// Reads a whole dataset into a buffer of the .NET type that matches its HDF5 type code,
        /// then converts each element to T with Convert.ChangeType. A double dataset read as float
        /// is narrowed this way, and a reference dataset read as long keeps the raw 64-bit values.
        /// An unknown type code matches no case and returns null. DataSet_ID is closed before
        /// returning, so the caller must not read from that id again.
        /// </summary>
        public T[] HDF5_getDataSetContent<T>(long DataSet_ID)
        {
            var data = new T[0];
            data = null;
            long datatype = H5D.get_type(DataSet_ID);

            long objNativeType = H5T.get_native_type(datatype, H5T.direction_t.ASCEND);
            H5T.class_t objClass = H5T.get_class(objNativeType);
            ulong StorageSize = H5D.get_storage_size(DataSet_ID);
            long dspace = H5D.get_space(DataSet_ID);
            long datasetLength = H5S.get_simple_extent_npoints(dspace);

            if (objClass == H5T.class_t.FLOAT)
                StorageSize = (ulong)(8 * datasetLength);

            int ArrayType = HDF5_GetDataType(datatype);
            // References get code 6, so they are read into an Int64 buffer.
            if (objClass == H5T.class_t.REFERENCE)
                ArrayType = 6;
            GCHandle pinnedPayload = default(GCHandle);

            switch (ArrayType)
            {
                case 0:
                    var data_i8 = new sbyte[datasetLength];
                    // Each case pins its buffer so the native read can write into managed memory,
                    // then converts the buffer and unpins it.
                    pinnedPayload = GCHandle.Alloc(data_i8, GCHandleType.Pinned);
                    var status_i8 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_i8, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_i8 = null;
                    pinnedPayload.Free();
                    break;
                case 1:
                    var data_u8 = new byte[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_u8, GCHandleType.Pinned);
                    var status_u8 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_u8, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_u8 = null;
                    pinnedPayload.Free();
                    break;
                case 2:
                    var data_i16 = new Int16[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_i16, GCHandleType.Pinned);
                    var status_i16 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_i16, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_i16 = null;
                    pinnedPayload.Free();
                    break;
                case 3:
                    var data_u16 = new UInt16[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_u16, GCHandleType.Pinned);
                    var status_u16 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_u16, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_u16 = null;
                    pinnedPayload.Free();
                    break;
                case 4:
                    var data_i32 = new Int32[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_i32, GCHandleType.Pinned);
                    var status_i32 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_i32, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_i32 = null;
                    pinnedPayload.Free();
                    break;
                case 5:
                    var data_u32 = new UInt32[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_u32, GCHandleType.Pinned);
                    var status_u32 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_u32, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_u32 = null;
                    pinnedPayload.Free();
                    break;
                case 6:
                    var data_i64 = new Int64[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_i64, GCHandleType.Pinned);
                    var status_i64 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_i64, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_i64 = null;
                    pinnedPayload.Free();
                    break;
                case 7:
                    var data_u64 = new UInt64[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_u64, GCHandleType.Pinned);
                    var status_u64 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_u64, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_u64 = null;
                    pinnedPayload.Free();
                    break;
                // Codes 9 and 8 are float and double, following HDF5_GetDataType; the cases appear
                // in that swapped order.
                case 9:
                    var data_f32 = new float[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_f32, GCHandleType.Pinned);
                    var status_f32 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_f32, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_f32 = null;
                    pinnedPayload.Free();
                    break;
                case 8:
                    var data_f64 = new double[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_f64, GCHandleType.Pinned);
                    var status_f64 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_f64, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_f64 = null;
                    pinnedPayload.Free();
                    break;
                case 10:
                    var data_c16 = new char[datasetLength];
                    pinnedPayload = GCHandle.Alloc(data_c16, GCHandleType.Pinned);
                    var status_c16 = H5D.read(DataSet_ID, datatype, H5S.ALL, H5S.ALL, 0, pinnedPayload.AddrOfPinnedObject());
                    data = Array.ConvertAll(data_c16, x => (T)Convert.ChangeType(x, typeof(T)));
                    data_c16 = null;
                    pinnedPayload.Free();
                    break;
            }

            H5D.close(DataSet_ID);

            GC.Collect(0);
            return data;
        }

        /// <summary>
        /// Maps an HDF5 type id to a code by exact equality with the native types: 0–7 for signed
        /// and unsigned 8- to 64-bit integers in that order, 8 for double, 9 for float, 10 for
        /// char, and -1 for anything else. Callers treat 0–9 as numeric, and HDF5_getDataSetContent
        /// switches on these codes, so the two must stay in step.
        /// </summary>
        public int HDF5_GetDataType(long ObjectType_ID)
        {
            int ArrayType = -1;
            if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_INT8))
                ArrayType = 0;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_UINT8))
                ArrayType = 1;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_INT16))
                ArrayType = 2;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_UINT16))
                ArrayType = 3;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_INT32))
                ArrayType = 4;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_UINT32))
                ArrayType = 5;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_INT64))
                ArrayType = 6;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_UINT64))
                ArrayType = 7;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_DOUBLE))
                ArrayType = 8;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_FLOAT))
                ArrayType = 9;
            else if (1 == H5T.equal(ObjectType_ID, H5T.NATIVE_CHAR))
                ArrayType = 10;

            return ArrayType;
        }

        /// <summary>
        /// Returns a new empty list and reads nothing.
        /// </summary>
        public List<long> GetDataSetIDs()
        {
            List<long> Sets = new List<long>();


            return Sets;
        }

        #endregion

        #endregion
        #endregion
        #endregion
    }
}
