/*
 * Loads signals from MAT files through the per-layout loaders of AldavelMatIO: the default layout,
 * concatenation over two files, and the ATLAS, dSPACE and data-log layouts. It also makes a round
 * trip through IO_Manager's live-data export and import. LayerWith wraps one file in a layer
 * numbered 1, with a csmatio MatFileReader opened on it, and the tests check what the loaders put
 * into a BasicSignalContainer. Files under Data/ are read as shipped, while the ATLAS and
 * live-data tests write their own files to the temp folder and delete them.
 */
using System.Collections.Generic;
using System.Reflection;
using csmatio.io;
using csmatio.types;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using ALDAVEL.Objects;
using Xunit;

namespace ALDAVEL.Tests
{
    // AldavelMatIO.LoadMatFile reports through MainWindow's progress bar (WPF) and can't run here;
    // these tests take the per-signal loaders it hands the layer's reader to.
    public class MatFileTests
    {
        /// <summary>
        /// The reader is opened at once on the path, so the file must exist when the layer is
        /// built; the loaders read the file through this reader.
        /// </summary>
        private static LayerInfo LayerWith(string file)
        {
            LayerInfo layer = new LayerInfo(new Model()) { Number = 1 };
            layer.DataFiles.Add(new MatFile { Path = file, FileType = FILETYPES.MAT, CSMatIO_Reader = new MatFileReader(file) });
            return layer;
        }

        [Fact]
        public void DefaultLayoutSignalTakesTheTimeVector()
        {
            BasicSignalContainer torque = new BasicSignalContainer { Name = "Torque" };
            AldavelMatIO.CSMatIO_Default_LoadSignalFromData(torque, LayerWith("Data/default.mat"));
            Assert.Equal(new List<float> { 1.5f, -2.5f, 3.5f, 0f, 4.25f }, torque.Values);
            Assert.Equal(new List<float> { 0f, 0.1f, 0.2f, 0.3f, 0.4f }, torque.TimeStamps);
            // Minimum and maximum come from the five values: -2.5 and 4.25.
            Assert.Equal(-2.5f, torque.Minimum);
            Assert.Equal(4.25f, torque.Maximum);
        }

        [Fact]
        public void ConcatenatedSignalMinimumLeavesOutTheFileSeparator()
        {
            LayerInfo layer = LayerWith("Data/default.mat");
            // The same file is added a second time, taken from another layer so that it has its
            // own reader.
            layer.DataFiles.Add(LayerWith("Data/default.mat").DataFiles[0]);
            // One entry per file, each the file's last time stamp, 0.4.
            layer.MaxTimeValues.AddRange(new float[] { 0.4f, 0.4f });
            BasicSignalContainer torque = new BasicSignalContainer { Name = "Torque" };
            AldavelMatIO.CSMatIO_Default_LoadSignalFromData_Concat(torque, layer, 0);
            AldavelMatIO.CSMatIO_Default_LoadSignalFromData_Concat(torque, layer, 1);
            // Two files of five samples give ten; the name of the test takes the eleventh as a
            // separator point between files, and a minimum of -2.5 shows that the point is left
            // out.
            Assert.Equal(11, torque.Values.Count);
            Assert.Equal(-2.5f, torque.Minimum);
        }

