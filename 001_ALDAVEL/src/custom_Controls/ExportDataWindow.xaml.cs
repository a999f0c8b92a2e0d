/*
 * Lets the user pick signals of one data layer and write them, resampled onto an evenly spaced
 * time grid, to a MAT file through csmatio's MatFileWriter. Source is filtered into ViewList for
 * the signal list. Selecting a signal copies it into Signals_To_Export, which is filtered into
 * ViewList_Export for the export list, and Delete or a double-click removes it again. On export,
 * virtual channels are rebuilt through the controller and entries without values are dropped. A
 * Time vector is then built from the slider range and LoggingRate, and TransformSignalToData
 * samples each signal at those times. The progress properties raise change notifications so bound
 * controls can follow each stage.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using csmatio.types;
using csmatio.io;
using System.Windows.Forms.VisualStyles;

namespace ALDAVEL.custom_Controls
{
    [Obsolete("Not used any more", true)]
    public partial class ExportDataWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Initialised with an empty delegate so OnPropertyChanged can invoke the event without a
        /// null check when no handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        Model model;
        private LayerInfo Layer;
        public bool StartAtZero { get; set; } = false;
        public double Minimum=0;
        public double Maximum=100;
        /// <summary>
        /// Spacing in seconds of the exported time grid; together with the slider range it sets the
        /// number of samples written.
        /// </summary>
        public double LoggingRate { get; set; } = 0.01;

        private SolidColorBrush SignalFontBrush => Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
        private SolidColorBrush VCFontBrush => Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush;

        private double m_ProgressValue = 0;
        private string m_ProgressbarText = "";
        /// <summary>
        /// Each set raises ProgressbarText as well, because that text embeds the current
        /// percentage, then calls the controller's AllowUIToUpdate.
        /// </summary>
        public double ProgressValue
        {
            get { return m_ProgressValue; }
            set
            {
                m_ProgressValue = value;
                
                OnPropertyChanged("ProgressValue");
                OnPropertyChanged("ProgressbarText");
                model.controller.AllowUIToUpdate();
            }
        }
        public string ProgressbarText
        {
            // Composes the stage label with the value, e.g. label "Converting: " and value 66.666
            // give "Converting:  66.67%".
            get { return m_ProgressbarText + " " + ProgressValue.ToString("0.00") + "%"; }
            set { m_ProgressbarText = value; OnPropertyChanged("ProgressbarText"); }
        }

        /// <summary>
        /// Full list of candidate signals; ViewList holds only those passing the signal filter box.
        /// </summary>
        private List<myItem> Source = new List<myItem>();

        private ObservableCollection<myItem> m_ViewList = new ObservableCollection<myItem>();
        private ObservableCollection<myItem> m_ViewList_Export = new ObservableCollection<myItem>();

        /// <summary>
        /// Signals chosen for export, in the order they were added; ViewList_Export is its filtered
        /// view.
        /// </summary>
        private ObservableCollection<myItem> Signals_To_Export { get; set; } = new ObservableCollection<myItem>();
        private ObservableCollection<myItem> ViewList { get => m_ViewList; set => m_ViewList = value; }
        private ObservableCollection<myItem> ViewList_Export { get => m_ViewList_Export; set => m_ViewList_Export = value; }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public ExportDataWindow()
        {
        }

        /// <summary>
        /// List entry pairing a display name with its payload, which may be a MySignal, a
        /// VCDefinition or a plain name string.
        /// </summary>
        private class myItem
        {
            public string Name { get; set; } = "";
            public Brush BorderBrush { get; set; } = Brushes.Transparent;
            public SolidColorBrush SignalFontBrush => Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
            public SolidColorBrush VCFontBrush => Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush;
            /// <summary>
            /// The brush doubles as a type marker: virtual channels with values get the VC brush
            /// and those without get red. VCDefinition payloads also get the VC brush, and
            /// everything else gets the default brush. The exact GetType comparisons mean
            /// subclasses of MySignal or VCDefinition fall back to the default brush.
            /// </summary>
            public SolidColorBrush Foreground
            {
                get
                {
                    SolidColorBrush resultBrush = SignalFontBrush;
                    if (Data != null)
                    {
                        if (Data.GetType() == typeof(MySignal))
                        {
                            MySignal mySignal = Data as MySignal;
                            if (mySignal != null)
                                if (mySignal.IsVirtualChannel)
                                    if (mySignal.Values != null)
                                        resultBrush = VCFontBrush;
                                    else
                                        resultBrush = Brushes.Red;
                        }
                        else if (Data.GetType() == typeof(VCDefinition))
                        {
                            resultBrush = VCFontBrush;
                        }

                    }
                    return resultBrush;
                }
            }
            public object Data { get; set; }
            public override string ToString()
            {
                return Name;
            }
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on each selection change in the signal list and does nothing until both a selection
        /// and a layer exist.
        /// </summary>
        private void addItemToExport(object sender, SelectionChangedEventArgs e)
        {
            if (Signal_ListBox.SelectedItem == null || Layer == null)
                return;

            myItem newSig = Signal_ListBox.SelectedItem as myItem;
            myItem newItem = new myItem();
            newItem.Name = newSig.Name;

            // Only items painted with the VC brush are built into signals here; for other items
            // Data stays null and the type check below skips them.
            if (newSig.Foreground == VCFontBrush)
            {
                // Layer numbers are one-based while the controller takes a zero-based layer index,
                // hence the minus one.
                newItem.Data = model.controller.CreateVCSignal(newSig.Name, Layer.Number - 1);
                if (newItem.Data == null)
                    newItem.Data = new MySignal { Name = newSig.Name, Values = null, IsVirtualChannel = true};
            }
            // The name check keeps each signal at most once in the export list.
            if (newItem.Data != null && newItem.Data.GetType() == typeof(MySignal) && Signals_To_Export.Where(x => x.Name == newItem.Name).Count() == 0)
            {
                Signals_To_Export.Add(newItem);
                Export_ListBox_FilterList();
            }
        }

        /// <summary>
        /// Adds every source entry not yet listed by name. Virtual channels carry their definition
        /// and other entries carry only their name, so export must resolve them later.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (myItem item in Source)
            {
                if (Signals_To_Export.Where(x => x.Name == item.Name).Count() == 0)
                    if (item.Foreground == VCFontBrush)
                    {
                        myItem newitem = new myItem() { Name = item.Name, Data = model.VirtualChannel_Definitions.Where(x => x.Name == item.Name).FirstOrDefault() };
                        Signals_To_Export.Add(newitem);
                    }
                    else
                    {
                        myItem newitem = new myItem() { Name = item.Name, Data = item.Name };
                        Signals_To_Export.Add(newitem);
                    }
            }
            Export_ListBox_FilterList();
        }

        /// <summary>
        /// After deleting, keeps the selection at the same visible position if a later item exists,
        /// otherwise moves it back one. For example, deleting the last of three visible items
        /// selects index 1.
        /// </summary>
        private void Export_ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if ((sender as ListBox).SelectedItem != null)
                {
                    myItem currentitem = (sender as ListBox).SelectedItem as myItem;
                    int index = Signals_To_Export.IndexOf(currentitem);
                    int viewindex = ViewList_Export.IndexOf(currentitem);
                    if (ViewList_Export.Count > viewindex + 1)
                        viewindex = viewindex;
                    else if (viewindex > 0)
                        viewindex--;
                    Signals_To_Export.Remove(currentitem);
                    Export_ListBox_FilterList();
                    Export_ListBox.SelectedIndex = viewindex;
                }
            }
        }
        private void Export_ListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Signals_To_Export.Remove((sender as ListBox).SelectedItem as myItem);
            Export_ListBox_FilterList();
        }

        /// <summary>
        /// Export runs in stages, each restarting the progress value: rebuild virtual channels,
        /// drop unusable entries, build the time grid, convert each signal, then write the file.
        /// </summary>
        private void Export_Button_Click(object sender, RoutedEventArgs e)
        {
            if (Signals_To_Export.Count == 0)
                return;
            string filename = "";
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            if (model.lastDataFolder != "")
                saveFileDialog1.InitialDirectory = model.lastDataFolder;

            saveFileDialog1.AddExtension = true;
            saveFileDialog1.DefaultExt = ".TKS";

            if (saveFileDialog1.ShowDialog(this) == true)
            {
                filename = saveFileDialog1.FileName;
                int layer = Layer.Number - 1;
                ProgressValue = 0;
                ProgressbarText = "Loading Signals:";
                for (int i = 0; i < Signals_To_Export.Count; i++)
                {
                    // Reports completion after each item, e.g. with 3 items: 33.33, 66.67, 100.
                    ProgressValue = ((double)(i+1) / (double)Signals_To_Export.Count)*100.0;
                    myItem item = Signals_To_Export[i];
                    // Retries only entries that lack a valued MySignal and are marked as virtual
                    // channels; other incomplete entries stay as they are and are removed next.
                    if (item.Data == null || item.Data.GetType() != typeof(MySignal) || (item.Data as MySignal).Values==null)
                        if (item.Foreground == VCFontBrush)
                        {
                            item.Data = model.controller.CreateVCSignal(item.Name, Layer.Number - 1);
                        }
                }
                ProgressValue = 0;
                ProgressbarText = "Removing Signals with Errors";
                List<myItem> ErrorSigs = Signals_To_Export.Where(x => x.Data == null || x.Data.GetType() != typeof (MySignal) || (x.Data as MySignal).Values == null).ToList();
                // Walks the error list backwards, so the progress value falls from (n-1)/n*100 to
                // 0.
                for (int i = ErrorSigs.Count()-1; i >=0; i--)
                {
                    ProgressValue = (double)i / (double)ErrorSigs.Count()*100;
                    Signals_To_Export.Remove(ErrorSigs[i]);
                }

                List<MLArray> exportLst = new List<MLArray>();
                // Truncating division, e.g. range 2 to 10 s at 0.01 s gives 800 samples, 2.00
                // through 9.99; a range shorter than one step yields 0 and aborts.
                int length = (int)((TimeSlider.UpperValue - TimeSlider.LowerValue) / LoggingRate);
                if (length == 0)
                {
                    MessageBox.Show("Time min. and max. can not be the same!");
                    return;
                }
                double[] timevector = new double[length];
                // With StartAtZero the first element keeps its default 0, so the grid is built
                // from zero.
                if (StartAtZero == false)
                    timevector[0] = TimeSlider.LowerValue;
                for (int i = 1; i < timevector.Length; i++)
                    timevector[i] = timevector[i - 1] + LoggingRate;
                MLDouble timeVector = new MLDouble("Time", timevector, timevector.Length);
                exportLst.Add(timeVector);
                // Shifts the grid by the lower slider bound so signals are sampled at their actual
                // times.
                if (StartAtZero == true)
                {
                    for (int i = 0; i < timevector.Length; i++)
                        timevector[i] += TimeSlider.LowerValue;
                }

                for (int i = 0; i < Signals_To_Export.Count; i++)
                {
                    ProgressValue = (1 + i) / (Double)Signals_To_Export.Count * 100;
                    ProgressbarText = "Converting: ";
                    double[] data = TransformSignalToData(Signals_To_Export[i].Data as MySignal, timevector);
                    MLDouble mlSignal = new MLDouble(Signals_To_Export[i].Name, data, data.Length);
                    exportLst.Add(mlSignal);
                }

                //Write all gathered Data into a .mat file at the given location
                ProgressbarText = "Writing... ";
                ProgressValue = 0.0;
                // Constructing the writer writes the collected arrays, the Time vector followed by
                // one array per signal, to the chosen file.
                MatFileWriter matFile = new MatFileWriter(filename, exportLst, false);
                ProgressbarText = "Completed";
                ProgressValue = 100;
            }
        

        }
        public void ShowDialog(Model model, LayerInfo layer)
        {
            this.ShowDialog();
        }
        /// <summary>
        /// Returns one value per entry of timevector, mapping each requested time to an index in
        /// the signal's own time stamps via getTimeIndex.
        /// </summary>
        private double[] TransformSignalToData(MySignal Signal, double[] timevector)
        {
            double[] retData = new double[timevector.Length];
            float[] OriginalTime = model.controller.GetTimeVectorFromSignal(Signal);
            for (int i = 0; i< timevector.Length; i++)
                switch (Layer.StructureType)
                {
                    // CAN data is sparse, so an index outside the value range repeats the previous
                    // sample, and the very first sample becomes NaN.
                    case Model.StructureTypes.CAN:
                        int timeStampIndex = model.controller.getTimeIndex((float)timevector[i], OriginalTime, false);

                        // An empty signal leaves this sample at its default 0.
                        if (Signal.Values.Count() == 0)
                            break;
   
                        if (timeStampIndex >= 0 && timeStampIndex < Signal.Values.Length)
                            retData[i] = Signal.Values[timeStampIndex];
                        else if (i > 0)
                        {
                            retData[i] = retData[i - 1];
                        }
                        else
                            retData[i] = double.NaN;
                    

                    break;
                    default:
                    // Other structure types index the values directly with no range check, relying
                    // on getTimeIndex to return a valid index.
                    retData[i] = Signal.Values[model.controller.getTimeIndex((float)(timevector[i]), OriginalTime, false)];

                    break;
                }
            return retData;
        }
    

        /// <summary>
        /// Rebuilds ViewList from Source, keeping names that match the filter box text, then
        /// refreshes the list box.
        /// </summary>
        private void Signal_ListBox_FilterList()
        {
            int currentcount = Signal_ListBox.Items.Count;
            ViewList.Clear();
            foreach (myItem aCol in Source)
            {

                if (Controller.StringFilterCompare(aCol.Name, Signal_Filter_Box.Text))
                {
                    ViewList.Add(aCol);
                }
            }
            OnPropertyChanged("ViewList");
            Signal_ListBox.Items.Refresh();
        }
        /// <summary>
        /// Rebuilds ViewList_Export from Signals_To_Export using the export filter box; every add
        /// and remove above calls it so the view stays in step.
        /// </summary>
        private void Export_ListBox_FilterList()
        {
            int currentcount = Export_ListBox.Items.Count;
            ViewList_Export.Clear();
            foreach (myItem aCol in Signals_To_Export)
            {

                if (Controller.StringFilterCompare(aCol.Name, Export_Filter_Box.Text))
                {
                    ViewList_Export.Add(aCol);
                }
            }
            OnPropertyChanged("ViewList_Export");
        }
    }
}
