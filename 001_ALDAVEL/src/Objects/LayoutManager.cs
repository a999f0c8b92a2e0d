/*
 * Loads saved workbook pages into the docking area of the page that is currently selected, and
 * recreates each docked window as a live control. LoadLayoutPage reads the page file's version tag
 * and picks one of two loaders. Each loader deserializes its own data object, then hooks a
 * callback on an AvalonDock XmlLayoutSerializer. The callback runs once per docked element while
 * the layout XML is read and uses the first two characters of its ContentId to choose which
 * control to build. Every built control is registered in one of the shared model's collections, so
 * SetModel must be called before any load.
 */
using ALDAVEL.custom_Controls;
using ALDAVEL.XML_Window_Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace ALDAVEL.Objects
{
    public static class LayoutManager
    {
        /// <summary>
        /// Shared by all loaders and set only through SetModel; the page loaders dereference it
        /// without a null check, so it must be set before they run.
        /// </summary>
        private static Model model;

        public static void SetModel(Model model)
        {
            LayoutManager.model = model;
        }

        public static void LoadLayout(string path)
        {
            if (model == null)
                return;
            try
            {
            }
            catch (Exception)
            {

            }
        }

        //Load a layout page and determine what protocol we're using
        public static WorkbookPage LoadLayoutPage(string path, bool WorkbookExists)
        {
            // A missing file returns null, and no version check or deserialization happens.
            if (File.Exists(path))
            {
                Version currPageVersion = GetPageVersion(path);
                if (currPageVersion >= new Version("1.7.0.6"))
                {
                    return LoadLayoutPageV1_7_0_6(path, WorkbookExists);
                }
                else if (currPageVersion < new Version("1.7.0.6"))
                {
                    return LoadLayoutPage_Pre_V_1_7_0_6(path, WorkbookExists);
                }
            }
            return null;
        }

        private static Version GetPageVersion(string path)
        {
            // This result is 0.0 when no line carries a version tag, which sends the page down the
            // old-format path.
            Version returnVersion = new Version();
            string[] lines = File.ReadAllLines(path);
            foreach (var l in lines)
            {
                // Only the first line that contains the tag is used, and the loop stops there.
                if (l.Contains("<Version>"))
                {
                    returnVersion = new Version(l.Replace("<Version>", "").Split(new char[] { '<' })[0]);
                    break;
                }
            }
            return returnVersion;
        }

        public static WorkbookPage LoadLayoutPageV1_7_0_6(string path, bool WorkbookExists)
        {
            // The page object holds the per-window settings lists and the raw docking layout
            // string. The callback below looks windows up in it by WindowID.
            WorkbookPage Page = model.controller.DeSerializeObject<WorkbookPage>(path);
            // The serializer writes into the DockingManager hosting the selected page, so the
            // correct page must be selected before calling this.
            var serializer = new XmlLayoutSerializer(model.Pages.SelectedContent as Xceed.Wpf.AvalonDock.DockingManager);
            //Hooking
            serializer.LayoutSerializationCallback += (s, args) =>
            {
                args.Model.CanClose = true;
                // This assumes every ContentId has at least two characters. The prefix decides the
                // control type, and the full id is the key into the page's per-window lists.
                if (args.Model.ContentId.Substring(0, 2) == "LP")
                {
                    var p = new LightningChartTest(model);
                    // FirstOrDefault yields null when no entry matches this window's id. Unlike
                    // the reception-control branch, this branch has no null check before reading
                    // the settings.
                    LightningPlotModel lightningPlotData = Page.PlotWindows.Where(x => x.WindowID == args.Model.ContentId).FirstOrDefault();
                    p.ContentID = args.Model.ContentId;
                    p.IsPlotWidthLinked = lightningPlotData.IsPlotWidthLinked;
                    p.YAxisLayout = lightningPlotData.AxisLayout;
                    p.SegmentIndexes = lightningPlotData.SegmentInfo.getSegments();
                    p.ShowSelectedSignalsYAxes = lightningPlotData.ShowSelectedSignalsAxes;
                    p.DefaultGridVisibility_X = lightningPlotData.DefaultGridVisibility_X;
                    p.DefaultGridVisibility_Y = lightningPlotData.DefaultGridVisibility_Y;
                    p.SetCustomYGridVisibility(lightningPlotData.CustomYGridVisibility);
                    // Signal clusters restored from the page decide which signals the plot shows.
                    p.setDataFromLayout(lightningPlotData.SignalClusters);
                    // Linking the control to its anchorable lets it act on its own docking window.
                    p.HostWindow = args.Model as LayoutAnchorable;
                    p.SetHeaderLayout(lightningPlotData.LegendHeader);
                    p.setLegendWidth(lightningPlotData.LegendWidth);
                    args.Content = p;
                    // Registering the plot in the model makes it reachable from the rest of the
                    // application after loading.
                    model.LCPlotWindows.Add(p);

                }
                else if (args.Model.ContentId.Substring(0, 2) == "LS")
                {
                    ScatterPlotModel scatterPlotData = Page.ScatterPlots.Where(x => x.WindowID == args.Model.ContentId).FirstOrDefault();
                    var p = new custom_Controls.ScatterPlot(model);
                    p.SetAlwaysFullRange(scatterPlotData.AlwaysFullRange);
                    p.DefaultGridVisibility_X = scatterPlotData.DefaultGridVisibility_X;
                    p.DefaultGridVisibility_Y = scatterPlotData.DefaultGridVisibility_Y;
                    p.LineVisibility = scatterPlotData.LineVisibility;
                    // The scatter plot receives exactly two clusters, X first and Y second.
                    p.setDataFromLayout(new List<ClusterForXML> { scatterPlotData.X, scatterPlotData.Y }); // take XY data from XML only
                    p.HostWindow = args.Model as LayoutAnchorable;
                    p.ContentID = args.Model.ContentId;
                    p.SetHeaderLayout(scatterPlotData.LegendHeader);
                    p.setLegendWidth(scatterPlotData.LegendWidth);
                    args.Content = p;
                    model.ScatterPlots.Add(p);
                }
                else if (args.Model.ContentId.Substring(0, 2) == "VD") // we don't need to handle segment Indexes if it is new
                {
                    var p = new ValueDisplay(model);
                    ValueDisplayModel valueDisplayData = Page.ValueDisplays.Where(x => x.WindowID == args.Model.ContentId).FirstOrDefault();
                    p.setDataFromLayout(valueDisplayData.SignalClusters);
                    p.HostWindow = args.Model as LayoutAnchorable;
                    // "White" and "Black" map directly. Any other value, including null, uses the
                    // model's default: the default "White" gives white, and anything else gives
                    // black.
                    switch (valueDisplayData.BackgroundBrush)
                    {
                        case "White":
                            p.BackgroundBrush = System.Windows.Media.Brushes.White;
                            break;
                        case "Black":
                            p.BackgroundBrush = System.Windows.Media.Brushes.Black;
                            break;
                        default: // default option
                            if (model.DefaultBackground == "White")
                            {
                                p.BackgroundBrush = System.Windows.Media.Brushes.White;
                            }
                            else
                            {
                                p.BackgroundBrush = System.Windows.Media.Brushes.Black;
                            }
                            break;
                    }
                    p.SetHeaderLayout(valueDisplayData.LegendHeader);
                    p.ContentID = args.Model.ContentId;
                    args.Content = p;
                    model.ValueDisplays.Add(p);
                }
                else if (args.Model.ContentId.Substring(0, 2) == "SE")
                {
                    // Signal explorers store nothing per window in the page, so only the id and
                    // host window are restored.
                    var p = new UserControls.NewSignalExplorer(model);
                    p.HostWindow = args.Model as LayoutAnchorable;
                    p.ContentID = args.Model.ContentId;
                    args.Content = p;
                    model.NewSignalExplorers.Add(p);
                }
                else if (args.Model.ContentId.Substring(0, 2) == "CR")
                {
                    var p = new CAN_Reception_Control(model);
                    CAN_Reception_Control_WindowModel cAN_Reception_Control_WindowData = Page.CAN_Reception_Controls.Where(x => x.WindowID == args.Model.ContentId).FirstOrDefault();
                    // This branch tolerates a window with no matching entry: the control keeps its
                    // defaults and is still registered.
                    if (cAN_Reception_Control_WindowData != null)
                        p.ApplyLayoutData(cAN_Reception_Control_WindowData);
                    p.HostWindow = args.Model as LayoutAnchorable;
                    p.ContentID = args.Model.ContentId;
                    args.Content = p;
                    model.Reception_Controls.Add(p);
                }
                else
                {

                }
                args.Content = args.Content;
                // This is called once per element, so the UI can refresh while a large layout is
                // being rebuilt.
                model.controller.AllowUIToUpdate();
            };
            //Magic
            string correctedWindowLayoutData = model.controller.CorrectWindowLayoutString(Page.WindowLayout);
            using (var reader = new StringReader(correctedWindowLayoutData))
            {
                // The callback above fires from inside this call, once for each content element in
                // the layout.
                serializer.Deserialize(reader);
            }
            return Page;
        }

        public static WorkbookPage LoadLayoutPage_Pre_V_1_7_0_6(string path, bool WorkbookExists)
        {
            bool OldLayout;
            // The model is marked as carrying an old-format layout as soon as this loader starts.
            model.OldLayout = true;
            // The old format is kept on the model as CurrentLayout, and the callback reads all
            // per-window data from it rather than from a returned page.
            model.CurrentLayout = model.controller.DeSerializeObject<Layout>(path);
            // If deserialization yields null, nothing is loaded and the method returns null.
            if (model.CurrentLayout != null)
            {
                // Workbook-level settings are copied only when no workbook exists yet, so loading
                // a page into an existing workbook keeps that workbook's data path and virtual
                // channels.
                if (!WorkbookExists)
                {
                    model.Workbook.lastDataPath = model.CurrentLayout.lastDataPath;
                    model.Workbook.LastDataTypeIndex = model.CurrentLayout.LastDataTypeIndex;
                    // The list is cleared first, so the stored channels replace the existing ones
                    // instead of being appended.
                    model.Workbook.VirtualChannels.Clear();
                    foreach (var VC in model.CurrentLayout.VirtualChannels)
                    {
                        // Each stored channel becomes a new VCDefinition bound to the model, with
                        // five fields copied.
                        model.Workbook.VirtualChannels.Add(new VCDefinition(model)
                        {
                            Description = VC.Description,
                            Formula = VC.Formula,
                            Name = VC.Name,
                            OldName = VC.OldName,
                            Sources = VC.Sources
                        });
                    }
                    model.lastDataFolder = model.CurrentLayout.lastDataPath;
                    model.LastFilterIndex = model.CurrentLayout.LastDataTypeIndex;
                    // The model's own channel list gets a second, separately built set of
                    // definitions from the same stored data.
                    model.VirtualChannel_Definitions.Clear();
                    foreach (var VC in model.CurrentLayout.VirtualChannels)
                    {
                        model.VirtualChannel_Definitions.Add(new VCDefinition(model)
                        {
                            Description = VC.Description,
                            Formula = VC.Formula,
                            Name = VC.Name,
                            OldName = VC.OldName,
                            Sources = VC.Sources
                        });
                    }

                }
                else
                {
                }
                // This local flag turns true only when the callback converts a "PW" or "XY" window
                // to the newer id scheme.
                OldLayout = false;
                var serializer = new Xceed.Wpf.AvalonDock.Layout.Serialization.XmlLayoutSerializer(model.Pages.SelectedContent as Xceed.Wpf.AvalonDock.DockingManager);
                //Data Stuff
                serializer.LayoutSerializationCallback += (s, args) =>
                {
                    // Windows whose ids are not in WindowIDs skip this block and get no data
                    // restored. Only the "SE" branch below still applies to them.
                    if (model.CurrentLayout.WindowIDs.Contains(args.Model.ContentId))
                    {
                        var index = 0;
                        // The position of the first matching id is the index into the parallel
                        // lists: signal clusters, legend headers, background brushes, width links,
                        // axis layouts and segment information.
                        for (var i = 0; i < model.CurrentLayout.WindowIDs.Count; i++)
                        {
                            if (model.CurrentLayout.WindowIDs[i].Equals(args.Model.ContentId))
                            {
                                index = i;
                                break;
                            }
                        }
                        // "PW" windows are converted into the plot type that newer pages store
                        // under "LP".
                        if (args.Model.ContentId.Substring(0, 2) == "PW")
                        {
                            var p = new LightningChartTest(model);
                            p.ContentID = args.Model.ContentId;
                            var ClusterList = model.CurrentLayout.ListOfListOfMySignalXML[index];//do old version
                            foreach (var Cluster in ClusterList)
                            {
                                // Every old cluster is placed in segment 1 with height 1, and its
                                // axis key is shifted up by one. An empty key becomes "1", "0"
                                // becomes "1" and "2" becomes "3". A non-numeric key makes
                                // int.Parse throw.
                                Cluster.SegmentKey = 1;
                                Cluster.SegmentHeight = 1;
                                Cluster.YAxisKey = (string.IsNullOrEmpty(Cluster.YAxisKey) ? 1 : int.Parse(Cluster.YAxisKey) + 1).ToString() ?? "";
                                Cluster.YaxisTier = Cluster.YAxisKey;
                            }
                            p.setDataFromLayout(ClusterList);
                            p.HostWindow = args.Model as LayoutAnchorable;
                            // Legend flags are applied only when this window's entry has exactly
                            // four values. In order they switch on delta, minimum, maximum and
                            // average, and false leaves each display unchanged.
                            if (model.CurrentLayout.LegendHeader.Count > 0 && model.CurrentLayout.LegendHeader[index].Count == 4)
                            {

                                if (model.CurrentLayout.LegendHeader[index][0])
                                {
                                    p.SetDisplayDelta(true);
                                }
                                if (model.CurrentLayout.LegendHeader[index][1])
                                {
                                    p.SetDisplayMinimum(true);

                                }
                                if (model.CurrentLayout.LegendHeader[index][2])
                                {
                                    p.SetDisplayMaximum(true);

                                }
                                if (model.CurrentLayout.LegendHeader[index][3])
                                {
                                    p.SetDisplayAverage(true);

                                }
                            }
                            var rand = new Random();
                            // The new id is "LP" plus a random number from 0 to 999999. The
                            // docking element is renamed to match, so the control and its window
                            // share the new id.
                            p.ContentID = "LP" + rand.Next(0, 1000000);
                            p.HostWindow.ContentId = p.ContentID;
                            args.Content = p;
                            model.LCPlotWindows.Add(p);
                            OldLayout = true;
                        }
                        else if (args.Model.ContentId.Substring(0, 2) == "XY")
                        {
                            var p = new custom_Controls.ScatterPlot(model);
                            p.setDataFromLayout(model.CurrentLayout.ListOfListOfMySignalXML[index]);
                            p.HostWindow = args.Model as LayoutAnchorable;
                            p.ContentID = args.Model.ContentId;
                            args.Content = p;
                            model.ScatterPlots.Add(p);
                            var rand = new Random();
                            // The id assigned a few lines above is replaced here, and the host
                            // window is renamed to match.
                            p.ContentID = "LS" + rand.Next(0, 1000000);
                            p.HostWindow.ContentId = p.ContentID;
                            args.Content = p;
                            OldLayout = true;
                        }
                        else if (args.Model.ContentId.Substring(0, 2) == "LP")
                        {
                            var p = new LightningChartTest(model);
                            p.setDataFromLayout(model.CurrentLayout.ListOfListOfMySignalXML[index]);
                            p.HostWindow = args.Model as LayoutAnchorable;
                            if (model.CurrentLayout.LegendHeader.Count > 0 && model.CurrentLayout.LegendHeader[index].Count == 4)
                            {
                                if (model.CurrentLayout.LegendHeader[index][0])
                                {
                                    p.SetDisplayDelta(true);
                                }
                                if (model.CurrentLayout.LegendHeader[index][1])
                                {
                                    p.SetDisplayMinimum(true);

                                }
                                if (model.CurrentLayout.LegendHeader[index][2])
                                {
                                    p.SetDisplayMaximum(true);

                                }
                                if (model.CurrentLayout.LegendHeader[index][3])
                                {
                                    p.SetDisplayAverage(true);

                                }
                            }
                            p.ContentID = args.Model.ContentId;
                            // Width linking and axis layout are applied only when the list reaches
                            // this window's index. Otherwise the plot keeps its defaults.
                            if (model.CurrentLayout.IsWidthLinked.Count > index) p.IsPlotWidthLinked = model.CurrentLayout.IsWidthLinked[index];
                            if (model.CurrentLayout.PlotAxisLayouts.Count > index) p.YAxisLayout = model.CurrentLayout.PlotAxisLayouts[index];
                            // Segment information is applied whenever the list has any entry, and
                            // it is read at this window's index.
                            if (model.CurrentLayout.SegmentInformation.Count > 0) p.SegmentIndexes = model.CurrentLayout.SegmentInformation[index].getSegments();
                            args.Content = p;
                            model.LCPlotWindows.Add(p);
                        }
                        else if (args.Model.ContentId.Substring(0, 2) == "LS")
                        {
                            var p = new custom_Controls.ScatterPlot(model);
                            p.setDataFromLayout(model.CurrentLayout.ListOfListOfMySignalXML[index]);
                            p.HostWindow = args.Model as LayoutAnchorable;
                            p.ContentID = args.Model.ContentId;
                            args.Content = p;
                            model.ScatterPlots.Add(p);
                        }
                        else if (args.Model.ContentId.Substring(0, 2) == "VD")
                        {
                            var p = new custom_Controls.ValueDisplay(model);
                            p.setDataFromLayout(model.CurrentLayout.ListOfListOfMySignalXML[index]);
                            p.HostWindow = args.Model as LayoutAnchorable;
                            // An empty brush list leaves the control's brush untouched. "default"
                            // follows the model's default background, "White" gives white, and any
                            // other value gives black.
                            if (model.CurrentLayout.Backgroundbrushes.Count > 0) if (model.CurrentLayout.Backgroundbrushes[index] == "default")
                                {
                                    if (model.DefaultBackground == "White")
                                        p.BackgroundBrush = System.Windows.Media.Brushes.White;
                                    else
                                        p.BackgroundBrush = System.Windows.Media.Brushes.Black;
                                }
                                else if (model.CurrentLayout.Backgroundbrushes[index] == "White")
                                    p.BackgroundBrush = System.Windows.Media.Brushes.White;
                                else
                                    p.BackgroundBrush = System.Windows.Media.Brushes.Black;
                            if (model.CurrentLayout.LegendHeader.Count > 0 && model.CurrentLayout.LegendHeader[index].Count == 4)
                            {
                                if (model.CurrentLayout.LegendHeader[index][0])
                                {
                                    p.SetDisplayDelta(true);
                                }
                                if (model.CurrentLayout.LegendHeader[index][1])
                                {
                                    p.SetDisplayMinimum(true);

                                }
                                if (model.CurrentLayout.LegendHeader[index][2])
                                {
                                    p.SetDisplayMaximum(true);

                                }
                                if (model.CurrentLayout.LegendHeader[index][3])
                                {
                                    p.SetDisplayAverage(true);

                                }
                            }
                            p.ContentID = args.Model.ContentId;
                            args.Content = p;
                            model.ValueDisplays.Add(p);
                        }
                    }
                    // This check sits outside the WindowIDs block, so signal explorers are rebuilt
                    // even when the old layout holds no data for them.
                    if (args.Model.ContentId.Substring(0, 2) == "SE")
                    {

                        var p = new UserControls.NewSignalExplorer(model);
                        p.HostWindow = args.Model as LayoutAnchorable;
                        p.ContentID = args.Model.ContentId;
                        args.Content = p;
                        model.NewSignalExplorers.Add(p);
                    }
                    else
                    {
                    }
                    // Every element becomes closable, whether or not a control was built for it.
                    args.Model.CanClose = true;
                    args.Content = args.Content;
                    model.controller.AllowUIToUpdate();
                };
                //Magic
                string correctedWindowLayoutData = model.controller.CorrectWindowLayoutString(model.CurrentLayout.WindowLayout);
                using (var reader = new StringReader(correctedWindowLayoutData))
                {
                    // The callback above runs during this call, so OldLayout below reflects every
                    // converted window.
                    serializer.Deserialize(reader);
                }
                if (OldLayout)
                    model.OldLayout = true;
            }
            // This loader always returns null. Its result lives in model.CurrentLayout and in the
            // model's window collections.
            return null;
        }
    }
}