        [Fact]
        public void AtlasSignalTakesItsOwnKeyNotOneThatStartsWithItsName()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "aldavel_atlas_" + System.Guid.NewGuid().ToString("N") + ".mat");
            // speed2_t1 starts with speed and comes before speed_t1, so a loader matching by
            // prefix would take 7 and 8 instead of 1 and 2; the expected time stamps are those of
            // t1.
            new MatFileWriter(path, new List<MLArray>
            {
                new MLDouble("t1", new double[] { 0, 1 }, 2),
                new MLDouble("speed2_t1", new double[] { 7, 8 }, 2),
                new MLDouble("speed_t1", new double[] { 1, 2 }, 2),
            }, false);
            BasicSignalContainer speed = new BasicSignalContainer { Name = "speed" };
            // internal: the program reaches it through IO_Manager, which needs WPF
            typeof(AldavelMatIO).GetMethod("CSMatIO_ATLAS_LoadSignalFromData", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { speed, LayerWith(path) });
            // Deleted before the asserts, which therefore read only what the loader put into
            // speed.
            System.IO.File.Delete(path);
            Assert.Equal(new List<float> { 1, 2 }, speed.Values);
            Assert.Equal(new List<float> { 0, 1 }, speed.TimeStamps);
        }

        [Fact]
        public void DSpaceSignalTakesTheTimeVectorOfItsRaster()
        {
            LayerInfo layer = LayerWith("Data/dspace_rec.mat");
            // Both signals come from one recording but on different rasters: OilTemp at steps of
            // 0.1 with three samples, and EngineSpeed at steps of 0.01 with four time stamps.
            BasicSignalContainer oil = AldavelMatIO.CSMatIO_DSpace_LoadSignalFromData(new BasicSignalContainer { Name = "OilTemp" }, layer);
            Assert.Equal(new List<float> { 90f, 91f, 92f }, oil.Values);
            Assert.Equal(new List<float> { 0f, 0.1f, 0.2f }, oil.TimeStamps);
            BasicSignalContainer rpm = AldavelMatIO.CSMatIO_DSpace_LoadSignalFromData(new BasicSignalContainer { Name = "EngineSpeed" }, layer);
            Assert.Equal(new List<float> { 0f, 0.01f, 0.02f, 0.03f }, rpm.TimeStamps);
        }

        [Fact]
        public void DataLogSignalTimeFollowsItsOwnPeriod()
        {
            LayerInfo layer = LayerWith("Data/datalog.mat");
            BasicSignalContainer counter = new BasicSignalContainer { Name = "Counter" };
            AldavelMatIO.CSMatIO_Datalog_LoadSignalFromData(counter, layer);
            Assert.Equal(new List<float> { 1, 2, 3, 4 }, counter.Values);
            // The time stamps are the sample index times the signal's own period: 0, 1, 2 and 3
            // times 0.25.
            Assert.Equal(new List<float> { 0, 0.25f, 0.5f, 0.75f }, counter.TimeStamps);
        }

        [Fact]
        public void LiveDataExportImportsBackIntoALayer()
        {
            List<BasicSignalContainer> signals = new List<BasicSignalContainer>
            {
                new BasicSignalContainer { Name = "Speed", Unit = "km/h", Values = new List<float> { 1, 2, 3 }, TimeStamps = new List<float> { 0, 0.5f, 1 }, Minimum = 1, Maximum = 3 },
                new BasicSignalContainer { Name = "Gear", Unit = "", Values = new List<float> { 4, 5 }, TimeStamps = new List<float> { 0, 1 }, Minimum = 4, Maximum = 5 },
            };
            // Source groups are set before export so that the import can be checked to bring them
            // back per signal.
            signals[0].SetSourceGroup("0x100");
            signals[1].SetSourceGroup("0x200");
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "aldavel_live_" + System.Guid.NewGuid().ToString("N") + ".mat");
            // The two signals differ in length, 3 and 2 samples, so the round trip only passes if
            // each signal keeps its own time vector.
            Assert.True(IO_Manager.Export_LIVE_Data_WithGroups(signals, path, 0, 1));

            LayerInfo layer = new LayerInfo(new Model()) { Number = 1 };
            Assert.True(IO_Manager.Import_LIVE_Data_File(layer, path));
            // Deleted before the asserts, so what follows reads only the layer that the import
            // filled.
            System.IO.File.Delete(path);

            // The import marks the layer as multi-rate ASCII and keeps the signal order of the
            // export.
            Assert.Equal(Model.StructureTypes.ASCII_MultiRate, layer.StructureType);
            Assert.Equal(new List<string> { "Speed", "Gear" }, layer.SignalNames);
            BasicSignalContainer speed = layer.BasicSignals.Find(x => x.Name == "Speed");
            Assert.Equal("0x100", speed.SourceGroup);
            Assert.Equal("km/h", speed.Unit);
            Assert.Equal(new List<float> { 1, 2, 3 }, speed.Values);
            Assert.Equal(new List<float> { 0, 0.5f, 1 }, speed.TimeStamps);
            Assert.Equal(new List<float> { 4, 5 }, layer.BasicSignals.Find(x => x.Name == "Gear").Values);
        }
    }
}
