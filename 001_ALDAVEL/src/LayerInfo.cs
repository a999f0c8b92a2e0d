using ALDAVEL.LIVE_Data;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using ALDAVEL.Objects;
using org.mariuszgromada.math.mxparser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace ALDAVEL
{
    /// <summary>
    /// One data layer: the source files the loaders fill (MAT/HDF5, TDMS, CSV or live CAN data),
    /// the signal definitions found there and the loaded signals, and the layer's offsets.
    /// A loaded signal is a BasicSignalContainer that replaced its plain definition in
    /// SignalDefinitions; a computed virtual channel is a container marked IsVirtualChannel.
    /// The constructor creates no WPF object: Color and CAN_Man stay null until the program sets
    /// them.
    /// </summary>
    public class LayerInfo
    {
        private readonly Model model;

        public LayerInfo(Model model)
        {
            this.model = model;
        }

        #region Properties
        public int Number { get; set; }
        public string FileName { get; set; } = "";
        public string Title { get; set; } = "";
        public Brush Color { get; set; }
        public float FileVersion { get; set; }
        public bool IsActive { get; set; }
        public bool BusyLoadingFile { get; set; }
        public Model.StructureTypes StructureType { get; set; } = Model.StructureTypes.NotSet;

        /// <summary>
        /// Shift of the layer's data on the time axis: plot time = data time + TimeVectorOffset.
        /// </summary>
        public float TimeVectorOffset { get; private set; }

        /// <summary>
        /// Shift between the layer's data and its video: data time = video time + VideoDataOffset.
        /// </summary>
        public float VideoDataOffset { get; private set; }

        public bool IsLiveData
        {
            get { return StructureType == Model.StructureTypes.CAN; }
        }

        public bool isConcatenated
        {
            get { return StructureType == Model.StructureTypes.Concat; }
        }

        public bool HasData
        {
            get { return SignalDefinitions.Count > 0; }
        }

        public CAN_Manager CAN_Man { get; set; }
        public SessionInfo sessionInfo { get; set; } = new SessionInfo();

        public List<SignalDefinition> SignalDefinitions { get; } = new List<SignalDefinition>();
        public List<DataFile> DataFiles { get; } = new List<DataFile>();
        public List<string> FilePaths { get; } = new List<string>();
        public List<BasicSignalContainer> BasicSignals { get; } = new List<BasicSignalContainer>();
        public List<MySignal> SignalBuffer { get; } = new List<MySignal>();
        public List<float> MaxTimeValues { get; } = new List<float>();
        public List<int> MaxTimeIndexes { get; } = new List<int>();
        public List<string> SignalNames { get; set; } = new List<string>();
        public List<Tuple<string, long>> HDF5_IndexTable { get; set; } = new List<Tuple<string, long>>();
        public List<List<Tuple<string, long>>> HDF5_IndexTables { get; } = new List<List<Tuple<string, long>>>();
        #endregion

        #region Setup
        public void AddSignalDefinition(SignalDefinition definition)
        {
            SignalDefinitions.Add(definition);
        }

        public void AddSignalDefinitions(List<SignalDefinition> definitions)
        {
            SignalDefinitions.AddRange(definitions);
        }

        /// <summary>
        /// Adds a signal that already holds its values (CSV and text imports).
        /// </summary>
        public void AddBasicSignalContainer(BasicSignalContainer container)
        {
            SignalDefinitions.Add(container);
            BasicSignals.Add(container);
        }

        /// <summary>
        /// Adds a signal with values; if the layer has one with the same ID, the new values and
        /// times are appended to it (live data arrives in pieces).
        /// </summary>
        public void AddSignalValueContainer(BasicSignalContainer container)
        {
            BasicSignalContainer existing = BasicSignals.Where(x => x.ID == container.ID && !x.IsVirtualChannel).FirstOrDefault();
            if (existing == null)
            {
                AddBasicSignalContainer(container);
                return;
            }
            existing.Values.AddRange(container.Values);
            existing.TimeStamps.AddRange(container.TimeStamps);
            if (!string.IsNullOrEmpty(container.Unit))
                existing.Unit = container.Unit;
            foreach (float v in container.Values)
            {
                if (float.IsNaN(v)) continue;
                if (float.IsNaN(existing.Minimum) || v < existing.Minimum) existing.Minimum = v;
                if (float.IsNaN(existing.Maximum) || v > existing.Maximum) existing.Maximum = v;
            }
        }

        /// <summary>
        /// Empties the layer: definitions, loaded signals, files and index tables. Offsets, colour,
        /// session info and the CAN manager stay; a running live stream is stopped.
        /// </summary>
        public void ClearLayer()
        {
            if (CAN_Man != null && CAN_Man.Reading)
                GoLive(false);
            SignalDefinitions.Clear();
            DataFiles.Clear();
            FilePaths.Clear();
            BasicSignals.Clear();
            SignalBuffer.Clear();
            MaxTimeValues.Clear();
            MaxTimeIndexes.Clear();
            SignalNames = new List<string>();
            HDF5_IndexTable = new List<Tuple<string, long>>();
            HDF5_IndexTables.Clear();
            FileName = "";
            Title = "";
            FileVersion = 0;
            StructureType = Model.StructureTypes.NotSet;
        }

        /// <summary>
        /// activate = true shows the layer (adds it to ActiveLayerInfo in layer order),
        /// false hides it.
        /// </summary>
        public void DeActivate(bool activate)
        {
            IsActive = activate;
            if (activate)
            {
                if (model.ActiveLayerInfo.Contains(this)) return;
                int i = 0;
                while (i < model.ActiveLayerInfo.Count && model.ActiveLayerInfo[i].Number < Number)
                    i++;
                model.ActiveLayerInfo.Insert(i, this);
            }
            else
                model.ActiveLayerInfo.Remove(this);
        }
        #endregion

        #region Offsets and time
        public void SetTimeVectorOffset(float offset)
        {
            TimeVectorOffset = offset;
            if (Number >= 1 && Number <= model.Offsets.Count)
                model.Offsets[Number - 1] = offset;
        }

        /// <summary>
        /// Sets the video-data offset; the model notes when it differs from the one in the session
        /// file, so the program can offer to save it.
        /// </summary>
        public void SetVideoDataOffset(float offset)
        {
            VideoDataOffset = offset;
            if (Number >= 1 && Number <= model.isV2DOffsetChanged.Length)
                model.isV2DOffsetChanged[Number - 1] = sessionInfo == null || (float)sessionInfo.V2D_Offset != offset;
        }

        public float ConvertToVideoTime(float dataTime)
        {
            return dataTime - VideoDataOffset;
        }

        public float ConvertFromVideoTime(float videoTime)
        {
            return videoTime + VideoDataOffset;
        }

        /// <summary>
        /// Start time of file fileindex of a concatenated layer: the earlier files' lengths plus one
        /// second of gap after each, so the NaN separator the loaders put at offset - 0.5 lies
        /// between two files.
        /// </summary>
        public float GetMaxTimeOffset(int fileindex)
        {
            float offset = 0;
            for (int i = 0; i < fileindex && i < MaxTimeValues.Count; i++)
                offset += MaxTimeValues[i] + 1f;
            return offset;
        }

        /// <summary>
        /// Index of the last time at or before value; -1 if value lies before the first or after
        /// the last time (or there are none).
        /// </summary>
        internal static int TimeIndex(float value, IList<float> time)
        {
            if (time == null || time.Count == 0) return -1;
            if (value > time[time.Count - 1]) return -1;
            int lo = 0, hi = time.Count - 1, idx = -1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (time[mid] <= value) { idx = mid; lo = mid + 1; }
                else hi = mid - 1;
            }
            return idx;
        }

        /// <summary>
        /// Index of the sample of the signal at the cursor (cursor shifted by the time offset).
        /// </summary>
        public int GetDataIndex(MySignal signal)
        {
            BasicSignalContainer container = FindContainer(signal);
            if (container == null) return -1;
            return container.GetCursorIndex(model.cursorPosition - TimeVectorOffset, 0);
        }

        /// <summary>
        /// Same as GetDataIndex for live and multi-rate layers, where each signal has its own
        /// time vector; found by ID, else by name.
        /// </summary>
        public int GetLiveDataIndex(MySignal signal)
        {
            if (signal == null) return -1;
            BasicSignalContainer container = FindContainer(signal);
            if (container == null)
                container = BasicSignals.Where(x => x.Name == signal.Name).FirstOrDefault();
            if (container == null) return -1;
            return container.GetCursorIndex(model.cursorPosition - TimeVectorOffset, 0);
        }

        public int getMinRangeIndex(string ID)
        {
            return RangeIndex(ID, true);
        }

        public int getMaxRangeIndex(string ID)
        {
            return RangeIndex(ID, false);
        }

        /// <summary>
        /// First (or last) index of the range the statistics are taken over: between cursor and
        /// reference cursor while the reference flag is on, else the visible plot range. Clamped
        /// to the data; -1 when the range misses it.
        /// </summary>
        private int RangeIndex(string ID, bool first)
        {
            float start = (model.isRefFlagOn ? Math.Min(model.cursorPosition, model.RefCursorPosition) : model.PlotActualMin) - TimeVectorOffset;
            float end = (model.isRefFlagOn ? Math.Max(model.cursorPosition, model.RefCursorPosition) : model.PlotActualMax) - TimeVectorOffset;
            List<float> time = GetTimeStamps(ID);
            if (time == null || time.Count == 0 || end < time[0] || start > time[time.Count - 1]) return -1;
            return first ? Math.Max(TimeIndex(start, time), 0) : TimeIndex(Math.Min(end, time[time.Count - 1]), time);
        }

        private List<float> GetTimeStamps(string ID)
        {
            BasicSignalContainer container = SignalDefinitions.Where(x => x.ID == ID && !x.IsVirtualChannel).FirstOrDefault() as BasicSignalContainer;
            if (container == null)
                container = SignalDefinitions.Where(x => x.ID == ID && x.IsVirtualChannel).FirstOrDefault() as BasicSignalContainer;
            if (container == null)
                container = BasicSignals.Where(x => x.ID == ID).FirstOrDefault();
            return container != null ? container.TimeStamps : null;
        }

        private BasicSignalContainer FindContainer(MySignal signal)
        {
            if (signal == null) return null;
            BasicSignalContainer container = SignalDefinitions.Where(x => x.ID == signal.ID && x.IsVirtualChannel == signal.IsVirtualChannel).FirstOrDefault() as BasicSignalContainer;
            if (container == null && !signal.IsVirtualChannel)
                container = BasicSignals.Where(x => x.ID == signal.ID).FirstOrDefault();
            return container;
        }
        #endregion

        #region Signals
        /// <summary>
        /// Loads the recorded signal with this ID from the layer's source (through
        /// IO_Manager.LoadSignalFromData, by StructureType) and returns it; the ID of a virtual
        /// channel is handed on to LoadChannelFromLayer. Null if the layer has neither.
        /// </summary>
        public MySignal LoadSignalFromLayer(string ID)
        {
            BasicSignalContainer container = LoadContainer(ID);
            if (container == null) return LoadChannelFromLayer(ID);
            return CreateSignal(container);
        }

        /// <summary>
        /// Returns the virtual channel with this ID computed on this layer; null if it can't be.
        /// </summary>
        public MySignal LoadChannelFromLayer(string ID)
        {
            VCDefinition definition = FindVC(ID);
            if (definition == null) return null;
            BasicSignalContainer container = GetVCContainer(definition);
            if (container == null) return null;
            MySignal signal = CreateSignal(container);
            signal.Name = definition.Name;
            signal.DisplayName = definition.Name;
            return signal;
        }

        /// <summary>
        /// Time vector of the virtual channel on this layer (computed if needed); null if none.
        /// </summary>
        public float[] GetVCTimeVector(VCDefinition vc)
        {
            if (vc == null) return null;
            BasicSignalContainer container = GetVCContainer(vc);
            return container != null ? container.TimeStamps.ToArray() : null;
        }

        /// <summary>
        /// The loaded container of a recorded signal, loading it first if needed.
        /// </summary>
        private BasicSignalContainer LoadContainer(string ID)
        {
            if (string.IsNullOrEmpty(ID)) return null;
            SignalDefinition definition = SignalDefinitions.Where(x => x.ID == ID && !x.IsVirtualChannel).FirstOrDefault();
            if (definition != null && !(definition is BasicSignalContainer))
            {
                IO_Manager.LoadSignalFromData(ID, this);
                definition = SignalDefinitions.Where(x => x.ID == ID && !x.IsVirtualChannel).FirstOrDefault();
            }
            BasicSignalContainer container = definition as BasicSignalContainer;
            if (container == null)
                container = BasicSignals.Where(x => x.ID == ID && !x.IsVirtualChannel).FirstOrDefault();
            return container;
        }

        private MySignal CreateSignal(BasicSignalContainer container)
        {
            MySignal signal = new MySignal(model);
            signal.Name = container.Name;
            signal.DisplayName = container.Name;
            signal.SourceGroup = container.SourceGroup;
            if (container.Group != container.SourceGroup)
                signal.Group = container.Group;
            signal.IsVirtualChannel = container.IsVirtualChannel;
            signal.Unit = container.Unit ?? "";
            signal.EnumName = container.EnumName ?? "";
            if (model.Workbook != null)
            {
                EnumCategory category = model.Workbook.EnumCategories.Where(x => x.AssignedSignals.Any(a => a.ID == signal.ID)).FirstOrDefault();
                if (category != null)
                    signal.EnumName = category.Name;
            }
            signal.Layer = Number;
            signal.Values = container.Values.ToArray();
            signal.AbsoluteMinimum = signal.CalculateAbsMinValue();
            signal.AbsoluteMaximum = signal.CalculateAbsMaxValue();
            return signal;
        }
        #endregion

        #region Virtual channels
        /// <summary>
        /// The definition for a channel ID: "#Name" (VCDefinition.ID), "Group#Name" or a bare name.
        /// </summary>
        private VCDefinition FindVC(string ID)
        {
            if (string.IsNullOrEmpty(ID)) return null;
            VCDefinition definition = model.VirtualChannel_Definitions.Where(x => x.ID == ID || x.SignalID == ID).FirstOrDefault();
            if (definition == null)
            {
                string name = ID.Contains('#') ? ID.Substring(ID.IndexOf('#') + 1) : ID;
                definition = model.VirtualChannel_Definitions.Where(x => x.Name == name).FirstOrDefault();
            }
            return definition;
        }

        private BasicSignalContainer GetVCContainer(VCDefinition definition)
        {
            BasicSignalContainer container = SignalDefinitions.Where(x => x.IsVirtualChannel && x.Name == definition.Name).FirstOrDefault() as BasicSignalContainer;
            if (container == null)
            {
                CalculateVC(definition.ID);
                container = SignalDefinitions.Where(x => x.IsVirtualChannel && x.Name == definition.Name).FirstOrDefault() as BasicSignalContainer;
            }
            return container;
        }

        /// <summary>
        /// Computes the virtual channel with this ID on this layer and keeps the result in
        /// SignalDefinitions (a container marked IsVirtualChannel, replacing an older result).
        /// The formula runs once per sample of the time base: the first loaded source, or on
        /// multi-rate layers the longest one. Like the controller's calculation: vN is source N's
        /// value, iN the sample index, tN the time; v0 is the channel's own earlier results.
        /// Nothing is stored when the formula has an error, a source is missing, the sources loop, or
        /// the layer is live.
        /// </summary>
        public void CalculateVC(string ID)
        {
            VCDefinition definition = FindVC(ID);
            if (definition == null || IsLiveData || !definition.HasFormula || !definition.checkSourceVCNames())
                return;

            List<BasicSignalContainer> sources = new List<BasicSignalContainer>();
            foreach (string source in definition.Sources)
            {
                string sourceID = source.Contains('#') ? source : "#" + source;
                BasicSignalContainer container = LoadContainer(sourceID);
                if (container == null)
                {
                    VCDefinition sourceVC = FindVC(source);
                    if (sourceVC != null && sourceVC != definition)
                        container = GetVCContainer(sourceVC);
                }
                sources.Add(container);
            }

            BasicSignalContainer timeBase = null;
            if (StructureType == Model.StructureTypes.ASCII_MultiRate)
            {
                if (sources.Contains(null)) return;
                foreach (BasicSignalContainer source in sources)
                    if (timeBase == null || source.Values.Count > timeBase.Values.Count)
                        timeBase = source;
            }
            else
                timeBase = sources.Where(x => x != null).FirstOrDefault();
            if (timeBase == null) return;

            int count = definition.Sources.Count + 1;
            SignalFunction[] valueSignals = new SignalFunction[count];
            SignalFunction[] indexSignals = new SignalFunction[count];
            SignalFunction[] timeSignals = new SignalFunction[count];
            Function[] functions = new Function[3 * count];
            for (int i = 0; i < count; i++)
            {
                BasicSignalContainer source = i == 0 ? timeBase : sources[i - 1];
                valueSignals[i] = new SignalFunction();
                indexSignals[i] = new SignalFunction();
                timeSignals[i] = new SignalFunction();
                if (source != null)
                {
                    if (i > 0) valueSignals[i].SetSignal(source.Values.Select(x => (double)x).ToArray());
                    indexSignals[i].SetSignal(Enumerable.Range(0, source.Values.Count).Select(x => (double)x).ToArray());
                    timeSignals[i].SetSignal(source.TimeStamps.Select(x => (double)x).ToArray());
                }
                valueSignals[i].setIndex(0);
                indexSignals[i].setIndex(0);
                timeSignals[i].setIndex(0);
                functions[i] = new Function("v" + i, valueSignals[i]);
                functions[count + i] = new Function("i" + i, indexSignals[i]);
                functions[2 * count + i] = new Function("t" + i, timeSignals[i]);
            }

            // Bare names become calls read at the current sample: "v1*2" -> "v1(i1(0))*2".
            string formula = definition.Formula.Replace("\n", "");
            for (int i = definition.Sources.Count; i >= 0; i--)
            {
                formula = InsertCalls(formula, "v" + i, "(i" + i + "(0))");
                formula = InsertCalls(formula, "i" + i, "(0)");
                formula = InsertCalls(formula, "t" + i, "(i" + i + "(0))");
            }
            Expression expression = new Expression(formula, functions);

            List<float> values = new List<float>(timeBase.Values.Count);
            for (int row = 0; row < timeBase.Values.Count; row++)
            {
                for (int j = 0; j < count; j++)
                    indexSignals[j].setIndex(row);
                float value = (float)expression.calculate();
                values.Add(value);
                valueSignals[0].AddValue(value);
            }

            BasicSignalContainer result = new BasicSignalContainer();
            result.Name = definition.Name;
            result.IsVirtualChannel = true;
            if (!string.IsNullOrEmpty(definition.Group))
                result.Group = definition.Group;
            result.TimeStamps = new List<float>(timeBase.TimeStamps);
            result.Values = values;
            foreach (float v in values.Where(x => !float.IsNaN(x)))
            {
                if (float.IsNaN(result.Minimum) || v < result.Minimum) result.Minimum = v;
                if (float.IsNaN(result.Maximum) || v > result.Maximum) result.Maximum = v;
            }

            int index = SignalDefinitions.FindIndex(x => x.IsVirtualChannel && x.Name == definition.Name);
            if (index >= 0)
                SignalDefinitions[index] = result;
            else
                SignalDefinitions.Add(result);
            SignalBuffer.RemoveAll(x => x.IsVirtualChannel && x.Name == definition.Name);
        }

        private static string InsertCalls(string formula, string name, string call)
        {
            Regex regex = new Regex(name + "([^\\(\\d]|$)");
            Match match = regex.Match(formula);
            while (match.Success)
            {
                formula = formula.Insert(match.Index + name.Length, call);
                match = regex.Match(formula);
            }
            return formula;
        }
        #endregion

        #region Live data
        /// <summary>
        /// Starts (true) or stops (false) the layer's CAN stream; while live, the received samples
        /// are appended to the layer's signals.
        /// </summary>
        public void GoLive(bool live)
        {
            if (CAN_Man == null) return;
            CAN_Man.UpdateSignals -= CAN_Man_UpdateSignals;
            if (live)
            {
                StructureType = Model.StructureTypes.CAN;
                UpdateSignalContainers_LiveData();
                CAN_Man.UpdateSignals += CAN_Man_UpdateSignals;
                CAN_Man.InitializeConnection(this, EventArgs.Empty);
            }
            else
                CAN_Man.CloseConnection();
        }

        /// <summary>
        /// One container per signal of the CAN manager's DBC files (ID "message#signal"), read again
        /// here; signals no longer in the DBC files are removed, received data of the others is kept.
        /// </summary>
        public void UpdateSignalContainers_LiveData()
        {
            if (CAN_Man == null) return;
            CAN_Man.UpdateDBCs();
            StructureType = Model.StructureTypes.CAN;
            List<string> ids = new List<string>();
            foreach (Measurement measurement in CAN_Man.m_MeasList)
            {
                BasicSignalContainer container = new BasicSignalContainer();
                container.Name = measurement.Name;
                container.SourceGroup = measurement.MessageHexID;
                container.Unit = measurement.Unit;
                ids.Add(container.ID);
                if (BasicSignals.Where(x => x.ID == container.ID).Count() == 0)
                    AddBasicSignalContainer(container);
            }
            SignalDefinitions.RemoveAll(x => !x.IsVirtualChannel && !ids.Contains(x.ID));
            BasicSignals.RemoveAll(x => !ids.Contains(x.ID));
            SignalNames = BasicSignals.Select(x => x.Name).ToList();
        }

        private void CAN_Man_UpdateSignals(object source, CAN_Manager.UpdateSignalsEventArgs e)
        {
            foreach (BasicSignalContainer container in e.Signals)
                AddSignalValueContainer(container);
        }
        #endregion
    }
}
