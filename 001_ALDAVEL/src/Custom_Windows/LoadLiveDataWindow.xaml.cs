/*
 * Lets the user pick a layer of the model, choose a CAN vendor API, hardware interface and baud
 * rate, attach DBC files, and start or stop live reading on that layer. Selecting a layer in
 * Layer_Box sets CurrentLayer, which makes sure the layer has a CAN_Manager, stores that manager
 * in TempCANMan, and then fills the three combo boxes and the DBC grid from it. The hardware,
 * interface and baud-rate selections are written into TempCANMan, and Connect_Button_Click assigns
 * it to the layer before configuring it and going live. The DBC list lives in the window's own
 * collection and reaches the layer's manager only on Connect or Apply. While the manager is
 * reading, the interface and baud-rate boxes are locked to its current settings.
 */
using ALDAVEL.LIVE_Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Microsoft.Win32;

namespace ALDAVEL.Custom_Windows
{
    public partial class LoadLiveDataWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; when no handler is attached nothing happens.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Layer chosen in Layer_Box; the setter notifies only when a different reference is
        /// assigned, so reassigning the same layer stays silent.
        /// </summary>
        private LayerInfo CurrentLayer
        {
            get
            {
                return this._CurrentLayer;
            }
            set
            {
                if (_CurrentLayer != value)
                {
                    _CurrentLayer = value;
                    NotifyPropertyChanged("CurrentLayer");
                }
            }
        }
        /// <summary>
        /// Model passed to the constructor; it supplies the layer list, the browse folders, the
        /// filter index and the controller.
        /// </summary>
        private Model model = null;
        private ObservableCollection<LayerInfo> Layers { get; set; } = null;
        /// <summary>
        /// DBC files picked by the user, bound to the grid; Add_Button_Click skips paths already
        /// present, and the list is copied into the layer's manager on Connect or Apply.
        /// </summary>
        private ObservableCollection<FileInfo> DBC_Files = new ObservableCollection<FileInfo>();

        /// <summary>
        /// Manager of the current layer, set by InitializeCANMan; the selection handlers write API,
        /// interface and baud rate into it. It stays null until a layer has been selected.
        /// </summary>
        private CAN_Manager TempCANMan = null;
        private LayerInfo _CurrentLayer = null;
        /// <summary>
        /// Structure types treated as already live-capable; any other type makes InitializeByLayer
        /// warn that applying will unload the layer's data.
        /// </summary>
        private List<Model.StructureTypes> LiveDataStructureTypes = new List<Model.StructureTypes>() { Model.StructureTypes.CAN, Model.StructureTypes.NotSet };

