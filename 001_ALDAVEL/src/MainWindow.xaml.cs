/*
 * Builds and drives the main window. The constructor creates the Model and Controller, applies the
 * stored theme and license setup, opens HDF5, creates six layers and wires list, tab and key
 * events. Most other methods are menu or button handlers that read a layer number from header text
 * and pass it to the controller, a LayerInfo or the static player in Model.Player. LoadData2 sends
 * a file dialog choice to a format loader, then attaches or creates the layer's session file.
 * Window_Loaded checks the license, creates the static progress bar and starts a 30-second license
 * timer; ClosingAldavel asks about unsaved work, then clears every layer.
 */
namespace ALDAVEL
{
    using ALDAVEL.Objects;
    using HDF.PInvoke;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through NotifyPropertyChanged; the bindings themselves use the model as
        /// DataContext, so this event serves listeners bound to the window object.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name so bound listeners re-read that property; the
        /// name is passed through as is and is not checked against a real member.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            // Without this check, raising the event with no subscribers would throw a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Holds the one open Options window. Its Closed handler resets this to null, so
        /// Options_Click either creates a new window or focuses the existing one.
        /// </summary>
        private Options options = null;
        /// <summary>
        /// While false, SpeedTestStart and SpeedTestEnd do nothing; when true, each single-file
        /// load in LoadData2 is timed and the milliseconds are shown in a message box.
        /// </summary>
        private bool SpeedTestMode = false;
        /// <summary>
        /// Restarted by SpeedTestStart and stopped by SpeedTestEnd, so it measures one load at a
        /// time.
        /// </summary>
        private Stopwatch SpeedTestWatch = new Stopwatch();
        /// <summary>
        /// Backing field of the static GlobalProgressBar. It is static so the static progress
        /// helpers can reach it without a window instance. It is null from ProgressBarClose until
        /// Window_Loaded creates a new bar.
        /// </summary>
        private static custom_Controls.MyProgressBar m_GlobalProgressbar;

        /// <summary>
        /// Re-runs CheckLicense every 30 seconds once Window_Loaded starts it. ClosingAldavel stops
        /// it when closing goes ahead and restarts it when the user cancels.
        /// </summary>
        DispatcherTimer SerialCheck = new DispatcherTimer();
        /// <summary>
        /// Starts true. CheckLicense clears it when the license check passes and sets it again when
        /// the check fails while already in demo mode, so the first unlicensed check leaves the
        /// application in demo mode without a blocking dialog.
        /// </summary>
        public static bool DemoMode { get; private set; } = true;

