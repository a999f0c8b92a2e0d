/*
 * Tests of layers, virtual channels, cursor and range lookups and session files, each building a
 * fresh Model with one LayerInfo numbered 1 registered in model.LayerInfos before signals are
 * added. Virtual channels are VCDefinition objects whose Sources are resolved against the layer
 * and whose Formula refers to them as v1, v2 and so on, in source order. Range and cursor tests
 * set model fields such as PlotActualMin/Max and cursor positions, then read indices back from the
 * layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using ALDAVEL.Objects;
using Xunit;

namespace ALDAVEL.Tests
{
    public class LayerTests
    {
        /// <summary>
        /// Wraps the arrays in new lists, so each container owns its own Values and TimeStamps.
        /// </summary>
        private static BasicSignalContainer Signal(string name, float[] values, float[] times)
        {
            return new BasicSignalContainer { Name = name, Values = new List<float>(values), TimeStamps = new List<float>(times) };
        }

        [Fact]
        public void VirtualChannelIsComputedFromTwoSignals()
        {
            Model model = new Model();
            LayerInfo layer = new LayerInfo(model) { Number = 1 };
            model.LayerInfos.Add(layer);
            layer.AddBasicSignalContainer(Signal("speed", new float[] { 1, 2, 3 }, new float[] { 0, 1, 2 }));
            layer.AddBasicSignalContainer(Signal("rpm", new float[] { 10, 20, 30 }, new float[] { 0, 1, 2 }));
            VCDefinition vc = new VCDefinition(model) { Name = "sum", Formula = "v1*2 + v2" };
            vc.Sources.Add("#speed");
            vc.Sources.Add("#rpm");
            model.VirtualChannel_Definitions.Add(vc);

            // Expected values trace as v1*2 + v2 per sample: 1*2+10=12, 2*2+20=24, 3*2+30=36,
            // keeping the shared time stamps 0, 1, 2.
            layer.CalculateVC(vc.ID);
            BasicSignalContainer result = layer.SignalDefinitions.Find(x => x.IsVirtualChannel) as BasicSignalContainer;
            Assert.Equal(new List<float> { 12, 24, 36 }, result.Values);
            Assert.Equal(new List<float> { 0, 1, 2 }, result.TimeStamps);
            Assert.Equal(12, result.Minimum);
            Assert.Equal(36, result.Maximum);

            // A formula ending in an operator is expected to count as no formula.
            vc.Formula = "v1*2 +";
            Assert.False(vc.HasFormula);
            // The earlier result is removed first, so the check below sees only what the second
            // CalculateVC call adds.
            layer.SignalDefinitions.RemoveAll(x => x.IsVirtualChannel);
            layer.CalculateVC(vc.ID);
            Assert.DoesNotContain(layer.SignalDefinitions, x => x.IsVirtualChannel);
        }

        [Fact]
        public void CursorIndexIsTheLastSampleAtOrBeforeTheCursor()
        {
            BasicSignalContainer signal = Signal("s", new float[] { 5, 6, 7 }, new float[] { 0, 1, 2 });
            // For times 0, 1, 2: a cursor before the first sample gives -1, and 1.9 falls back to
            // index 1. A cursor past the end gives the last index, 2.
            Assert.Equal(-1, signal.GetCursorIndex(-0.5f, 0));
            Assert.Equal(1, signal.GetCursorIndex(1f, 0));
            Assert.Equal(1, signal.GetCursorIndex(1.9f, 0));
            Assert.Equal(2, signal.GetCursorIndex(9f, 0));
        }

        [Fact]
        public void RangeAndVideoTimeFollowTheLayerOffsets()
        {
            Model model = new Model();
            LayerInfo layer = new LayerInfo(model) { Number = 1 };
            model.LayerInfos.Add(layer);
            layer.AddBasicSignalContainer(Signal("s", new float[] { 1, 2, 3, 4 }, new float[] { 0, 1, 2, 3 }));
            // The offset shifts the times 0..3 to 10..13. The plot range 11..12.5 then covers
            // indices 1 and 2, since time 13 lies beyond 12.5.
            layer.SetTimeVectorOffset(10);
            model.PlotActualMin = 11;
            model.PlotActualMax = 12.5f;
            Assert.Equal(1, layer.getMinRangeIndex("#s"));
            Assert.Equal(2, layer.getMaxRangeIndex("#s"));

            // With the reference flag on, the expected range is the span between the cursors,
            // 10..13, giving indices 0 and 3 instead of the plot limits.
            model.isRefFlagOn = true;
            model.cursorPosition = 13;
            model.RefCursorPosition = 10;
            Assert.Equal(0, layer.getMinRangeIndex("#s"));
            Assert.Equal(3, layer.getMaxRangeIndex("#s"));

            layer.SetVideoDataOffset(2.5f);
            // The conversions are expected to be inverse: 5 minus the 2.5 offset gives 2.5, and
            // converting back returns 5.
            Assert.Equal(5f, layer.ConvertFromVideoTime(layer.ConvertToVideoTime(5f)));
            Assert.Equal(2.5f, layer.ConvertToVideoTime(5f));
        }

        [Fact]
        public void StatisticsRangeIsClampedToTheDataAndMissesGiveMinusOne()
        {
            Model model = new Model();
            LayerInfo layer = new LayerInfo(model) { Number = 1 };
            model.LayerInfos.Add(layer);
            // The values are all zero; only the time stamps 0..9 matter for the indices.
            layer.AddBasicSignalContainer(Signal("s", new float[10], new float[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }));
            // Limits a hair outside the data still give the first and last index, 0 and 9.
            model.PlotActualMin = -0.009f;
            model.PlotActualMax = 9.009f;
            Assert.Equal(0, layer.getMinRangeIndex("#s"));
            Assert.Equal(9, layer.getMaxRangeIndex("#s"));

            // A maximum past the last time stamp is clamped to index 9.
            model.PlotActualMin = 5;
            model.PlotActualMax = 12;
            Assert.Equal(5, layer.getMinRangeIndex("#s"));
            Assert.Equal(9, layer.getMaxRangeIndex("#s"));

            // A range wholly after the data (10..12) gives -1 for both ends.
            model.PlotActualMin = 10;
            Assert.Equal(-1, layer.getMinRangeIndex("#s"));
            Assert.Equal(-1, layer.getMaxRangeIndex("#s"));
        }

        [Fact]
        public void VirtualChannelWithTenOrMoreSourcesTellsV1FromV10()
        {
            Model model = new Model();
            LayerInfo layer = new LayerInfo(model) { Number = 1 };
            model.LayerInfos.Add(layer);
            VCDefinition vc = new VCDefinition(model) { Name = "many", Formula = "v10 + v1" };
            for (int n = 1; n <= 11; n++)
            {
                // Source n has values n and 2n. The expected 11 and 22 come out only when v10
                // reads the tenth source (10, 20) and v1 the first (1, 2).
                layer.AddBasicSignalContainer(Signal("s" + n, new float[] { n, 2 * n }, new float[] { 0, 1 }));
                vc.Sources.Add("#s" + n);
            }
            model.VirtualChannel_Definitions.Add(vc);

            Assert.True(vc.HasFormula);
            layer.CalculateVC(vc.ID);
            BasicSignalContainer result = layer.SignalDefinitions.Find(x => x.IsVirtualChannel) as BasicSignalContainer;
            Assert.Equal(new List<float> { 11, 22 }, result.Values);
        }

        /// <summary>
        /// Builds a pass-through channel (formula v1) over the given sources, in order, and
        /// registers it with the model so other channels can refer to it by name.
        /// </summary>
        private static VCDefinition Channel(Model model, string name, params string[] sources)
        {
            VCDefinition vc = new VCDefinition(model) { Name = name, Formula = "v1" };
            foreach (string source in sources)
                vc.Sources.Add(source);
            model.VirtualChannel_Definitions.Add(vc);
            return vc;
        }

        [Fact]
        public void LayerCheckNeedsEverySourceAndStopsOnALoopButNotOnASharedSource()
        {
            Model model = new Model();
            LayerInfo layer = new LayerInfo(model) { Number = 1 };
            model.LayerInfos.Add(layer);
            layer.AddBasicSignalContainer(Signal("speed", new float[] { 1, 2 }, new float[] { 0, 1 }));
            // A signal marked virtual that has no container and no matching VCDefinition.
            layer.SignalDefinitions.Add(new SignalDefinition { Name = "ghost", IsVirtualChannel = true });

            // a and b refer to each other; the check is expected to return false rather than
            // recurse forever.
            Channel(model, "a", "#b");
            Assert.False(Channel(model, "b", "#a").hasSourcesInLayer(1));

            Channel(model, "d", "#speed");
            Channel(model, "l", "#d");
            Channel(model, "r", "#d");
            // l and r both depend on d, so d is reached twice without forming a loop; this must
            // not be taken as one.
            VCDefinition shared = Channel(model, "top", "#l", "#r");
            Assert.True(shared.checkSourceVCNames());
            Assert.True(shared.hasSourcesInLayer(1));

            // One unresolvable source is enough to fail, even though #speed exists.
            Assert.False(Channel(model, "missing", "#nothing", "#speed").hasSourcesInLayer(1));
            Assert.False(Channel(model, "unresolved", "#ghost", "#speed").hasSourcesInLayer(layer));
            // A source written without the leading # is still expected to resolve, here to channel
            // d.
            Assert.True(Channel(model, "bare", "d").hasSourcesInLayer(layer));
        }

        [Fact]
        public void SessionFileIsWrittenBesideTheDataFileAndReadBack()
        {
            // A unique temporary folder keeps parallel or repeated runs from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), "aldavel_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            LayerInfo layer = new LayerInfo(new Model()) { Number = 1 };
            layer.FilePaths.Add(Path.Combine(folder, "run1.mat"));
            layer.sessionInfo.V2D_Offset = 1.25;
            layer.sessionInfo.SpeedName = "Speed";
            // Set to true before saving, yet expected false when read back.
            layer.sessionInfo.IsModified = true;

            IO_Manager.SaveSessionFile(layer);
            // The session file is expected beside the data file, with the same base name and the
            // .apxs extension.
            SessionInfo read = Model.ReadFromBinaryFile<SessionInfo>(Path.Combine(folder, "run1.apxs"));
            // The folder is deleted before the asserts, so a failing assert does not leave it
            // behind.
            Directory.Delete(folder, true);

            Assert.Equal(1.25, read.V2D_Offset);
            Assert.Equal("Speed", read.SpeedName);
            Assert.False(read.IsModified);
            Assert.Equal(Model.CurrentVersion(), read.Version);
        }
    }
}