        public LoadLiveDataWindow(Model Mod)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window's own properties.
            this.DataContext = this;
            model = Mod;
            DBC_Files_DataGrid.ItemsSource = DBC_Files;
            // Layers is the model's own collection, so layers added to or removed from the model
            // show up in Layer_Box.
            Layers = model.LayerInfos;
            Layer_Box.ItemsSource = Layers;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Toggles live reading: a reading manager is stopped and the UI refreshed; otherwise the
        /// selections are validated, the manager configured and the layer switched to live.
        /// </summary>
        private void Connect_Button_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentLayer == null)
                return;
            if (CurrentLayer.CAN_Man.Reading)
            {
                CurrentLayer.GoLive(false);
                // The null arguments are fine because CheckHardware_Button_Click ignores both and
                // only re-reads the hardware box and the reading state.
                CheckHardware_Button_Click(null, null);
            }
            else
            {
                // Both branches assign TempCANMan, so the layer always ends up with the manager
                // last prepared by InitializeCANMan.
                if ((CurrentLayer.CAN_Man == null))
                    CurrentLayer.CAN_Man = TempCANMan;
                else
                {
                    CurrentLayer.CAN_Man = TempCANMan;
                }
                CAN_Manager CAN = CurrentLayer.CAN_Man;
                if (CAN == null)
                {
                    CustomMessageBox Message = new CustomMessageBox("Can handler is null", MessageBoxImage.Hand)
                    {
                        Owner = this
                    };
                    Message.ShowDialog();
                    return;
                }
                var index = Hardware_ComboBox.SelectedIndex;
                // The combo index is cast straight to VendorAPI, so the order of items in the
                // hardware box must match the enum values.
                TempCANMan.SelectedAPI = (VendorAPI)index;

                // Only a loaded PEAK or KVASER API passes; CAN and TempCANMan are the same object
                // here, so the API just selected is what gets checked.
                if (CAN.LoadedAPI != VendorAPI.PEAK && CAN.LoadedAPI != VendorAPI.KVASER)
                {
                    CustomMessageBox Message = new CustomMessageBox("Select valid API", MessageBoxImage.Hand)
                    {
                        Owner = this
                    };
                    Message.ShowDialog();
                    return;
                }

                // Index 0 is the placeholder that UpdateInterfacesList inserts ("Select an
                // interface" or "No interface detected"), so the check below rejects both the
                // placeholder and no selection (-1).
                TempCANMan.selectedHWInterface.index = Interface_ComboBox.SelectedIndex;
                TempCANMan.selectedHWInterface.label = Interface_ComboBox.SelectedItem.ToString();
                if (CAN.selectedHWInterface.index <= 0)
                {
                    CustomMessageBox Message = new CustomMessageBox("Select valid Interface", MessageBoxImage.Hand)
                    {
                        Owner = this
                    };
                    Message.ShowDialog();
                    return;
                }
                // Index 0 is likewise the placeholder from UpdateBaudRateList, so only a real baud
                // rate at index 1 or higher passes.
                TempCANMan.selectedBaudRate.index = Baudrate_ComboBox.SelectedIndex;
                TempCANMan.selectedBaudRate.label = Baudrate_ComboBox.SelectedItem.ToString();
                if (CAN.selectedBaudRate.index <= 0)
                {
                    CustomMessageBox Message = new CustomMessageBox("Select valid baudrate", MessageBoxImage.Hand)
                    {
                        Owner = this
                    };
                    Message.ShowDialog();
                    return;
                }
                // A layer that is not yet live data has its loaded data cleared before it is
                // turned into a live channel.
                if (!CurrentLayer.IsLiveData)
                    CurrentLayer.ClearLayer();

                // Interface and baud rate are applied first, then the DBC list is replaced
                // (cleared first so no earlier files remain), then the basic components are
                // initialised, and only then does the layer go live.
                CAN.SetInterface();
                CAN.SetBaudRate();

                CAN.DBC_Files.Clear();
                CAN.AddDBCs(DBC_Files.ToList());

                CAN.InitializeBasicComponents();

                CurrentLayer.GoLive(true);
                if (!CurrentLayer.IsActive)
                    CurrentLayer.DeActivate(true);
                // If reading actually started, the UI is refreshed so the button reads Stop and
                // the boxes lock to the active settings.
                if (CAN.Reading)
                    CheckHardware_Button_Click(null, null);

                // Plot windows are re-checked once the layer has become a live channel.
                model.controller.CheckPlotWindows();
            }
        }

        /// <summary>
        /// Opens a multi-select DBC dialog and appends each chosen file that exists and is not
        /// already listed.
        /// </summary>
        private void Add_Button_Click(object sender, RoutedEventArgs e)
        {
            // Start folder precedence: working directory, replaced by DefaultBrowserPath unless it
            // is "Default" or missing, replaced in turn by lastDataFolder if that exists; with
            // both folders valid, lastDataFolder wins.
            string curDir = Directory.GetCurrentDirectory();
            if (model.DefaultBrowserPath != "Default" && Directory.Exists(model.DefaultBrowserPath))
                curDir = model.DefaultBrowserPath;
            if (Directory.Exists(model.lastDataFolder))
                curDir = model.lastDataFolder;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "DBC-Files (*.dbc)|*.dbc";
            dialog.Multiselect = true;
            dialog.InitialDirectory = curDir;
            dialog.FilterIndex = model.LastFilterIndex;
            
            if (dialog.ShowDialog() == true)
            {
                foreach (var file in dialog.FileNames)
                {
                    if (!File.Exists(file))
                        continue;
                    // Files whose full path is already listed are skipped; the comparison is exact
                    // string equality, so paths differing only in case are both added.
                    if (DBC_Files.Where(x => x.FullName == file.ToString()).Count() > 0)
                        continue;
                    FileInfo fileInfo = new FileInfo(file);
                    DBC_Files.Add(fileInfo);
                }
            }
        }

        /// <summary>
        /// Removes the grid's selected files from DBC_Files. The selection is copied into a
        /// separate list first, because removing from the bound collection changes SelectedItems
        /// while it is being read.
        /// </summary>
        private void Remove_Button_Click(object sender, RoutedEventArgs e)
        {
            if(DBC_Files_DataGrid.SelectedItems.Count > 0)
            {
                try
                {
                    List<string> selectedFiles = new List<string>();
                    for(int i = DBC_Files_DataGrid.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        // Each selected item is matched by its ToString() text against FullName,
                        // so this relies on the FileInfo having been built from a full path, as
                        // Add_Button_Click and InitializeByLayer do.
                        selectedFiles.Add(DBC_Files_DataGrid.SelectedItems[i].ToString());
                    }
            
                    foreach(string file in selectedFiles)
                    {
                        FileInfo toremove = DBC_Files.Where(x => x.FullName == file).FirstOrDefault();
                        if (toremove != null)
                            DBC_Files.Remove(toremove);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Clears only the window's list; the manager's DBC files stay until Connect or Apply.
        /// </summary>
        private void Clear_Button_Click(object sender, RoutedEventArgs e)
        {
            DBC_Files.Clear();
        }

        /// <summary>
        /// Replaces the current layer's DBC files with the window's list without reconnecting, then
        /// rebuilds the layer's live-data signal containers; with no layer or no manager nothing
        /// happens.
        /// </summary>
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentLayer == null || CurrentLayer.CAN_Man == null)
                return;

            // As in Connect, a layer that is not yet live data loses its loaded data first.
            if (!CurrentLayer.IsLiveData)
            {
                CurrentLayer.ClearLayer();
            }

            CurrentLayer.CAN_Man.DBC_Files.Clear();
            CurrentLayer.CAN_Man.AddDBCs(DBC_Files.ToList());
            CurrentLayer.UpdateSignalContainers_LiveData();
        }

        /// <summary>
        /// Takes the first newly selected layer, or null when the selection is emptied, and
        /// rebuilds the controls for it.
        /// </summary>
        private void Layer_Box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if(e.AddedItems.Count > 0)
                {
                    CurrentLayer = e.AddedItems[0] as LayerInfo;
                }
                else
                    CurrentLayer = null;
                InitializeByLayer();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Rebuilds the combo boxes and DBC grid for CurrentLayer. With no layer the three
        /// selections are cleared. Otherwise it warns for non-live structure types, ensures a
        /// manager exists, then either shows the fixed settings of a reading manager or reloads the
        /// API of an idle one, enumerates interfaces and rates, and restores the saved selections.
        /// </summary>
        private void InitializeByLayer()
        {
            try
            {
                if (CurrentLayer == null)
                {
                    Hardware_ComboBox.SelectedIndex = -1;
                    Interface_ComboBox.SelectedIndex = -1;
                    Baudrate_ComboBox.SelectedIndex = -1;
                    return;
                }
                if(LiveDataStructureTypes.Contains(CurrentLayer.StructureType))
                {
                    // no warning
                }
                else
                {
                    CustomMessageBox Message = new CustomMessageBox(
                        "Warning!\n" +
                        "Applying a Connection or DBC-files\n" +
                        "results in unloading data and\n" +
                        "transforming the Layer to a Live Channel.", MessageBoxImage.Exclamation)
                    {
                        Owner = this
                    };
                    Message.ShowDialog();
                }
                // After this call TempCANMan and CurrentLayer.CAN_Man refer to the same manager.
                InitializeCANMan(CurrentLayer);
                if(CurrentLayer.CAN_Man != null)
                {
                    SetUILayerReading(CurrentLayer.CAN_Man.Reading);

                    Hardware_ComboBox.ItemsSource = CurrentLayer.CAN_Man.VendorAPIList;

                    // TempCANMan is the layer's own manager here, so this checks whether the layer
                    // is currently reading.
                    if (TempCANMan.Reading)
                    {
                        // On this path the API is found by looking up its name in VendorAPIList,
                        // whereas the idle path uses the enum value directly as the index.
                        Hardware_ComboBox.SelectedIndex = CurrentLayer.CAN_Man.VendorAPIList.IndexOf(CurrentLayer.CAN_Man.SelectedAPI.ToString());
                        UpdateInterfacesList(CurrentLayer.CAN_Man.CANEnumerateInterfaces());
                        // While reading, UpdateBaudRateList ignores this list and shows only
                        // selectedBaudRate.label, just as UpdateInterfacesList shows only
                        // selectedHWInterface.label.
                        UpdateBaudRateList(new List<string>()
                        {
                            CurrentLayer.CAN_Man.selectedBaudRate.ToString()
                        }
                        );
                        // The grid is replaced with the manager's files so the window mirrors the
                        // active configuration.
                        DBC_Files.Clear();
                        foreach (string dbc in CurrentLayer.CAN_Man.DBC_Files)
                        {
                            DBC_Files.Add(new FileInfo(dbc));
                        }
                        return;
                    }
                    else
                    {
                        try
                        {
                            if (!CurrentLayer.CAN_Man.Reading)
                            {
                                // Unloading and reloading brings the loaded API in line with
                                // SelectedAPI before interfaces and rates are enumerated.
                                CurrentLayer.CAN_Man.CANUnloadAPI();
                                CurrentLayer.CAN_Man.CANLoadAPI();
                            }

                        }
                        catch (Exception ex)
                        {
                            Controller.LogError("ERROR in LoadLiveDataWindow.CANHdl_PropertyChanged SelectedAPI\n" + ex.Message);
                        }
                        try
                        {
                            UpdateInterfacesList(CurrentLayer.CAN_Man.CANEnumerateInterfaces());
                            UpdateBaudRateList(CurrentLayer.CAN_Man.CANEnumerateBaudRates());
                        }
                        catch (Exception ex)
                        {
                            Controller.LogError("ERROR in LoadLiveDataWindow.CANHdl_PropertyChanged LoadedAPI\n" + ex.Message);
                        }
                        // The enum value is used as the combo index, matching the cast done in
                        // Connect_Button_Click.
                        Hardware_ComboBox.SelectedIndex = (int)CurrentLayer.CAN_Man.SelectedAPI;
                        Baudrate_ComboBox.SelectedIndex = CurrentLayer.CAN_Man.selectedBaudRate.index;

                        DBC_Files.Clear();
                        foreach (string dbc in CurrentLayer.CAN_Man.DBC_Files)
                        {
                            DBC_Files.Add(new FileInfo(dbc));
                        }
                        
                    }
                    
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gives CurrentLayer a new CAN_Manager if it has none and stores LAYER's manager in
        /// TempCANMan; the null check uses CurrentLayer, so callers pass CurrentLayer, as
        /// InitializeByLayer does.
        /// </summary>
        public void InitializeCANMan(LayerInfo LAYER)
        {
            try
            {
                if (CurrentLayer.CAN_Man == null)
                {
                    CurrentLayer.CAN_Man = new CAN_Manager(model);
                }
                TempCANMan = LAYER.CAN_Man;
            }
            catch (Exception e)
            {
                Controller.LogError("ERROR in LoadLiveDataWindow.CANHdl_PropertyChanged\n" + e.Message);
            }
        }
        /// <summary>
        /// Reacts to manager property names: SelectedAPI reloads the API, LoadedAPI re-enumerates
        /// interfaces and baud rates, Interface only logs; the work is done on TempCANMan, and
        /// sender is used only for the log text.
        /// </summary>
        private void CanHdl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                CAN_Manager canHdl = TempCANMan;
                if (canHdl == null)
                {
                    // Thrown into the outer catch so a missing manager is logged instead of acted
                    // on.
                    throw new NullReferenceException();
                }
                switch (e.PropertyName)
                {
                    case "SelectedAPI":
                        try
                        {
                            canHdl.CANUnloadAPI();
                            canHdl.CANLoadAPI();
                            System.Console.WriteLine("Property Changed: " + e.PropertyName + " to " + (sender as CAN_Manager).SelectedAPI.ToString());
                        }
                        catch (Exception ex)
                        {
                            Controller.LogError("ERROR in LoadLiveDataWindow.CANHdl_PropertyChanged SelectedAPI\n" + ex.Message);
                        }

                        break;
                    case "LoadedAPI":
                        try
                        {
                            UpdateInterfacesList(canHdl.CANEnumerateInterfaces());

                            UpdateBaudRateList(canHdl.CANEnumerateBaudRates());
                            System.Console.WriteLine("Property Changed: " + e.PropertyName + " to " + (sender as CAN_Manager).LoadedAPI.ToString());
                        }
                        catch (Exception ex)
                        {
                            Controller.LogError("ERROR in LoadLiveDataWindow.CANHdl_PropertyChanged LoadedAPI\n" + ex.Message);
                        }
                        break;
                    case "Interface":
                        System.Console.WriteLine("Property Changed: " + e.PropertyName + " to " + (sender as CAN_Manager).LoadedAPI.ToString());
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Controller.LogError("ERROR in LoadLiveDataWindow.CANHdl_PropertyChanged\n" + ex.Message);
            }

        }

        /// <summary>
        /// Fills the baud-rate box. While reading it shows only the current label and disables the
        /// box. Otherwise "Select baudrate" is inserted at index 0, or "No baudrate available!"
        /// replaces an empty or null list, and the saved index is restored; rates [a, b] with saved
        /// index 2 give items [placeholder, a, b] and select b.
        /// </summary>
        private void UpdateBaudRateList(List<string> baudrate)
        {
            Baudrate_ComboBox.Items.Clear();
            if (CurrentLayer.CAN_Man != null && CurrentLayer.CAN_Man.Reading)
            {
                Baudrate_ComboBox.Items.Add(CurrentLayer.CAN_Man.selectedBaudRate.label);
                Baudrate_ComboBox.SelectedIndex = 0;
                Baudrate_ComboBox.IsEnabled = false;
                return;
            }
            else
            {
                Baudrate_ComboBox.IsEnabled = true;
                if (baudrate != null)
                {
                    // The placeholder is inserted into the caller's list itself, so the list
                    // passed in is changed.
                    if(baudrate.Count > 0)
                        baudrate.Insert(0, "Select baudrate");
                    else
                        baudrate.Add("No baudrate available!");
                }
                else
                {
                    baudrate = new List<string>();
                    baudrate.Add("No baudrate available!");
                }
                foreach (string baudrateinfo in baudrate)
                    Baudrate_ComboBox.Items.Add(baudrateinfo);
                // This branch needs CurrentLayer.CAN_Man to be non-null, since it reads the saved
                // baud-rate index from it.
                if (CurrentLayer.CAN_Man.selectedBaudRate.index >= 0)
                    Baudrate_ComboBox.SelectedIndex = CurrentLayer.CAN_Man.selectedBaudRate.index;
                else
                    Baudrate_ComboBox.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// Fills the interface box the same way as the baud-rate box, but restores the saved
        /// interface by its label, so it is re-selected even if its position in the enumerated list
        /// moved; if the label is not found, the placeholder at index 0 is selected.
        /// </summary>
        private void UpdateInterfacesList(List<string> interfaces)
        {
            try
            {
                Interface_ComboBox.Items.Clear();
                if (CurrentLayer.CAN_Man != null && CurrentLayer.CAN_Man.Reading)
                {

                    Interface_ComboBox.IsEnabled = false;
                    Interface_ComboBox.Items.Add(CurrentLayer.CAN_Man.selectedHWInterface.label);
                    Interface_ComboBox.SelectedIndex = 0;
                    return;
                }
                else
                {
                    Interface_ComboBox.IsEnabled = true;
                    if (interfaces != null)
                    {
                        if (interfaces.Count > 0)
                            interfaces.Insert(0, "Select an interface");
                        else
                            interfaces.Add("No interface detected");
                    }
                    else
                    {
                        interfaces = new List<string>();
                        interfaces.Add("No interface detected");
                    }
                    foreach (string interfaceinfo in interfaces)
                        Interface_ComboBox.Items.Add(interfaceinfo);
                    if (CurrentLayer.CAN_Man.selectedHWInterface.index >= 0)
                    {
                        string info = CurrentLayer.CAN_Man.selectedHWInterface.label;
                        int idx = Interface_ComboBox.Items.IndexOf(info);
                        if (idx >= 0)
                            Interface_ComboBox.SelectedIndex = idx;
                        else
                            Interface_ComboBox.SelectedIndex = 0;
                    }
                    else
                        Interface_ComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                Controller.LogError("ERROR in LoadLiveDataWindow.UpdateInterfacesList+\n" + e.Message);
            }
        }

        /// <summary>
        /// Writes the chosen vendor API into TempCANMan when it is not reading, reloads the API and
        /// refreshes the interface and baud-rate lists. Each step has its own try, so a failed load
        /// still refreshes the lists.
        /// </summary>
        private void Hardware_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null && e == null)
            {
                Hardware_ComboBox.SelectedItem = TempCANMan.SelectedAPI.ToString();
            }


            if (TempCANMan == null)
                return;
            try
            {
                if(!TempCANMan.Reading)
                {
                    var idx = (sender as ComboBox).SelectedIndex;
                    TempCANMan.SelectedAPI = (VendorAPI)idx;
                }
            }
            catch (Exception e1)
            {
                Controller.LogError("ERROR in LoadLiveDataWindow.HardwareAPI_Box_SelectionChanged\n" + e1.Message);
            }
           
            try
            {
                CAN_Manager canHdl = TempCANMan;
                if (canHdl == null)
                {
                    throw new System.NullReferenceException();
                }
                try
                {
                    if (!TempCANMan.Reading)
                    {
                        canHdl.CANUnloadAPI();
                        canHdl.CANLoadAPI();
                        // If the API ends up as NONE the hardware box is reset to index 0.
                        if (canHdl.SelectedAPI == VendorAPI.NONE)
                            Hardware_ComboBox.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    Controller.LogError("ERROR in LoadLiveDataWindow.CANHdl_PropertyChanged SelectedAPI\n" + ex.Message);
                }
               
                try
                {
                    UpdateInterfacesList(canHdl.CANEnumerateInterfaces());
                    UpdateBaudRateList(canHdl.CANEnumerateBaudRates());
                }
                catch (Exception ex)
                {
                    Controller.LogError("ERROR in LoadLiveDataWindow.CANHdl_PropertyChanged LoadedAPI\n" + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Controller.LogError("ERROR in LoadLiveDataWindow.CANHdl_PropertyChanged\n" + ex.Message);
            }
        }

        /// <summary>
        /// Only logs the selected index; the chosen interface is read from the box in
        /// Connect_Button_Click.
        /// </summary>
        private void Interfaces_Box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox box = sender as ComboBox;
                Console.WriteLine("HWInterfaces_Box_SelectionChanged : " + box.SelectedIndex);
            }
            catch (Exception ex)
            {
                Controller.LogError("ERROR in LoadLiveDataWindow. HWInterfaces_Box_SelectionChanged:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Only logs; the baud rate is likewise read from the box in Connect_Button_Click.
        /// </summary>
        private void Baudrate_Box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox box = sender as ComboBox;
            Console.WriteLine("Baudrate_Box_SelectionChanged : " + box.SelectedIndex);
        }
        /// <summary>
        /// Only logs the selected index, like Interfaces_Box_SelectionChanged.
        /// </summary>
        private void Interface_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox box = sender as ComboBox;
                Console.WriteLine("HWInterfaces_Box_SelectionChanged : " + box.SelectedIndex);
            }
            catch (Exception ex)
            {
                Controller.LogError("ERROR in LoadLiveDataWindow. HWInterfaces_Box_SelectionChanged:\n" + ex.Message);
            }


        }

        /// <summary>
        /// Update UI Elements based on Layer to be read.
        /// </summary>
        /// <param name="reading"></param>
        private void SetUILayerReading(bool reading)
        {
            // The interface and baud-rate boxes are locked separately by UpdateInterfacesList and
            // UpdateBaudRateList.
            if (reading)
            {
                Connect_Button.Content = "Stop";
                Hardware_ComboBox.IsEnabled = false;
            }
            else
            {
                Connect_Button.Content = "Connect";
                Hardware_ComboBox.IsEnabled = true;
            }
        }

        /// <summary>
        /// When hardware index 1 or 2 is selected, refreshes the reading state and both lists from
        /// the current layer's manager; index 0 or no selection leaves the UI unchanged. Both
        /// branches do the same work.
        /// </summary>
        private void CheckHardware_Button_Click(object sender, RoutedEventArgs e)
        {
            if (Hardware_ComboBox.SelectedIndex > 0)
            {
                if (Hardware_ComboBox.SelectedIndex == 1)
                {
                    SetUILayerReading(CurrentLayer.CAN_Man.Reading);

                    UpdateInterfacesList(CurrentLayer.CAN_Man.CANEnumerateInterfaces());
                    UpdateBaudRateList(CurrentLayer.CAN_Man.CANEnumerateBaudRates());
                }
                if (Hardware_ComboBox.SelectedIndex == 2)
                {
                    SetUILayerReading(CurrentLayer.CAN_Man.Reading);

                    UpdateInterfacesList(CurrentLayer.CAN_Man.CANEnumerateInterfaces());
                    UpdateBaudRateList(CurrentLayer.CAN_Man.CANEnumerateBaudRates());
                }
            }
        }
    }
}