        private Controller controller;
        private Model model;
        public Window ShortcutWindow = null;
        /// <summary>
        /// The order of steps matters: the license and theme are set up before InitializeComponent,
        /// the model exists before the DataContext and Controller use it, and named XAML controls
        /// are touched only after InitializeComponent has created them.
        /// </summary>
        public MainWindow()
        {
            // Product name, public key and demo key are handed to the license library before
            // anything in this window asks it for the license state or the expiration date.
            GarroTix.License.SetProductName("Aldavel");
            GarroTix.License.SetPublicKey("<RSAKeyValue><Modulus>gZX122vY8Y677CLTqlLLjtT1u3fgquNRufaNJcz9FfR44E/XH+F+nOe2UAspjFRchG9SaB0PTRMX3xQPiFIJF2DmOjUOkiCC0cGK6dA4z0wlGsg4qWPU0znAs66dRvlKUab06lX67+ClNifrDrvHeTKOHDHbzkXY6CmPVLfzyK0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
            GarroTix.License.SetDemoKey("<DEMO_KEY>");
            ALDAVEL.Objects.DongleManagement.ApplyWhitelist();


            // The Theme entry must exist in the executable's appSettings, because its Value is
            // read without a null check. Default_Theme_Click and Bright_Theme_Click write the same
            // key, so the last chosen theme comes back on the next start.
            System.Configuration.Configuration MyUserConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            Themes NewTheme = Themes.DEFAULT;
            // The result in worked is not consulted. When the stored text is not a Themes name,
            // TryParse sets NewTheme to the enum's zero value, and that value is what gets
            // applied.
            bool worked = Enum.TryParse<Themes>(MyUserConfig.AppSettings.Settings["Theme"].Value.ToString(), out NewTheme);
            // Runs before InitializeComponent, so the window's controls are built after the swap.
            StyleDictionaries.StyleManager.SwapTheme(NewTheme);

            Controller.SetAlignment();
            // The model is created before LayoutManager and the event handlers below capture it,
            // and before InitializeComponent binds against it.
            model = new Model();

            LayoutManager.SetModel(model);

            // Reads controller, DemoMode and the layout flags only when the content is first
            // rendered, not now. By then controller has been assigned further down, and the Loaded
            // handler has already run CheckLicense.
            this.ContentRendered += (s, e) =>
            {
                if (model.LastLayoutName != null && model.DoLoadLastLayout && !DemoMode)
                    controller.createTabsFromLayout(model.LastLayoutName);
            };


            // With this false, the debug message boxes in the LoadData2 and CheckLicense catch
            // blocks stay hidden.
            model.isBetaVersion = false;
            // LoadData2 ends by calling NotifyEnumChanged on this workbook, so it has to exist
            // before any data is loaded.
            model.Workbook = new ALDAVEL.Objects.Workbook();
            // Show(true) lets WPF close the splash automatically once the application has loaded;
            // the explicit Close further down fades it out over one second.
            SplashScreen splash = new SplashScreen("Pictures\\Aldavel_Splash.bmp");
            splash.Show(true);
            // Creates the named controls Pages, OffsetList, LayerRow, the Layer checkboxes and the
            // player buttons, which every following line and handler relies on.
            InitializeComponent();
            this.WindowState = System.Windows.WindowState.Maximized;
            // Second ContentRendered handler. In demo mode it shows the license error window
            // modally. Otherwise it returns when the dongle license is valid, and warns when the
            // expiration date is at most 7 days after today. For example, with expiry five days
            // ahead the difference is 5, which is at most 7, so the box appears. The day count in
            // the text uses Now rather than Today, so at noon it reads 4.5, which is truncated to
            // 4.
            ContentRendered += (s, e) =>
            {
                if (DemoMode)
                {
                    Custom_Windows.LicenseErrorWindow window = new Custom_Windows.LicenseErrorWindow(this);
                    window.ShowDialog();
                }
                else
                {
                    if (GarroTix.EnkyDongleLicense.IsValid)
                        return;
                    else if ((GarroTix.License.GetExpirationDate() - DateTime.Today).TotalDays <= 7)
                    {
                        Custom_Windows.CustomMessageBox window = new Custom_Windows.CustomMessageBox("The license is about to expire in " + ((int)(GarroTix.License.GetExpirationDate() - System.DateTime.Now).TotalDays).ToString() + " Days")
                        {
                            Owner = this
                        };
                        window.ShowDialog();
                    }
                }

            };
            // Bindings in the XAML resolve against the model. The controller gets the model, and
            // the model gets the controller back, so either side can reach the other.
            this.DataContext = model;
            controller = new Controller(model);
            model.controller = controller;
            model.RefreshLayerColors();
            bool check = Environment.Is64BitProcess;


            try
            {
                // Failure here is logged and shown, but construction continues, so the window
                // still opens without a valid charting key.
                Arction.Wpf.SemibindableCharting.LightningChartUltimate.SetDeploymentKey(model.LCDeploymentKey);
            }
            catch (Exception exc)
            {
                Controller.LogError("Error appeared while setting deployment key : \n" + exc.Message);
                Custom_Windows.CustomMessageBox window = new Custom_Windows.CustomMessageBox(exc.Message, System.Windows.MessageBoxImage.Error) { Owner = this };
                window.ShowDialog();
            }

            List<string> info = new List<string>();
            string platform = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");


            /// We need to add the following native DLL file path to the PATH environment variable on Windows
            /// so that the native libhdf5 library can locate the required DLLs.
            NativeDependencies.ResolvePathToExternalDependencies();

            //INIT the Player Timer
            model.PlayTimer = new DispatcherTimer();
            // A 90 ms interval gives about 11 ticks per second. The timer is only created and
            // wired here; starting it is left to the controller's play logic.
            model.PlayTimer.Interval = TimeSpan.FromMilliseconds(90);
            model.PlayTimer.Tick += controller.PlayTimerUpdateTime_Tick;
            // Later used as the Owner of the offset input dialogs, so they open over this window.
            model.mainWindow = this;
            //CRATE EMPTY LAYOUT
            model.CurrentLayout = new Layout();

            //select a new tab
            Pages.SelectionChanged += (s, e) =>
            {
                //force Streaming method may not refresh axis ranges
                foreach (LightningChartTest plot in model.LCPlotWindows)
                {
                    // SelectionChanged is a bubbling routed event, so selection changes in lists
                    // or combo boxes inside a tab also reach this handler and re-check every plot,
                    // not only tab switches.
                    plot.CheckPlotRange();
                    plot.CheckCursorPosition();
                }
            };
            // The controller creates tabs through model.Pages, so this must be set before
            // NewPageTab adds the first page.
            model.Pages = this.Pages;
            model.PlayerVisible = false;
            controller.NewPageTab();
            // The splash fades out over one second, after the first page exists.
            splash.Close(TimeSpan.FromSeconds(1));

            try
            {
                // Initialises the native HDF5 library. It depends on the DLL search path set up by
                // ResolvePathToExternalDependencies above. A failure is logged and reported, and
                // the window keeps running.
                H5.open();
            }
            catch (Exception exc)
            {
                Controller.LogError("HDF5-Support FAILED : \n" + exc.Message);
                Custom_Windows.CustomMessageBox window = new Custom_Windows.CustomMessageBox("HDF5-Support FAILED:\nPlease be sure that Microsoft Visual C++ Redistributable 2013 is installed. \nMessage : \n" + exc.Message, System.Windows.MessageBoxImage.Error) { Owner = this };
                window.ShowDialog();
            }


            // Creates the six layers with Numbers 1 to 6. The menu handlers rely on this by
            // subtracting 1 from a header digit to index LayerInfos. Each pass adds an empty
            // time-vector list, a zero offset and a LayerInfo in the same position, so index i
            // lines up across these collections. SignalNames is assigned by index, so it must
            // already have room for six entries.
            for (int i = 0; i < 6; i++)
            {
                model.Timevectors.Add(new List<float[]>());
                model.SignalNames[i] = new List<string>();
                model.Offsets.Add(0);

                LayerInfo tempLayerInfo = new LayerInfo(model);
                tempLayerInfo.Number = i + 1;
                tempLayerInfo.sessionInfo = new SessionInfo();
                // Each layer's session info records the running entry assembly's version.
                tempLayerInfo.sessionInfo.Version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
                // Layer colours come from Controller.getLayerColor with the 1-based layer number.
                tempLayerInfo.Color = Controller.getLayerColor(i + 1);
                model.LayerInfos.Add(tempLayerInfo);
            }
            // Layer 1 starts as the only active layer, so ActiveLayerInfo and the IsActive flag
            // agree from the start.
            model.ActiveLayerInfo.Add(model.LayerInfos[0]);
            model.LayerInfos[0].IsActive = true;

            // Rebuilds SelectedLayerInfos as a new collection on every selection change, in the
            // list's selection order. Code holding the old collection instance will not see later
            // selections. open_test_Click reads this when more than one layer is active.
            OffsetList.SelectionChanged += (e, s) =>
            {
                model.SelectedLayerInfos = new System.Collections.ObjectModel.ObservableCollection<LayerInfo>();
                for (int i = 0; i < OffsetList.SelectedItems.Count; i++)
                {
                    model.SelectedLayerInfos.Add(OffsetList.SelectedItems[i] as LayerInfo);
                }
            };


            // Runs after every layout pass. It grows the layer row by the list's extent height
            // while a horizontal scrollbar is shown and shrinks it by the same amount otherwise.
            // For example, with ActualHeight 100 and ExtentHeight 40, a visible scrollbar gives
            // 140 and a hidden one gives 60.
            OffsetList.LayoutUpdated += (s, e) =>
            {
                var scrollviewer = Controller.FindVisualChild<ScrollViewer>(OffsetList);
                if (scrollviewer != null)
                {
                    var scrollbarView = scrollviewer.ComputedHorizontalScrollBarVisibility;
                    switch (scrollbarView)
                    {
                        case System.Windows.Visibility.Visible:
                            var v = scrollviewer.ExtentHeight;
                            LayerRow.Height = new GridLength(LayerRow.ActualHeight + scrollviewer.ExtentHeight);
                            break;
                        default:
                            LayerRow.Height = new GridLength(LayerRow.ActualHeight - scrollviewer.ExtentHeight);
                            break;
                    }
                }
            };
            // Double clicks on the background, a Border bound to the Model, or on a Rectangle are
            // marked handled and ignored. A left double click with exactly one layer row selected
            // loads data into it: Number 3 becomes targetLayer 2, and LoadData2 looks up Number 3
            // again.
            OffsetList.MouseDoubleClick += (s, e) =>
            {
                if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.Border))
                {
                    if ((e.OriginalSource as System.Windows.Controls.Border).DataContext.GetType() == typeof(Model))
                        e.Handled = true;
                }
                if (e.OriginalSource.GetType() == typeof(System.Windows.Shapes.Rectangle))
                    e.Handled = true;
                if (e.Handled)
                    return;
                if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    var item = s as ListView;
                    if (item.SelectedItems.Count == 1)
                    {
                        int targetLayer = (item.SelectedItems[0] as LayerInfo).Number - 1;
                        LoadData2(targetLayer);
                    }
                }
            };
            //Player stuff
            this.Closing += ClosingAldavel;

            // Both player signal lists start with the single entry "off". LoadData2 resets them to
            // that same state when new data is loaded into layer 1 or 2.
            model.Player1Signals.Add("off");
            model.Player2Signals.Add("off");

            // F1 is compared by the key's name. Ctrl+S needs Control to be the only modifier,
            // because the Modifiers value is compared for equality, so Ctrl+Shift+S does not save.
            this.KeyDown += (s, e) =>
            {
                if (e.Key.ToString() == "F1")
                {
                    model.controller.OpenShortcutFile();
                }
                if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
                {
                    if (e.Key == System.Windows.Input.Key.S)
                    {
                        model.controller.SaveLayoutShortcutTest();
                    }
                }

            };
        }
        /// <summary>
        /// Opens the layout-saved popup; public so code outside this class can show it.
        /// </summary>
        public void ShowSavePopup()
        {
            Layout_saved_Popup.IsOpen = true;
        }

        /// <summary>
        /// The layer index comes from the last character of the menu header: "Layer 3" gives 3,
        /// minus 1 gives index 2. Only single digits work, and a header ending in a non-digit makes
        /// int.Parse throw. Resetting also clears the changed flag, so ClosingAldavel will not ask
        /// to save this layer's offset.
        /// </summary>
        private void ResetVideoDataOffset(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            int targetLayer = int.Parse(item.Header.ToString().Substring(item.Header.ToString().Length - 1, 1)) - 1;
            if (targetLayer < model.LayerInfos.Count && targetLayer >= 0)
                if (model.LayerInfos[targetLayer] != null)
                {
                    model.LayerInfos[targetLayer].SetVideoDataOffset(0);
                    model.isV2DOffsetChanged[targetLayer] = false;
                }
        }
        /// <summary>
        /// Same header parsing as ResetVideoDataOffset. After the time offset is zeroed, every plot
        /// re-memorizes its clusters before CheckPlot redraws, so the plots pick up the shifted
        /// time base.
        /// </summary>
        private void ResetOffset(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            int targetLayer = int.Parse(item.Header.ToString().Substring(item.Header.ToString().Length - 1, 1)) - 1;
            // The conditional expression is equivalent to targetLayer >= 0 && targetLayer <
            // model.LayerInfos.Count.
            if (targetLayer >= 0? targetLayer < model.LayerInfos.Count: false)
                if (model.LayerInfos[targetLayer] != null)
                {
                    model.LayerInfos[targetLayer].SetTimeVectorOffset(0);
                    foreach (LightningChartTest p in model.LCPlotWindows)
                    {
                        p.setMemorizedClusters();
                        p.CheckPlot();
                    }
                }
        }
        /// <summary>
        /// Opens an input dialog prefilled with the layer's current video-to-data offset and
        /// converts the entered text with controller.ToSingle before storing it on the layer.
        /// </summary>
        private void SetVideoDataOffset_Click(object sender, RoutedEventArgs e)
        {
            InputDialog window = new InputDialog() { Owner = model.mainWindow };
            var item = sender as MenuItem;
            int targetLayer = int.Parse(item.Header.ToString().Substring(item.Header.ToString().Length - 1, 1)) - 1;
           
            var result = window.ShowDialog("Video-Data-Offset", "Set the offset between the video time \nand data time.", model.LayerInfos[targetLayer].VideoDataOffset.ToString());

            if (targetLayer >=0? model.LayerInfos.Count > targetLayer : false)
            { 
                model.LayerInfos[targetLayer].SetVideoDataOffset(controller.ToSingle(result));
            }
        }
        /// <summary>
        /// Like SetVideoDataOffset_Click but for the time-vector offset. Afterwards every plot
        /// re-memorizes its clusters and redraws, as in ResetOffset.
        /// </summary>
        private void SetOffset(object sender, RoutedEventArgs e)
        {
            InputDialog window = new InputDialog() { Owner = model.mainWindow };
            var item = sender as MenuItem;
            int targetLayer = int.Parse(item.Header.ToString().Substring(item.Header.ToString().Length - 1, 1)) - 1;
            var result = window.ShowDialog("Offset", "Set the new Offset.", model.LayerInfos[targetLayer].TimeVectorOffset.ToString());
            if (model.LayerInfos.Count > targetLayer && targetLayer >= 0)
            {
                model.LayerInfos[targetLayer].SetTimeVectorOffset(controller.ToSingle(result));
                foreach (LightningChartTest p in model.LCPlotWindows)
                {
                    p.setMemorizedClusters();
                    p.CheckPlot();
                }
            }
        }
        /// <summary>
        /// Unlike the other header handlers, the digit is not decremented, because it is matched
        /// against the 1-based Number. For example, "... 2" selects the layer with Number 2. If no
        /// layer matches, the export window receives null.
        /// </summary>
        private void ExportData_Click(object sender, RoutedEventArgs e)
        {
            string lastfolder = model.lastDataFolder;
            var item = sender as MenuItem;
            int targetLayer = int.Parse(item.Header.ToString().Substring(item.Header.ToString().Length - 1, 1));


            Custom_Windows.NewExportDataWindow WINDOW = new Custom_Windows.NewExportDataWindow() { Owner = this };
            WINDOW.ShowDialog(model, model.LayerInfos.Where(x => x.Number == targetLayer).FirstOrDefault());
        }
        /// <summary>
        /// Characters from index 6 onward follow the six-character "Layer " prefix, so "Layer 4"
        /// yields "4". LoadData2 passes true to DeActivate for an inactive layer to activate it, so
        /// passing the negated IsActive toggles the layer.
        /// </summary>
        private void Layers_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = e.Source as MenuItem;

            string number = item.Header.ToString().Substring(6, 1);

            LayerInfo LAYER = model.LayerInfos.Where(x => x.Number.ToString() == number).FirstOrDefault();
            if (LAYER != null)
            {
                LAYER.DeActivate(!LAYER.IsActive);
            }
        }
        /// <summary>
        /// Before the load-layout window opens, the user is offered to save unsaved changes. Cancel
        /// aborts; Yes and No both go on to the window. Any exception, including a title without
        /// the three-space separator, ends the method silently in the empty catch.
        /// </summary>
        private void LoadLayout(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window title holds the layout name after a three-space separator, with an
                // optional beta suffix. For example, "X   Track1" plus the beta text becomes
                // "Track1" after both splits.
                string layoutTitle = model.LayoutTitleName.Split(new string[] { "   " }, StringSplitOptions.None)[1];
                if (layoutTitle.Contains(model.BetaString))
                    layoutTitle = layoutTitle.Split(new string[] { model.BetaString }, StringSplitOptions.None)[0];
                // No prompt is shown when the placeholder "No Layout" is active, because there is
                // nothing named to save to.
                if (model.hasLayoutChanged && !layoutTitle.Contains("No Layout"))
                {
                    string msg = "Warning!\nYour Layout contains unsaved changes.\nDo you want to save the changes?";
                    Custom_Windows.WarningPopup window = new Custom_Windows.WarningPopup(msg) { Owner = this };
                    window.ShowDialog();
                    switch (window.DialogResult)
                    {
                        case ALDAVEL.Custom_Windows.WarningPopup.DialogResults.YES:
                            {
                                if (model.LayoutTitleName != "")
                                {
                                    // Saves into a Layouts folder under the current working
                                    // directory, not the executable folder, and only when that
                                    // folder already exists.
                                    var path = Directory.GetCurrentDirectory();
                                    path = path + "\\Layouts";
                                    if (Directory.Exists(path))
                                    {
                                        // Requires text past the first 13 characters of the title,
                                        // so a title holding only its fixed prefix is not saved.
                                        if (model.LayoutTitleName.Substring(13) != "")
                                        {
                                            controller.saveLayout(path + "\\" + layoutTitle);
                                        }
                                    }

                                }
                            }
                            break;
                        case ALDAVEL.Custom_Windows.WarningPopup.DialogResults.NO:
                            break;
                        case ALDAVEL.Custom_Windows.WarningPopup.DialogResults.CANCEL:
                            return;
                    }

                }
                custom_Controls.LoadLayout_Window LL_WINDOW = new custom_Controls.LoadLayout_Window(controller) { Owner = this };
                LL_WINDOW.ShowDialog();
            }

            catch (Exception)
            {
            }


        }
        /// <summary>
        /// Opens the modal save-layout window. Exceptions are logged and otherwise swallowed.
        /// </summary>
        private void SaveLayout(object sender, RoutedEventArgs e)
        {
            try
            {
                custom_Controls.SaveLayout_Window window = new custom_Controls.SaveLayout_Window(controller) { Owner = MainWindow.GetWindow(this) as MainWindow };
                window.ShowDialog();

            }
            catch (Exception exc)
            {
                Controller.LogError("Error saving Layout in main window: \n" + exc.Message);
                string msg = exc.Message;
            }
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }
        private void MenuItem_Click2(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// These one-line handlers pass menu clicks to the controller's matching add method for
        /// each window type.
        /// </summary>
        private void addLCPlot(object sender, RoutedEventArgs e)
        {
            controller.addLightningPlot();
        }
        private void addPlotTest(object sender, RoutedEventArgs e)
        {
        }
        private void addScatterPlot(object sender, RoutedEventArgs e)
        {
            controller.addScatterPlot();
        }
        private void addSignalExplorer(object sender, RoutedEventArgs e)
        {
            controller.addSignalExplorer();
        }
        private void addNewSignalExplorer(object sender, RoutedEventArgs e)
        {
            controller.addNewSignalExplorer();
        }
        private void addCAN_ReceptionWindow(object sender, RoutedEventArgs e)
        {
            controller.addCANReceptionWindow();
        }
        private void AddPlayer_Click(object sender, RoutedEventArgs e)
        {
            controller.addPlayerWindow();
        }
        private void addValueDisplay(object sender, RoutedEventArgs e)
        {
            controller.addLegendWindow();
        }
        private void DeletePages_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Header "… 4" gives index 3; LoadData2 then looks up the layer with Number 4.
        /// </summary>
        private void LoadData_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            int targetLayer = int.Parse(item.Header.ToString().Substring(item.Header.ToString().Length - 1, 1))-1;
            LoadData2(targetLayer);
        }
        private void LoadLiveData_Click(object sender, RoutedEventArgs e)
        {

            // The live-data window is modal and works directly on the shared model.
            Custom_Windows.LoadLiveDataWindow WINDOW = new Custom_Windows.LoadLiveDataWindow(model) { Owner = this };
            WINDOW.ShowDialog();
        }
        /// <summary>
        /// Keeps a single Options window. The Closed handler clears the field, so the next click
        /// creates a fresh window instead of focusing a closed one.
        /// </summary>
        private void Options_Click(object sender, RoutedEventArgs e)
        {
            if (options == null)
            {
                options = new Options(model);
                options.Closed += (s, ev) =>
                {
                    options = null;
                };
                options.ShowDialog();
            }
            else options.Focus();
        }
        /// <summary>
        /// Opens the same shortcut file as the F1 key.
        /// </summary>
        private void About_Click(object sender, RoutedEventArgs e)
        {
            controller.OpenShortcutFile();
        }

        /// <summary>
        /// Creates the player on the UI thread and stores it in the static Model.Player, which the
        /// other player handlers check for null. The Closing handler undoes everything set up here:
        /// it clears the model's player flags, stops video 1, clears Model.Player so a later click
        /// builds a new player, maximizes again on a single screen and hides the player controls.
        /// </summary>
        private void PlayerStartTest_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Player == null)
            {
                Model.Player = new QuadaDor.MainWindow();
                Model.Player.setBackground(1);
                Model.Player.setBackground(1);




                Model.Player.Closing += (s, ev) =>
                {
                    model.PlayerMuted = false;
                    model.PlayerRuns = false;
                    model.PlayerVisible = false;

                    Model.Player.stop(1);


                    Model.Player = null;
                    if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                    {
                        this.WindowState = System.Windows.WindowState.Maximized;
                    }
                    Prev_Frame_Button.Visibility = System.Windows.Visibility.Hidden;
                    Stop_Button.Visibility = System.Windows.Visibility.Hidden;
                    Play_Button.Visibility = System.Windows.Visibility.Hidden;
                    Next_Frame_Button.Visibility = System.Windows.Visibility.Hidden;
                    Mute_Button.Visibility = System.Windows.Visibility.Hidden;
                    Open_Video_File_Button.Visibility = System.Windows.Visibility.Hidden;
                    V2DOffset_Button.Visibility = System.Windows.Visibility.Hidden;
                    PlayerSpeed_Box.Visibility = System.Windows.Visibility.Hidden;

                };
                model.PlayerVisible = true;

                // Font colour and gauge and lap positions are passed with index 0, while
                // engine-speed limits and redlines are set separately for players 1 and 2 from the
                // model's V1 and V2 values.
                Model.Player.setFontcolor(model.PlayerFontColor, 0);

                Model.Player.setSpeedgaugeposition(model.GaugePosition, 0);
                Model.Player.setLapPosition(model.LapPosition, 0);

                Model.Player.setSpeedUnit(model.PlayerSpeedUnit);

                Model.Player.setEnginespeedMax(model.PlayerMaxEngineSpeedV1, 1);
                Model.Player.setEnginespeedMax(model.PlayerMaxEngineSpeedV2, 2);

                Model.Player.setRedline(model.LimiterSpeedV1, 1);
                Model.Player.setRedline(model.LimiterSpeedV2, 2);

                // On a single monitor the main window is docked to the top left and narrowed so
                // the player fits beside it. For example, a 1920-wide work area and a 640-wide
                // player give a 1280-wide main window.
                if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                    this.Left = 0;
                    this.Top = 0;
                    this.Height = System.Windows.SystemParameters.WorkArea.Height;
                    this.Width = System.Windows.SystemParameters.WorkArea.Width - Model.Player.Width;
                }

                Prev_Frame_Button.Visibility = System.Windows.Visibility.Visible;
                Stop_Button.Visibility = System.Windows.Visibility.Visible;
                Play_Button.Visibility = System.Windows.Visibility.Visible;
                Next_Frame_Button.Visibility = System.Windows.Visibility.Visible;
                Mute_Button.Visibility = System.Windows.Visibility.Visible;
                Open_Video_File_Button.Visibility = System.Windows.Visibility.Visible;
                V2DOffset_Button.Visibility = System.Windows.Visibility.Visible;
                PlayerSpeed_Box.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Model.Player.Focus();
            }
        }

        /// <summary>
        /// Runs the player window on its own STA thread with its own dispatcher. Code on that
        /// thread may only touch main-window controls through this.Dispatcher.BeginInvoke, and
        /// main-thread code may not touch the player directly. Closing the player shuts down that
        /// dispatcher, which ends Dispatcher.Run and lets the thread finish.
        /// </summary>
        private void PlayerStartTest_Click2(object sender, RoutedEventArgs e)
        {
            if (Model.Player == null)
            {
                System.Threading.Thread newWindowThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    // Installs a dispatcher-based SynchronizationContext so that awaits in code
                    // running on this thread resume on the same thread.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Threading.Dispatcher.CurrentDispatcher));
                    Model.Player = new QuadaDor.MainWindow();
                    // Inside Closed, CurrentDispatcher is the player thread's dispatcher. Shutting
                    // it down at Background priority lets already-queued work finish first.
                    Model.Player.Closed += new EventHandler((s, ev) => System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background));
                    Model.Player.Closing += (s, ev) =>
                    {
                        model.PlayerMuted = false;
                        model.PlayerRuns = false;
                        model.PlayerVisible = false;

                        Model.Player.stop(1);


                        // Runs on the player thread; clearing the static reference lets the next
                        // click create a new player.
                        Model.Player = null;
                        // Window size and button visibility belong to the main thread, so they are
                        // queued to its dispatcher instead of being set from the player thread.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                            {
                                this.WindowState = System.Windows.WindowState.Maximized;
                            }
                            Prev_Frame_Button.Visibility = System.Windows.Visibility.Hidden;
                            Stop_Button.Visibility = System.Windows.Visibility.Hidden;
                            Play_Button.Visibility = System.Windows.Visibility.Hidden;
                            Next_Frame_Button.Visibility = System.Windows.Visibility.Hidden;
                            Mute_Button.Visibility = System.Windows.Visibility.Hidden;
                            Open_Video_File_Button.Visibility = System.Windows.Visibility.Hidden;
                            V2DOffset_Button.Visibility = System.Windows.Visibility.Hidden;
                            PlayerSpeed_Box.Visibility = System.Windows.Visibility.Hidden;
                        }));

                    };
                    Model.Player.setBackground(1);
                    Model.Player.Show();
                    model.PlayerVisible = true;

                    Model.Player.setFontcolor(model.PlayerFontColor, 0);

                    Model.Player.setSpeedgaugeposition(model.GaugePosition, 0);
                    Model.Player.setLapPosition(model.LapPosition, 0);

                    Model.Player.setSpeedUnit(model.PlayerSpeedUnit);

                    Model.Player.setEnginespeedMax(model.PlayerMaxEngineSpeedV1, 1);
                    Model.Player.setEnginespeedMax(model.PlayerMaxEngineSpeedV2, 2);

                    Model.Player.setRedline(model.LimiterSpeedV1, 1);
                    Model.Player.setRedline(model.LimiterSpeedV2, 2);

                    // The width is read here on the player thread, because reading
                    // Model.Player.Width inside the main-thread callback would access the player
                    // window from the wrong thread.
                    double playerWidth = Model.Player.Width;

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                        {
                            this.WindowState = System.Windows.WindowState.Normal;
                            this.Left = 0;
                            this.Top = 0;
                            this.Height = System.Windows.SystemParameters.WorkArea.Height;
                            this.Width = System.Windows.SystemParameters.WorkArea.Width - playerWidth;
                        }
                        Prev_Frame_Button.Visibility = System.Windows.Visibility.Visible;
                        Stop_Button.Visibility = System.Windows.Visibility.Visible;
                        Play_Button.Visibility = System.Windows.Visibility.Visible;
                        Next_Frame_Button.Visibility = System.Windows.Visibility.Visible;
                        Mute_Button.Visibility = System.Windows.Visibility.Visible;
                        Open_Video_File_Button.Visibility = System.Windows.Visibility.Visible;
                        V2DOffset_Button.Visibility = System.Windows.Visibility.Visible;
                        PlayerSpeed_Box.Visibility = System.Windows.Visibility.Visible;

                    }));

                    // Blocks this thread, processing the player's messages, until
                    // BeginInvokeShutdown from the Closed handler stops it.
                    System.Windows.Threading.Dispatcher.Run();
                }));
                // WPF windows need an STA thread, and the apartment state can only be set before
                // Start.
                newWindowThread.TrySetApartmentState(System.Threading.ApartmentState.STA);
                newWindowThread.Start();
            }
            else
            {
                Model.Player.Focus();
            }
        }
       
        /// <summary>
        /// Opens a video in the player depending on the layers. With one active layer, video 1 is
        /// opened with all displays on for index 1, and this part is queued to the dispatcher.
        /// Otherwise exactly one selected layer is needed: layer 1 opens video 1, and layer 2 opens
        /// video 2 with displays on for index 0, but only after video 1 has a total time above
        /// zero. Selections of other layers, or zero or several selected, do nothing.
        /// </summary>
        private void open_test_Click2(object sender, RoutedEventArgs e)
        {
            if (Model.Player != null)
            {
                if (model.ActiveLayerInfo.Count == 1)
                {
                    // This branch is queued to the window's dispatcher and runs later. The two
                    // selected-layer branches below run immediately on the calling thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Model.Player.open(1);
                        Model.Player.displayAccelValue(true, 1);
                        Model.Player.displayAx(true, 1);
                        Model.Player.displayAy(true, 1);
                        Model.Player.displayBrakePressure(true, 1);
                        Model.Player.displayEnginespeed(true, 1);
                        Model.Player.displayGearnum(true, 1);
                        Model.Player.displayLapinfo(true, 1);
                        Model.Player.displayLight(true, 1);
                        Model.Player.displaySpeed(true, 1);
                    }));
                }
                else
                {
                    if (model.SelectedLayerInfos.Count == 1)
                    {
                        if (model.SelectedLayerInfos[0].Number == 1)
                        {
                            Model.Player.open(1);
                            Model.Player.displayAccelValue(true, 1);
                            Model.Player.displayAx(true, 1);
                            Model.Player.displayAy(true, 1);
                            Model.Player.displayBrakePressure(true, 1);
                            Model.Player.displayEnginespeed(true, 1);
                            Model.Player.displayGearnum(true, 1);
                            Model.Player.displayLapinfo(true, 1);
                            Model.Player.displayLight(true, 1);
                            Model.Player.displaySpeed(true, 1);
                        }
                        else if (model.SelectedLayerInfos[0].Number == 2)
                        {
                            // A total time of zero for player 1 is taken to mean no video is
                            // loaded there, so a second video is refused with an error box.
                            if (Model.Player.getTotalTime(1).TotalMilliseconds > 0)
                            {
                                Model.Player.open(2);
                                Model.Player.displayAccelValue(true, 0);
                                Model.Player.displayAx(true, 0);
                                Model.Player.displayAy(true, 0);
                                Model.Player.displayBrakePressure(true, 0);
                                Model.Player.displayEnginespeed(true, 0);
                                Model.Player.displayGearnum(true, 0);
                                Model.Player.displayLapinfo(true, 0);
                                Model.Player.displayLight(true, 0);
                                Model.Player.displaySpeed(true, 0);
                            }
                            else
                            {
                                Custom_Windows.CustomMessageBox Popup = new Custom_Windows.CustomMessageBox("Select a video for Player 1 first!", System.Windows.MessageBoxImage.Error) { Owner = this };
                                Popup.ShowDialog();
                            }
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Same decision logic as open_test_Click2, but every player call runs immediately on the
        /// calling thread. That suits the player created on the UI thread by PlayerStartTest_Click.
        /// </summary>
        private void open_test_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Player != null)
            {
                if (model.ActiveLayerInfo.Count == 1)
                {
                    Model.Player.open(1);
                    Model.Player.displayAccelValue(true, 1);
                    Model.Player.displayAx(true, 1);
                    Model.Player.displayAy(true, 1);
                    Model.Player.displayBrakePressure(true, 1);
                    Model.Player.displayEnginespeed(true, 1);
                    Model.Player.displayGearnum(true, 1);
                    Model.Player.displayLapinfo(true, 1);
                    Model.Player.displayLight(true, 1);
                    Model.Player.displaySpeed(true, 1);
                }
                else
                {
                    if (model.SelectedLayerInfos.Count == 1)
                    {
                        if (model.SelectedLayerInfos[0].Number == 1)
                        {
                            Model.Player.open(1);
                            Model.Player.displayAccelValue(true, 1);
                            Model.Player.displayAx(true, 1);
                            Model.Player.displayAy(true, 1);
                            Model.Player.displayBrakePressure(true, 1);
                            Model.Player.displayEnginespeed(true, 1);
                            Model.Player.displayGearnum(true, 1);
                            Model.Player.displayLapinfo(true, 1);
                            Model.Player.displayLight(true, 1);
                            Model.Player.displaySpeed(true, 1);
                        }
                        else if (model.SelectedLayerInfos[0].Number == 2)
                        {
                            if (Model.Player.getTotalTime(1).TotalMilliseconds > 0)
                            {
                                Model.Player.open(2);
                                Model.Player.displayAccelValue(true, 0);
                                Model.Player.displayAx(true, 0);
                                Model.Player.displayAy(true, 0);
                                Model.Player.displayBrakePressure(true, 0);
                                Model.Player.displayEnginespeed(true, 0);
                                Model.Player.displayGearnum(true, 0);
                                Model.Player.displayLapinfo(true, 0);
                                Model.Player.displayLight(true, 0);
                                Model.Player.displaySpeed(true, 0);
                            }
                            else
                            {
                                Custom_Windows.CustomMessageBox Popup = new Custom_Windows.CustomMessageBox("Select a video for Player 1 first!", System.Windows.MessageBoxImage.Error) { Owner = this };
                                Popup.ShowDialog();
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// These four handlers pass the player transport buttons straight to the controller.
        /// </summary>
        private void Play_Test_Click(object sender, RoutedEventArgs e)
        {
            controller.Play();
        }

        private void FrameForward_Test_Click(object sender, RoutedEventArgs e)
        {
            controller.NextFrame();
        }

        private void FrameBackward_Test_Click(object sender, RoutedEventArgs e)
        {
            controller.PrevFrame();
        }

        private void Stop_Test_Click(object sender, RoutedEventArgs e)
        {
            controller.Stop();
        }

        /// <summary>
        /// Toggles the mute flag on the model.
        /// </summary>
        private void Mute_Button_Click(object sender, RoutedEventArgs e)
        {
            if (model.PlayerMuted)
            {
                model.PlayerMuted = false;
            }
            else
            {
                model.PlayerMuted = true;
            }
        }
        /// <summary>
        /// Right click on a layer label toggles that layer's active state. The layer comes from the
        /// second space-separated word: "Layer 3 run.mat" gives "3". Only its first character is
        /// used, so single-digit layers only. A label without a space makes the Split index throw.
        /// ActiveLayerChangeDone is set for every mouse button.
        /// </summary>
        private void LayerInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
            {
                if ((sender as TextBlock).Text.Length > 0)
                {
                    string number = (sender as TextBlock).Text.Split(' ')[1].Substring(0, 1);
                    LayerInfo LAYER = model.LayerInfos.Where(x => x.Number.ToString() == number).FirstOrDefault();
                    if (LAYER != null)
                    {
                        LAYER.DeActivate(!LAYER.IsActive);
                    }
                }
            }
            model.ActiveLayerChangeDone = true;
        }
        /// <summary>
        /// Right click adds or removes a layer from a copy of ActiveLayerInfo and keeps the copy
        /// sorted by layer number. The copy then replaces the model's collection, the matching
        /// Layer1–Layer6 checkbox is synchronised, and the bindings and the offset list are
        /// refreshed.
        /// </summary>
        private void LayerInfo_MouseDown2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
            {
                // A copy is edited so the model's collection is replaced in one step rather than
                // being changed item by item while bound.
                var activeLies = new ObservableCollection<LayerInfo>(model.ActiveLayerInfo);

                if ((sender as TextBlock).Text.Length > 0)
                {
                    string number = (sender as TextBlock).Text.Split(' ')[1].Substring(0, 1);


                    if (activeLies.Where(x => x.Number == int.Parse(number)).Count() > 0)
                    {
                        for (int i = 0; i < activeLies.Count; i++)
                        {
                            if (activeLies[i].Number.Equals(int.Parse(number)))
                            {
                                activeLies[i].IsActive = false;
                                activeLies.RemoveAt(i);
                                switch (number)
                                {
                                    case "1":
                                        Layer1.IsChecked = false;
                                        break;
                                    case "2":
                                        Layer2.IsChecked = false;
                                        break;
                                    case "3":
                                        Layer3.IsChecked = false;
                                        break;
                                    case "4":
                                        Layer4.IsChecked = false;
                                        break;
                                    case "5":
                                        Layer5.IsChecked = false;
                                        break;
                                    case "6":
                                        Layer6.IsChecked = false;
                                        break;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Inserts before the first active layer with a higher number, or after the
                        // last one. For example, with [1,4] and a click on 3: i=0 has 1, not above
                        // 3, and i is not the last index; i=1 has 4, above 3, giving [1,3,4]. With
                        // [1,4] and a click on 6, nothing is higher, and at the last index i=1 it
                        // is appended, giving [1,4,6].
                        for (int i = 0; i < activeLies.Count; i++)
                        {
                            if (activeLies[i].Number > int.Parse(number))
                            {
                                model.LayerInfos[int.Parse(number) - 1].IsActive = true;
                                activeLies.Insert(i, model.LayerInfos[int.Parse(number) - 1]);
                                break;
                            }
                            // Compares against the model's original count, which equals the copy's
                            // count here because nothing was inserted yet; each insert is followed
                            // by break.
                            if (i == (model.ActiveLayerInfo.Count - 1))
                            {
                                model.LayerInfos[int.Parse(number) - 1].IsActive = true;
                                activeLies.Insert(i + 1, model.LayerInfos[int.Parse(number) - 1]);
                                break;
                            }
                        }
                        // With no active layers the loop body never runs, so the layer is inserted
                        // as the first entry here.
                        if (model.ActiveLayerInfo.Count == 0)
                        {
                            model.LayerInfos[int.Parse(number) - 1].IsActive = true;
                            activeLies.Insert(0, model.LayerInfos[int.Parse(number) - 1]);
                        }
                        switch (number)
                        {
                            case "1":
                                Layer1.IsChecked = true;
                                break;
                            case "2":
                                Layer2.IsChecked = true;
                                break;
                            case "3":
                                Layer3.IsChecked = true;
                                break;
                            case "4":
                                Layer4.IsChecked = true;
                                break;
                            case "5":
                                Layer5.IsChecked = true;
                                break;
                            case "6":
                                Layer6.IsChecked = true;
                                break;
                        }
                    }
                    // A new collection instance replaces the old one, and the notification plus
                    // Items.Refresh make the offset list re-read its items.
                    model.ActiveLayerInfo = new ObservableCollection<LayerInfo>(activeLies);
                    model.ActiveLayerChangeDone = true;
                    model.NotifyPropertyChanged("Activelayers");
                    OffsetList.Items.Refresh();
                }
            }
            model.ActiveLayerChangeDone = true;
        }

        /// <summary>
        /// Copies the layer's current video-to-data offset into its session info and writes the
        /// session file. The layer index comes from the header's last digit minus 1, as in the
        /// other offset handlers.
        /// </summary>
        private void SaveV2DOffset_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            int targetLayer = int.Parse(item.Header.ToString().Substring(item.Header.ToString().Length - 1, 1)) - 1;
            if (targetLayer >= 0? targetLayer < model.LayerInfos.Count : false)
                if (model.LayerInfos[targetLayer] != null)
                {
                    LayerInfo laInfo = model.LayerInfos[targetLayer];
                    laInfo.sessionInfo.V2D_Offset = laInfo.VideoDataOffset;
                    ALDAVEL.Objects.IO_Manager.SaveSessionFile(laInfo);

                }
        }

        /// <summary>
        /// Finds the TabItem behind the clicked header element, which is either a Grid whose
        /// templated parent is the TabItem or a ContentPresenter inside a Border inside that Grid.
        /// The handler then selects the tab. A right click opens the header's context menu; a left
        /// click is marked handled so no other handler processes the press.
        /// </summary>
        private void Page_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TabItem tabItem = null;
            if (sender is Grid)
                tabItem = (sender as Grid).TemplatedParent as TabItem;
            else
                tabItem = (((sender as ContentPresenter).Parent as Border).Parent as Grid).TemplatedParent as TabItem;
            (tabItem.Parent as TabControl).SelectedItem = tabItem;
            if (System.Windows.Input.MouseButtonState.Pressed == e.RightButton)
            {
                (tabItem.Header as System.Windows.Controls.ContentControl).ContextMenu.IsOpen = true;
            }
            if (System.Windows.Input.MouseButtonState.Pressed == e.LeftButton)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// While the left button is held over a tab header, starts a move drag with the TabItem
        /// itself as the payload. DoDragDrop blocks until the drop finishes.
        /// </summary>
        private void Page_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TabItem tabItem = null;
            if (sender is Grid)
                tabItem = (sender as Grid).TemplatedParent as TabItem;
            else
                tabItem = (((sender as ContentPresenter).Parent as Border).Parent as Grid).TemplatedParent as TabItem;
            TabItem tabItemx = tabItem;
            if (tabItemx == null)
                return;
            if (System.Windows.Input.Mouse.PrimaryDevice.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                try
                {
                    DragDrop.DoDragDrop(tabItemx, tabItemx, DragDropEffects.Move);
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Error in Controller.Page_MouseMove:\n" + exc.Message);
                }
            }
        }
        /// <summary>
        /// Swaps the dragged tab and the tab it was dropped on. With [A,B,C,D] and D dropped on B:
        /// newIndex 3, oldIndex 1; removing D and inserting it at 1 gives [A,D,B,C]; removing B and
        /// inserting it at 3 gives [A,D,C,B]. Direct Items edits require Pages to be filled through
        /// Items, not ItemsSource.
        /// </summary>
        private void Page_Drop(object sender, DragEventArgs e)
        {
            TabItem tabItem = null;
            if (sender is Grid)
                tabItem = (sender as Grid).TemplatedParent as TabItem;
            else
                tabItem = (((sender as ContentPresenter).Parent as Border).Parent as Grid).TemplatedParent as TabItem;
            TabItem tabItemx = tabItem;
            object data = e.Data.GetData(typeof(TabItem));
            TabItem y = e.Data.GetData(typeof(TabItem)) as TabItem;
            // Skips drops onto the same tab and drags of tabs that are not in Pages, such as a tab
            // from another TabControl.
            if (!tabItemx.Equals(y) && Pages.Items.Contains(y) && Pages.Items.Contains(tabItemx))
            {
                TabControl parent = tabItemx.Parent as TabControl;
                int newIndex = parent.Items.IndexOf(y);
                int oldIndex = parent.Items.IndexOf(tabItemx);
                parent.Items.Remove(y);
                parent.Items.Insert(oldIndex, y);
                parent.Items.Remove(tabItemx);
                parent.Items.Insert(newIndex, tabItemx);
                // The moved tab is selected, so the view follows the dragged page.
                y.IsSelected = true;
            }
        }

        /// <summary>
        /// Clears layer index 0, which is the layer with Number 1.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            controller.ClearLayer(0);
        }
        /// <summary>
        /// The header "All" clears every layer by Number minus 1. Otherwise the digit after the
        /// first space is used: "Layer 5" clears index 4. A non-digit makes TryParse give 0, which
        /// fails the 1 to 6 range check, so nothing is cleared.
        /// </summary>
        private void ClearLayer_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            string targetLayer = item.Header.ToString();

            if (targetLayer == "All")
            {
                foreach (LayerInfo LI in model.LayerInfos)
                    controller.ClearLayer(LI.Number - 1);
                return;
            }

            string number = item.Header.ToString().Split(' ')[1].Substring(0, 1);

            int layer = 0;
            int.TryParse(number, out layer);
            if (layer > 0 && layer <= 6)
            {
                controller.ClearLayer(layer - 1);
            }
        }
        /// <summary>
        /// Same save prompt as LoadLayout, but without a try/catch. Cancel keeps the current
        /// layout, and Yes or No both go on to CreateNewLayout.
        /// </summary>
        private void NewLayout_Click(object sender, RoutedEventArgs e)
        {
            string layoutTitle = model.LayoutTitleName.Split(new string[] { "   " }, StringSplitOptions.None)[1];
            if (layoutTitle.Contains(model.BetaString))
                layoutTitle = layoutTitle.Split(new string[] { model.BetaString }, StringSplitOptions.None)[0];

            if (model.hasLayoutChanged && !layoutTitle.Contains("No Layout"))
            {
                string msg = "Warning!\nYour Layout contains unsaved changes.\nDo you want to save the changes?";
                Custom_Windows.WarningPopup window = new Custom_Windows.WarningPopup(msg) { Owner = this };
                window.ShowDialog();
                switch (window.DialogResult)
                {
                    case ALDAVEL.Custom_Windows.WarningPopup.DialogResults.YES:
                        {
                            if (model.LayoutTitleName != "")
                            {
                                var path = Directory.GetCurrentDirectory();
                                path = path + "\\Layouts";
                                if (Directory.Exists(path))
                                {
                                    if (model.LayoutTitleName.Substring(13) != "")
                                    {
                                        controller.saveLayout(path + "\\" + layoutTitle);
                                    }
                                }
                            }
                        }
                        break;
                    case ALDAVEL.Custom_Windows.WarningPopup.DialogResults.NO:
                        break;
                    case ALDAVEL.Custom_Windows.WarningPopup.DialogResults.CANCEL:
                        return;
                }

            }
            controller.CreateNewLayout();

        }

        /// <summary>
        /// Starts manual video-to-data offset setting on every plot whose host window is active and
        /// which sits inside the docking manager of the selected tab. If plots exist but none
        /// qualify, or if there are no plots at all, a warning box explains what is needed.
        /// </summary>
        private void V2DOffset_Button_Click(object sender, RoutedEventArgs e)
        {
            if (model.LCPlotWindows.Count > 0)
            {
                //check if any lcplot window is docked
                bool found = false;
                for (int i = 0; i < model.LCPlotWindows.Count; i++)
                {
                    LightningChartTest window = model.LCPlotWindows[i];

                    if (window.HostWindow.IsActive)
                        if (window.IsDescendantOf(model.Pages.SelectedContent as Xceed.Wpf.AvalonDock.DockingManager))
                        {
                            Image cursorimage1 = new Image();
                            cursorimage1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ALDAVEL;component/Pictures/Layer_Offset_Icon.png", UriKind.RelativeOrAbsolute));
                            window.SetV2DOffsetByHand();
                            found = true;
                        }
                }
                if (!found)
                {
                    Custom_Windows.CustomMessageBox Popup = new Custom_Windows.CustomMessageBox("There needs to be at least one selected\n and docked plotwindow",MessageBoxImage.Warning) { Owner = this };
                    Popup.ShowDialog();
                }
            }
            else
            {
                Custom_Windows.CustomMessageBox Popup = new Custom_Windows.CustomMessageBox("There needs to be at least one selected\nplotwindow", MessageBoxImage.Warning) { Owner = this };
                Popup.ShowDialog();
            }
        }

        /// <summary>
        /// On Return the box text is parsed and clamped to 1..400. For example, "250" stays 250,
        /// "-5" becomes 1 and "1000" becomes 400. Non-numeric text makes TryParse set 0, overriding
        /// the initial 100, so it also becomes 1. The clamped value goes to the model and
        /// controller and is written back to the box.
        /// </summary>
        private void PlayerSpeedBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                var value = 100;
                int.TryParse((sender as TextBox).Text, out value);
                if (value <= 0)
                {
                    value = 1;
                    (sender as TextBox).Text = value.ToString();
                }
                else if (value > 400)
                {
                    value = 400;
                    (sender as TextBox).Text = value.ToString();
                }
                model.PlayerSpeedRatio = value;
                controller.SetPlayerSpeed(value);
                (sender as TextBox).Text = value.ToString();


            }
        }

        /// <summary>
        /// Runs while the window is closing. It first closes the progress bar, then asks whether to
        /// save changed video-to-data offsets of layers 1 and 2, then asks about unsaved layout
        /// changes. Only the layout prompt can cancel the close. When closing goes ahead, every
        /// layer is cleared.
        /// </summary>
        public void ClosingAldavel(object s, System.ComponentModel.CancelEventArgs e)
        {

            controller.ProgressBarClose();
            model.GlobalProgressBar = null;

            #region save V2DOffset
            // An empty FileName means the layer has no data, so there is no offset worth saving.
            // Only layers 1 and 2 are asked about, matching the player's two videos.
            if (model.LayerInfos[0].FileName != "" && model.isV2DOffsetChanged[0])
            {
                Custom_Windows.WarningPopup window = new Custom_Windows.WarningPopup("Save unsaved Video to Data-Offset\nin layer 1?", Custom_Windows.WarningPopup.PopupLayout.YES_NO) { Owner = this };
                window.ShowDialog();
                switch (window.DialogResult)
                {
                    case Custom_Windows.WarningPopup.DialogResults.YES:
                        var LI = model.LayerInfos[0];
                        // The offset is copied into the session info and the changed flag is
                        // cleared before the file is written.
                        LI.sessionInfo.V2D_Offset = LI.VideoDataOffset;
                        model.isV2DOffsetChanged[0] = false;
                        IO_Manager.SaveSessionFile(LI);
                        break;
                    case Custom_Windows.WarningPopup.DialogResults.NO:
                        break;
                }
            }
            if (model.LayerInfos[1].FileName != "" && model.isV2DOffsetChanged[1])
            {
                Custom_Windows.WarningPopup window = new Custom_Windows.WarningPopup("Save unsaved Video to Data-Offset\nin layer 2?", Custom_Windows.WarningPopup.PopupLayout.YES_NO) { Owner = this };
                window.ShowDialog();
                switch (window.DialogResult)
                {
                    case Custom_Windows.WarningPopup.DialogResults.YES:
                        var LI = model.LayerInfos[1];
                        LI.sessionInfo.V2D_Offset = LI.VideoDataOffset;
                        model.isV2DOffsetChanged[1] = false;
                        IO_Manager.SaveSessionFile(LI);
                        break;
                    case Custom_Windows.WarningPopup.DialogResults.NO:
                        break;
                }
            }
            #endregion
            // Same title parsing as LoadLayout: the text after the three-space separator, with any
            // beta suffix cut off.
            string layoutTitle = model.LayoutTitleName.Split(new string[] { "   " }, StringSplitOptions.None)[1];
            if (layoutTitle.Contains(model.BetaString))
                layoutTitle = layoutTitle.Split(new string[] { model.BetaString }, StringSplitOptions.None)[0];

            if (model.hasLayoutChanged && !layoutTitle.Contains("No Layout"))
            {
                string msg = "Warning!\nYour Layout contains unsaved changes.\nDo you want to save the changes?";
                Custom_Windows.WarningPopup window = new Custom_Windows.WarningPopup(msg) { Owner = this };
                window.ShowDialog();
                switch (window.DialogResult)
                {
                    case ALDAVEL.Custom_Windows.WarningPopup.DialogResults.YES:
                        {
                            if (Layout_saved_Popup.IsOpen)
                                Layout_saved_Popup = null;
                            if (model.LayoutTitleName != "")
                            {
                                var path = Directory.GetCurrentDirectory();
                                path = path + "\\Layouts";
                                if (Directory.Exists(path))
                                {
                                    if (model.LayoutTitleName.Substring(13) != "")
                                    {
                                        controller.saveLayout(path + "\\" + layoutTitle);
                                    }
                                }

                            }
                            // Yes and No both let the close go ahead; only Cancel below keeps the
                            // window open.
                            e.Cancel = false;
                        }
                        break;
                    case ALDAVEL.Custom_Windows.WarningPopup.DialogResults.NO:
                        e.Cancel = false;
                        break;
                    case ALDAVEL.Custom_Windows.WarningPopup.DialogResults.CANCEL:
                        e.Cancel = true;
                        //Serialnumber Check restart
                        SerialCheck.Start();

                        break;
                }
                // Once closing is confirmed, the changed flag is cleared, the player is closed if
                // shown, and both the license timer and the play timer are stopped.
                if (e.Cancel == false)
                {
                    model.hasLayoutChanged = false;
                    if (model.PlayerVisible)
                        Model.Player.Close();
                    SerialCheck.Stop();
                    model.PlayTimer.Stop();
                }
            }
            else
            {
                // Without unsaved layout changes, only the player window is closed here before the
                // layers are cleared.
                if (model.PlayerVisible)
                    Model.Player.Close();

            }

            // Clearing runs for every layer by Number minus 1, and only when the close was not
            // cancelled.
            if (!e.Cancel)
            {
                foreach (LayerInfo LA in model.LayerInfos)
                    controller.ClearLayer(LA.Number - 1);
            }
        }

        private void CreateLicenseSeed_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Asks the license library to create its origin seed.
            GarroTix.License.CreateOriginSeed();
        }
        private void ExpirationDate_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Calls License.Check before the expiration date is read, then shows the date with its
            // default string format in a modal box owned by this window.
            GarroTix.License.Check();
            Custom_Windows.CustomMessageBox.ShowDialog("Your License will Expire on :\n" + GarroTix.License.GetExpirationDate().ToString(),this);
        }
        private void ContactDetails_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Shows the about page with the contact details.
            custom_Controls.AboutPage page = new custom_Controls.AboutPage();
            page._ShowDialog();
        }

        private void VCEditor_Button_Click(object sender, RoutedEventArgs e)
        {
            // The editor window is handed the model when shown.
            CustomWindows.VCEditorWindow window = new CustomWindows.VCEditorWindow();
            window.ShowDialog(model);
        }
        private void GetDongleSerial_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Shows the dongle serial through a static Controller helper.
            Controller.ShowDongleSerial();
        }

        /// <summary>
        /// Loads data into one layer chosen by 0-based index. It clears the layer's buffer and the
        /// player display values, picks a start folder, and shows a multi-select file dialog.
        /// Several files are concatenated; a single file is loaded by filter type, after which the
        /// layer's .apxs session file is read or created. The method is async void, so callers do
        /// not wait for it. Failures inside the try are reported in a message box.
        /// </summary>
        private async void LoadData2(int targetLayer)
        {
            // Index 2 looks up Number 3, since layer Numbers are 1-based.
            LayerInfo LAYER = model.LayerInfos.Where(x => x.Number == targetLayer + 1).FirstOrDefault();

            //if the parameter was not correct, this branch handles the issue
            if (LAYER == null)
            {
                Custom_Windows.CustomMessageBox window = new Custom_Windows.CustomMessageBox("ERROR\nCould not find Layer", MessageBoxImage.Error) { Owner = Application.Current.MainWindow };
                window.ShowDialog();
                return;
            }

            // The buffer is cleared before the dialog opens, so it stays empty even if the user
            // cancels.
            LAYER.SignalBuffer.Clear();

            bool newMethod = false;
            // An index of -1 selects the alternative path further down, which always loads into
            // index 0 through LoadMatFile3, whatever filter is chosen.
            if (targetLayer == -1)
            {
                newMethod = true;
                targetLayer = 0;
            }

            //min max values shall be recalculated
            if (targetLayer == 0)
            {
                model.DisplayGearV1 = null;
                model.DisplaySpeedV1 = null;
                model.DisplayEngineSpeedV1 = null;
                model.DisplayThrottleV1 = null;
                model.DisplayBreakV1 = null;
                model.DisplayAccelXV1 = null;
                model.DisplayAccelYV1 = null;
                model.DisplayLapTimeV1 = null;
                model.DisplayLEDV1 = null;
            }
            else if (targetLayer == 1)
            {
                // Layer index 1 has its own V2 set of display values; layers 3 to 6 have none to
                // reset.
                model.DisplayGearV2 = null;
                model.DisplaySpeedV2 = null;
                model.DisplayEngineSpeedV2 = null;
                model.DisplayThrottleV2 = null;
                model.DisplayBreakV2 = null;
                model.DisplayAccelXV2 = null;
                model.DisplayAccelYV2 = null;
                model.DisplayLapTimeV2 = null;
                model.DisplayLEDV2 = null;
            }

            // Precedence of the start folder: the current directory, replaced by
            // DefaultBrowserPath when it is not "Default" and exists, replaced in turn by
            // lastDataFolder when that exists.
            string path = Directory.GetCurrentDirectory();

            if (model.DefaultBrowserPath != "Default" && Directory.Exists(model.DefaultBrowserPath))
                path = model.DefaultBrowserPath;
            if (Directory.Exists(model.lastDataFolder))
                path = model.lastDataFolder;

            Microsoft.Win32.OpenFileDialog fdlg = new Microsoft.Win32.OpenFileDialog();
            // FilterIndex is 1-based in this order: 1 Mat/TKS/H5, 2 Ascii, 3 Wintax, 4 Motec, 5
            // DSpace, 6 TDMS, 7 session info. The branches below test these numbers, so reordering
            // the filter string changes which loader runs.
            fdlg.Filter = "Mat-Files (*.tks,*.mat,*.h5)|*.tks;*.mat;*.h5|Ascii (*.txt)|*.txt|Wintax (*.prn)|*.prn|Motec (*.csv)|*.csv|DSpace (*.csv)|*.csv|TDMS (*.tdms)|*.tdms|Session Info (*.apxs)|*.apxs";
            fdlg.Multiselect = true;
            fdlg.InitialDirectory = path;
            // Restores the filter the user chose last time; it is saved again after a single-file
            // load.
            fdlg.FilterIndex = model.LastFilterIndex;

            Stopwatch watch = new Stopwatch();
            try
            {

                if (fdlg.ShowDialog(this) == true)
                {
              
                    // With several files, the layer's FilePaths and MaxTimeIndexes are rebuilt in
                    // dialog order. Only the first path's extension decides the route. Mat or TKS
                    // goes to the concatenating loader; anything else gets an error box and
                    // nothing is loaded.
                    if (fdlg.FileNames.Count() > 1)
                    {
                        LAYER.FilePaths.Clear();
                        LAYER.MaxTimeIndexes.Clear();
                        foreach (string path_ in fdlg.FileNames)
                        {
                            LAYER.FilePaths.Add(path_);
                        }
                        // Contains checks the whole lowercased path, so ".mat" or ".tks" anywhere
                        // in it, including a folder name, selects concatenation.
                        if (LAYER.FilePaths[0].ToLower().Contains(".mat")|| LAYER.FilePaths[0].ToLower().Contains(".tks"))
                        {
                            await AldavelMatIO.LoadMatFile_Concat(fdlg.FileNames.ToList(), LAYER);
                            if (LAYER != null)
                                if (!LAYER.IsActive)
                                    LAYER.DeActivate(true);
                        }
                        else
                        {
                            Custom_Windows.CustomMessageBox window = new Custom_Windows.CustomMessageBox("Concatenation for text based imports \nis not implemented yet!", MessageBoxImage.Error) { Owner = this };
                            window.ShowDialog();
                        }
                    }
                    else
                    {
                        // Open document 
                        path = fdlg.FileName;
                        string[] split = fdlg.FileName.Split('\\');
                        // A DirectoryInfo on a file path still gives the file name in Name and the
                        // containing folder in Parent, which are used below for DataFileName and
                        // lastDataFolder.
                        DirectoryInfo info = new DirectoryInfo(fdlg.FileName);
                        FileInfo F = new FileInfo(fdlg.FileName);
                        model.DataFileName = info.Name;
                        // Cuts the file name off the full path and keeps the trailing backslash.
                        // For example, "D:\data\run1.mat" minus "run1.mat" gives "D:\data\".
                        string folder = path.Substring(0, path.Count() - model.DataFileName.Count());
                        Mouse.SetCursor(Cursors.Wait);

                        if (!newMethod)
                        {
                            SpeedTestStart();
                            // Filter 1 loads through LoadMatFile3. Filter 5 loads only when the
                            // path's last three characters are exactly "csv". Filters 2 to 4 open
                            // a non-modal FileConverter that carries on after this method returns.
                            // Filter 6 reads TDMS and records the folder. Filter 7 matches no
                            // branch here.
                            if (fdlg.FilterIndex == 1) //mat files
                            {
                                controller.RememberDataPath(path);
                                await model.LoadMatFile3(path, targetLayer);



                            }
                            else if (fdlg.FilterIndex == 5) //dspace Format
                            {
                                controller.RememberDataPath(path);
                                if (path.Substring(path.Length - 3) == "csv")
                                {
                                    await model.LoadDSpaceCSV(path, targetLayer);
                                }
                            }
                            else if (fdlg.FilterIndex < 5 && fdlg.FilterIndex > 1)
                            {
                                controller.RememberDataPath(path);
                                FileConverter fileconverter = new FileConverter(path, model, targetLayer);
                                fileconverter.Show();
                            }
                            else if (fdlg.FilterIndex == 6) //TDMS Reader
                            {
                                ALDAVEL.Objects.TDMS_Manager TD = new ALDAVEL.Objects.TDMS_Manager();
                                // The TDMS reader fills the LAYER object directly. This branch
                                // sets lastDataFolder itself and makes the controller check the
                                // plot windows.
                                await TD.ReadFile(fdlg.FileName, LAYER, true);

                                model.lastDataFolder = info.Parent.FullName;
                                controller.CheckPlotWindows();
                            }
                            SpeedTestEnd();

                        }
                        else
                        {
                            // The alternative path always loads into index 0 through LoadMatFile3;
                            // the type name computed below is not passed to it.
                            targetLayer = 0;
                            string type = "";
                            if (fdlg.FilterIndex == 1) type = Model.FileTypeIndex.TKS.ToString();
                            else if (fdlg.FilterIndex == 2) type = Model.FileTypeIndex.Atlas.ToString();
                            else if (fdlg.FilterIndex == 3) type = Model.FileTypeIndex.Simulation.ToString();
                            else if (fdlg.FilterIndex == 4) type = Model.FileTypeIndex.CANape.ToString();
                            else if (fdlg.FilterIndex == 5) type = Model.FileTypeIndex.DSpace.ToString();


                            await model.LoadMatFile3(path, targetLayer);

                        }

                        model.LastFilterIndex = fdlg.FilterIndex;



                        // For filters 1 to 4 on layer index 0 or 1, that player's signal list is
                        // reset to just "off", because signals picked from the previous data may
                        // no longer exist.
                        if (fdlg.FilterIndex < 5 && (targetLayer == 0 || targetLayer == 1))
                            switch (targetLayer)
                            {
                                case 0:
                                    model.Player1Signals = new List<string>();
                                    model.Player1Signals.Add("off");
                                    break;
                                case 1:
                                    model.Player2Signals = new List<string>();
                                    model.Player2Signals.Add("off");
                                    break;

                            }
                        // Session handling applies to filters 1, 5, 6 and 7. The single path is
                        // stored in FilePaths[0] unless it is an .apxs file, but only when the
                        // list already has an entry; it is never added.
                        if (model.LastFilterIndex != 3 && model.LastFilterIndex != 2 && model.LastFilterIndex != 4)// this includes the lastFilterIndex == 0
                        {
                            if (!path.Contains(".apxs"))
                                if (LAYER.FilePaths.Count > 0)
                                    LAYER.FilePaths[0] = path;

                            // The session file name is the data file name with its extension
                            // replaced: "run1.mat" becomes "run1.apxs" in the same folder.
                            // Choosing an .apxs file maps to itself.
                            string sessionInfoName = info.Name.Substring(0, info.Name.Length - info.Extension.Length) + ".apxs";

                            // Only layer indexes 0 and 1 read a session file. A file that
                            // deserialises to null is replaced by a fresh SessionInfo, and the
                            // stored video-to-data offset and player display settings are then
                            // applied to the layer.
                            if (File.Exists(folder + sessionInfoName) && (targetLayer == 0 || targetLayer == 1))
                            {


                                SessionInfo session = Model.ReadFromBinaryFile<SessionInfo>(folder + sessionInfoName);
                                if (session == null)
                                {
                                    session = new SessionInfo();
                                }
                                LAYER.sessionInfo = session;
                                if (targetLayer < 2)
                                {
                                    LAYER.SetVideoDataOffset((float)session.V2D_Offset);

                                    model.ApplyPlayerDisplayFromSession(LAYER);
                                }
                                // Opening the session file itself marks the session as modified.
                                if (model.DataFileName.Contains(".apxs"))
                                    LAYER.sessionInfo.IsModified = true;
                            }
                            else //if no session file was imported
                            {
                                // Without an existing session file, layers 1 and 2 get a fresh
                                // SessionInfo that is written at once through
                                // IO_Manager.SaveSessionFile.
                                if (targetLayer == 0 || targetLayer == 1)
                                {
                                    SessionInfo session = new SessionInfo();
                                    LAYER.sessionInfo = session;
                                    ALDAVEL.Objects.IO_Manager.SaveSessionFile(LAYER);
                                }
                            }
                            // Freshly loaded data activates its layer if it was inactive;
                            // DeActivate(true) is the activating call.
                            if (LAYER != null)
                                if (!LAYER.IsActive)
                                    LAYER.DeActivate(true);

                        } //end import data from single file

                    }// end single file import

                }
                else
                    return;

            }
            catch (Exception ex)
            {
                // Any load failure closes the progress bar, restores the cursor, shows a generic
                // corrupted-file warning and logs the real message; the debug box appears only
                // when isBetaVersion is set. Execution then continues with the refresh below.
                controller.ProgressBarClose();
                Mouse.SetCursor(Cursors.Arrow);
                string exText = ex.Message;
                Custom_Windows.CustomMessageBox window = new Custom_Windows.CustomMessageBox("Wrong or corrupted data file", MessageBoxImage.Warning) { Owner = this };
                window.ShowDialog();

                Controller.LogError("Error Loading data in main Loading Data, wrong or corrupted data file : \n" + ex.Message);
                if (model.isBetaVersion)
                    MessageBox.Show("DebugMode \n" + exText);
            }

            // Runs after a completed or failed load, but not after a cancelled dialog, which
            // returned earlier. Plot graphs are fully reset only when FilterIndex is below 1.
            OffsetList.Items.Refresh();
            Mouse.SetCursor(Cursors.Arrow);
            if (fdlg.FilterIndex < 1)
            {
                foreach (LightningChartTest window in model.LCPlotWindows)
                    window.ResetGraph(true);
            }
            model.Workbook.NotifyEnumChanged();
        } //end load data

        /// <summary>
        /// Restarts the stopwatch only when speed-test mode is on.
        /// </summary>
        public void SpeedTestStart()
        {
            if (SpeedTestMode)
                SpeedTestWatch.Restart();
        }
        public void SpeedTestEnd()
        {
            if (SpeedTestMode)
            {
                // The controller's AllowUIToUpdate is called before the watch stops, so whatever
                // it processes counts toward the measured time.
                model.controller.AllowUIToUpdate();
                SpeedTestWatch.Stop();
                string text = "Time : " + SpeedTestWatch.ElapsedMilliseconds.ToString() + " ms";
                Custom_Windows.CustomMessageBox Popup = new Custom_Windows.CustomMessageBox(text, MessageBoxImage.Warning) { Owner = this };
                Popup.ShowDialog();
            }

        }

        /// <summary>
        /// Runs License.Check and updates DemoMode. When licensed, it leaves demo mode. When
        /// unlicensed and already in demo mode, the title becomes "Demo Mode". When unlicensed
        /// after having been licensed, for example on a timer tick, it shows the license error
        /// window and closes the main window unless that window reports a valid license. Returns
        /// the final license state.
        /// </summary>
        private bool CheckLicense()
        {
            bool licensed = GarroTix.License.Check();
            string test = GarroTix.License.GetExpirationDate().ToString();

            if (!licensed && !DemoMode)
            {
                try
                {
                    Custom_Windows.LicenseErrorWindow window = new Custom_Windows.LicenseErrorWindow(this);
                    // This ShowDialog returns a plain bool that replaces the earlier check result,
                    // so a successful entry in the window keeps the application open.
                    licensed = window.ShowDialog();

                }
                catch (Exception)
                {
                    if (model.isBetaVersion)
                    {
                        Custom_Windows.CustomMessageBox msgBox = new Custom_Windows.CustomMessageBox("Error in Closing Window", MessageBoxImage.Error) { Owner = Application.Current.MainWindow };
                        msgBox.ShowDialog();
                    }
                    // On an exception the finally block still runs with licensed false, so the
                    // window is closed as well.
                    return false;
                }
                finally
                {
                    // Stops and drops the timer, closes the progress bar and closes the window;
                    // closing then runs through ClosingAldavel.
                    if (!licensed)
                    {
                        SerialCheck.Stop();
                        SerialCheck = null;
                        controller.ProgressBarClose();
                        model.GlobalProgressBar = null;
                        this.Close();
                    }
                }
            }
            else if (!licensed)
            {
                DemoMode = true;
                model.SetLayoutTitle("Demo Mode");
            }
            
            // A passing check always ends demo mode, whatever the earlier state.
            if (licensed && DemoMode)
            {
                DemoMode = false;
            }
            return licensed;

        }

        #region Avalondock Themes
        private void SetVS2010Style(object sender, RoutedEventArgs e)
        {
            // Only the docking manager of the selected tab gets the new theme; other tabs keep
            // theirs.
            Xceed.Wpf.AvalonDock.Themes.Theme theme = new Xceed.Wpf.AvalonDock.Themes.VS2010Theme();
            (Pages.SelectedContent as Xceed.Wpf.AvalonDock.DockingManager).Theme = theme;
        }

        private void SetAeroStyle(object sender, RoutedEventArgs e)
        {
            Xceed.Wpf.AvalonDock.Themes.Theme theme = new Xceed.Wpf.AvalonDock.Themes.AeroTheme();
            (Pages.SelectedContent as Xceed.Wpf.AvalonDock.DockingManager).Theme = theme;
        }
        #endregion

        private void EnumManager_Button_Click(object sender, RoutedEventArgs e)
        {
            // The enum manager works on the shared model and opens modally.
            Custom_Windows.EnumManagerWindow window = new Custom_Windows.EnumManagerWindow(model);
            window.ShowDialog();

        }

        private void ScrollViewer_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Switches to the default resources, then reapplies the background brush and the VS2010
        /// docking theme on every tab, and refreshes every line and scatter plot so they pick up
        /// the new resources. Each page must be a TabItem whose content is a DockingManager. The
        /// choice is then saved to the Theme setting that the constructor reads at startup.
        /// </summary>
        private void Default_Theme_Click(object sender, RoutedEventArgs e)
        {
            StyleDictionaries.StyleManager.SwapTheme(Themes.DEFAULT);
            foreach (object page in model.Pages.Items)
            {
                Xceed.Wpf.AvalonDock.DockingManager dockingManager = (page as TabItem).Content as Xceed.Wpf.AvalonDock.DockingManager;
                dockingManager.Background = this.FindResource("WindowBackgroundGradientBrush") as System.Windows.Media.GradientBrush;
                dockingManager.Theme = new Xceed.Wpf.AvalonDock.Themes.VS2010Theme();
            }
            foreach (LightningChartTest plot in model.LCPlotWindows)
                plot.RefreshPlotStyle();
            foreach (custom_Controls.ScatterPlot scatterPlot in model.ScatterPlots)
                scatterPlot.RefreshPlotStyle();

            System.Configuration.Configuration MyUserConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            MyUserConfig.AppSettings.Settings["Theme"].Value = Themes.DEFAULT.ToString();
            // Modified mode writes only changed settings back to the executable's configuration
            // file.
            MyUserConfig.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Same steps as Default_Theme_Click with the Bright resources and the Aero docking theme.
        /// </summary>
        private void Bright_Theme_Click(object sender, RoutedEventArgs e)
        {
            StyleDictionaries.StyleManager.SwapTheme(Themes.Bright);
            foreach (object page in model.Pages.Items)
            {
                Xceed.Wpf.AvalonDock.DockingManager dockingManager = (page as TabItem).Content as Xceed.Wpf.AvalonDock.DockingManager;
                dockingManager.Background = this.FindResource("WindowBackgroundGradientBrush") as System.Windows.Media.GradientBrush;
                dockingManager.Theme = new Xceed.Wpf.AvalonDock.Themes.AeroTheme();
            }
            foreach (LightningChartTest plot in model.LCPlotWindows)
                plot.RefreshPlotStyle();
            foreach (custom_Controls.ScatterPlot scatterPlot in model.ScatterPlots)
                scatterPlot.RefreshPlotStyle();

            System.Configuration.Configuration MyUserConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            MyUserConfig.AppSettings.Settings["Theme"].Value = Themes.Bright.ToString();
            MyUserConfig.Save(ConfigurationSaveMode.Modified);
        }

        #region progressbar methods
        /// <summary>
        /// Static wrapper over m_GlobalProgressbar so static helpers and other classes can reach
        /// the single progress bar.
        /// </summary>
        public static ALDAVEL.custom_Controls.MyProgressBar GlobalProgressBar
        {
            get
            {
                return m_GlobalProgressbar;
            }
            set
            {
                m_GlobalProgressbar = value;
            }
        }
        /// <summary>
        /// A null instance is ignored. The bar itself must already exist, which Window_Loaded
        /// ensures by creating it just before calling this.
        /// </summary>
        public static void Progressbar_SetOwner(MainWindow instance)
        {
            if (instance != null)
                m_GlobalProgressbar.Owner = instance;
        }
        /// <summary>
        /// First posts the bar's current text and value through ProgressHandler, then shows and
        /// focuses or hides the bar. The posted update runs later on the context ProgressHandler
        /// captured, not inside this call.
        /// </summary>
        public static void ShowProgressBar(bool visible)
        {
            ProgressHandler.Report(new Tuple<string, int>(m_GlobalProgressbar.Text, m_GlobalProgressbar.Value));
            if (visible)
            {
                GlobalProgressBar.Visibility = Visibility.Visible;
                GlobalProgressBar.Focus();
            }
            else
            {
                GlobalProgressBar.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Setting the text also resets the value to 0.
        /// </summary>
        public static void SetProgressBarText(string text)
        {
            GlobalProgressBar.SetValues(text, 0);
        }
        /// <summary>
        /// Writes the inner progress control's value directly, leaving the text unchanged.
        /// </summary>
        public static void SetProgressBarValue(int value)
        {
            GlobalProgressBar.Progress.Value = value;
        }
        public static void SetProgressBarValues(string ProgressText, int ProgressValue)
        {
            GlobalProgressBar.SetValues(ProgressText, ProgressValue);
        }
        /// <summary>
        /// Closes and drops the bar, then pumps the UI once so the close is rendered. Afterwards
        /// the other static setters need a new bar to be assigned first.
        /// </summary>
        public static void ProgressBarClose()
        {
            if (GlobalProgressBar != null)
            {
                GlobalProgressBar.Close();
                GlobalProgressBar = null;
            }
            StaticAllowUIToUpdate();
        }

        /// <summary>
        /// Queues a Render-priority callback that ends a nested dispatcher frame, then pushes that
        /// frame. Queued work of Render priority or higher runs before the callback, so pending
        /// layout and rendering happen before this returns.
        /// </summary>
        private static void StaticAllowUIToUpdate()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
            new DispatcherOperationCallback(delegate (object parameter) {
                frame.Continue = false;
                return null;
            }), null);

            Dispatcher.PushFrame(frame);
        }
        #endregion

        /// <summary>
        /// Asks for a target file, starting in lastDataFolder when it is set and adding ".TKS" when
        /// no extension is typed. Layer 1's basic signals are then exported over the plot's current
        /// minimum-to-maximum range.
        /// </summary>
        private void TestHDF5Export(object sender, RoutedEventArgs e)
        {
            string path = "";
            SaveFileDialog save = new SaveFileDialog();
            if (model.lastDataFolder != "")
                save.InitialDirectory = model.lastDataFolder;

            save.AddExtension = true;
            save.DefaultExt = ".TKS";
            if (save.ShowDialog(this) != true)
                return;

            path = save.FileName;
            ALDAVEL.Objects.IO_Manager.Export_LIVE_Data_WithGroups(model.LayerInfos[0].BasicSignals, path, model.PlotActualMin, model.PlotActualMax);
        }

        /// <summary>
        /// Imports a live-data file into layer 1, then activates that layer if it was inactive.
        /// </summary>
        private void TestLiveData_Import(object sender, RoutedEventArgs e)
        {
            string path = Directory.GetCurrentDirectory();

            Microsoft.Win32.OpenFileDialog fdlg = new Microsoft.Win32.OpenFileDialog();
            fdlg.Filter = "Mat-Files (*.tks,*.mat,*.h5)|*.tks;*.mat;*.h5|Ascii (*.txt)|*.txt|Wintax (*.prn)|*.prn|Motec (*.csv)|*.csv|DSpace (*.csv)|*.csv|Session Info (*.apxs)|*.apxs";
            if (fdlg.ShowDialog(this) != true)
                return;
            path = fdlg.FileName;
            string folder = path.Substring(0, path.Count() - model.DataFileName.Count());

            ALDAVEL.Objects.IO_Manager.Import_LIVE_Data_File(model.LayerInfos[0], path);
            if (model.LayerInfos[0] != null)
                if (!model.LayerInfos[0].IsActive)
                    model.LayerInfos[0].DeActivate(true);

        }
        /// <summary>
        /// Cluster IDs take the form group name, '#', variable name, as built here for a lookup in
        /// the layer 1 signals.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            LayerInfo L = model.LayerInfos[0];
            if (L.BasicSignals != null)
            {
                if (L.BasicSignals.Count > 0)
                {
                    string groupName = "V_Batt_TestGroup";
                    string varableName = "V_Batt";
                    SignalCluster cluster = controller.GetClusterFromID(groupName + "#" + varableName);
                }
            }
        }


        /// <summary>
        /// Runs CheckLicense first, so DemoMode is settled before the ContentRendered handlers read
        /// it. Then the progress bar is created and owned by this window. The 30-second license
        /// timer starts only when the check passed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool validate = CheckLicense();
            GlobalProgressBar = new custom_Controls.MyProgressBar("", 0);
            MainWindow.Progressbar_SetOwner(this);
            // Recreated here on the UI thread, because Progress captures the current
            // SynchronizationContext when constructed; reports then run their callback on the UI
            // thread.
            ProgressHandler = new Progress<Tuple<string, int>>(Data => SetProgressBarValues(Data.Item1, Data.Item2));
            // Start dongle check
            if (validate && !DemoMode)
            {
                SerialCheck.Tick += (s, eArgs) =>
                {
                    // The existing comment relies on DemoMode being false at this point, which
                    // holds because the timer only starts after a passing check.
                    CheckLicense(); //this also closes the window using the condition (!licensed && !DemoMode) in checklicense
                };
                SerialCheck.Interval = TimeSpan.FromSeconds(30);
                if (validate)
                    SerialCheck.Start();
            }
        }

        /// <summary>
        /// Initial handler, created when the type is first used. Whichever context is current at
        /// that moment receives its reports until Window_Loaded replaces it.
        /// </summary>
        public static IProgress<Tuple<string, int>> ProgressHandler = new Progress<Tuple<string, int>>(Data => SetProgressBarValues(Data.Item1, Data.Item2));

        /// <summary>
        /// Opens the control test window modally; any exception while creating or showing it is
        /// swallowed.
        /// </summary>
        private void TestButton1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Custom_Windows.ControlTestWindow window = new Custom_Windows.ControlTestWindow(this.model) { Owner = this };
                window.ShowDialog();

            }
            catch (Exception)
            { }



        }
    }
}
