/*
 * Coordinates the WPF data viewer around one shared Model. It creates docked tool windows and page
 * tabs, saves and restores layouts as XML workbook and page files, computes virtual channels from
 * formulas, and drives the video player overlays from the data cursor. Nearly every instance
 * method reads and writes the Model given to the constructor, so its window lists, page tab
 * control, layer list and cursor position are the shared state. Each window's content ID starts
 * with a two-letter prefix (PL, LP, LS, SE, VD, CR); the add methods set it, and the save and load
 * code dispatch on it. Loading makes one tab per page file, fills it, refreshes every window
 * through CheckPlotWindows, then reorders tabs by their saved page index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Arction.Wpf.SemibindableCharting;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using ALDAVEL.Custom_Windows;
using ALDAVEL.custom_Controls;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using ALDAVEL.Objects;
using ALDAVEL.UserControls;
using ALDAVEL.XML_Window_Models;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using static GarroTix.EnkyDongleLicense;
using System.Windows.Media.Imaging;
using Xceed.Wpf.AvalonDock.Themes;
using org.mariuszgromada.math.mxparser;

namespace ALDAVEL
{
    public class Controller
    {
        /// <summary>
        /// The shared application model. The field starts as a fresh Model, but the constructor
        /// replaces it, so an instance works on the model passed in. Window lists, pages, layers
        /// and player display slots are all read and changed through it.
        /// </summary>
        public Model model = new Model();
        public Controller(Model mod)
        {
            model = mod;
        }
        /// <summary>
        /// Shows a blocking warning. saveLayout calls it and returns early when MainWindow.DemoMode
        /// is set.
        /// </summary>
        public static void DemoMode_Popup()
        {
            MessageBox.Show("This Feature is not available in Demo Mode.\nPlease contact us to order a license", "Demo Mode", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        /// <summary>
        /// alle Nodes deren Name dem FilterText entsprechen(oder überschneiden) so setzen das sie angezeigt werden, andere werden ausgeblendet
        /// </summary>
        public static void FilterNodes(HashSet<SignalNode> Source, ObservableCollection<SignalNode> ViewList, string FilterText)
        {
            // Sets Visibility on nodes and never adds or removes them. ViewList is filled from
            // Source only when it is empty, so later calls just toggle visibility on the same node
            // objects. A leading '@' switches to matching group names; otherwise child names
            // decide, and a group shows when any of its children match. The stopwatch lines only
            // print timings to the console.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Console.WriteLine("----------Filter Estimation--------");
            //Aufbau der View
            if (ViewList.Count == 0)
            {
                // ViewList gets all of Source once, in whatever order the HashSet enumerates.
                // Nodes added to Source later do not reach a non-empty ViewList through this
                // method.
                foreach (SignalNode node in Source)
                {
                    ViewList.Add(node);
                }
                Console.WriteLine("View Population Time : " + stopwatch.Elapsed.TotalSeconds.ToString());
                stopwatch.Restart();
            }


            bool CheckForGroups = false;
            // The '@' prefix selects group mode and is stripped, so '@Eng' matches groups whose
            // name contains 'Eng' or matches it as a Like pattern. The Length check keeps an empty
            // filter from indexing past the end. An empty filter matches every name, because every
            // upper-cased name contains the empty string.
            if (FilterText.Length > 0 && FilterText[0] == '@')
            {
                CheckForGroups = true;
                FilterText = FilterText.Substring(1, FilterText.Length - 1);
            }
            Console.WriteLine("Group Filter Time : " + stopwatch.Elapsed.TotalSeconds.ToString());
            stopwatch.Restart();
            foreach (SignalNode node in Source)
            {
                bool GroupVisible = false;
                if (CheckForGroups)
                {
                    // In group mode only Group nodes can be shown. Every non-group node listed in
                    // Source is collapsed, whatever its name.
                    if (node.NodeType == SignalNode.NodeTypes.Group)
                    {
                        if (StringFilterCompare(node.Name, FilterText))
                        {
                            GroupVisible = true;
                            node.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            node.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        //falls es ein Child ist soll es ausgeblendet werden
                        node.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    if (node.NodeType == SignalNode.NodeTypes.Group)
                    {
                        // Without '@', a group's visibility follows its children. GroupVisible
                        // only changes from false to true, so once one child matches, the group
                        // stays visible for the rest of the loop. For children A (no match), B
                        // (match) and C (no match): after A the group is collapsed, after B it is
                        // visible, and C leaves it visible. A group with no children keeps
                        // whatever visibility it already had.
                        foreach (SignalNode child in node.Children)
                        {
                            if (StringFilterCompare(child.Name, FilterText))
                            {
                                child.Visibility = Visibility.Visible;
                                GroupVisible = true;
                            }
                            else
                            {
                                child.Visibility = Visibility.Collapsed;
                            }

                            if (GroupVisible) //wenn mind. 1 Kind sichtbar ist, muss seine Gruppe auch angezeigt werden
                                node.Visibility = Visibility.Visible;
                            else
                            {
                                // Skips the assignment when the group is already collapsed.
                                if(node.Visibility != Visibility.Collapsed) //es muss nur einmal gesetzt werden
                                node.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else //Children node
                    {
                        // Non-group nodes listed directly in Source are matched on their own name.
                        if (StringFilterCompare(node.Name, FilterText))
                        {
                            node.Visibility = Visibility.Visible;
                            GroupVisible = true;
                        }
                        else
                        {
                            //falls es ein Child ist soll es ausgeblendet werden
                            node.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            stopwatch.Stop();
            Console.WriteLine("Filter Time : " + stopwatch.Elapsed.TotalSeconds.ToString());
            Console.WriteLine("-----------------------");
        }
        /// <summary>
        /// Log an error to the Logfile in the applications directory
        /// </summary>
        /// <param name="Message"></param>
        public static void LogError(string Message)
        {
            // Appends one framed entry with a timestamp to a text file whose path comes from the
            // current working directory, which need not be the executable's folder. A write
            // failure is shown in a message box instead of being thrown, so logging from inside
            // catch blocks does not raise a second exception.
            string path = Directory.GetCurrentDirectory() + "\\Aldavel_Error_Log.txt";

            try
            {
                File.AppendAllText(path, "_______________________________________________\n" +
                    "Date :  " + DateTime.Now.ToString() + " \n" +
                    Message + "\n" +
                    "_______________________________________________\n"
                    );
            }
            catch (Exception e)
            {
                MessageBox.Show("Error Wile logging Error: \n" + e.Message);
            }
        }
        /// <summary>
        /// receives the DPI for this session.
        /// on failure returns &lt;-1,-1&gt;
        /// </summary>
        public static double[] GetDPI()
        {
            // Needs the main window to be attached to a presentation source; before that,
            // FromVisual returns null and the method returns {-1, -1}. TransformToDevice holds the
            // scale from device-independent units to pixels. At 150% scaling M11 is 1.5, so X is
            // 96 × 1.5 = 144.
            PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
            if (source != null)
            {
                double dpiFactorX = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                double dpiFactorY = 96.0 * source.CompositionTarget.TransformToDevice.M22;
                return new double[2] { dpiFactorX, dpiFactorY };
            }
            else
            {
                return new double[2] { -1, -1 };
            }
        }
        /// <summary>
        /// Returns true when filterText occurs in toCompare ignoring case, or when toCompare
        /// matches filterText as a Visual Basic Like pattern with text comparison. The first test
        /// handles plain substrings such as 'speed' in 'EngineSpeed'. The second handles wildcards:
        /// 'Eng*Speed' matches 'EngineSpeed', '?' stands for one character and '#' for one digit. A
        /// Like pattern must match the whole name, so a wildcard filter needs a leading or trailing
        /// '*' to act as a substring. A null argument throws.
        /// </summary>
        public static bool StringFilterCompare(string toCompare, string filterText)
        {
            if (toCompare.ToUpper().Contains(filterText.ToUpper())) //überprüfen ob Suchtext in Node-Namen vorhanden ist  
            {
                return true;
            }
            else if (Microsoft.VisualBasic.CompilerServices.LikeOperator.LikeString(toCompare, filterText, Microsoft.VisualBasic.CompareMethod.Text)) //Filterwildcards benutzen
            {
                return true;
            }
            return false;
        }
        public static void SetAlignment()
        {
            // SystemParameters.MenuDropAlignment is true when Windows is set for right-handed menu
            // placement, which makes WPF open menus and popups toward the left. The property is
            // read-only, so the private static field behind it is overwritten through reflection
            // to force left-aligned drops. If the field is not found, GetField returns null and
            // SetValue throws.
            bool shouldScreenBeFlipped = SystemParameters.MenuDropAlignment;

            if (shouldScreenBeFlipped == true)
            {
                Type t = typeof(SystemParameters);
                FieldInfo field = t.GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
                field.SetValue(null, false);

                shouldScreenBeFlipped = SystemParameters.MenuDropAlignment;
            }
        }
        public string getIDFromName(string name)
        {
            // Takes the part before the first '_' and drops its first character, so 'X123_L4'
            // gives '123'. A name without '_' gives the whole name minus its first character, and
            // an empty first part makes Substring throw.
            return name.Split('_')[0].Substring(1, name.Split('_')[0].Length - 1);
        }
        public int getLapFromName(string name)
        {
            // Takes the part after the first '_', drops its first character and parses the rest,
            // so 'X123_L4' gives 4. Without a '_', index 1 does not exist and an
            // IndexOutOfRangeException is thrown; a non-numeric remainder makes int.Parse throw.
            return int.Parse(name.Split('_')[1].Substring(1, name.Split('_')[1].Length - 1));
        }

        /// <summary>
        /// gets the corresponding TimeVector from the given Signal. Returns <seealso cref="null"/> in case of faliure
        /// </summary>
        /// <param name="Signal"> gets the Timevector from this LayerInfo. Make shure to set the correct Time Vector in the Descriptionfile</param>
        /// <returns></returns>
        public float[] GetTimeVectorFromSignal(MySignal Signal)
        {
            // Signal.Layer is 1-based, hence the -1 when indexing LayerInfos. Virtual channels
            // resolve through their definition and the layer's VC time vector. Any other signal is
            // matched in the layer by ID, or by name for ASCII multi-rate layers, and its
            // TimeStamps are copied with ToArray, so callers get a new array. Any exception,
            // including a missing layer, ends in the catch and a null result.
            try
            {
                if (Signal != null && Signal.Values != null)
                {
                    LayerInfo layer = model.LayerInfos[Signal.Layer - 1];
                    // A virtual channel returns a time vector only when its definition is found by
                    // name and has sources in this layer. Otherwise the result is null, without
                    // falling through to the structure-type lookup below.
                    if (Signal.IsVirtualChannel)
                    {
                        VCDefinition virtualSource = model.VirtualChannel_Definitions.Where(x => x.Name == Signal.Name).FirstOrDefault();
                        if (virtualSource != null)
                        {
                            if (virtualSource.hasSourcesInLayer(layer))
                            {
                                float[] testtime = layer.GetVCTimeVector(virtualSource);
                                if (testtime != null) return testtime;
                            }
                        }

                        return null;
                    }

                    // The structure type chooses how the source container is found. CAN, DSpace
                    // and the default path look up SignalDefinitions by ID; ASCII multi-rate looks
                    // up BasicSignals by name.
                    switch (layer.StructureType)
                    {
                        case Model.StructureTypes.CAN:
                            BasicSignalContainer canSourceSignal = (BasicSignalContainer)layer.SignalDefinitions.Where(x => x.ID == Signal.ID).FirstOrDefault();
                            if (canSourceSignal != null) return canSourceSignal.TimeStamps.ToArray();
                            return null;
                        case Model.StructureTypes.ASCII_MultiRate:
                            //get the Channel 
                            BasicSignalContainer ASCII_container_source = layer.BasicSignals.Where(x => x.Name == Signal.Name).FirstOrDefault();
                            if(ASCII_container_source.TimeStamps == null || ASCII_container_source.TimeStamps.Count == 0) { Debug.WriteLine("Controller.getTimeVectorFromSignal => no timestamps exist\nSignalName = " + ASCII_container_source.Name);  }
                            if (ASCII_container_source != null) return ASCII_container_source.TimeStamps.ToArray();
                            return null;
                        case Model.StructureTypes.DSpace:
                            BasicSignalContainer dSpaceSourceSignal = layer.SignalDefinitions.Where(x => x.ID == Signal.ID).FirstOrDefault() as BasicSignalContainer;
                            if (dSpaceSourceSignal != null) return dSpaceSourceSignal.TimeStamps.ToArray();
                            return null;
                        default:
                            BasicSignalContainer sourceSignal = layer.SignalDefinitions.Where(x => x.ID == Signal.ID).FirstOrDefault() as BasicSignalContainer;
                            if (sourceSignal != null) return sourceSignal.TimeStamps.ToArray();
                            return null;
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in GetTimevectorFromSignal\n" + e.Message);
                return null;
            }
        }

        public void addPlayerWindow()
        {
            // Acts only when the static player exists. This window joins no model list, and
            // saveLayoutPage has no 'PL' case, so a saved layout keeps only its entry in the
            // docking XML.
            if (Model.Player != null)
            {
                model.hasLayoutChanged = true;
                LayoutAnchorablePaneGroup newPaneGroup = new LayoutAnchorablePaneGroup();
                LayoutAnchorablePane newPane = new LayoutAnchorablePane();
                LayoutAnchorable newWindow = new LayoutAnchorable();

                Random rng = new Random();

                // The two-letter prefix names the window type. saveLayoutPage reads the first two
                // characters of each ContentId in the serialized layout to pick the model to
                // write, and the loader uses them to rebuild the content. The numeric part is
                // drawn at random from 0 to 9,999,999.
                newWindow.ContentId = "PL" + rng.Next(0, 10000000).ToString();
                newWindow.FloatingHeight = 150;
                newWindow.FloatingWidth = 150;
                // The floating position is 100 units right of and below the main window's top-left
                // corner; it takes effect when Float is called at the end.
                newWindow.FloatingLeft = model.mainWindow.Left + 100;
                newWindow.FloatingTop = model.mainWindow.Top + 100;
                newWindow.Title = "Player";

                PlayerReference_Window plot = new PlayerReference_Window(model);
                plot.HostWindow = newWindow;
                newWindow.Content = plot;

                // The pane goes into the root panel of the selected page's DockingManager, so the
                // window belongs to whichever tab is selected when this runs.
                // Pages.SelectedContent must be a DockingManager, as NewPageTab sets it, or the
                // cast gives null and the call throws.
                newPaneGroup.Children.Add(newPane);
                newPane.Children.Add(newWindow);
                (model.Pages.SelectedContent as DockingManager).Layout.RootPanel.Children.Add(newPane);


                newWindow.CanAutoHide = true;
                newWindow.CanClose = true;
                // Float is called only after the anchorable sits in the page's layout, because
                // floating goes through its docking manager.
                newWindow.Float();
            }
        }

        public void addLightningPlot()
        {
            // Sets hasLayoutChanged, the flag that saveLayout and the layout loaders reset to
            // false.
            model.hasLayoutChanged = true;
            LayoutAnchorablePaneGroup newPaneGroup = new LayoutAnchorablePaneGroup();
            LayoutAnchorablePane newPane = new LayoutAnchorablePane();
            LayoutAnchorable newWindow = new LayoutAnchorable();



            Random rng = new Random();

            newWindow.ContentId = "LP" + rng.Next(0, 10000000).ToString();
            newWindow.FloatingHeight = 150;
            newWindow.FloatingWidth = 150;
            newWindow.FloatingLeft = model.mainWindow.Left + 100;
            newWindow.FloatingTop = model.mainWindow.Top + 100;
            newWindow.Title = "Plotwindow";

            // The plot takes the anchorable's ContentId and joins model.LCPlotWindows.
            // saveLayoutPage looks it up there by ID, CheckPlotWindows refreshes it from there,
            // and page removal closes it from there.
            LightningChartTest plot = new LightningChartTest(model);
            plot.ContentID = newWindow.ContentId;
            model.LCPlotWindows.Add(plot);

            newWindow.Content = plot;
            // The shown title is the plot's own title, which replaces the placeholder text set
            // above.
            newWindow.Title = (newWindow.Content as LightningChartTest).title;
            plot.HostWindow = newWindow;

            newPaneGroup.Children.Add(newPane);
            newPane.Children.Add(newWindow);
            (model.Pages.SelectedContent as DockingManager).Layout.RootPanel.Children.Add(newPane);

            newWindow.CanClose = true;

            newWindow.CanAutoHide = true;
            // Float runs last, after the content, title and close settings are in place.
            newWindow.Float();
        }

        public void addScatterPlot()
        {
            model.hasLayoutChanged = true;
            LayoutAnchorablePaneGroup newPaneGroup = new LayoutAnchorablePaneGroup();
            LayoutAnchorablePane newPane = new LayoutAnchorablePane();
            LayoutAnchorable newWindow = new LayoutAnchorable();



            Random rng = new Random();

            newWindow.ContentId = "LS" + rng.Next(0, 10000000).ToString();
            newWindow.FloatingHeight = 150;
            newWindow.FloatingWidth = 150;
            newWindow.FloatingLeft = model.mainWindow.Left + 100;
            newWindow.FloatingTop = model.mainWindow.Top + 100;
            newWindow.Title = "Plotwindow";

            // The scatter plot is registered under an 'LS' ID in model.ScatterPlots, where
            // saveLayoutPage looks up its line visibility, grids, X and Y slots and legend
            // columns.
            ScatterPlot plot = new ScatterPlot(model);
            plot.ContentID = newWindow.ContentId;
            model.ScatterPlots.Add(plot);

            newWindow.Content = plot;
            newWindow.Title = (newWindow.Content as ScatterPlot).title;
            plot.HostWindow = newWindow;

            // When its window closes, the scatter plot's content is closed too; among the add
            // methods here, only scatter plots get this handler.
            newWindow.Closing += (s, e) => { (newWindow.Content as ScatterPlot).Close(); };

            newPaneGroup.Children.Add(newPane);
            newPane.Children.Add(newWindow);
            (model.Pages.SelectedContent as DockingManager).Layout.RootPanel.Children.Add(newPane);

            newWindow.CanClose = true;

            newWindow.CanAutoHide = true;
            newWindow.Float();
        }

        public void addSignalExplorer()
        {
            // Registers the explorer under an 'SE' ID in model.NewSignalExplorers, the list whose
            // RefreshLists CheckPlotWindows calls. saveLayoutPage writes no model for 'SE'
            // windows, so a saved layout keeps only the pane, and LoadLayoutPageV1_7_0_6 creates a
            // fresh explorer for such an ID.
            model.hasLayoutChanged = true;
            LayoutAnchorablePaneGroup newPaneGroup = new LayoutAnchorablePaneGroup();
            LayoutAnchorablePane newPane = new LayoutAnchorablePane();
            LayoutAnchorable newWindow = new LayoutAnchorable();

            Random rng = new Random();

            newWindow.ContentId = "SE" + rng.Next(0, 10000000).ToString();
            newWindow.FloatingHeight = 150;
            newWindow.FloatingWidth = 150;
            newWindow.FloatingLeft = model.mainWindow.Left + 100;
            newWindow.FloatingTop = model.mainWindow.Top + 100;
            newWindow.Title = "Signal Explorer";

            NewSignalExplorer signalExplorer = new NewSignalExplorer(model);
            signalExplorer.ContentID = newWindow.ContentId;
            model.NewSignalExplorers.Add(signalExplorer);

            newWindow.Content = signalExplorer;
            newWindow.Title = (newWindow.Content as NewSignalExplorer).Title;
            signalExplorer.HostWindow = newWindow;

            newPaneGroup.Children.Add(newPane);
            newPane.Children.Add(newWindow);
            (model.Pages.SelectedContent as DockingManager).Layout.RootPanel.Children.Add(newPane);

            newWindow.CanAutoHide = true;
            newWindow.CanClose = true;
            newWindow.Float();
        }
        public void addNewSignalExplorer()
        {
            // Builds the same 'SE' window as addSignalExplorer, step for step.
            model.hasLayoutChanged = true;
            LayoutAnchorablePaneGroup newPaneGroup = new LayoutAnchorablePaneGroup();
            LayoutAnchorablePane newPane = new LayoutAnchorablePane();
            LayoutAnchorable newWindow = new LayoutAnchorable();

            Random rng = new Random();

            newWindow.ContentId = "SE" + rng.Next(0, 10000000).ToString();
            newWindow.FloatingHeight = 150;
            newWindow.FloatingWidth = 150;
            newWindow.FloatingLeft = model.mainWindow.Left + 100;
            newWindow.FloatingTop = model.mainWindow.Top + 100;
            newWindow.Title = "Signal Explorer";

            NewSignalExplorer signalExplorer = new NewSignalExplorer(model);
            signalExplorer.ContentID = newWindow.ContentId;
            model.NewSignalExplorers.Add(signalExplorer);

            newWindow.Content = signalExplorer;
            newWindow.Title = (newWindow.Content as NewSignalExplorer).Title;
            signalExplorer.HostWindow = newWindow;

            newPaneGroup.Children.Add(newPane);
            newPane.Children.Add(newWindow);
            (model.Pages.SelectedContent as DockingManager).Layout.RootPanel.Children.Add(newPane);

            newWindow.CanAutoHide = true;
            newWindow.CanClose = true;
            newWindow.Float();
        }
        public void addLegendWindow()
        {
            // Creates a ValueDisplay under a 'VD' ID and adds it to model.ValueDisplays.
            // saveLayoutPage stores its signals, background and legend columns from that list.
            model.hasLayoutChanged = true;
            LayoutAnchorablePaneGroup newPaneGroup = new LayoutAnchorablePaneGroup();
            LayoutAnchorablePane newPane = new LayoutAnchorablePane();
            LayoutAnchorable newWindow = new LayoutAnchorable();

            Random rng = new Random();

            newWindow.ContentId = "VD" + rng.Next(0, 10000000).ToString();
            newWindow.FloatingHeight = 150;
            newWindow.FloatingWidth = 150;
            newWindow.FloatingLeft = model.mainWindow.Left + 100;
            newWindow.FloatingTop = model.mainWindow.Top + 100;
            newWindow.Title = "Plotwindow";

            ValueDisplay display = new ValueDisplay(model);
            display.ContentID = newWindow.ContentId;
            model.ValueDisplays.Add(display);

            newWindow.Content = display;
            newWindow.Title = (newWindow.Content as ValueDisplay).title;
            display.HostWindow = newWindow;


            newPaneGroup.Children.Add(newPane);
            newPane.Children.Add(newWindow);
            (model.Pages.SelectedContent as DockingManager).Layout.RootPanel.Children.Add(newPane);

            newWindow.CanClose = true;

            newWindow.CanAutoHide = true;
            newWindow.Float();
        }
        public void addCANReceptionWindow() {
            // Creates a CAN reception control under a 'CR' ID in model.Reception_Controls.
            // CheckPlotWindows later passes model.CAN_Reception_Refresh_Interval to it via
            // SetInterval, and saveLayoutPage stores the window model from its GetWindowmodel.
            model.hasLayoutChanged = true;
            LayoutAnchorablePaneGroup newPaneGroup = new LayoutAnchorablePaneGroup();
            LayoutAnchorablePane newPane = new LayoutAnchorablePane();
            LayoutAnchorable newWindow = new LayoutAnchorable();

            Random rng = new Random();

            newWindow.ContentId = "CR" + rng.Next(0, 10000000).ToString();
            newWindow.FloatingHeight = 150;
            newWindow.FloatingWidth = 150;
            newWindow.FloatingLeft = model.mainWindow.Left + 100;
            newWindow.FloatingTop = model.mainWindow.Top + 100;
            newWindow.Title = "CAN-Reception Window";

            CAN_Reception_Control CAN_Control = new CAN_Reception_Control(model);
            CAN_Control.ContentID = newWindow.ContentId;
            model.Reception_Controls.Add(CAN_Control);

            newWindow.Content = CAN_Control;
            newWindow.Title = (newWindow.Content as CAN_Reception_Control).Title;
            CAN_Control.HostWindow = newWindow;


            newPaneGroup.Children.Add(newPane);
            newPane.Children.Add(newWindow);
            (model.Pages.SelectedContent as DockingManager).Layout.RootPanel.Children.Add(newPane);

            newWindow.CanClose = true;

            newWindow.CanAutoHide = true;
            newWindow.Float();

        }
        //Tabs///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Erstellt eine neue Seite
        /// </summary>
        public void NewPageTab()
        {
            // Builds one page: a DockingManager themed from the main window's background brush,
            // one context menu shared by all its windows, and a TabItem whose header carries page
            // commands. The new tab gets a name no existing tab uses, is appended to model.Pages
            // and is selected, so later add calls and layout loading target it through
            // Pages.SelectedContent.
            DockingManager dockingManager = new DockingManager();
            GradientBrush backgroundColor = model.mainWindow.FindResource("WindowBackgroundGradientBrush") as GradientBrush;
            dockingManager.Background = backgroundColor;
            // The theme follows the red channel of the first gradient stop: above 50 counts as a
            // light background and gets AeroTheme, otherwise VS2010Theme. The resource must be a
            // GradientBrush with at least one stop, or this line throws.
            if (backgroundColor.GradientStops[0].Color.R > 50) //ueberpruefe Farbwert ob hpts. weiß oder schwarze Elemente angezeigt werden
            {
                dockingManager.Theme = new AeroTheme();
            }
            else
            {
                dockingManager.Theme = new VS2010Theme();
            }
            dockingManager.GridSplitterHeight = 2;
            dockingManager.GridSplitterWidth = 2;
            dockingManager.BorderThickness = new Thickness(0);
            dockingManager.Padding = new Thickness(0);

            // One ContextMenu serves every anchorable and document on this page. The Opened
            // handler rebuilds its items from the type of its PlacementTarget.
            ContextMenu menu = new ContextMenu();
            menu.BorderThickness = new Thickness(0);

            //build the menu
            menu.Resources.MergedDictionaries.Add(Application.Current.Resources);
            // Merging the application and main-window resources gives the menu, which lives
            // outside the window's visual tree, the same styles as the window.
            menu.Resources.MergedDictionaries.Add(model.mainWindow.Resources);

            // Every handler below checks PlacementTarget's type at click time, so an item acts on
            // the target the menu was opened for. Renaming applies only to LightningChartTest
            // plots, and an empty answer from the dialog leaves the title unchanged.
            MenuItem ChangeWindowName = CreateDefaultContextMenuItem("Change Name");
            ChangeWindowName.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plot = menu.PlacementTarget as LightningChartTest;
                    InputDialog newInput = new InputDialog();
                    newInput.Owner = model.mainWindow;
                    string input = newInput.ShowDialog("Name Change", "Rename Window", plot.title);
                    if (input != "")
                    {
                        plot.title = input;
                    }


                }
            };
            // A checkable toggle. Its check mark is synced from the plot's IsPlotWidthLinked each
            // time the menu opens, and a click flips that flag.
            MenuItem LinkPlotWidth = CreateDefaultContextMenuItem("Link Plot-width");
            LinkPlotWidth.IsCheckable = true;
            LinkPlotWidth.Click += (s, e) =>
            {
                if(menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plot = menu.PlacementTarget as LightningChartTest;
                    plot.IsPlotWidthLinked = !plot.IsPlotWidthLinked;
                }
            };

            // A submenu with three exclusive scatter-line modes. The Opened handler checks exactly
            // one of them to match the plot's current LineVisibility.
            MenuItem ScatterplotLineVisibility = CreateDefaultContextMenuItem("Line Visibility");

            MenuItem ScatterLineVisibility_Default = CreateDefaultContextMenuItem("Default");
            ScatterLineVisibility_Default.IsCheckable = true;
            MenuItem ScatterLineVisibility_Visible = CreateDefaultContextMenuItem("Visible");
            ScatterLineVisibility_Visible.IsCheckable = true;
            MenuItem ScatterLineVisibility_Invisible = CreateDefaultContextMenuItem("Invisible");
            ScatterLineVisibility_Invisible.IsCheckable = true;

            // Each of the three items writes its fixed LineVisibility value to the scatter plot
            // under the menu and ignores other targets.
            ScatterLineVisibility_Default.Click += (s, e) =>
            {
                if (menu.PlacementTarget is ScatterPlot)
                {
                    ScatterPlot scatterPlot = menu.PlacementTarget as ScatterPlot;
                    scatterPlot.LineVisibility = ScatterPlot.LineVisibilities.Default;
                }
            };
            ScatterLineVisibility_Visible.Click += (s, e) =>
            {
                if (menu.PlacementTarget is ScatterPlot)
                {
                    ScatterPlot scatterPlot = menu.PlacementTarget as ScatterPlot;
                    scatterPlot.LineVisibility = ScatterPlot.LineVisibilities.Visible;
                }
            };
            ScatterLineVisibility_Invisible.Click += (s, e) =>
            {
                if (menu.PlacementTarget is ScatterPlot)
                {
                    ScatterPlot scatterPlot = menu.PlacementTarget as ScatterPlot;
                    scatterPlot.LineVisibility = ScatterPlot.LineVisibilities.Invisible;
                }
            };
            ScatterplotLineVisibility.Items.Add(ScatterLineVisibility_Default);
            ScatterplotLineVisibility.Items.Add(ScatterLineVisibility_Visible);
            ScatterplotLineVisibility.Items.Add(ScatterLineVisibility_Invisible);

            // A three-state setting for LightningChartTest only: the items write DEFAULT, TRUE or
            // FALSE to ShowSelectedSignalsYAxes, which saveLayoutPage stores as
            // ShowSelectedSignalsAxes.
            MenuItem PlotWindow_SelectedAxisVisibility_item = CreateDefaultContextMenuItem("Show selected Signals Y-Axis");
            MenuItem PlotWindow_SelectedAxisVisibility_DEFAULT = CreateDefaultContextMenuItem("Default");
            PlotWindow_SelectedAxisVisibility_DEFAULT.IsCheckable = true;
            MenuItem PlotWindow_SelectedAxisVisibility_TRUE = CreateDefaultContextMenuItem("True");
            PlotWindow_SelectedAxisVisibility_TRUE.IsCheckable = true;
            MenuItem PlotWindow_SelectedAxisVisibility_FALSE = CreateDefaultContextMenuItem("False");
            PlotWindow_SelectedAxisVisibility_FALSE.IsCheckable = true;

            PlotWindow_SelectedAxisVisibility_DEFAULT.Click += (s,e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.ShowSelectedSignalsYAxes = BoolState.DEFAULT;
                }
            };
            PlotWindow_SelectedAxisVisibility_TRUE.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.ShowSelectedSignalsYAxes = BoolState.TRUE;
                }
            };
            PlotWindow_SelectedAxisVisibility_FALSE.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.ShowSelectedSignalsYAxes = BoolState.FALSE;
                }
            };
            PlotWindow_SelectedAxisVisibility_item.Items.Add(PlotWindow_SelectedAxisVisibility_DEFAULT);
            PlotWindow_SelectedAxisVisibility_item.Items.Add(PlotWindow_SelectedAxisVisibility_TRUE);
            PlotWindow_SelectedAxisVisibility_item.Items.Add(PlotWindow_SelectedAxisVisibility_FALSE);

            // Custom Y grid visibility is set through SetCustomYGridVisibility rather than a
            // property; saveLayoutPage reads it back with GetCustomYGridVisibility.
            MenuItem CustomGridVisibility_Item = CreateDefaultContextMenuItem("Custom Grid");
            MenuItem CustomGridVisibility_Default = CreateDefaultContextMenuItem("Default");
            MenuItem CustomGridVisibility_True = CreateDefaultContextMenuItem("Show");
            MenuItem CustomGridVisibility_False = CreateDefaultContextMenuItem("Hide");

            CustomGridVisibility_Default.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.SetCustomYGridVisibility(BoolState.DEFAULT);
                }
            };
            CustomGridVisibility_True.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.SetCustomYGridVisibility(BoolState.TRUE);
                }
            };
            CustomGridVisibility_False.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.SetCustomYGridVisibility(BoolState.FALSE);
                }
            };

            CustomGridVisibility_Item.Items.Add(CustomGridVisibility_Default);
            CustomGridVisibility_Item.Items.Add(CustomGridVisibility_True);
            CustomGridVisibility_Item.Items.Add(CustomGridVisibility_False);

            // The default grid submenu has X and Y entries. Unlike the custom grid items, these
            // act on both LightningChartTest and ScatterPlot through DefaultGridVisibility_X and
            // _Y, which saveLayoutPage stores for both types.
            MenuItem DefaultGrid_Item = CreateDefaultContextMenuItem("Default Grid");
            
            MenuItem DefaultGridVisibilityX = CreateDefaultContextMenuItem("X");
            MenuItem DefaultGridVisibilityX_Default = CreateDefaultContextMenuItem("Default");
            MenuItem DefaultGridVisibilityX_True = CreateDefaultContextMenuItem("Show");
            MenuItem DefaultGridVisibilityX_False = CreateDefaultContextMenuItem("Hide");



            DefaultGridVisibilityX_Default.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.DefaultGridVisibility_X = BoolState.DEFAULT;
                }
                else if(menu.PlacementTarget is ScatterPlot)
                {
                    ScatterPlot scatterPlot = menu.PlacementTarget as ScatterPlot;
                    scatterPlot.DefaultGridVisibility_X = BoolState.DEFAULT;
                }
            };
            DefaultGridVisibilityX_True.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.DefaultGridVisibility_X = BoolState.TRUE;
                }
                else if (menu.PlacementTarget is ScatterPlot)
                {
                    ScatterPlot scatterPlot = menu.PlacementTarget as ScatterPlot;
                    scatterPlot.DefaultGridVisibility_X = BoolState.TRUE;
                }
            };
            DefaultGridVisibilityX_False.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.DefaultGridVisibility_X = BoolState.FALSE;
                }
                else if (menu.PlacementTarget is ScatterPlot)
                {
                    ScatterPlot scatterPlot = menu.PlacementTarget as ScatterPlot;
                    scatterPlot.DefaultGridVisibility_X = BoolState.FALSE;
                }
            };
            DefaultGridVisibilityX.Items.Add(DefaultGridVisibilityX_Default);
            DefaultGridVisibilityX.Items.Add(DefaultGridVisibilityX_True);
            DefaultGridVisibilityX.Items.Add(DefaultGridVisibilityX_False);

            MenuItem DefaultGridVisibilityY = CreateDefaultContextMenuItem("Y");
            MenuItem DefaultGridVisibilityY_Default = CreateDefaultContextMenuItem("Default");
            MenuItem DefaultGridVisibilityY_True = CreateDefaultContextMenuItem("Show");
            MenuItem DefaultGridVisibilityY_False = CreateDefaultContextMenuItem("Hide");



            DefaultGridVisibilityY_Default.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.DefaultGridVisibility_Y = BoolState.DEFAULT;
                }
                else if (menu.PlacementTarget is ScatterPlot)
                {
                    ScatterPlot scatterPlot = menu.PlacementTarget as ScatterPlot;
                    scatterPlot.DefaultGridVisibility_Y = BoolState.DEFAULT;
                }
            };
            DefaultGridVisibilityY_True.Click += (s, e) =>
            {
                if (menu.PlacementTarget is LightningChartTest)
                {
                    LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                    plotWindow.DefaultGridVisibility_Y = BoolState.TRUE;
                }
                else if (menu.PlacementTarget is ScatterPlot)
                {
                    ScatterPlot scatterPlot = menu.PlacementTarget as ScatterPlot;
                    scatterPlot.DefaultGridVisibility_Y = BoolState.TRUE;
                }
            };
            DefaultGridVisibilityY_False.Click += (s, e) =>
                {
                    if (menu.PlacementTarget is LightningChartTest)
                    {
                        LightningChartTest plotWindow = menu.PlacementTarget as LightningChartTest;
                        plotWindow.DefaultGridVisibility_Y = BoolState.FALSE;
                    }
                    else if (menu.PlacementTarget is ScatterPlot)
                    {
                        ScatterPlot scatterPlot = menu.PlacementTarget as ScatterPlot;
                        scatterPlot.DefaultGridVisibility_Y = BoolState.FALSE;
                    }
                };
            DefaultGridVisibilityY.Items.Add(DefaultGridVisibilityY_Default);
            DefaultGridVisibilityY.Items.Add(DefaultGridVisibilityY_True);
            DefaultGridVisibilityY.Items.Add(DefaultGridVisibilityY_False);

            DefaultGrid_Item.Items.Add(DefaultGridVisibilityX);
            DefaultGrid_Item.Items.Add(DefaultGridVisibilityY);

            // Rebuilds the item list on every open from the prebuilt items. Line plots get rename,
            // width link, default grid, custom grid and selected-axis entries; scatter plots get
            // rename, line visibility and default grid. A ValueDisplay with no signals gets an
            // empty menu; for any other target the list is not rebuilt.
            menu.Opened += (s, e) =>
              {
                  if (menu.PlacementTarget is LightningChartTest)
                  {
                      LightningChartTest plot = menu.PlacementTarget as LightningChartTest;
                      LinkPlotWidth.IsChecked = plot.IsPlotWidthLinked;
                      menu.Items.Clear();
                      menu.Items.Add(ChangeWindowName);
                      menu.Items.Add(LinkPlotWidth);
                      menu.Items.Add(DefaultGrid_Item);
                      menu.Items.Add(CustomGridVisibility_Item);
                      menu.Items.Add(PlotWindow_SelectedAxisVisibility_item);
                  }
                  else if (menu.PlacementTarget is ScatterPlot)
                  {
                      ScatterPlot scatterplot = menu.PlacementTarget as ScatterPlot;
                      menu.Items.Clear();
                      menu.Items.Add(ChangeWindowName);
                      menu.Items.Add(ScatterplotLineVisibility);
                      menu.Items.Add(DefaultGrid_Item);
                      //Set the current checked item
                      switch (scatterplot.LineVisibility)
                      {
                          case ScatterPlot.LineVisibilities.Default:
                              ScatterLineVisibility_Default.IsChecked = true;
                              ScatterLineVisibility_Visible.IsChecked = false;
                              ScatterLineVisibility_Invisible.IsChecked = false;
                              break;
                          case ScatterPlot.LineVisibilities.Visible:
                              ScatterLineVisibility_Default.IsChecked = false;
                              ScatterLineVisibility_Visible.IsChecked = true;
                              ScatterLineVisibility_Invisible.IsChecked = false;
                              break;
                          case ScatterPlot.LineVisibilities.Invisible:
                              ScatterLineVisibility_Default.IsChecked = false;
                              ScatterLineVisibility_Visible.IsChecked = false;
                              ScatterLineVisibility_Invisible.IsChecked = true;
                              break;
                      }
                  }
                  else if (menu.PlacementTarget is ValueDisplay)
                  {
                      ValueDisplay display = menu.PlacementTarget as ValueDisplay;
                      if (display.Signals.Count == 0) menu.Items.Clear();
                      display.BackgroundBrush = display.BackgroundBrush;
                  }
              };
            // Anchorables and documents on the page share the one menu built above.
            dockingManager.AnchorableContextMenu = menu;
            dockingManager.AnchorableContextMenu.PlacementTarget = dockingManager;
            dockingManager.DocumentContextMenu = menu;
            dockingManager.DocumentContextMenu.PlacementTarget = dockingManager;

            // Once loaded, the docking manager is scrolled into view within its parents.
            dockingManager.Loaded += (s, e) => { dockingManager.BringIntoView(); };

            // The plain header text set here is replaced further down by a ContentControl that
            // carries the page name.
            TabItem newTabItem = new TabItem();
            newTabItem.Header = "page" + model.Pages.Items.Count;
            newTabItem.Content = dockingManager;
            newTabItem.AllowDrop = true;

            // The header context menu holds the page commands: add, remove and rename. Only the
            // first item gets the main window's MenuItem style directly; all of them see the
            // merged resources.
            ContextMenu headermenu = new ContextMenu();
            headermenu.Resources.MergedDictionaries.Add(Application.Current.Resources);
            headermenu.Resources.MergedDictionaries.Add(model.mainWindow.Resources);

            var addpageitem = new MenuItem();
            addpageitem.Header = "Add Page";
            addpageitem.Style = model.mainWindow.FindResource(typeof(MenuItem)) as Style;
            // Adding a page from the header reuses NewPageTab, so the new tab becomes the selected
            // one.
            addpageitem.Click += (s, e) =>
            {
                this.NewPageTab();
                model.hasLayoutChanged = true;

            };
            headermenu.Items.Add(addpageitem);

            addpageitem = new MenuItem();
            addpageitem.Header = "Remove Page";
            // Removal needs at least two pages and a YES in the popup. Every line plot and scatter
            // plot whose host window belongs to the selected page's DockingManager is closed and
            // taken out of its list, walking backwards so removals do not skip entries. Then the
            // tab itself is removed.
            addpageitem.Click += (s, e) =>
            {
                if (model.Pages.Items.Count > 1)
                {
                    // Relies on the header being the ContentControl that NewPageTab installs.
                    string NotificationText = "Remove Page: \n\"" + ((model.Pages.SelectedItem as TabItem).Header as ContentControl).Content + "\"\nand all of its Contents?";
                    WarningPopup removePageNotification = new WarningPopup(NotificationText, WarningPopup.PopupLayout.YES_NO);
                    removePageNotification.Owner = model.mainWindow;
                    removePageNotification.ShowDialog();
                    switch (removePageNotification.DialogResult)
                    {
                        case WarningPopup.DialogResults.YES:
                            for (int i = (model.LCPlotWindows.Count - 1); i >= 0; i--)
                            {
                                if ((model.Pages.SelectedItem as TabItem).Content as DockingManager == model.LCPlotWindows[i].HostWindow.Root.Manager)
                                {
                                    model.LCPlotWindows[i].Close();
                                    model.LCPlotWindows.Remove(model.LCPlotWindows[i]);
                                }
                            }
                            for (int i = (model.ScatterPlots.Count - 1); i >= 0; i--)
                            {
                                if ((model.Pages.SelectedItem as TabItem).Content as DockingManager == model.ScatterPlots[i].HostWindow.Root.Manager)
                                {
                                    model.ScatterPlots[i].Close();
                                    model.ScatterPlots.Remove(model.ScatterPlots[i]);
                                }
                            }
                            model.Pages.Items.Remove(model.Pages.SelectedItem);
                            model.hasLayoutChanged = true;
                            break;
                        case WarningPopup.DialogResults.NO:
                            break;
                        case WarningPopup.DialogResults.CANCEL:
                            break;
                    }

                }
            };

            headermenu.Items.Add(addpageitem);

            addpageitem = new MenuItem();
            addpageitem.Header = "Change Name";
            // Renaming asks for a name and then makes it unique the same way new pages are named
            // below. Each clash appends '(2)' or raises the number already in parentheses, and the
            // scan repeats until a full pass over all tabs finds no clash. The selected tab's own
            // current name counts as a clash too.
            addpageitem.Click += (s, e) =>
            {
                if (model.Pages.SelectedItem != null)
                {
                    InputDialog newInput = new InputDialog();
                    newInput.Owner = model.mainWindow;
                    string input = newInput.ShowDialog("Name Change", "Rename the Page", ((model.Pages.SelectedItem as TabItem).Header as ContentControl).Content.ToString());
                    if (input != "")
                    {
                        bool free = false;
                        while (!free)
                        {
                            // This flag is set when a clash is found in the current pass, so the
                            // outer loop ends only after a pass with no clash.
                            bool unique = false;
                            foreach (TabItem tab in model.Pages.Items)
                            {
                                if (((tab.Header as ContentControl).Content.ToString() == input))
                                {
                                    unique = true;
                                    if (tab.Header.ToString().Contains('('))
                                    {
                                        // Reads the number in parentheses from the clashing tab's
                                        // header string and continues from it.
                                        Match m = Regex.Match(tab.Header.ToString(), @"\((\d+)\)");
                                        if (m.Success)
                                        {
                                            int index = Convert.ToInt32(m.Groups[1].Value);
                                            index++;
                                            // Rebuilds the name from everything before its last
                                            // '(' plus the next number. For 'Run(2)' clashing with
                                            // a header that holds '(2)', the split gives ['Run',
                                            // '2)'], the loop adds nothing and the result is
                                            // 'Run(3)'. For 'a(b)(2)' the result is 'a(b)(3)'.
                                            string[] split = input.Split(new char[] { '(' });
                                            string newTitle = "";
                                            for (int i = 0; i < split.Length - 2; i++)
                                            {
                                                newTitle += split[i] + "(";
                                            }
                                            newTitle += split[split.Length - 2] + "(" + index.ToString() + ")";
                                            input = newTitle;
                                        }
                                    }
                                    else
                                        input = (tab.Header as ContentControl).Content + "(2)";
                                }
                            }
                            if (!unique) free = true;
                        }
                        (((model.Pages.SelectedItem as TabItem).Header as ContentControl).Content) = input;

                        model.hasLayoutChanged = true;
                    }
                }
            };

            headermenu.Items.Add(addpageitem);


            // Naming for the new tab: the first page is 'new Page', a clash gives 'new Page(2)',
            // and a clash with that gives 'new Page(3)', by the same steps as the rename handler
            // above.
            string pagename = "new Page";

            bool unique_pagename = false;
            while (!unique_pagename)
            {
                bool unique = false;
                foreach (TabItem tab in model.Pages.Items)
                {
                    if ((tab.Header as ContentControl).Content.ToString() == pagename)
                    {
                        unique = true;
                        if (tab.Header.ToString().Contains('('))
                        {
                            Match m = Regex.Match(tab.Header.ToString(), @"\((\d+)\)");
                            if (m.Success)
                            {
                                int index = Convert.ToInt32(m.Groups[1].Value);
                                index++;
                                string[] split = pagename.Split(new char[] { '(' });
                                string newTitle = "";
                                for (int i = 0; i < split.Length - 2; i++)
                                {
                                    newTitle += split[i] + "(";
                                }
                                newTitle += split[split.Length - 2] + "(" + index.ToString() + ")";
                                pagename = newTitle;
                            }

                        }
                        else
                            pagename = (tab.Header as ContentControl).Content + "(2)";
                    }
                }
                if (!unique) unique_pagename = true;
            }
            // The header is a ContentControl whose Content is the page name and whose ContextMenu
            // holds the page commands. saveLayout and the loaders read and write page names
            // through Content.
            newTabItem.Header = new ContentControl() { Content = pagename, ContextMenu = headermenu };
            // Selecting the new tab makes it Pages.SelectedContent for the calls that add windows
            // or load a page next. AllowUIToUpdate then lets WPF render it before returning.
            model.Pages.Items.Add(newTabItem);
            model.Pages.InvalidateVisual();
            model.Pages.SelectedItem = newTabItem;
            this.AllowUIToUpdate();
        }
        /// <summary>
        /// Empties the selected page's layout: docked panes, floating windows and hidden windows.
        /// The content objects stay in the model's window lists.
        /// </summary>
        public void deletePages()
        {
            (model.Pages.SelectedContent as DockingManager).Layout.RootPanel.Children.Clear();
            (model.Pages.SelectedContent as DockingManager).Layout.FloatingWindows.Clear();
            (model.Pages.SelectedContent as DockingManager).Layout.Hidden.Clear();
        }

        /// <summary>
        /// returns the Integer of the corresponding value in Time. Returns -1 on failure
        /// </summary>
        /// <param name="value">value to find index to</param>
        /// <param name="Time">Vector to search in</param>
        /// <returns></returns>
        public int getTimeIndex(float value, float[] Time, bool ReturnExtremes)
        {
            // Returns the index of the last sample whose time is at or before value, assuming Time
            // is sorted ascending, as Array.BinarySearch requires. With Time {1, 2, 3, 4}, value 2
            // is found at index 1. Value 2.5 is not found: BinarySearch returns ~2, and since
            // Time[2] = 3 is above 2.5, the result steps back to 1.
            try
            {
                // A null or empty vector gives -1.
                if (Time == null) return -1;
                if (Time.Count() == 0) return -1;
                int idx = 0;
                // With ReturnExtremes, values outside the range clamp to the first or last index.
                // Without it, a value above the last sample gives -1, and a value below the first
                // gives insertion point 0, which the step back below turns into -1.
                if (ReturnExtremes)
                {
                    if (value < Time[0]) return 0;
                    if (value > Time[Time.Count() - 1]) return (Time.Count() - 1);
                }

                if (value > Time[Time.Count() - 1])
                {
                    return -1;
                }
                // A negative result is the bitwise complement of the index of the first larger
                // element, which ~i recovers.
                int i = Array.BinarySearch(Time, value);
                // return our nearest values
                if (i < 0)
                {
                    idx = ~i;
                }
                else
                    idx = i;
                // Steps back one index when the element at idx lies past value, turning 'next
                // larger' into 'last not larger'.
                if (Time[idx] > value) idx--;

                return idx;
            }
            catch (Exception)
            {
                // Any exception also gives -1.
                return -1;
            }
        }
        public bool CheckForFloatingWindows()
        {
            // Returns true when any line plot, scatter plot or value display has a floating host
            // window, or when any page's DockingManager reports floating windows. saveLayout uses
            // it to warn before saving. Windows in no model list, such as the player, are caught
            // only by the per-page check.
            bool windowsAreFloating = false;

            for (int i = 0; i < this.model.LCPlotWindows.Count; i++)
            {
                if (model.LCPlotWindows[i].HostWindow.IsFloating)
                {
                    windowsAreFloating = true;
                }
            }
            for (int i = 0; i < this.model.ScatterPlots.Count; i++)
            {
                if (model.ScatterPlots[i].HostWindow.IsFloating)
                {
                    windowsAreFloating = true;
                }
            }
            for (int i = 0; i < this.model.ValueDisplays.Count; i++)
                if (model.ValueDisplays[i].HostWindow.IsFloating) windowsAreFloating = true;

            // Pages whose content is not a DockingManager are skipped by the null check.
            for (int i = this.model.Pages.Items.Count - 1; i >= 0; i--) //Beim Wechsel des Tabs wird der alte invalid, deshalb von hinten an schleife
            {
                DockingManager dockingManager = (this.model.Pages.Items[i] as TabItem).Content as DockingManager;
                if (dockingManager != null && dockingManager.FloatingWindows != null)
                {
                    if (dockingManager.FloatingWindows.Count() > 0)
                    {
                        windowsAreFloating = true;
                    }
                }
            }
            return windowsAreFloating;
        }

        //Xceed//////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Workbook und einzelne Pages des Layout als XML Dateien ins Verzeichnis schreiben
        /// </summary>
        public void saveLayout(string path)
        {
            // Writes a layout folder: '<folder>.wb' holds the workbook, and one '<page name>.page'
            // file per tab holds that tab's docking XML and window models. Every file already in
            // the folder is deleted first, so pages removed since the last save disappear;
            // subfolders are left alone.
            if (MainWindow.DemoMode) { DemoMode_Popup(); return; }
            if (this.CheckForFloatingWindows())
            {
                // Asks before saving while windows float; answering No leaves the folder
                // untouched.
                MessageBoxResult result = MessageBox.Show("Layout contains still partially managed, floating windows. Do you still want to save?.", "Error saving Layout",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            model.hasLayoutChanged = false;
            TabItem oldTab = model.Pages.SelectedItem as TabItem;

            // The layout name is the last path segment, so 'C:\Layouts\Track' gives 'Track'. That
            // name goes into the window title and into the '.wb' file name.
            string name = path.Split('\\')[path.Split('\\').Length - 1];
            model.SetLayoutTitle(name);
            // A ':' in the last segment stops the save before any file is deleted or written.
            if (name.Contains(':')) { MessageBox.Show("Folder names cant contain ':'"); return; }

            if (!Directory.Exists(path)) Directory.CreateDirectory(path); //sicherstellen dass das Verzeichnis existiert

            DirectoryInfo dir = new DirectoryInfo(path + "\\");
            if (dir.GetFiles().Count() > 0)
            {
                // Deletes from the last index down. GetFiles is read again on every pass, so the
                // list shrinks with each deletion and index i stays within it.
                for (int i = dir.GetFiles().Count() - 1; i >= 0; i--)
                {
                    File.Delete(dir.GetFiles()[i].FullName);
                }
            }

            // Copies the data folder, file-type filter index, virtual channel definitions and the
            // running assembly version into the workbook before it is written.
            model.Workbook.lastDataPath = model.lastDataFolder;
            model.Workbook.LastDataTypeIndex = model.LastFilterIndex;
            model.Workbook.VirtualChannels = model.VirtualChannel_Definitions;
            model.Workbook.Version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            this.SerializeObject<Workbook>(model.Workbook, path + "\\" + path.Split('\\').Last() + ".wb");

            // Selecting each tab in turn makes Pages.SelectedContent that tab's DockingManager,
            // which saveLayoutPage serializes. The loop index is saved as PageIndex so the loaders
            // can restore the tab order.
            for (int i = 0; i < model.Pages.Items.Count; i++)
            {
                (model.Pages.Items.GetItemAt(i) as TabItem).IsSelected = true;
                //Page in file in path speichern
                string currentPath = path + "\\" + (((model.Pages.SelectedItem as TabItem).Header as ContentControl).Content)?.ToString();

                saveLayoutPage(currentPath + ".page", i);
            }
            // Reselects the tab that was selected before the save.
            oldTab.IsSelected = true;

            (System.Windows.Application.Current.MainWindow as MainWindow).ShowSavePopup();
        }
        public void saveLayoutPage(string path, int PageIndex)
        {
            // Builds one WorkbookPage for the selected tab: the docking layout as XML text, plus a
            // model for each window whose ContentId appears in that XML. The result is written to
            // path. saveLayout must have selected the page first.
            WorkbookPage saveObject = new WorkbookPage();
            (model.Pages.SelectedContent as DockingManager).Layout.Hidden.Clear();  //Leeren und falls nötig von jedem LP in NeweempfangLayout Hidden neu setzen
            saveObject.PageIndex = PageIndex;
            saveObject.Version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();

            //write the WindowLayout.

            XmlLayoutSerializer serializer = new XmlLayoutSerializer(model.Pages.SelectedContent as DockingManager);
            StringBuilder windowLayout = new StringBuilder();
            using (var stringwriter = new StringWriter(windowLayout))
            {
                // A StringWriter reports UTF-16, so the XML declaration written here names utf-16.
                // The next lines replace every 'utf-16' in the text with 'utf-8'.
                serializer.Serialize(stringwriter);
            }
            var windowLayout2 = windowLayout.ToString();
            windowLayout2 = windowLayout2.Replace(@"utf-16", @"utf-8"); //make shure its readable
            saveObject.WindowLayout = windowLayout2;

            //foreach windowcontent write the windowmodel to the layout.
            List<string> containedWindowIDs = new List<string>();
            // Captures every ContentId attribute in the layout XML. Splitting a match on the
            // double quote takes the quoted value, so ContentId="LP123" yields LP123.
            var idregex = new Regex(@"ContentId=\""(.*?)\""");
            foreach (Match match in idregex.Matches(windowLayout2))
            {
                containedWindowIDs.Add(match.Value.Split('"')[1]);
            }

            foreach (string window in containedWindowIDs)
            {
                // The first two characters select the window model. An ID shorter than two
                // characters makes Substring throw. Prefixes other than LP, LS, VD and CR, such as
                // SE and PL, are written to no model.
                string windowtype = window.Substring(0, 2);
                switch (windowtype)
                {
                    case "LP":
                        LightningPlotModel plot = new LightningPlotModel();
                        // The plot must be registered in model.LCPlotWindows under this ID, as
                        // addLightningPlot and the loader do; otherwise windowcontent is null and
                        // the next line throws.
                        LightningChartTest windowcontent = model.LCPlotWindows.Where(x => (x.ContentID == window)).FirstOrDefault();

                        plot.LegendWidth = windowcontent.LegendWidth;
                        plot.WindowID = windowcontent.ContentID;
                        plot.AxisLayout = windowcontent.YAxisLayout;
                        plot.IsPlotWidthLinked = windowcontent.IsPlotWidthLinked;
                        plot.SegmentInfo = new SegmentInfo(windowcontent.SegmentIndexes);
                        plot.ShowSelectedSignalsAxes = windowcontent.ShowSelectedSignalsYAxes;
                        plot.DefaultGridVisibility_X = windowcontent.DefaultGridVisibility_X;
                        plot.DefaultGridVisibility_Y = windowcontent.DefaultGridVisibility_Y;
                        plot.CustomYGridVisibility = windowcontent.GetCustomYGridVisibility();


                        // Each signal cluster is reduced to its XML form. Every legend column is
                        // stored with its header text, its current ActualWidth and a type taken
                        // from the text. Visibility is always written as Visible, because only
                        // columns that are present get listed.
                        foreach (SignalCluster cluster in windowcontent.Signals)
                            plot.SignalClusters.Add(cluster.generateClusterForXML());
                        foreach (System.Windows.Controls.GridViewColumn Header in windowcontent.LCon.LegendHeader.Columns)
                        {
                            LegendHeaderModel header = new LegendHeaderModel();
                            header.Header = Header.Header.ToString();
                            header.Width = Header.ActualWidth;
                            header.Visibility = System.Windows.Visibility.Visible;
                            // Header strings must match the legend's column headers exactly,
                            // including the dots in 'Min.' and 'Max.'; unknown headers get None.
                            // The loader matches on the same strings.
                            switch (header.Header)
                            {
                                case "Signal":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Signal;
                                    break;
                                case "Value":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Value;
                                    break;
                                case "Min.":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Min;
                                    break;
                                case "Max.":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Max;
                                    break;
                                case "Delta":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Delta;
                                    break;
                                case "Average":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Average;
                                    break;
                                default:
                                    header.Type = LegendHeaderModel.LegendHeaderType.None;
                                    break;
                            }
                            plot.LegendHeader.Add(header);
                        }
                        // The finished line plot model is added to the page's PlotWindows, which
                        // the loader searches by WindowID.
                        saveObject.PlotWindows.Add(plot);
                        break;
                    case "LS":

                        ScatterPlotModel scatterplot = new ScatterPlotModel();
                        ScatterPlot cont = model.ScatterPlots.Where((x) => (x.ContentID == window)).FirstOrDefault();
                        scatterplot.LegendWidth = cont.LegendWidth;
                        scatterplot.AlwaysFullRange = cont.AlwaysFullRange;
                        scatterplot.WindowID = cont.ContentID;
                        scatterplot.LineVisibility = cont.LineVisibility;
                        scatterplot.DefaultGridVisibility_X = cont.DefaultGridVisibility_X;
                        scatterplot.DefaultGridVisibility_Y = cont.DefaultGridVisibility_Y;
                        // The X and Y slots are optional; an empty slot leaves the model's X or Y
                        // at its initial value.
                        if (cont.XSlot != null) scatterplot.X = cont.XSlot.generateClusterForXML() as ClusterForXML;
                        if (cont.YSlot != null) scatterplot.Y = cont.YSlot.generateClusterForXML() as ClusterForXML;
                        foreach (System.Windows.Controls.GridViewColumn Header in cont.LCon.LegendHeader.Columns)
                        {
                            LegendHeaderModel header = new LegendHeaderModel();
                            header.Header = Header.Header.ToString();
                            header.Width = Header.ActualWidth;
                            header.Visibility = System.Windows.Visibility.Visible;
                            switch (header.Header)
                            {
                                case "Signal":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Signal;
                                    break;
                                case "Value":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Value;
                                    break;
                                case "Min.":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Min;
                                    break;
                                case "Max.":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Max;
                                    break;
                                case "Delta":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Delta;
                                    break;
                                case "Average":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Average;
                                    break;
                                default:
                                    header.Type = LegendHeaderModel.LegendHeaderType.None;
                                    break;
                            }
                            scatterplot.LegendHeader.Add(header);
                        }

                        // The scatter model goes to the page's ScatterPlots list, searched by
                        // WindowID when loading.
                        saveObject.ScatterPlots.Add(scatterplot);
                        break;
                    case "VD":
                        ValueDisplayModel valueDisplay = new ValueDisplayModel();
                        ValueDisplay content = model.ValueDisplays.Where((x) => (x.ContentID == window)).FirstOrDefault();
                        valueDisplay.WindowID = content.ContentID;

                        // The background is written as 'White' only when the brush is the shared
                        // Brushes.White instance, as 'black' for any other brush, and as 'default'
                        // when none is set.
                        if (content.BackgroundBrush != null)
                        {
                            if (content.BackgroundBrush == Brushes.White) valueDisplay.BackgroundBrush = "White"; else valueDisplay.BackgroundBrush = "black";
                        }
                        else valueDisplay.BackgroundBrush = "default";

                        foreach (SignalCluster cluster in content.Signals)
                            valueDisplay.SignalClusters.Add(cluster.generateClusterForXML());
                        foreach (System.Windows.Controls.GridViewColumn Header in content.LCon.LegendHeader.Columns)
                        {
                            LegendHeaderModel header = new LegendHeaderModel();
                            header.Header = Header.Header.ToString();
                            header.Width = Header.ActualWidth;
                            header.Visibility = System.Windows.Visibility.Visible;
                            switch (header.Header)
                            {
                                case "Signal":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Signal;
                                    break;
                                case "Value":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Value;
                                    break;
                                case "Min.":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Min;
                                    break;
                                case "Max.":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Max;
                                    break;
                                case "Delta":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Delta;
                                    break;
                                case "Average":
                                    header.Type = LegendHeaderModel.LegendHeaderType.Average;
                                    break;
                                default:
                                    header.Type = LegendHeaderModel.LegendHeaderType.None;
                                    break;
                            }
                            valueDisplay.LegendHeader.Add(header);
                        }
                        // The value display model joins the page's ValueDisplays list, searched by
                        // WindowID when loading.
                        saveObject.ValueDisplays.Add(valueDisplay);
                        break;
                    case "CR":
                        // A CAN reception window without a registered control is skipped;
                        // otherwise the window model comes from the control itself through
                        // GetWindowmodel.
                        CAN_Reception_Control reception_COntrol = model.Reception_Controls.Where(x => x.ContentID == window).FirstOrDefault();
                        if (reception_COntrol != null)
                        {
                            CAN_Reception_Control_WindowModel windowModel_CAN = reception_COntrol.GetWindowmodel();
                            saveObject.CAN_Reception_Controls.Add(windowModel_CAN);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Written through SerializeObject, which logs and swallows errors, so one failed page
            // does not stop saveLayout from writing the rest.
            this.SerializeObject<WorkbookPage>(saveObject, path);
        }
        public void ExportVirtualChannels(List<VCDefinition> ToExport)
        {

            // Lets the user pick a .txt target and writes the given definitions to it as XML
            // through SerializeObject. Cancelling the dialog writes nothing.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.AddExtension = true;
            dlg.Filter = "Text (*.txt)|*.txt";
            dlg.DefaultExt = ".txt"; // Required file extension 
            if (dlg.ShowDialog(model.mainWindow) != true) return;
            string path = dlg.FileName;

            this.SerializeObject<List<VCDefinition>>(ToExport, path);
        }
        public List<VCDefinition> ImportVirtualChannels()
        {

            // Returns null when the dialog is cancelled, and null from DeSerializeObject when the
            // file cannot be read as a list of definitions. The definitions are not added to the
            // model here.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.AddExtension = true;
            dlg.Filter = "Text (*.txt)|*.txt";
            dlg.DefaultExt = ".txt"; // Required file extension 
            if (dlg.ShowDialog() != true) return null;
            string path = dlg.FileName;

            return (this.DeSerializeObject<List<VCDefinition>>(path));
        }

        //Helper/////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// lädt das Signal mit dem übergebenen Namen aus dem angegebenen Layer
        /// </summary>
        /// <returns></returns>
        public MySignal GetSignalFromName(string Name, int LayerIndex)
        {
            // LayerIndex is a 0-based index into LayerInfos. The first definition with exactly
            // this name wins, and its ID goes to LoadSignalFromLayer; no match returns null.
            MySignal ret = null;
            LayerInfo layer = model.LayerInfos[LayerIndex];
            SignalDefinition siggy = layer.SignalDefinitions.Where(x => x.Name == Name).FirstOrDefault();
            if (siggy != null) ret = layer.LoadSignalFromLayer(siggy.ID);
            return ret;
        }
        public SignalCluster GetClusterFromID(string ID)
        {
            // ID has the form 'group#name'. A missing '#' makes parts[1] throw. With several '#',
            // only the text between the first and the second becomes the name.
            if (String.IsNullOrEmpty(ID)) return null;
            string[] parts = ID.Split('#');
            string group = parts[0];
            string name = parts[1];

            // The cluster has one slot per active layer, filled at that layer's position in
            // ActiveLayerInfo. A layer without the channel leaves its slot as the constructor set
            // it.
            SignalCluster returnvalue = new SignalCluster(model.ActiveLayerInfo.Count);
            returnvalue.name = name;
            returnvalue.SourceGroup = group;
            foreach (LayerInfo layer in model.ActiveLayerInfo)
            {
                MySignal channel = layer.LoadSignalFromLayer(ID);
                if (channel != null)
                {
                    returnvalue.Signals[model.ActiveLayerInfo.IndexOf(layer)] = channel;
                    // Group, source group and unit come from the last active layer that has the
                    // channel.
                    returnvalue.SourceGroup = channel.SourceGroup;
                    returnvalue.Group = channel.Group;
                    returnvalue.Unit = channel.Unit;
                }
            }
            // Min and max are computed after all layers have been filled.
            returnvalue.CalculateMaxValue();
            returnvalue.CalculateMinValue();
            return returnvalue;
        }
        public void UpdateVirtualChannels()
        {
            // Applies edits to the virtual channel definitions. It renames signals, recalculates
            // layers whose sources or formula changed, refreshes every plot, display and player
            // overlay that shows a changed channel, and marks each definition up to date.
            // Afterwards, virtual signal definitions whose name no longer belongs to any
            // definition are removed from every layer, and CheckPlotWindows refreshes all windows.
            for (int i = 0; i < model.VirtualChannel_Definitions.Count; i++)
            {
                var Channel = model.VirtualChannel_Definitions[i];
                // A rename is detected by comparing OldName with Name.
                var NameChanged = Channel.OldName != Channel.Name;

                if (NameChanged)
                {
                    // Only virtual signal definitions that carry the old name are renamed, in
                    // every layer.
                    foreach (var layer in model.LayerInfos)
                    {
                        var signal = layer.SignalDefinitions.Where(x => x.Name == Channel.OldName && x.IsVirtualChannel).FirstOrDefault();
                        if (signal != null)
                        {
                            signal.Name = Channel.Name;
                        }
                    }
                }
                // Recalculation is limited to layers that already hold a signal with the channel's
                // ID.
                if (Channel.HasSourcesChanged || Channel.HasFormulaChanged)
                {
                    foreach (var layer in model.LayerInfos)
                    {
                        if (layer.SignalDefinitions.Where(x => x.ID == Channel.ID).Count() > 0)
                            layer.CalculateVC(Channel.ID);
                    }
                }
                // The player overlay slots below are matched against the name before the rename. A
                // matching slot is renamed and replaced with a freshly loaded signal from
                // LayerInfos[0]; this holds for the V2 slots too.
                if (Channel.HasDefinitionChanged) //Check Plots
                {
                    foreach (var plot in model.LCPlotWindows)
                    {
                        plot.UpdateVC(Channel);
                    }
                    foreach (var plot in model.ScatterPlots)
                    {
                        plot.UpdateVC(Channel);
                    }
                    foreach (var display in model.ValueDisplays)
                    {
                        display.UpdateVC(Channel);
                    }

                    string OldName = Channel.Name;
                    if (NameChanged) OldName = Channel.OldName;
                    if (model.DisplayGearV1 != null && model.DisplayGearV1.IsVirtualChannel)
                    {
                        if (model.DisplayGearV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplayGearV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayGearV1 = display;
                        }
                    }
                    if (model.DisplayGearV2 != null && model.DisplayGearV2.IsVirtualChannel)
                    {
                        if (model.DisplayGearV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplayGearV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayGearV2 = display;
                        }
                    }
                    if (model.DisplaySpeedV1 != null && model.DisplaySpeedV1.IsVirtualChannel)
                    {
                        if (model.DisplaySpeedV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplaySpeedV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplaySpeedV1 = display;
                        }
                    }
                    if (model.DisplaySpeedV2 != null && model.DisplaySpeedV2.IsVirtualChannel)
                    {
                        if (model.DisplaySpeedV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplaySpeedV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplaySpeedV2 = display;
                        }
                    }

                    if (model.DisplayEngineSpeedV1 != null && model.DisplayEngineSpeedV1.IsVirtualChannel)
                    {
                        if (model.DisplayEngineSpeedV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplayEngineSpeedV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayEngineSpeedV1 = display;
                        }
                    }
                    if (model.DisplayEngineSpeedV2 != null && model.DisplayEngineSpeedV2.IsVirtualChannel)
                    {
                        if (model.DisplayEngineSpeedV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplayEngineSpeedV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayEngineSpeedV2 = display;
                        }
                    }

                    if (model.DisplayAccelXV1 != null && model.DisplayAccelXV1.IsVirtualChannel)
                    {
                        if (model.DisplayAccelXV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplayAccelXV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadSignalFromLayer(Channel.ID);
                            model.DisplayAccelXV1 = display;
                        }
                    }
                    if (model.DisplayAccelXV2 != null && model.DisplayAccelXV2.IsVirtualChannel)
                    {
                        if (model.DisplayAccelXV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplayAccelXV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayAccelXV2 = display;
                        }
                    }
                    if (model.DisplayAccelYV1 != null && model.DisplayAccelYV1.IsVirtualChannel)
                    {
                        if (model.DisplayAccelYV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplayAccelYV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayAccelYV1 = display;
                        }
                    }
                    if (model.DisplayAccelYV2 != null && model.DisplayAccelYV2.IsVirtualChannel)
                    {
                        if (model.DisplayAccelYV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplayAccelYV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayAccelYV2 = display;
                        }
                    }

                    if (model.DisplayAccelYV1 != null && model.DisplayAccelYV1.IsVirtualChannel)
                    {
                        if (model.DisplayAccelYV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplayAccelYV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayAccelYV1 = display;
                        }
                    }
                    if (model.DisplayAccelYV2 != null && model.DisplayAccelYV2.IsVirtualChannel)
                    {
                        if (model.DisplayAccelYV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplayAccelYV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayAccelYV2 = display;
                        }
                    }

                    if (model.DisplayBreakV1 != null && model.DisplayBreakV1.IsVirtualChannel)
                    {
                        if (model.DisplayBreakV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplayBreakV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayBreakV1 = display;
                        }
                    }
                    if (model.DisplayBreakV2 != null && model.DisplayBreakV2.IsVirtualChannel)
                    {
                        if (model.DisplayBreakV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplayBreakV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayBreakV2 = display;
                        }
                    }

                    if (model.DisplayThrottleV1 != null && model.DisplayThrottleV1.IsVirtualChannel)
                    {
                        if (model.DisplayThrottleV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplayThrottleV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayThrottleV1 = display;
                        }
                    }

                    if (model.DisplayThrottleV2 != null && model.DisplayThrottleV2.IsVirtualChannel)
                    {
                        if (model.DisplayThrottleV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplayThrottleV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayThrottleV2 = display;
                        }
                    }

                    if (model.DisplayLapTimeV1 != null && model.DisplayLapTimeV1.IsVirtualChannel)
                    {
                        if (model.DisplayLapTimeV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplayLapTimeV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayLapTimeV1 = display;
                        }
                    }

                    if (model.DisplayLapTimeV2 != null && model.DisplayLapTimeV2.IsVirtualChannel)
                    {
                        if (model.DisplayLapTimeV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplayLapTimeV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayLapTimeV2 = display;
                        }
                    }

                    if (model.DisplayLEDV1 != null && model.DisplayLEDV1.IsVirtualChannel)
                    {
                        if (model.DisplayLEDV1.Name == OldName)
                        {
                            if (NameChanged) model.DisplayLEDV1.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayLEDV1 = display;
                        }
                    }

                    if (model.DisplayLEDV2 != null && model.DisplayLEDV2.IsVirtualChannel)
                    {
                        if (model.DisplayLEDV2.Name == OldName)
                        {
                            if (NameChanged) model.DisplayLEDV2.Name = Channel.Name;
                            MySignal display = model.LayerInfos[0].LoadChannelFromLayer(Channel.ID);
                            model.DisplayLEDV2 = display;
                        }
                    }

                    // When the player is visible, its overlays are redrawn from the replaced
                    // signals.
                    if (model.PlayerVisible) model.controller.SetPlayerDisplayValues();
                }

                Channel.SetChannelUpToDate();
            }


            //Überprüfe für jedweden Rest
            foreach (LayerInfo layer in this.model.LayerInfos)
            {
                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                // With definitions ['A'] and layer virtual signals 'A' and 'B', only 'A' remains.
                for (int i = layer.SignalDefinitions.Count - 1; i >= 0; i--)
                {
                    if (!layer.SignalDefinitions[i].IsVirtualChannel) continue;

                    if (!model.VirtualChannel_Definitions.Select(x => x.Name).Contains(layer.SignalDefinitions[i].Name))
                        layer.SignalDefinitions.RemoveAt(i);

                }
            }
            this.CheckPlotWindows();
        }
        public SignalCluster GetVCFromID(string ID)
        {
            // Builds a cluster for a virtual channel by ID. It has one slot per active layer,
            // filled only for layers that hold the definition's sources and are not live data. A
            // null ID or one without '#' returns null, and an unknown ID gives a cluster with
            // every slot null. Errors are logged, and the partly built cluster is still returned.
            if (ID == null || !ID.Contains("#")) return null;

            SignalCluster returnvalue = new SignalCluster(model.ActiveLayerInfo.Count);
            try
            {
                // Splitting with a limit of 2 keeps any later '#' in the name, so 'grp#a#b' gives
                // group 'grp' and name 'a#b'.
                string[] parts = ID.Split(new char[] { '#' }, 2);
                string group = parts[0];
                string name = parts[1];
                returnvalue.name = name;
                returnvalue.DisplayName = name;
                returnvalue.IsVirtualChannel = true;
                returnvalue.SourceGroup = group;
                //first find the virtual Channel in the channels-file
                VCDefinition Definition = model.VirtualChannel_Definitions.Where(x => x.ID == ID).FirstOrDefault();
                if (Definition != null)
                {
                    if (Definition.HasFormula)
                    {
                        MySignal[] signals = new MySignal[Definition.Sources.Count];

                        // Live-data layers and layers without the sources get null; every other
                        // layer loads the channel by its full ID.
                        for (int i = 0; i < model.ActiveLayerInfo.Count; i++)
                        {
                            LayerInfo layer = model.ActiveLayerInfo[i];
                            if (Definition.hasSourcesInLayer(layer))
                                if (layer.IsLiveData) returnvalue.Signals[i] = null; //Channels only in Live-Data are not supported
                                else {
                                    MySignal channel = layer.LoadChannelFromLayer(ID);
                                    returnvalue.Signals[i] = channel;
                                }
                            else { returnvalue.Signals[i] = null; continue; }
                        }
                        // Errors in min and max are shown in beta builds and logged. Min and max
                        // are computed again after this block, outside this guard, and an error
                        // there goes to the outer catch.
                        try
                        {
                            returnvalue.CalculateMaxValue();
                            returnvalue.CalculateMinValue();
                        }
                        catch (Exception ex)
                        {
                            if (model.isBetaVersion) MessageBox.Show("Error in calculating VC_Values: \n" + ex.Message);
                            LogError("Error Appeared in calculating VC_Values :\n" + ex.Message);
                        }

                    }
                    returnvalue.CalculateMinValue();
                    returnvalue.CalculateMaxValue();

                }
                else
                {
                    for (int i = 0; i < model.ActiveLayerInfo.Count; i++) returnvalue.Signals[i] = null;
                    returnvalue.CalculateMinValue();
                    returnvalue.CalculateMaxValue();

                }
            }
            catch (Exception e)
            {
                LogError("ERROR in Controller GetVCFromID : \n" + e.Message);
            }

            return returnvalue;
        }
        public SignalCluster GetVCFromName(string Name)
        {
            // Works like GetVCFromID but by name: the first definition with this name is used, and
            // each eligible layer gets a signal from CreateVCSignal, passed the 0-based layer
            // number layer.Number - 1. Errors are logged, and the cluster is still returned.
            SignalCluster returnvalue = new SignalCluster(model.ActiveLayerInfo.Count);
            returnvalue.name = Name;
            returnvalue.DisplayName = Name;
            returnvalue.IsVirtualChannel = true;
            try
            {
                IEnumerable<VCDefinition> VC_results = model.VirtualChannel_Definitions.Where(a => a.Name == Name);
                if (VC_results.Count() > 0)
                {
                    VCDefinition Definition = VC_results.ToList<VCDefinition>()[0];
                    if (Definition.HasFormula)
                    {
                        MySignal[] signals = new MySignal[Definition.Sources.Count];
                        for (int i = 0; i < model.ActiveLayerInfo.Count; i++)
                        {
                            LayerInfo layer = model.ActiveLayerInfo[i];
                            if (Definition.hasSourcesInLayer(layer))
                                if (layer.IsLiveData) returnvalue.Signals[i] = null; //Channels only in Live-Data are not supported
                                else {
                                    MySignal VC_Signal = CreateVCSignal(Name, layer.Number - 1);
                                    var newer = this.GetVCFromID(Definition.ID);
                                    returnvalue.Signals[i] = VC_Signal;
                                }

                            else { returnvalue.Signals[i] = null; continue; }
                        }
                        try
                        {
                            returnvalue.CalculateMaxValue();
                            returnvalue.CalculateMinValue();
                        }
                        catch (Exception ex)
                        {
                            if (model.isBetaVersion) MessageBox.Show("Error in calculating VC_Values: \n" + ex.Message);
                            LogError("Error Appeared in calculating VC_Values :\n" + ex.Message);
                        }


                    }

                    returnvalue.CalculateMinValue();
                    returnvalue.CalculateMaxValue();
                }
                else
                {
                    // For an unknown name only slot 0 is set to null.
                    returnvalue.Signals[0] = null;
                    returnvalue.CalculateMinValue();
                    returnvalue.CalculateMaxValue();
                }
            }
            catch (Exception e)
            {
                LogError("ERROR in Controller GetVCFromName" + e.Message);
            }
            return returnvalue;
        }
        public MySignal CreateVCSignal(string Name, int layer)
        {
            // layer is 0-based, and the matching LayerInfo is the one whose Number is layer + 1.
            // If no layer matches, ActiveLayer is null and the HasData check throws. A layer
            // without data gives null.
            LayerInfo ActiveLayer = model.LayerInfos.Where(x => x.Number == layer + 1).FirstOrDefault();
            if (!ActiveLayer.HasData) return null;

            // Returns a computed virtual signal for one layer, or null. The steps are: reuse a
            // cached result, load the sources (recursing for sources that are virtual themselves),
            // choose a default signal that fixes the length and time base, bind the sources as v,
            // i and t functions for the expression parser, rewrite the formula, evaluate it row by
            // row, and cache the result in the layer's SignalBuffer.
            MySignal signal = new MySignal(model);
            signal.IsVirtualChannel = true;
            VCDefinition definition = model.VirtualChannel_Definitions.Where(x => x.Name == Name).FirstOrDefault();
            if (definition != null)
            {
                // An unchanged definition reuses the signal cached in SignalBuffer under its ID.
                // The cache is read from LayerInfos[layer] by position, while ActiveLayer was
                // found by Number, so the two agree when Number equals position + 1.
                if (!definition.HasDefinitionChanged)
                {
                    MySignal old = model.LayerInfos[layer].SignalBuffer.Where(x => x.ID == definition.ID).FirstOrDefault();
                    if (old != null) return old;
                }

                signal.Name = definition.Name;
                if (definition.HasFormula)
                {

                    int InLayer = layer;

                    MySignal[] signals = new MySignal[definition.Sources.Count];
                    for (int i = 0; i < definition.Sources.Count; i++)
                    {
                        // Each source is loaded from this layer by its name. If that fails and
                        // checkSourceVCNames() holds, the source is computed as a virtual channel
                        // itself. Sources that stay null are handled by the default-signal rules
                        // below.
                        signals[i] = ActiveLayer.LoadSignalFromLayer(definition.Sources[i]);
                        if (signals[i] == null && definition.checkSourceVCNames()) //Channel cant be loaded and is a VC
                        {
                            signals[i] = CreateVCSignal(definition.Sources[i], layer);
                        }
                    }

                    //Eingetragene Signale in mysignal
                    MySignal defaultSignal = null;
                    bool multirate = false;
                    bool CAN = false;
                    switch (ActiveLayer.StructureType)
                    {
                        case Model.StructureTypes.ASCII_MultiRate: multirate = true; break;
                        case Model.StructureTypes.CAN: CAN = true; break;
                    }

                    // For ASCII multi-rate layers the default signal is the source with the most
                    // values. A null source, or one without values, anywhere in the list sets it
                    // back to null and ends the search. With sources of 100, 250 and 200 values,
                    // the 250-value source is chosen.
                    if (multirate)
                    {

                        //look for the longest default signal
                        int LargestSignalVectorLenght = 0;
                        foreach (MySignal source in signals)
                        {
                            if (source != null && source.Values != null && source.Values.Count() > LargestSignalVectorLenght)
                            {
                                defaultSignal = source;
                                LargestSignalVectorLenght = defaultSignal.Values.Count();
                            }
                            else if (source == null || source.Values == null)
                            {
                                defaultSignal = null;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Other layer types take the first source that loaded. If none loaded but
                        // the definition has sources in the layer, slot 0 of a cluster from
                        // GetVCFromID is used.
                        foreach (MySignal source in signals)
                        {
                            if (source != null)
                            {
                                defaultSignal = source;
                                break;
                            }
                        }
                        if (defaultSignal == null && definition.hasSourcesInLayer(ActiveLayer)) defaultSignal = this.GetVCFromID(definition.ID).Signals[0];
                    }

                    // CAN layers return null here, as does a layer with no default signal and no
                    // sources. With sources but still no default signal, a console note is written
                    // and null is returned.
                    if ((defaultSignal == null && !definition.hasSources) || CAN)
                    {
                        return null;
                    }

                    if (defaultSignal == null)
                    {
                        Console.WriteLine("___________\nController.CreateVCSignal => defaultSignal is still null while sources are available \n___________");
                        return null;
                    }

                    //Instantiate the new Virtual channel
                    MySignal outgoing = new MySignal(model);
                    outgoing.Name = definition.Name;
                    outgoing.DisplayName = definition.Name;
                    outgoing.TimeVectorTag = defaultSignal.TimeVectorTag;


                    // The output length equals the default signal's value count. When
                    // checkSourceVCNames() is false, Values stays null, the evaluation loop is
                    // skipped and the returned signal has no values.
                    if (definition.checkSourceVCNames()) outgoing.Values = new float[defaultSignal.Values.Count()]; else { outgoing.Values = null; }
                    outgoing.Layer = layer + 1;


                    string exprpre = definition.CompleteFormula;
                    Function mainExpr = new Function(exprpre);

                    //built function Array
                    Function[] func_array_val = new Function[definition.Sources.Count + 1];
                    Function[] func_array_int = new Function[definition.Sources.Count + 1];
                    Function[] func_array_time = new Function[definition.Sources.Count + 1];

                    SignalFunction[] signal_val_array = new SignalFunction[definition.Sources.Count + 1];
                    SignalFunction[] signal_int_array = new SignalFunction[definition.Sources.Count + 1];
                    SignalFunction[] signal_time_array = new SignalFunction[definition.Sources.Count + 1];


                    //build function array
                    for (int i = 0; i < func_array_val.Count(); ++i)
                    {
                        // v0 starts without data and receives each result during evaluation, so a
                        // formula can use earlier output values; v1 to vN receive the source
                        // values as doubles. An error, such as a null source, is swallowed and
                        // leaves that entry partly set.
                        try
                        {
                            signal_val_array[i] = new SignalFunction();
                            func_array_val[i] = new Function("v" + i.ToString(), signal_val_array[i]);
                            if (i > 0) signal_val_array[i].SetSignal(Array.ConvertAll<float, double>(signals[i - 1].Values, x => (double)x));
                            signal_val_array[i].setIndex(0);
                        }
                        catch (Exception) { }
                    }
                    for (int i = 0; i < func_array_int.Count(); i++)
                    {
                        try
                        {
                            // i0 covers the output indexes 0 to length - 1, and ik covers the
                            // indexes of source k - 1.
                            signal_int_array[i] = new SignalFunction();
                            func_array_int[i] = new Function("i" + i.ToString(), signal_int_array[i]);
                            if (i == 0) signal_int_array[i].SetSignal(Array.ConvertAll<int, double>(Enumerable.Range(0, outgoing.Values.Count()).ToArray(), x => (double)x));
                            else signal_int_array[i].SetSignal(Array.ConvertAll<int, double>(Enumerable.Range(0, signals[i - 1].Values.Count()).ToArray(), x => (double)x));
                            signal_int_array[i].setIndex(0);
                        }
                        catch (Exception) { }
                    }

                    for (int i = 0; i < func_array_time.Count(); i++)
                    {
                        // t0 is the default signal's time vector and tk is the time vector of
                        // source k - 1, both from GetTimeVectorFromSignal. A null vector makes
                        // ConvertAll throw, which is swallowed.
                        try
                        {
                            signal_time_array[i] = new SignalFunction();
                            func_array_time[i] = new Function("t" + i.ToString(), signal_time_array[i]);
                            float[] signalArray = model.controller.GetTimeVectorFromSignal(defaultSignal);
                            if (i == 0) signal_time_array[i].SetSignal(Array.ConvertAll<float, double>(model.controller.GetTimeVectorFromSignal(defaultSignal), x => (double)x));
                            else signal_time_array[i].SetSignal(Array.ConvertAll<float, double>(model.controller.GetTimeVectorFromSignal(signals[i - 1]), x => (double)x));
                            signal_time_array[i].setIndex(0);
                        }
                        catch (Exception) { }

                    }

                    // The user's Formula is rewritten so that bare variable names become calls
                    // that read the current row.
                    string formula = definition.Formula;

                    //for the rest of the variables let i equal the number of sources
                    //create own regex opbject for each source
                    for (int i = definition.Sources.Count; i >= 0; --i)
                    {
                        // A bare vk, meaning one not followed by '(' or a digit, becomes
                        // vk(ik(0)): the value of that source at the current index. ik(0) returns
                        // the index set through setIndex, so its argument is only a placeholder.
                        // For one source, 'v1*2' becomes 'v1(i1(0))*2', and 'v12' is left alone
                        // for k = 1 because a digit follows.
                        Regex value_regex = new Regex("v" + i + "([^\\(\\d]|$)");
                        while (value_regex.Matches(formula).Count > 0)
                        {
                            Match match = value_regex.Match(formula);
                            formula = formula.Insert((match.Index + ("v" + i).Length), "(i" + i + "(0))");
                        }
                        // A bare ik becomes ik(0), the current index itself, so 'i1+1' turns into
                        // 'i1(0)+1'.
                        Regex int_regex = new Regex("i" + i + "([^\\(\\d]|$)");
                        while (int_regex.Matches(formula).Count > 0)
                        {
                            Match match = int_regex.Match(formula);
                            formula = formula.Insert((match.Index + ("i" + i).Length), "(0)");
                        }
                        // A bare tk becomes tk(ik(0)), the time of the current sample, so 't1'
                        // turns into 't1(i1(0))'. Each while loop ends because every insertion
                        // puts '(' right after the token, and the pattern then stops matching it.
                        Regex time_regex = new Regex("t" + i + "([^\\(\\d]|$)");
                        while (time_regex.Matches(formula).Count > 0)
                        {
                            Match match = time_regex.Match(formula);
                            formula = formula.Insert((match.Index + ("t" + i).Length), "(i" + i + "(0))");
                        }

                    }


                    // All v, i and t functions go into one array so the Expression knows every
                    // name in the rewritten formula.
                    Function[] FunctionArray = new Function[func_array_val.Count() + func_array_int.Count() + func_array_time.Count()];
                    Array.Copy(func_array_val, FunctionArray, func_array_val.Length);
                    Array.Copy(func_array_int, 0, FunctionArray, func_array_val.Length, func_array_int.Length);
                    Array.Copy(func_array_time, 0, FunctionArray, func_array_val.Length + func_array_int.Length, func_array_time.Length);

                    org.mariuszgromada.math.mxparser.Expression expression = new org.mariuszgromada.math.mxparser.Expression(formula, FunctionArray);

                    try
                    {
                        if (outgoing.Values != null)
                        {
                            // For each output row i, every index function is set to i, so all
                            // sources are read at the same position as the output. With three
                            // rows, formula 'v1(i1(0))*2' and source values [1, 2, 3], the results
                            // are [2, 4, 6].
                            for (int i = 0; i < outgoing.Values.Count(); i++)
                            {
                                for (int j = 0; j < (definition.Sources.Count + 1); j++)
                                {
                                    signal_int_array[j].setIndex(i);
                                }
                                outgoing.Values[i] = (float)expression.calculate();
                                // Each result is passed to v0 after it is computed, so while row i
                                // is evaluated, v0 has received only rows 0 to i - 1.
                                signal_val_array[0].AddValue(outgoing.Values[i]);
                            }
                        }
                        if (outgoing.Values != null)
                        {
                            outgoing.AbsoluteMinimum = outgoing.CalculateAbsMinValue();
                            outgoing.AbsoluteMaximum = outgoing.CalculateAbsMaxValue();
                        }
                        outgoing.IsVirtualChannel = true;
                        signal = outgoing;

                        // The result is cached in the layer's SignalBuffer, which the reuse check
                        // at the top reads for unchanged definitions.
                        model.LayerInfos[InLayer].SignalBuffer.Add(outgoing);

                        return signal;
                    }
                    catch (Exception e)
                    {
                        // A parser or evaluation error is shown in beta builds, logged, and turned
                        // into a null result.
                        if (model.isBetaVersion) MessageBox.Show("Error in calculating VC_Values: \n" + e.Message);
                        LogError("Error Appeared in calculating VC_Values :\n" + e.Message);
                        return null;
                    }
                }
                else
                {
                    //copy signal if signal is Vc and only has one source without mathematical formula
                    if (definition.Sources.Count == 1)
                    {
                        // Without a formula, a single-source definition returns null. Otherwise
                        // control falls through and returns the signal created above, marked
                        // virtual but with no values or name set.
                        return null;
                    }
                }

            }

            else signal = null;
            return signal;
        }

        public static Brush getDefaultGridColor()
        {
            // Reads DefaultGrid_Color from the executable's appSettings and converts it with
            // BrushConverter, which accepts color names and hex forms such as '#AARRGGBB'. A
            // missing key, whose Value dereference throws, or an unparsable value falls back to
            // the fixed color in the catch.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var bc = new BrushConverter();

            try
            {
                return (Brush)bc.ConvertFromString(config.AppSettings.Settings["DefaultGrid_Color"].Value);
            }
            catch
            {
                return (Brush)bc.ConvertFromString("#804dceff");
            }
        }
        public static LinePattern getDefaultGridPattern()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var bc = new BrushConverter();

            // Enum.TryParse accepts a member name or a numeric string. On failure it sets the out
            // value to the enum's default, which is why the fallback is assigned again. Settings
            // returns null for a missing key, so this key must exist before .Value can be read.
            LinePattern pattern = (LinePattern)0x0f0f0f0f;
            bool couldParse = Enum.TryParse<LinePattern>(config.AppSettings.Settings["DefaultGrid_LinePattern"].Value, out pattern);
            if (!couldParse) pattern = (LinePattern)0x0f0f0f0f;
            return pattern;
        }
        /// <summary>
        /// Retrieves the corresponding layer-color of the current colorscheme from the config file. Supports up to 6 log.
        /// </summary>
        /// <param name="layer">the log</param>
        /// <returns></returns>
        public static Brush getLayerColor(int layer)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var bc = new BrushConverter();

            // Layer numbers are 1-based: 1 to 6 read Layer_1_Color to Layer_6_Color from
            // appSettings, and any other number gets Violet. A missing key or unparsable value
            // throws to the caller.
            switch (layer)
            {
                case 1: return (Brush)bc.ConvertFromString(config.AppSettings.Settings["Layer_1_Color"].Value);
                case 2: return (Brush)bc.ConvertFromString(config.AppSettings.Settings["Layer_2_Color"].Value);
                case 3: return (Brush)bc.ConvertFromString(config.AppSettings.Settings["Layer_3_Color"].Value);
                case 4: return (Brush)bc.ConvertFromString(config.AppSettings.Settings["Layer_4_Color"].Value);
                case 5: return (Brush)bc.ConvertFromString(config.AppSettings.Settings["Layer_5_Color"].Value);
                case 6: return (Brush)bc.ConvertFromString(config.AppSettings.Settings["Layer_6_Color"].Value);
                default: return Brushes.Violet;
            }
        }
        /// <summary>
        /// Creates a New Page-Tabs from a Layout
        /// Loads the layout ONLY When it has not already been saved as a serialized object file (*.page)
        /// </summary>
        /// <param name="path">  the path to the Layout-Directory</param>
        public void createTabsFromLayout(string path)
        {
            try
            {

                // Replaces the current layout with the one in folder path. It reads '<folder>.wb'
                // if present (data folder, filter index and virtual channel definitions), makes
                // one tab per '.page' file, loads each through LayoutManager.LoadLayoutPage,
                // refreshes all windows and reorders tabs by saved page index. A path that is not
                // a directory does nothing beyond the finally block, which runs on every exit,
                // including the early returns.
                if (Directory.Exists(path))
                {
                    bool SignalDataAvailable = false;
                    if (System.IO.File.Exists(path + "\\" + path.Split('\\').Last() + ".wb"))
                    {
                        model.Workbook = this.DeSerializeObject<Workbook>(path + "\\" + path.Split('\\').Last() + ".wb");
                        string FileName = path + "\\" + path.Split('\\').Last() + ".wb";
                        SignalDataAvailable = true;
                        model.lastDataFolder = model.Workbook.lastDataPath;
                        model.LastFilterIndex = model.Workbook.LastDataTypeIndex;
                        model.VirtualChannel_Definitions.Clear();
                        // Each definition is recreated as a new VCDefinition bound to this model.
                        // Description, formula, name and old name are copied, and the same Sources
                        // list is reused; the deserialized instances are not kept.
                        foreach (VCDefinition definition in model.Workbook.VirtualChannels)
                        {
                            model.VirtualChannel_Definitions.Add(new VCDefinition(model) { Description = definition.Description, Formula = definition.Formula, Name = definition.Name, OldName = definition.OldName, Sources = definition.Sources });
                        }
                    }
                    else model.Workbook = new Workbook();

                    MainWindow.SetProgressBarValues("Loading Layout\n" + path, 0);
                    MainWindow.ShowProgressBar(true);
                    // Only file names that contain '.page' count; the same filter is applied again
                    // when names are read inside the loop.
                    List<string> files = Directory.GetFiles(path).Where(x => x.Contains(".page")).ToList();
                    int pagesInLayer = files.Count;
                    DirectoryInfo dir = new DirectoryInfo(path);
                    int[] indexes = new int[pagesInLayer];
                    // With no pages, the progress bar is hidden and the current layout stays as it
                    // was.
                    if (pagesInLayer < 1)
                    {
                        MessageBox.Show("The Layout has no pages set");
                        MainWindow.ShowProgressBar(false);
                        return;
                    }
                    // CreateNewLayout closes and forgets every window and adds one blank page. The
                    // next line clears that page, so only the loaded pages remain.
                    CreateNewLayout();
                    model.Pages.Items.Clear();
                    model.ValueDisplays.Clear();

                    model.SetLayoutTitle(dir.Name);


                    int nr = pagesInLayer;
                    for (int i = 0; i < pagesInLayer; i++)
                    {
                        // The percentage reduces to (i + 1) / nr × 100, so four pages show 25, 50,
                        // 75 and 100.
                        int percent = (int)(((double)nr - (double)(nr - (i + 1))) / (double)nr * 100);
                        string text = "Creating page " + (i + 1) + " of " + nr;
                        MainWindow.GlobalProgressBar.SetValues(text, percent);
                        // The tab name is the file name with its last five characters, '.page',
                        // removed: 'Overview.page' gives 'Overview'.
                        string name = dir.GetFiles().Where(x => x.Name.Contains(".page")).ToList()[i].Name.Substring(0, dir.GetFiles().Where(x => x.Name.Contains(".page")).ToList()[i].Name.Length - 5);
                        if (files[i].ToLower().Contains(".page"))
                        {
                            NewPageTab();
                            ((model.Pages.SelectedItem as TabItem).Header as ContentControl).Content = name;
                            try
                            {
                                // SignalDataAvailable tells the page loader whether a workbook was
                                // found. The page's saved PageIndex goes into indexes[i] for the
                                // sort below. A page that fails keeps index 0 and shows an error,
                                // and loading continues.
                                WorkbookPage layoutSerializable = ALDAVEL.Objects.LayoutManager.LoadLayoutPage(path + "\\" + name + ".page",SignalDataAvailable);
                                if (layoutSerializable != null) indexes[i] = layoutSerializable.PageIndex;

                            }
                            catch (Exception e)
                            {
                                LogError("Error Appeared in loadLayoutPage :\n" + e.Message);
                                MessageBox.Show("ERROR loading Page: " + name);
                            }

                        }
                        // If CurrentLayout is null after a page, the whole load ends; the finally
                        // block still selects the first tab.
                        if (model.CurrentLayout == null) return;
                    }
                    MainWindow.SetProgressBarValues("Creating Signals...", 0);

                    // Windows created by the page loader are refreshed before the tabs are
                    // reordered.
                    this.CheckPlotWindows();


                    //Reihenfolge passend sortieren
                    bool sorted = false; //Stupid sort algorithm begins
                    // A bubble sort of the tab items, keyed by indexes. Each pass swaps neighbours
                    // that are out of order, and passes repeat until one swaps nothing. For saved
                    // indexes {2, 0, 1}, the first pass gives {0, 2, 1} and then {0, 1, 2}, and
                    // the second pass swaps nothing. indexes needs an entry for every tab.
                    while (!sorted)
                    {
                        bool switched = false;
                        for (int i = 0; i < model.Pages.Items.Count - 1; i++)
                        {
                            if (indexes[i] > indexes[i + 1])
                            {
                                object save1 = model.Pages.Items[i];
                                object save2 = model.Pages.Items[i + 1];

                                // Both items are removed, then save1 and save2 are inserted at i,
                                // which leaves save2 at i and save1 at i + 1. Removing i + 1 first
                                // keeps i pointing at save1.
                                model.Pages.Items.RemoveAt(i + 1);
                                model.Pages.Items.RemoveAt(i);


                                model.Pages.Items.Insert(i, save1);
                                model.Pages.Items.Insert(i, save2);
                                int swap = indexes[i];
                                indexes[i] = indexes[i + 1];
                                indexes[i + 1] = swap;
                                switched = true;
                            }
                        }
                        if (!switched) sorted = true;
                    }
                    if (model.OldLayout) MessageBox.Show("Your Workbook contains a page with a version prior to 1.7.0.6. please resave it to ensure compatibility in the future.");

                }
            }
            catch (Exception e)
            {
                // Load errors are logged and, in beta builds, shown; nothing is rethrown.
                if (model.isBetaVersion) MessageBox.Show("Error while loading the layout :\n" + e.Message);
                LogError("Error Appeared in createTabsFromLayout :\n" + e.Message);
            }
            finally
            {
                // Always selects the first tab, clears the dirty flag, notifies the workbook and
                // records this path as the last layout, even after a failed or empty load.
                if (model.Pages.Items.Count > 0) (model.Pages.Items.GetItemAt(0) as TabItem).IsSelected = true;
                model.hasLayoutChanged = false;
                model.Workbook?.NotifyEnumChanged();
                model.LastLayoutName = path;
            }

        }
        private WorkbookPage LoadLayoutPageV1_7_0_6(string path)
        {
            // Loads a page file into the selected tab's DockingManager. The WorkbookPage supplies
            // the window models and the docking XML, and the serializer callback builds each
            // window's content from the model entry with the same ContentId. The target page must
            // already be the selected tab.
            WorkbookPage page = this.DeSerializeObject<WorkbookPage>(path);
            XmlLayoutSerializer serializer2 = new XmlLayoutSerializer(model.Pages.SelectedContent as DockingManager);


            // AvalonDock calls this once for each content found in the XML, and whatever is
            // assigned to args.Content becomes that window's content. Every window is made
            // closable.
            serializer2.LayoutSerializationCallback += (s, args) =>
            {
                args.Model.CanClose = true; //ChildwindowCanClose Entfernen

                // Line plots get their settings first, then data and legend columns, and the plot
                // is added to model.LCPlotWindows so later saves and CheckPlotWindows find it. The
                // page must hold a LightningPlotModel for this ID, or the lookups below throw.
                if (args.Model.ContentId.Substring(0, 2) == "LP")
                {
                    LightningChartTest plotContent = new LightningChartTest(model);
                    LightningPlotModel plot = page.PlotWindows.Where(x => x.WindowID == args.Model.ContentId).FirstOrDefault();
                    plotContent.ContentID = args.Model.ContentId;
                    plotContent.IsPlotWidthLinked = plot.IsPlotWidthLinked;
                    plotContent.YAxisLayout = plot.AxisLayout;

                    plotContent.SegmentIndexes = plot.SegmentInfo.getSegments();
                    plotContent.ShowSelectedSignalsYAxes = plot.ShowSelectedSignalsAxes;
                    plotContent.DefaultGridVisibility_X = plot.DefaultGridVisibility_X;
                    plotContent.DefaultGridVisibility_Y = plot.DefaultGridVisibility_Y;
                    plotContent.SetCustomYGridVisibility(plot.CustomYGridVisibility);
                    plotContent.setDataFromLayout(plot.SignalClusters);
                    plotContent.HostWindow = args.Model as LayoutAnchorable;
                    foreach (LegendHeaderModel header in plot.LegendHeader)
                    {
                        // The optional columns (Delta, Min., Max. and Average) are switched on
                        // first, then looked up by header text and resized. Signal and Value are
                        // only resized.
                        switch (header.Header)
                        {
                            case "Signal":
                                System.Windows.Controls.GridViewColumn column_signal = plotContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_signal.Width = header.Width;
                                break;
                            case "Value":
                                System.Windows.Controls.GridViewColumn column_Value = plotContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_Value.Width = header.Width;
                                break;
                            case "Delta":
                                plotContent.SetDisplayDelta(true);
                                System.Windows.Controls.GridViewColumn column_delta = plotContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_delta.Width = header.Width;
                                break;
                            case "Min.":
                                plotContent.SetDisplayMinimum(true);
                                System.Windows.Controls.GridViewColumn column_min = plotContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_min.Width = header.Width;
                                break;
                            case "Max.":
                                plotContent.SetDisplayMaximum(true);
                                System.Windows.Controls.GridViewColumn column_max = plotContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_max.Width = header.Width;
                                break;
                            case "Average":
                                plotContent.SetDisplayAverage(true);
                                System.Windows.Controls.GridViewColumn column_average = plotContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_average.Width = header.Width;
                                break;
                        }
                    }
                    // The legend width is applied after the columns have been set up.
                    plotContent.setLegendWidth(plot.LegendWidth);
                    args.Content = plotContent;
                    model.LCPlotWindows.Add(plotContent);
                }
                else if (args.Model.ContentId.Substring(0, 2) == "LS")
                {
                    // Scatter plots get their saved X and Y clusters as a two-element list, X
                    // first.
                    ScatterPlotModel scatterPlot = page.ScatterPlots.Where(x => x.WindowID == args.Model.ContentId).FirstOrDefault();
                    ScatterPlot scatterplot = new ScatterPlot(model);
                    scatterplot.SetAlwaysFullRange(scatterPlot.AlwaysFullRange);
                    scatterplot.DefaultGridVisibility_X = scatterPlot.DefaultGridVisibility_X;
                    scatterplot.DefaultGridVisibility_Y = scatterPlot.DefaultGridVisibility_Y;
                    scatterplot.LineVisibility = scatterPlot.LineVisibility;
                    scatterplot.setDataFromLayout(new List<ClusterForXML> { scatterPlot.X, scatterPlot.Y });
                    scatterplot.HostWindow = args.Model as LayoutAnchorable;
                    scatterplot.ContentID = args.Model.ContentId;
                    foreach (LegendHeaderModel header in scatterPlot.LegendHeader)
                    {
                        switch (header.Header)
                        {
                            case "Signal":

                                System.Windows.Controls.GridViewColumn column_signal = scatterplot.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_signal.Width = header.Width;
                                break;
                            case "Value":
                                System.Windows.Controls.GridViewColumn column_Value = scatterplot.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_Value.Width = header.Width;
                                break;
                            case "Delta":
                                scatterplot.SetDisplayDelta(true);
                                System.Windows.Controls.GridViewColumn column_delta = scatterplot.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_delta.Width = header.Width;
                                break;
                            case "Min.":
                                scatterplot.SetDisplayMinimum(true);
                                System.Windows.Controls.GridViewColumn column_min = scatterplot.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_min.Width = header.Width;
                                break;
                            case "Max.":
                                scatterplot.SetDisplayMaximum(true);
                                System.Windows.Controls.GridViewColumn column_max = scatterplot.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_max.Width = header.Width;
                                break;
                            case "Average":
                                scatterplot.SetDisplayAverage(true);
                                System.Windows.Controls.GridViewColumn column_average = scatterplot.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_average.Width = header.Width;
                                break;
                        }
                    }
                    scatterplot.setLegendWidth(scatterPlot.LegendWidth);
                    args.Content = scatterplot;
                    model.ScatterPlots.Add(scatterplot);
                }
                else if (args.Model.ContentId.Substring(0, 2) == "VD")
                {
                    ValueDisplay displayContent = new ValueDisplay(model);
                    ValueDisplayModel valueDisplay = page.ValueDisplays.Where(x => x.WindowID == args.Model.ContentId).FirstOrDefault();
                    displayContent.setDataFromLayout(valueDisplay.SignalClusters);
                    displayContent.HostWindow = args.Model as LayoutAnchorable;
                    // The strings 'Black' and 'White' map to those brushes. Anything else,
                    // including 'default', follows model.DefaultBackground, giving white only when
                    // that setting is exactly 'White'.
                    switch (valueDisplay.BackgroundBrush)
                    {
                        case "Black":
                            displayContent.BackgroundBrush = Brushes.Black;
                            break;
                        case "White":
                            displayContent.BackgroundBrush = Brushes.White;
                            break;
                        default:
                            if (model.DefaultBackground == "White")
                            {
                                displayContent.BackgroundBrush = Brushes.White;
                            }
                            else
                            {
                                displayContent.BackgroundBrush = Brushes.Black;
                            }
                            break;
                    }
                    foreach (LegendHeaderModel header in valueDisplay.LegendHeader)
                    {
                        switch (header.Header)
                        {
                            case "Signal":
                                System.Windows.Controls.GridViewColumn column_signal = displayContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_signal.Width = header.Width;
                                break;
                            case "Value":
                                System.Windows.Controls.GridViewColumn column_Value = displayContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_Value.Width = header.Width;
                                break;
                            case "Delta":
                                displayContent.SetDisplayDelta(true);
                                System.Windows.Controls.GridViewColumn column_delta = displayContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_delta.Width = header.Width;
                                break;
                            case "Min.":
                                displayContent.SetDisplayMinimum(true);
                                System.Windows.Controls.GridViewColumn column_min = displayContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_min.Width = header.Width;
                                break;
                            case "Max.":
                                displayContent.SetDisplayMaximum(true);
                                System.Windows.Controls.GridViewColumn column_max = displayContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_max.Width = header.Width;
                                break;
                            case "Average":
                                displayContent.SetDisplayAverage(true);
                                System.Windows.Controls.GridViewColumn column_average = displayContent.LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                                column_average.Width = header.Width;
                                break;
                        }
                    }
                    displayContent.ContentID = args.Model.ContentId;
                    args.Content = displayContent;
                    model.ValueDisplays.Add(displayContent);
                }
                else if (args.Model.ContentId.Substring(0, 2) == "SE")
                {
                    // A signal explorer has no saved settings, so a fresh one is created and
                    // registered.
                    NewSignalExplorer signal = new NewSignalExplorer(model);
                    signal.HostWindow = args.Model as LayoutAnchorable;
                    signal.ContentID = args.Model.ContentId;
                    args.Content = signal;
                    model.NewSignalExplorers.Add(signal);
                }


                args.Content = args.Content; //Re-set Content Referenc
                // Pumps the dispatcher after each window so the UI keeps rendering while a page
                // with many windows loads.
                AllowUIToUpdate();
            };

            // Floating-window blocks are removed from the XML before deserializing, so no floating
            // windows are recreated.
            String FixedLayout = CorrectWindowLayoutString(page.WindowLayout);
            using (StringReader channelreader = new StringReader(FixedLayout))
            {
                serializer2.Deserialize(channelreader);
            }

            return page;
        }
        private System.Version GetPageVersion(string path)
        {
            System.Version returnVersion = new System.Version();
            string[] alllines = System.IO.File.ReadAllLines(path);
            foreach (string line in alllines)
            {
                if (line.Contains("<Version>"))
                {
                    returnVersion = new System.Version(line.Replace("<Version>", "").Split('<')[0]);
                    break;
                }
            }
            return returnVersion;
        }
        //XML Windowmodels/////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Pages aus Layout Ordner einlesen und hinzufügen
        /// </summary>
        /// <param name="LayoutPath"></param>
        public void NewLoadLayout(string LayoutPath)
        {
            try
            {
                // Loads all '.page' files of a layout folder into fresh tabs. It closes and clears
                // all plots, scatter plots and value displays, creates one blank tab per page,
                // then selects each tab and loads its page through LayoutManager.LoadLayoutPage,
                // reading the page index from model.CurrentLayout. It ends with CheckPlotWindows
                // and the same bubble sort as createTabsFromLayout, and does not read the workbook
                // file.
                MainWindow.SetProgressBarValues("Loading Layout\n" + LayoutPath, 0);
                MainWindow.ShowProgressBar(true);
                if (Directory.Exists(LayoutPath))
                {
                    // Passed to LoadLayoutPage as the same argument that createTabsFromLayout uses
                    // to say whether workbook data was found.
                    bool isDemoVersion = false; 
                    // Only ".page" files count as pages here, and the 5-character cut
                    // below strips that extension.
                    int amountOfPagesInLayout = Directory.GetFiles(LayoutPath).Where(x => Path.GetFileName(x).Contains(".page")).Count();
                    DirectoryInfo dir = new DirectoryInfo(LayoutPath);
                    int[] indexes = new int[amountOfPagesInLayout];
                    if (amountOfPagesInLayout < 1)
                    {
                        MessageBox.Show("The Layout has no pages set");
                        MainWindow.ShowProgressBar(false);
                        return;
                    }
                    foreach (var plot in model.LCPlotWindows)
                    {
                        plot.Close();
                    }
                    for (int i = (model.ScatterPlots.Count - 1); i >= 0; i--)
                    {
                        model.ScatterPlots[i].Close();
                        model.ScatterPlots[i] = null;
                    }
                    foreach (var plot in model.ValueDisplays)
                    {
                        plot.Close();
                    }
                    model.LCPlotWindows.Clear();
                    model.ScatterPlots.Clear();
                    model.Pages.Items.Clear();
                    model.ValueDisplays.Clear();
                    model.SetLayoutTitle(dir.Name);
                    //Pages erstellen falls noch nicht vorhanden
                    for (int i = 0; i < amountOfPagesInLayout; i++)
                    {
                        NewPageTab();
                        // Progress reduces to (i + 1) / pages × 100.
                        int percent = (int)(((double)amountOfPagesInLayout - (double)(amountOfPagesInLayout - (i + 1))) / (double)amountOfPagesInLayout * 100);
                        MainWindow.SetProgressBarValues("Creating pages " + (i + 1) + " of " + amountOfPagesInLayout, percent);
                    }
                    //Layout erstellen
                    for (int i = 0; i < amountOfPagesInLayout; i++)
                    {
                        (model.Pages.Items[i] as TabItem).IsSelected = true;
                        // Tab i gets the i-th '.page' file in DirectoryInfo's listing, named
                        // without its '.page' suffix.
                        string name = dir.GetFiles().Where(x => x.Name.Contains(".page")).ToList()[i].Name.Substring(0, dir.GetFiles().Where(x => x.Name.Contains(".page")).ToList()[i].Name.Length - 5);
                        ((model.Pages.SelectedItem as TabItem).Header as ContentControl).Content = name;
                        ALDAVEL.Objects.LayoutManager.LoadLayoutPage(LayoutPath + "\\" + name + ".page",isDemoVersion);
                        // If a page leaves CurrentLayout null, the load stops and the remaining
                        // tabs stay blank; the finally block only hides the progress bar.
                        if (model.CurrentLayout == null) return;
                        indexes[i] = model.CurrentLayout.PageIndex;
                        int percent2 = (int)(((double)amountOfPagesInLayout - (double)(amountOfPagesInLayout - (i + 1))) / (double)amountOfPagesInLayout * 100);
                        MainWindow.SetProgressBarValues("Creating Plotwindows " + (i + 1) + " of " + amountOfPagesInLayout, percent2);
                    }
                    MainWindow.SetProgressBarValues("Creating Signals...", 0);

                    this.CheckPlotWindows();


                    //Reihenfolge passend sortieren
                    bool sorted = false; //Stupid sort algorithm begins
                    MainWindow.SetProgressBarValues("Sorting...", 0);
                    while (!sorted)
                    {
                        bool switched = false;
                        for (int i = 0; i < model.Pages.Items.Count - 1; i++)
                        {
                            if (indexes[i] > indexes[i + 1])
                            {
                                object save1 = model.Pages.Items[i];
                                object save2 = model.Pages.Items[i + 1];
                                model.Pages.Items.RemoveAt(i + 1);
                                model.Pages.Items.RemoveAt(i);
                                model.Pages.Items.Insert(i, save1);
                                model.Pages.Items.Insert(i, save2);
                                int swap = indexes[i];
                                indexes[i] = indexes[i + 1];
                                indexes[i + 1] = swap;
                                switched = true;
                            }
                        }
                        if (!switched) sorted = true;
                    }
                }
            }
            catch (Exception e)
            {
                if (model.isBetaVersion)
                {
                    MessageBox.Show("Error in NewLoadLayout :\n" + e.Message);
                }
                LogError("Error Appeared in NewLoadLayout :\n" + e.Message);
            }
            finally
            {
                MainWindow.ShowProgressBar(false);
            }
        }

        public Layout DeSerializeItem(string filename)
        {
            // Reads a Layout from an XML file. A missing file, or any read error, gives null, and
            // the error is logged.
            if (System.IO.File.Exists(filename))
            {
                System.Console.WriteLine("Reading with XmlReader");
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(Layout));
                    FileStream fs = new FileStream(filename, FileMode.Open);
                    XmlReader reader = XmlReader.Create(fs);
                    Layout layout = (Layout)xs.Deserialize(reader);
                    fs.Close();
                    return layout;
                }
                catch (Exception e)
                {
                    LogError("Error Appeared in DeSerializeItem :\n" + e.Message);

                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Plotwindows nach veränderungen überprüfen
        /// </summary>
        public void CheckPlotWindows()
        {
            // Refreshes every window type the model tracks after data or definitions change. Line
            // plots, scatter plots and value displays recheck their signals, explorers reload
            // their lists, and CAN reception controls get the current refresh interval. The
            // progress bar is shown while this runs.
            MainWindow.SetProgressBarValues("Updating Layout", 0);
            MainWindow.ShowProgressBar(true);
            for (int i = 0; i < model.LCPlotWindows.Count; i++)
            {
                model.LCPlotWindows[i].CheckPlot();
            }
            for (int i = 0; i < model.ScatterPlots.Count; i++) model.ScatterPlots[i].checkPlot();
            for (int i = 0; i < model.ValueDisplays.Count; i++) model.ValueDisplays[i].CheckPlot();
            for (int i = 0; i < model.NewSignalExplorers.Count; i++) model.NewSignalExplorers[i].RefreshLists();
            for (int i = 0; i < model.Reception_Controls.Count; i++) model.Reception_Controls[i].SetInterval(model.CAN_Reception_Refresh_Interval);

            MainWindow.ShowProgressBar(false);
        }

        /// <summary>
        /// save the given Layout path
        /// </summary>
        /// <param name="path"></param>
        public void RememberDataPath(string path)
        {
            // Stores the directory of the given file as the last data folder, which saveLayout
            // copies into the workbook's lastDataPath.
            FileInfo file = new FileInfo(path);
            model.lastDataFolder = file.DirectoryName;
        }
        /// <summary>
        /// wird nach einem Intervall aufgerufen und verändert den TimeIndex anhand der PlayerSpeeds
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PlayTimerUpdateTime_Tick(object sender, EventArgs e)
        {
            // Moves the data cursor on each timer tick. Video 1 plays whenever the cursor maps to
            // a non-negative video time; video 2 is started only while it is paused and has media.
            // The cursor then follows the first video whose range contains the mapped time, or
            // moves 0.1 data seconds forward when neither does. The visible plot range shifts by
            // the same amount, then indexes and overlays are refreshed.
            TimeSpan TotalVideoTime = Model.Player.getTotalTime(1);
            float PlayerCursorPosition = model.LayerInfos[0].ConvertToVideoTime(model.cursorPosition);
            float PlayerCursorPosition2 = model.LayerInfos[1].ConvertToVideoTime(model.cursorPosition);
            if (0 <= PlayerCursorPosition)
            {
                Model.Player.play(1);
            }
            if (Model.Player.GetPlayerState(2) == System.Windows.Controls.MediaState.Pause) //2nd window only plays if paused
                if (0 <= PlayerCursorPosition2 && Model.Player.getTotalTime(2).TotalSeconds > 0)
                {
                    Model.Player.play(2);
                }
            // The previous cursor is kept so the visible range can shift by exactly the change.
            float PrevPlayerCursorPosition = model.cursorPosition;
            if (Model.Player.getTotalTime(2).TotalSeconds > 0)
            {
                if (0 <= PlayerCursorPosition && PlayerCursorPosition < Model.Player.getTotalTime(1).TotalSeconds)
                {
                    model.cursorPosition = model.LayerInfos[0].ConvertFromVideoTime((float)Model.Player.getTime(1).TotalSeconds);
                }
                else if (0 <= PlayerCursorPosition2 && PlayerCursorPosition2 < Model.Player.getTotalTime(2).TotalSeconds)
                    model.cursorPosition = model.LayerInfos[1].ConvertFromVideoTime((float)Model.Player.getTime(2).TotalSeconds);
                else
                {
                    model.cursorPosition += Convert.ToSingle(0.1);
                }
            }
            else
            {
                if (0 <= PlayerCursorPosition && PlayerCursorPosition < Model.Player.getTotalTime(1).TotalSeconds)
                {
                    model.cursorPosition = model.LayerInfos[0].ConvertFromVideoTime((float)Model.Player.getTime(1).TotalSeconds);
                }
                else
                {
                    model.cursorPosition += Convert.ToSingle(0.1);
                }
            }

            // With cursor 10.0 and neither video in range, the cursor moves to 10.1 and a visible
            // range of 5.0 to 15.0 becomes 5.1 to 15.1, so the view scrolls with the cursor.
            float difference = model.cursorPosition - PrevPlayerCursorPosition;
            model.PlotActualMin += difference;
            model.PlotActualMax += difference;
            model.setIndex();
            SetPlayerDisplayValues();
        }
        /// <summary>
        /// startet ein Starten bzw. pausieren
        /// </summary>
        public void Play()
        {
            // Toggles playback. Starting only sets PlayerRuns: in single-video mode only when
            // video 1 has a duration, and in twin mode in both branches. Pausing calls pause(1) in
            // single mode, pause(0) in twin mode when video 2 has a duration and pause(1)
            // otherwise, then clears PlayerRuns.
            if (Model.Player != null)
            {
                if (!model.PlayerRuns)
                {
                    if (!Model.Player.m_ViewModel.TwinVideoMode)
                    {
                        if (0 < Model.Player.getTotalTime(1).TotalSeconds)
                        {
                            model.PlayerRuns = true;
                        }
                    }
                    else
                    {
                        if (Model.Player.getTotalTime(2).TotalSeconds > 0)
                        {
                            model.PlayerRuns = true;
                        }
                        else
                        {
                            model.PlayerRuns = true;
                        }
                    }
                }
                else
                {
                    if (!Model.Player.m_ViewModel.TwinVideoMode)
                    {
                        if (0 < Model.Player.getTotalTime(1).TotalSeconds)
                        {
                            Model.Player.pause(1);
                            model.PlayerRuns = false;
                        }
                    }
                    else
                    {
                        if (Model.Player.getTotalTime(2).TotalSeconds > 0)
                        {
                            Model.Player.pause(0);
                            model.PlayerRuns = false;
                        }
                        else
                        {
                            Model.Player.pause(1);
                            model.PlayerRuns = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// setzt die Geschwindigkeit des Players
        /// </summary>
        /// <param name="Speed"></param>
        public void SetPlayerSpeed(int Speed)
        {
            if (Model.Player != null)
            {
                // Passes the speed to the player with a channel argument of 0.
                Model.Player.setSpeedRatio(Speed, 0);
            }
        }

        /// <summary>
        /// Werte vom Player ermitteln bzw. der Ermittlung Delegaten mitteilen
        /// </summary>
        public void SetPlayerDisplayValues()
        {
            try
            {
                // Sends the current value of each display signal to the player overlays: gear,
                // speed, engine speed, throttle, brake, X and Y acceleration, lap time, LED and a
                // combined G value. Each value is read at its signal's CurrentIndex; an index of 0
                // or less, or a missing signal, sends an empty or zero value. V2 overlays are
                // filled only in twin-video mode, except X acceleration and lap time, which are
                // filled in any mode.
                bool twinVideoMode = Model.Player.m_ViewModel.TwinVideoMode;
                if (model.DisplayGearV1 != null && model.DisplayGearV1.Values != null)
                {
                    // Format '0' is set before CurrentValue is read, so the text sent reflects
                    // that format.
                    if (model.DisplayGearV1.Format != "0") model.DisplayGearV1.Format = "0";
                    string value = model.DisplayGearV1.CurrentValue;
                    Model.Player.setGearNumber(value, 1);
                }
                else Model.Player.setGearNumber("", 1);

                if (twinVideoMode && model.DisplayGearV2 != null && model.DisplayGearV2.Values != null)
                {
                    if (model.DisplayGearV2.Format != "0") model.DisplayGearV2.Format = "0";

                    string value = model.DisplayGearV2.CurrentValue;
                    Model.Player.setGearNumber(value, 2);
                }
                else Model.Player.setGearNumber("", 2);

                //Speed values
                if (model.DisplaySpeedV1 != null && model.DisplaySpeedV1.Values != null)
                {
                    int currentIndex = model.DisplaySpeedV1.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplaySpeedV1.Values[currentIndex];
                        // Speed and throttle are cut to int before sending; engine speed, brake
                        // and acceleration are sent as float.
                        Model.Player.setSpeed((int)value, 1);
                    }
                    else Model.Player.setSpeed(0, 1);
                }
                else Model.Player.setSpeed(0, 1);

                if (twinVideoMode && model.DisplaySpeedV2 != null && model.DisplaySpeedV2.Values != null)
                {
                    int currentIndex = model.DisplaySpeedV2.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplaySpeedV2.Values[currentIndex];
                        Model.Player.setSpeed((int)value, 2);
                    }
                    else Model.Player.setSpeed(0, 2);
                }
                else Model.Player.setSpeed(0, 2);

                // Engine Speeds
                if (model.DisplayEngineSpeedV1 != null && model.DisplayEngineSpeedV1.Values != null)
                {
                    int currentIndex = model.DisplayEngineSpeedV1.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayEngineSpeedV1.Values[currentIndex];
                        Model.Player.setEnginespeed(value, 1);
                    }
                    else Model.Player.setEnginespeed(0, 1);
                }
                else Model.Player.setEnginespeed(0, 1);

                if (twinVideoMode && model.DisplayEngineSpeedV2 != null && model.DisplayEngineSpeedV2.Values != null)
                {
                    int currentIndex = model.DisplayEngineSpeedV2.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayEngineSpeedV2.Values[currentIndex];
                        Model.Player.setEnginespeed(value, 2);
                    }
                    else Model.Player.setEnginespeed(0, 2);

                }
                else Model.Player.setEnginespeed(0, 2);

                //Throttle  Values
                if (model.DisplayThrottleV1 != null && model.DisplayThrottleV1.Values != null)
                {
                    int currentIndex = model.DisplayThrottleV1.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayThrottleV1.Values[currentIndex];
                        Model.Player.setAccelValue((int)value, 1);

                    }
                    else Model.Player.setAccelValue(0, 1);
                }
                else Model.Player.setAccelValue(0, 1);

                if (twinVideoMode && model.DisplayThrottleV2 != null && model.DisplayThrottleV2.Values != null)
                {
                    int currentIndex = model.DisplayThrottleV2.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayThrottleV2.Values[currentIndex];
                        Model.Player.setAccelValue((int)value, 2);
                    }
                    else Model.Player.setAccelValue(0, 2);

                }
                else Model.Player.setAccelValue(0, 2);

                //Break Values
                if (model.DisplayBreakV1 != null && model.DisplayBreakV1.Values != null)
                {
                    int currentIndex = model.DisplayBreakV1.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayBreakV1.Values[currentIndex];
                        Model.Player.setBrakePressure(value, 1);

                    }
                    else Model.Player.setBrakePressure(0, 1);
                }
                else Model.Player.setBrakePressure(0, 1);

                if (twinVideoMode && model.DisplayBreakV2 != null && model.DisplayBreakV2.Values != null)
                {
                    int currentIndex = model.DisplayBreakV2.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayBreakV2.Values[currentIndex];
                        Model.Player.setBrakePressure(value, 2);
                    }
                    else Model.Player.setBrakePressure(0, 2);
                }
                else Model.Player.setBrakePressure(0, 2);

                //Accel Values

                if (model.DisplayAccelXV1 != null && model.DisplayAccelXV1.Values != null)
                {
                    int currentIndex = model.DisplayAccelXV1.CurrentIndex;
                    if (currentIndex > 0)
                    {

                        float value = model.DisplayAccelXV1.Values[currentIndex];
                        Model.Player.setAx(value, 1);

                    }
                    else Model.Player.setAx(0, 1);
                }
                else Model.Player.setAx(0, 1);

                if (model.DisplayAccelXV2 != null && model.DisplayAccelXV2.Values != null)
                {
                    int currentIndex = model.DisplayAccelXV2.CurrentIndex;
                    if (currentIndex > 0)
                    {

                        float value = model.DisplayAccelXV2.Values[currentIndex];
                        Model.Player.setAx(value, 2);
                    }
                    else Model.Player.setAx(0, 2);

                }
                else Model.Player.setAx(0, 2);

                if (model.DisplayAccelYV1 != null && model.DisplayAccelYV1.Values != null)
                {
                    int currentIndex = model.DisplayAccelYV1.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayAccelYV1.Values[currentIndex];
                        Model.Player.setAy(value, 1);
                    }
                    else Model.Player.setAy(0, 1);
                }
                else Model.Player.setAy(0, 1);

                if (twinVideoMode && model.DisplayAccelYV2 != null && model.DisplayAccelYV2.Values != null)
                {
                    int currentIndex = model.DisplayAccelYV2.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayAccelYV2.Values[currentIndex];
                        Model.Player.setAy(value, 2);
                    }
                    else Model.Player.setAy(0, 2);
                }
                else Model.Player.setAy(0, 2);

                //lap values

                if (model.DisplayLapTimeV1 != null && model.DisplayLapTimeV1.Values != null)
                {
                    int currentIndex = model.DisplayLapTimeV1.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayLapTimeV1.Values[currentIndex];
                        int laptimeLap = 0;
                        if (model.LapsV1 != null)
                        {
                            laptimeLap = model.LapsV1[currentIndex];
                        }
                        // Lap time is sent in hundredths as an int, so 83.456 becomes 8345. The
                        // lap number comes from LapsV1 at the same index, or is 0 when there is no
                        // lap data.
                        Model.Player.setLapinfo(laptimeLap, (int)(value * 100), 1);
                    }

                    else Model.Player.setLapinfo(0, 0, 1);
                }
                else Model.Player.setLapinfo(0, 0, 1);
                if (model.DisplayLapTimeV2 != null && model.DisplayLapTimeV2.Values != null)
                {
                    int currentIndex = model.DisplayLapTimeV2.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayLapTimeV2.Values[currentIndex];
                        int laptimeLap = 0;
                        if (model.LapsV2 != null)
                        {
                            laptimeLap = model.LapsV2[currentIndex];
                        }
                        Model.Player.setLapinfo(laptimeLap, (int)(value * 100), 2);
                    }
                    else Model.Player.setLapinfo(0, 0, 2);
                }
                else Model.Player.setLapinfo(0, 0, 2);

                // Is LED on ?
                if (model.DisplayLEDV1 != null && model.DisplayLEDV1.Values != null)
                {
                    int currentIndex = model.DisplayLEDV1.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayLEDV1.Values[currentIndex];
                        // The LED shows red only for a value of exactly 1. Any other value gives
                        // transparent, and a missing signal passes null.
                        if (value == 1f) Model.Player.setLightColor("red", 1); else Model.Player.setLightColor("transparent", 1);
                    }
                    else Model.Player.setLightColor("transparent", 1);
                }
                else Model.Player.setLightColor(null, 1);

                if (twinVideoMode && model.DisplayLEDV2 != null && model.DisplayLEDV2.Values != null)
                {
                    int currentIndex = model.DisplayLEDV2.CurrentIndex;
                    if (currentIndex > 0)
                    {
                        float value = model.DisplayLEDV2.Values[currentIndex];
                        if (value == 1f) Model.Player.setLightColor("red", 2); else Model.Player.setLightColor("transparent", 2);
                    }
                    else Model.Player.setLightColor("transparent", 2);
                }
                else Model.Player.setLightColor(null, 2);

                //Last Values
                if (model.DisplayAccelXV1 != null && model.DisplayAccelYV1 != null && model.DisplayAccelXV1.Values != null && model.DisplayAccelYV1.Values != null)
                {
                    // Each G component is read at its own signal's CurrentIndex, and both are sent
                    // only when both indexes are above 0; otherwise both are NaN. The local names
                    // cross over: currentIndexYThis comes from the X signal.
                    int currentIndexYThis = model.DisplayAccelXV1.CurrentIndex;
                    int currentIndexXThis = model.DisplayAccelYV1.CurrentIndex;
                    if (currentIndexXThis > 0 && currentIndexYThis > 0)
                    {

                        float valueY = model.DisplayAccelYV1.Values[currentIndexXThis];
                        float valueX = model.DisplayAccelXV1.Values[currentIndexYThis];
                        Model.Player.setActualG(valueX, valueY, 1);
                    }
                    else Model.Player.setActualG(double.NaN, double.NaN, 1);
                }

                if (twinVideoMode && model.DisplayAccelXV2 != null && model.DisplayAccelYV2 != null && model.DisplayAccelXV2.Values != null && model.DisplayAccelYV2.Values != null)
                {
                    int currentIndexY = model.DisplayAccelXV2.CurrentIndex;
                    int currentIndexX = model.DisplayAccelYV2.CurrentIndex;
                    if (currentIndexX > 0 && currentIndexY > 0)
                    {

                        float valueY = model.DisplayAccelYV2.Values[currentIndexX];
                        float valueX = model.DisplayAccelXV2.Values[currentIndexY];
                        Model.Player.setActualG(valueX, valueY, 2);
                    }
                    else Model.Player.setActualG(double.NaN, double.NaN, 2);

                }
            }
            catch (Exception e)
            {
                // Errors go to the console in beta builds and always to the log file; nothing is
                // rethrown.
                if (model.isBetaVersion) System.Console.WriteLine("__________________\nError in SetPlayerDisplayValues in Controller \n" + e.Message + "\n__________________");
                LogError("Error Appeared in SetPlayerDisplayValues :\n" + e.Message);
            }

        }
        /// <summary>
        /// springt an eine Zeitposition in Sekunden im Player
        /// </summary>
        /// <param name="x"></param>
        public void SeekToPosition(float x)
        {
            try
            {
                // Seeks the player to data time x. A playing video is paused first and PlayerRuns
                // is cleared. Each time goes through its layer's ConvertToVideoTime and is passed
                // in milliseconds, so a mapped 12.5 s becomes 12500. In twin mode, video 2 seeks
                // using layer 2's conversion. Any exception, for example from having fewer than
                // two layers, is swallowed.
                LayerInfo layer1 = model.LayerInfos[0];
                LayerInfo layer2 = model.LayerInfos[1];
                if (Model.Player != null && Model.Player.Visibility == System.Windows.Visibility.Visible)
                {
                    if (Model.Player.GetPlayerState(1) == System.Windows.Controls.MediaState.Play || Model.Player.GetPlayerState(2) == System.Windows.Controls.MediaState.Play)
                    {
                        if (Model.Player.m_ViewModel.TwinVideoMode) Model.Player.pause(0);
                        else Model.Player.pause(0);
                        model.PlayerRuns = false;
                    }

                    if (Model.Player.m_ViewModel.TwinVideoMode)
                    {
                        Model.Player.seekToPosition((long)(layer1.ConvertToVideoTime(x) * 1000), 1); //Kamera ändert sich aber im Layout
                        Model.Player.seekToPosition((long)(layer2.ConvertToVideoTime(x) * 1000), 2);
                    }
                    else
                    {
                        Model.Player.seekToPosition((long)(layer1.ConvertToVideoTime(x) * 1000), 1);
                    }
                    this.SetPlayerDisplayValues();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// beendet die Wiedergabe im Player
        /// </summary>
        public async void Stop()
        {
            // async void, so callers cannot await it; when called on the UI thread, the code after
            // each await resumes there. MoveCursorByCommand stays true while the cursor is set
            // from video 1's time after stopping, and PlayerRuns ends false. Twin mode stops with
            // channel 0, single mode with channel 1.
            if (Model.Player != null)
            {
                if (Model.Player.m_ViewModel.TwinVideoMode)
                {
                    model.MoveCursorByCommand = true;
                    await Model.Player.stop(0);
                    model.cursorPosition = model.LayerInfos[0].ConvertFromVideoTime((float)Model.Player.getTime(1).TotalSeconds);
                    model.setIndex();
                    model.PlayerRuns = true;
                    model.PlayerRuns = false;
                    model.MoveCursorByCommand = false;
                }
                else
                {
                    model.MoveCursorByCommand = true;
                    await Model.Player.stop(1);
                    model.cursorPosition = model.LayerInfos[0].ConvertFromVideoTime((float)Model.Player.getTime(1).TotalSeconds);
                    model.setIndex();
                    model.PlayerRuns = true;
                    model.PlayerRuns = false;
                    model.MoveCursorByCommand = false;
                }
                this.SetPlayerDisplayValues();
            }
        }
        /// <summary>
        /// setter für den Index des Datenoffsets des jeweiligen Datenlayers
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetLayer">Designates for which layer the Offset should be set</param>
        public void SetVideoDataOffset(float value, int targetLayer)
        {
            // targetLayer is a 0-based index. Values above 2, indexes past the end of LayerInfos
            // and null layers are ignored. After the offset changes, every line plot rechecks its
            // X range.
            if (targetLayer > 2) return; //den Indexausbruch vermeiden|
            if (model.LayerInfos.Count > targetLayer && model.LayerInfos[targetLayer] != null)
            {
                model.LayerInfos[targetLayer].SetVideoDataOffset(value);
                foreach (LightningChartTest plot in model.LCPlotWindows)
                    plot.CheckXRange();
            }
        }
        /// <summary>
        /// navigiert den Player zum nächsten Zeitindex
        /// </summary>
        public void NextFrame()
        {
            // Steps one frame forward while the player is visible. With a second video loaded,
            // video 1 steps when the cursor maps into its range (and video 2 too when it is also
            // in range), and the cursor follows video 1; otherwise video 2 steps alone and the
            // cursor follows it. Playback is marked stopped, and MoveCursorByCommand stays true
            // while the cursor moves.
            if (model.PlayerVisible)
            {
                float c = model.LayerInfos[0].ConvertToVideoTime(model.cursorPosition);
                float b = model.LayerInfos[1].ConvertToVideoTime(model.cursorPosition);
                model.MoveCursorByCommand = true;
                if (Model.Player.getTotalTime(2).TotalSeconds > 0)
                {
                    if (0 <= c && c < Model.Player.getTotalTime(1).TotalSeconds)
                    {
                        Model.Player.nextFrame(1);
                        if (0 <= b && b < Model.Player.getTotalTime(2).TotalSeconds)
                            Model.Player.nextFrame(2);
                        model.cursorPosition = model.LayerInfos[0].ConvertFromVideoTime((float)Model.Player.getTime(1).TotalSeconds);
                    }
                    else if (0 <= b && b < Model.Player.getTotalTime(2).TotalSeconds)
                    {
                        Model.Player.nextFrame(2);
                        model.cursorPosition = model.LayerInfos[1].ConvertFromVideoTime((float)Model.Player.getTime(2).TotalSeconds);
                    }
                }
                else
                {
                    if (0 <= c && c < Model.Player.getTotalTime(1).TotalSeconds)
                    {
                        Model.Player.nextFrame(1);
                        float cursorVal = model.LayerInfos[0].ConvertFromVideoTime((float)Model.Player.getTime(1).TotalSeconds);
                        model.cursorPosition = cursorVal;
                    }
                }
                if (model.PlayerRuns)
                    model.PlayerRuns = false;
                model.setIndex();
                model.MoveCursorByCommand = false;
                this.SetPlayerDisplayValues();
            }
        }
        /// <summary>
        /// navigiert den Player zum vorherigen Zeitindex
        /// </summary>
        public void PrevFrame()
        {
            // Same as NextFrame but one frame backwards, with the same range rules for choosing
            // which video steps and which one the cursor follows.
            if (model.PlayerVisible)
            {
                float c = model.LayerInfos[0].ConvertToVideoTime(model.cursorPosition);
                float b = model.LayerInfos[1].ConvertToVideoTime(model.cursorPosition);
                model.MoveCursorByCommand = true;
                if (Model.Player.getTotalTime(2).TotalSeconds > 0)
                {
                    if (0 <= c && c < Model.Player.getTotalTime(1).TotalSeconds)
                    {
                        Model.Player.prevFrame(1);
                        if (0 <= b && b < Model.Player.getTotalTime(2).TotalSeconds)
                            Model.Player.prevFrame(2);
                        model.cursorPosition = model.LayerInfos[0].ConvertFromVideoTime((float)Model.Player.getTime(1).TotalSeconds);
                    }
                    else if (0 <= b && b < Model.Player.getTotalTime(2).TotalSeconds)
                    {
                        Model.Player.prevFrame(2);
                        model.cursorPosition = model.LayerInfos[1].ConvertFromVideoTime((float)Model.Player.getTime(2).TotalSeconds);
                    }
                }
                else
                {
                    if (0 <= c && c < Model.Player.getTotalTime(1).TotalSeconds)
                    {
                        Model.Player.prevFrame(1);
                        model.cursorPosition = model.LayerInfos[0].ConvertFromVideoTime((float)Model.Player.getTime(1).TotalSeconds);
                    }
                }
                if (model.PlayerRuns)
                    model.PlayerRuns = false;
                model.setIndex();
                model.MoveCursorByCommand = false;
                this.SetPlayerDisplayValues();
            }
        }

        //Allgemeine Hilfsfunktion und Konvertierungsfunktionen
        /// <summary>
        /// konvertiert einen String zu einem double
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public double ToDouble(string str)
        {
            // Parses the leading numeric part of str: an optional '-', digits, one '.' or ',' and
            // more digits. The ',' becomes '.', and the 'en' culture parses the result, so '12,5
            // km' gives 12.5 and '-3' gives -3. No numeric prefix, an empty string or a lone '-'
            // gives 0; a lone '.' or ',' reaches Parse and throws a FormatException.
            Regex reg = new Regex("^(-?\\d*[\\.,]?\\d*){1}");
            string replaced = reg.Match(str).Value.Replace(',', '.');
            if (replaced.Length > 0 && replaced != "-")
                return double.Parse(replaced, new System.Globalization.CultureInfo("en"));
            else return 0;
        }
        public float ToSingle(string str)
        {
            Regex reg = new Regex("^(-?\\d*[\\.,]?\\d*){1}");
            string replaced = reg.Match(str).Value.Replace(',', '.');
            if (replaced.Length > 0 && replaced != "-")
                return float.Parse(replaced, new System.Globalization.CultureInfo("en"));
            else return 0;
        }
        //USER DATA///////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Falls vorhanden einzelne Keybindings in ein neues Window laden.
        /// </summary>
        public void OpenShortcutFile()
        {
            // At most one keybinding window is open through this method. An open one is focused,
            // and its Closing handler clears the reference so the next call creates a new one.
            if (model.mainWindow.ShortcutWindow != null)
            {
                model.mainWindow.ShortcutWindow.Focus();
            }
            else
            {
                string path = "";
                try
                {
                    path = Directory.GetCurrentDirectory() + "\\KeyBindings.png";
                    string words = "";
                    string text = "";
                    if (System.IO.File.Exists(path))
                    {
                        text = System.IO.File.ReadAllText(path);
                    }
                    words = text;
                    // The 600 by 800 window is centred on the primary screen and shows the image
                    // file from the working directory inside a scroll viewer.
                    Window info = new Window();

                    info.Closing += (s, e) =>
                    {
                        model.mainWindow.ShortcutWindow = null;
                    };

                    info.Title = "Keybindings";
                    info.Height = 800;
                    info.Width = 600;
                    info.Left = (SystemParameters.PrimaryScreenWidth / 2) - 300;
                    info.Top = (SystemParameters.PrimaryScreenHeight / 2) - 400;

                    System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                    System.Windows.Controls.ScrollViewer viewer = new System.Windows.Controls.ScrollViewer();
                    System.Windows.Controls.TextBox box = new System.Windows.Controls.TextBox();
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    img.UriSource = new Uri(path);
                    img.EndInit();
                    image.Source = img;
                    viewer.Content = image;
                    info.Content = viewer;
                    info.Show();
                    model.mainWindow.ShortcutWindow = info;
                }
                catch (Exception e)
                {
                    // A failure shows the path in a message box and is logged.
                    System.Windows.MessageBox.Show("Problem reading File: \n" + path);
                    LogError("Error Appeared in OpenShortcutFile :\n" + e.Message);
                }
            }
        }
        public static childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            // Searches the visual tree depth-first: each child is tested, then its subtree is
            // searched, before the next sibling. Returns the first element of type childItem, or
            // null when there is none below obj; obj itself is not tested.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
        /// <summary>
        /// Layout unter dem aktuellen Layoutnamen speichern
        /// </summary>
        public void SaveLayoutShortcutTest()
        {
            // The window title is expected to be a prefix, three spaces, then the layout name with
            // an optional beta string. The part after the first three-space gap is taken; a title
            // without that gap makes index 1 throw.
            string name = model.LayoutTitleName.Split(new string[] { "   " }, StringSplitOptions.None)[1]; //title Layoutname + Beta String

            // 'No Layout' is the title CreateNewLayout sets, so a layout that was never saved
            // opens the save dialog instead of being saved in place.
            if (name.Contains("No Layout"))
            {
                try
                {
                    if (name.Contains(model.BetaString)) name = name.Split(new string[] { model.BetaString }, StringSplitOptions.None)[0]; //remove Beta String
                    SaveLayout_Window popup = new SaveLayout_Window(this);
                    popup.ShowDialog();
                }
                catch (System.Exception e)
                {
                    LogError("Error Appeared in SaveLayoutShortcutTest :\n" + e.Message);
                }
            }
            else
            {
                // Otherwise the layout is saved to '<working directory>\Layouts\<name>', with the
                // beta string removed first.
                string mainFolder = Directory.GetCurrentDirectory() + "\\Layouts";
                if (name.Contains(model.BetaString)) name = name.Split(new string[] { model.BetaString }, StringSplitOptions.None)[0]; //remove Beta String
                string path = mainFolder + "\\" + name;
                this.saveLayout(path);
            }
        }
        //diverse andere Funktionen/////////////////////////////////////////////////////////
        /// <summary>
        /// Sicherstellt das aufgerufene folgenden Elemente aktualisiert werden
        /// </summary>
        public void AllowUIToUpdate()
        {
            // This is all that is needed to allow the WPF GUI to update:
            DispatcherFrame frame = new DispatcherFrame();
            // Starts a nested dispatcher loop that runs until this Render-priority callback
            // executes. Queued work of higher priority, and Render work queued earlier, runs
            // first, so bindings, layout and drawing catch up in the middle of a long method on
            // the UI thread.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate (object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);

            // PushFrame blocks until frame.Continue becomes false. Input and other events can be
            // handled meanwhile, so re-entrant calls are possible.
            Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// fixt WIndowlayout string bevor er geladen wird. entfernt FloatingWindows, welche Probleme machen können
        /// </summary>
        /// <param name="windowlayout"></param>
        /// <returns></returns>
        public string CorrectWindowLayoutString(string windowlayout)
        {
            // Matches a '<FloatingWindows>' element whose content uses only letters, digits,
            // spaces, line breaks, double quotes and the characters _ . & ; : = - / < > and turns
            // it into an empty '<FloatingWindows />'. The repetition is greedy, so the match runs
            // to the last closing tag it can reach. Content with any other character makes the
            // match fail, and the string comes back unchanged.
            Regex two = new Regex("<FloatingWindows>([0-9a-zA-Z_\\.&lt; \n:=\\-/<>\r\"])*</FloatingWindows>");
            Match match2 = two.Match(windowlayout);
            // Replace removes every occurrence of the matched text, not just the first.
            if(match2.Value.Length != 0) windowlayout = windowlayout.Replace(match2.Value, "<FloatingWindows />");
            return windowlayout;
        }

        /// <summary>
        /// setzt das Signal in einem Layer auf Null
        /// </summary>
        /// <param name="index"></param>
        public void ClearLayer(int index)
        {
            // index is a 0-based index into LayerInfos.
            model.LayerInfos[index].ClearLayer();
        }
        /// <summary>
        /// Ein neues, leeres Layout erstellen
        /// </summary>
        public void CreateNewLayout()
        {
            // Closes every plot, scatter plot, value display and explorer, empties all window
            // lists and pages, sets the title to 'No Layout' and adds one blank page. CAN
            // reception controls are taken out of their list without a Close call.
            foreach (var plot in model.LCPlotWindows)
            {
                plot.Close();
            }
            for (int i = (model.ScatterPlots.Count - 1); i >= 0; i--)
            {
                model.ScatterPlots[i].Close();
                model.ScatterPlots[i] = null;
            }
            foreach (var plot in model.ValueDisplays)
            {
                plot.Close();
            }
            foreach (var signalExplorer in model.NewSignalExplorers)
            {
                signalExplorer.Close();
            }
            model.LCPlotWindows.Clear();
            model.ScatterPlots.Clear();

            model.Pages.Items.Clear();
            model.ValueDisplays.Clear();
            model.Reception_Controls.Clear();
            model.NewSignalExplorers.Clear();

            model.SetLayoutTitle("No Layout");
            NewPageTab();
        }
        /// <summary>
        /// Objekt als XML-Datei speichern
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="serializableObject"></param>
        /// <param name="fileName"></param>
        public void SerializeObject<T>(T serializableObject, string fileName)
        {
            // Serializes with an XmlSerializer for the object's runtime type into memory, loads
            // the result into an XmlDocument and saves it to fileName. A null object writes
            // nothing. Errors are logged and swallowed, so callers get no sign that a write
            // failed.
            if (serializableObject == null) { return; }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());
                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, serializableObject);
                    // The stream is rewound before loading because Serialize leaves it positioned
                    // at the end.
                    stream.Position = 0;
                    xmlDocument.Load(stream);
                    xmlDocument.Save(fileName);
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                LogError("Error Appeared in SerializeObject :\n" + e.Message);
            }
        }

        /// <summary>
        /// Deserializer um xml .page Dateien zu parsen und den Controller damit konsistent zu halten
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public T DeSerializeObject<T>(string fileName)
        {
            // Returns default(T) for an empty name and for any failure, logging the error. The
            // file is first parsed into an XmlDocument with no resolver, and its text is then read
            // back through an XmlTextReader with DTD processing prohibited, so a document
            // containing a DTD also ends in default(T).
            if (string.IsNullOrEmpty(fileName)) { return default(T); }

            T objectOut = default(T);

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(fileName);
                string xmlString = xmlDocument.OuterXml;

                using (StringReader read = new StringReader(xmlString))
                {
                    Type outType = typeof(T);

                    XmlSerializer serializer = new XmlSerializer(outType);
                    using (XmlReader reader = new XmlTextReader(read) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                    {
                        objectOut = (T)serializer.Deserialize(reader);
                        reader.Close();
                    }

                    read.Close();
                }
            }
            catch (Exception e)
            {
                LogError("Error Appeared in DeSerializeObject :\n" + e.Message);
            }

            return objectOut;
        }
        public void ShowProgressBar(bool visible)
        {
            MainWindow.ShowProgressBar(visible);
        }
        public void ProgressBarClose()
        {
            // Closes and drops the model's progress window if there is one, then pumps the
            // dispatcher so the window disappears at once.
            if (model.GlobalProgressBar != null)
            {
                model.GlobalProgressBar.Close();
                model.GlobalProgressBar = null;
            }
            AllowUIToUpdate();
        }

        public MenuItem CreateDefaultContextMenuItem(string Name)
        {
            // Creates an unstyled MenuItem with the given header; NewPageTab builds all the plot
            // menu items with it.
            MenuItem newBox = new MenuItem();
            newBox.Header = Name;
            return newBox;
        }
        public static void ShowDongleSerial()
        {
            // An empty serial from GetSerialNumber means no dongle was found. Otherwise the serial
            // is shown in a modal box and copied to the clipboard after the box is closed.
            string SerialNumber = GetSerialNumber();
            if (SerialNumber != "")
            {
                string MessageText = "Dongle SerialNumber: " + SerialNumber + "\nSerial has been copied into clipboard";
                CustomMessageBox info = new CustomMessageBox(MessageText);
                info.Owner = Application.Current.MainWindow;
                info.ShowDialog();
                Clipboard.SetText(SerialNumber);
            }
            else
            {
                string MessageText = "No Dongle found";
                CustomMessageBox info = new CustomMessageBox(MessageText);
                info.Owner = Application.Current.MainWindow;
                info.ShowDialog();
            }
        }
        public static void Check_SD_Card()
        {
            string letter = "";
            // Queries WMI for physical disks, then goes from each disk to its partitions and from
            // each partition to its logical disks. For each logical disk it collects the
            // properties by name and reads its drive letter and DriveType.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
            // The first query runs inside try only so a WMI failure is written to the console; the
            // foreach below queries again without that guard.
            try
            {
                ManagementObjectCollection collection = searcher.Get();
                int count = collection.Count;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            // Get details of each drive
            foreach (ManagementObject d in searcher.Get())
            {
                foreach (ManagementObject p in d.GetRelated("Win32_DiskPartition"))
                {
                    var DriveClassPath = d.ClassPath;
                    string properties = d.Properties.ToString();

                    foreach (ManagementObject ld in p.GetRelated("Win32_LogicalDisk"))
                    {
                        try
                        {
                            var properties2 = new Dictionary<string, object>();
                            foreach (PropertyData query_result_property in ld.Properties)
                            {
                                properties2.Add(query_result_property.Name, query_result_property.Value);
                            }
                           
                            letter = ld["Name"].ToString();
                            if (properties2.Keys.Contains("DriveType"))
                            {
                                // DriveType is the numeric code from Win32_LogicalDisk, converted
                                // to System.IO.DriveType, whose numbering matches the WMI codes.
                                DriveType driveType = (DriveType)Convert.ToInt32(properties2["DriveType"]);
                                if (driveType == DriveType.Removable)
                                {
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }


                    }
                }
            }
        }
    }
}
