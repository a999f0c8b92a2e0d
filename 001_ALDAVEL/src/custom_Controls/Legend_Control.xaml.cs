namespace ALDAVEL.custom_Controls
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Interaktionslogik für Legend_Control.xaml
    /// </summary>
    public partial class Legend_Control : UserControl, INotifyPropertyChanged
    {
        public Model model;              // model instance

        /// <summary>
        /// Set the content of the legend.
        /// </summary>
        /// <param name="Signals">Bindingsource, which will be used to show the signals as rows.</param>
        public void SetSignals(ObservableCollection<SignalCluster> Signals)
        {
            Clusters = Signals;
            Legend.ItemsSource = Signals;
        }

        /// <summary>
        /// Sets the window, which will be effected by opening new signal pages
        /// </summary>
        /// <param name="Hostwindow"></param>
        public void SetHostWindow(UserControl Hostwindow)
        {
            //this must be set correctly
            m_HostWindow = Hostwindow;
        }

        /// <summary>
        /// Sets the window id. This can be used to define groups of signals. Only signals with the same id can be dragged into window. 
        /// </summary>
        /// <param name="ID">Window or GroupID</param>
        public void SetID(string ID)
        {
            m_windowID = ID;
        }
        public string YAxisLayout
        {
            //this property is used to forward the binding from the spacer page, because the spacer page has no visual box, which is able to give a direct binding to the view models properties 
            get
            {
                if (YAxisPlotMode == YAxisPlotModes.Manual) return "Manual";
                else return "Parallel";
            }
            set
            {
                // Strings other than "Manual" and "Parallel" leave the mode as it is. The getter
                // reports every mode except Manual as "Parallel".
                if (value == "Manual") YAxisPlotMode = YAxisPlotModes.Manual;
                else if (value == "Parallel") YAxisPlotMode = YAxisPlotModes.Parallel;
            }
        }

        public ObservableCollection<SignalCluster> Clusters
        {
            get; set;
        }

        public Brush BackgroundBrush
        {
            get { return m_BackgroundBrush; }
            set
            {
                Brush BGBrush = value;

                // A null value needs model to be set through SetModel first, otherwise the default
                // cannot be resolved.
                if (value is null)   //sets the background to the default value. Default depends on Model.DefaultBackground (setting of optionspage)
                {
                    if (model.DefaultBackground == "White") BGBrush = Brushes.White; else BGBrush = Brushes.Black;
                }

                // This is a reference comparison. Only the Brushes.White instance selects the
                // light scheme, and any other brush, even one that is white, gets the dark scheme.
                if (BGBrush == Brushes.White)
                {
                    BrushConverter bc = new BrushConverter();
                    Brush tmp = (Brush)bc.ConvertFromString("#0071EB");
                    // The XAML reads FontColor and BackgroundBrush through DynamicResource.
                    // Replacing the resource entries recolours the list, rows and selection border
                    // at once.
                    Resources["FontColor"] = tmp;
                    Color tmpColor = Color.FromArgb(255, 77, 180, 200);
                    Resources["BackgroundBrush"] = BGBrush;
                }
                else
                {
                    BrushConverter bc = new BrushConverter();
                    Brush tmp = (Brush)bc.ConvertFromString("#FF4DCEFF");
                    Resources["FontColor"] = tmp;
                    Resources["BackgroundBrush"] = Brushes.Black;
                }
                // Storing value rather than BGBrush keeps null in the getter for the default
                // choice, and getColor relies on that.
                m_BackgroundBrush = value;                                  //sets the backing value to the real value. (backing value might be null but the local BGBrush not)
                BackgroundBrushChanged(this, new BackgroundBrushChangedEventArgs(BackgroundBrush));     //raises the BackgroundBrushChanged event
            }
        }

        private float m_MinRange { get; set; }
        private float m_MaxRange { get; set; }

        /// <summary>
        /// true when the gui elements are changed by the refresh lines algorithm. Prevents then an unnecessary refresh trigger because refresh trigger happens at PropertyChanged event of SignalCluster object.
        /// </summary>
        public bool IsRefreshing { get; private set; }

        #region events to make this control mvvm compliant
        public event PropertyChangedEventHandler PropertyChanged;   //Event handler for PropertyChanged event (to make this class mvvm compliant)
        #endregion

        #region public events
        /// <summary>
        /// Occurs when MVVM compliant properties changed
        /// </summary>
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged(string propertyName)
        {
            if ((PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public class SignalParamsChangedEventArgs : EventArgs
        {
            private ObservableCollection<SignalCluster> m_SelectedSignals;

            public SignalParamsChangedEventArgs(ObservableCollection<SignalCluster> NewSignals)
            {
                m_SelectedSignals = NewSignals;
            }

            public ObservableCollection<SignalCluster> SelectedSignals { get { return m_SelectedSignals; } }
        }
        public class SignalListChangedEventArgs : EventArgs
        {
            private List<SignalCluster> m_ActiveSignals;
            private List<SignalCluster> m_RemovedSignals;

            public SignalListChangedEventArgs(List<SignalCluster> ActiveSignals, List<SignalCluster> RemovedSignals)
            {
                m_ActiveSignals = ActiveSignals;
                m_RemovedSignals = RemovedSignals;
            }
            public List<SignalCluster> RemovedSignals { get { return m_RemovedSignals; } }
            public List<SignalCluster> ActiveSignals { get { return m_ActiveSignals; } }
        }
        public class ClusterRemovedEventArgs : EventArgs
        {
            private List<SignalCluster> m_RemovedClusters;

            public ClusterRemovedEventArgs(List<SignalCluster> RemovedClusters)
            {
                m_RemovedClusters = RemovedClusters;
            }
            public List<SignalCluster> RemovedClusters { get { return m_RemovedClusters; } }
        }
        public class BackgroundBrushChangedEventArgs : EventArgs
        {
            private Brush m_Background;
            public BackgroundBrushChangedEventArgs(Brush BackgroundBrush)
            {
                m_Background = BackgroundBrush;
            }
            public Brush Background
            {
                get { return m_Background; }
            }
        }
        /// <summary>
        /// Subscribers tell the menu actions apart by these literal strings, so changing a string
        /// breaks the subscriber that matches on it.
        /// </summary>
        public class ContextMenuFunctionClickedEventArgs : EventArgs
        {
            private string m_FunctionName;
            public ContextMenuFunctionClickedEventArgs(string FunctionName)
            {
                m_FunctionName = FunctionName;
            }
            public string FucntionName
            {
                get { return m_FunctionName;}
            }
        }
        public class DesiredSizeChangedEventArgs : EventArgs
        {
            private double m_TotalWidth = 0;
            public DesiredSizeChangedEventArgs(double value) {
                m_TotalWidth = value;
            }
            public double TotalWidth
            {
                get { return m_TotalWidth; }
            }
        }
        public delegate void BackgroundBrushChangedHandler(object source, BackgroundBrushChangedEventArgs e);
        public delegate void ClusterRemovedHandler(object source, ClusterRemovedEventArgs e);
        public delegate void ContextMenuFunctionClickedHandler(object source, ContextMenuFunctionClickedEventArgs e);
        public delegate void DesiredSizeChangedHandler(object source, DesiredSizeChangedEventArgs e);
        public delegate void SignalListChangedHandler(object source, SignalListChangedEventArgs e);
        public delegate void SignalParamsChangedHandler(object source, SignalParamsChangedEventArgs e);

        public event SignalParamsChangedHandler SignalParamsChanged;
        public event SignalListChangedHandler SignalListChanged;
        public event ClusterRemovedHandler ClusterRemoved;
        public event BackgroundBrushChangedHandler BackgroundBrushChanged;
        public event ContextMenuFunctionClickedHandler ContextMenuFunctionClicked;
        public event DesiredSizeChangedHandler DesiredSizeChanged;

        #endregion

        #region private var
        private bool m_IsReordering = false;
        private UserControl m_HostWindow = null;    //Control, where the signal parameter page should appear, if opened from the legend directly.
        /// <summary>
        /// Drags are accepted only between legends with equal IDs. Legends that never call SetID
        /// all share "NotSet".
        /// </summary>
        private string m_windowID = "NotSet";       //Windows ID, used to identify the window onto which signals should be dropped.

        //backing variables for SpacerPageServices
        private Visibility m_Contextmenu_AlwaysFullRangeItemVisibility = Visibility.Collapsed;
        private Visibility m_Contextmenu_ResetLineColorItemVisibility = Visibility.Collapsed;
        private Visibility m_Contextmenu_SetLayoutItemVisibility = Visibility.Collapsed;

        private float m_LegendSignalNameCutOffSize = 20;
        private double m_LegendSignalNameActualWidth = 120;
        private double m_LegendSignalValueActualWidth = 120;

        private YAxisPlotModes YAxisPlotMode = YAxisPlotModes.Manual;

        private Random RandomNumber = new Random();
        private UserControl ParentPlot = null;

        private bool HighlightFlag = true;

        private Brush m_BackgroundBrush = null; //used to cache the value from the BackgroundBrush set which will be returned when the getter is called.

        private bool VDOffsetMode = false;
        private double startx = double.NaN;
        #endregion

        /// <summary>
        /// Gets whether the legend is currently reordering its signals
        /// </summary>
        public bool IsReordering
        {
            get { return m_IsReordering; }
        }

        /// <summary>
        /// Get needed Plotwindow for Signal parameter form
        /// </summary>
        public UserControl HostWindow
        {
            get { return m_HostWindow; }
        }
        /// <summary>
        /// Gets the id, which is used for grouping signals onto multiple legends
        /// </summary>
        public string WindowID
        {
            get { return m_windowID; }
        }

        /// <summary>
        /// Gets or sets the visibility of the intial context menu item 'AlwaysFullRange'. Useful for demostration of only specific behaviour.
        /// </summary>
        public Visibility Contextmenu_AlwaysFullRangeItemVisibility
        {
            get { return m_Contextmenu_AlwaysFullRangeItemVisibility; }
        }
        /// <summary>
        /// No PropertyChanged is raised here. A change made after the menu binding has read the
        /// value does not show.
        /// </summary>
        public void SetContextmenu_AlwaysFullRangeItemVisibility(Visibility value)
        {
            m_Contextmenu_AlwaysFullRangeItemVisibility = value;
        }
        /// <summary>
        /// Gets or sets the visibility of the intial context menu item 'Reset signal color'. Useful for demostration of only specific behaviour.
        /// </summary>
        public Visibility Contextmenu_ResetLineColorItemVisibility
        {
            get { return m_Contextmenu_ResetLineColorItemVisibility; }
        }
        public void SetContextmenu_ResetLineColorItemVisibility(Visibility value)
        {
            m_Contextmenu_ResetLineColorItemVisibility = value;
        }
        /// <summary>
        /// Gets or sets the visibility of the intial context menu item 'Custom Layout'. Useful for demostration of only specific behaviour.
        /// </summary>
        public Visibility Contextmenu_SetLayoutItemVisibility
        {
            get { return m_Contextmenu_SetLayoutItemVisibility; }
        }
        public void SetContextmenu_SetLayoutItemVisibility(Visibility value)
        {
            m_Contextmenu_SetLayoutItemVisibility = value;
        }
        /// <summary>
        /// Gets or sets the value when signal trimming should appear. 0 = No trimming, 5 = small trimming, 10 = full trimming
        /// </summary>
        public float LegendSignalNameCutOffSize
        {
            get { return m_LegendSignalNameCutOffSize; }
            set
            {
                m_LegendSignalNameCutOffSize = value;
                NotifyPropertyChanged("LegendSignalNameCutOffSize");
            }
        }
        /// <summary>
        /// Gets or sets the width of the signal name column
        /// </summary>
        public double LegendSignalNameActualWidth
        {
            get { return m_LegendSignalNameActualWidth; }
            set
            {
                m_LegendSignalNameActualWidth = value;
                NotifyPropertyChanged("LegendSignalNameActualWidth");
            }
        }
        /// <summary>
        /// Gets or sets the width of the signal value column
        /// </summary>
        public double LegendSignalValueActualWidth
        {
            get { return m_LegendSignalValueActualWidth; }
            set
            {
                m_LegendSignalValueActualWidth = value;
                NotifyPropertyChanged("LegendSignalValueActualWidth");
            }
        }
        /// <summary>
        /// Get MinColumn Signalvalues
        /// </summary>
        public bool ShowMin
        {
            get
            {
                return DisplayMin.IsChecked;
            }
        }
        public float MinRange { get; set; } = 0;
        public float MaxRange { get; set; } = 0;

        /// <summary>
        /// Get Max Column Signalvalues
        /// </summary>
        public bool ShowMax
        {
            get
            {
                return DisplayMax.IsChecked;
            }
        }
        /// <summary>
        /// Get Delta Column Signalvalues
        /// </summary>
        public bool ShowDelta
        {
            get
            {
                return DisplayDelta.IsChecked;
            }
        }
        /// <summary>
        /// Get Average Column Signalvalues
        /// </summary>
        public bool ShowAverage
        {
            get
            {
                return DisplayAverage.IsChecked;
            }
        }


        private bool KeepSignalColors
        {
            get
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // Read from the exe config on every access, and the comparison ignores case. The
                // KeepSignalColors key must exist in appSettings.
                bool IsAppSettingsTrue = config.AppSettings.Settings["KeepSignalColors"].Value.ToUpper() == "TRUE";
                return IsAppSettingsTrue;
            }
        }
        #region public methods
        public Legend_Control()
        {
            //Activation of Components (see Legend_Control.xaml)
            this.InitializeComponent();
            // The XAML bindings, including the context menu Visibility bindings, resolve against
            // this control itself.
            this.DataContext = this;

            LegendSignalNameCutOffSize = 0;

            //Register to column width change event
            foreach (GridViewColumn gridViewColumn in LegendHeader.Columns)
            {
                ((INotifyPropertyChanged)gridViewColumn).PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(GridViewColumn.ActualWidth))
                    {
                    }
                };
            }

            //register to local Notification Event
            PropertyChanged += (s, e) =>
            {
                if(e.PropertyName=="Signals") Legend.Items.Refresh();
            };
        }
        /// <summary>
        /// Wires the model and the mouse handlers. Must run before any BackgroundBrush = null,
        /// signal click or colour request, because these all read model.
        /// </summary>
        public void SetModel(Model model)
        {
            //Activation of Components (see Legend_Control.xaml)
            this.InitializeComponent();
            // Clearing ItemsSource first forces the list to rebind even if Clusters is the same
            // instance.
            Legend.ItemsSource = null;
            Legend.ItemsSource = Clusters;
            Legend.DataContext = this;
            Legend.SelectionMode = SelectionMode.Extended;
            this.model = model;
            Legend.MouseDoubleClick += this.LegendMouseDoubleClick;

            // ListViewItem marks its own left clicks handled during selection, so this handler
            // mostly sees clicks that no row took, and those clear the selection.
            Legend.MouseLeftButtonDown += (s,e) => {
                Legend.SelectedItems.Clear();
            };
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("MenuItem_Click"));
            // Resetting colours raises two events: "MenuItem_Click" here, then
            // "SetDefaultSignalColor_Click" from SetDefaultSignalColor.
            SetDefaultSignalColor();
        }
        private void BackgroundToBlack_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("BackgroundToBlack_Click"));
            BackgroundBrush = Brushes.Black;
        }
        private void BackgroundToWhite_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("BackgroundToWhite_Click"));
            BackgroundBrush = Brushes.White;
        }
        private void BackgroundToDefault_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("BackgroundToDefault_Click"));
            BackgroundBrush = null;
        }

        /// <summary>
        /// Delegated event handler to process a single or double left mouse click on the empty space in the displayed legend. A select signal dialogue will start.
        /// </summary>
        private void LegendMouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            // Clicks on anything other than a row Border, such as empty space or cell text, open
            // signal selection only if a host window is set.
            if (e.OriginalSource.GetType() != typeof(Border))
            {
                if (HostWindow is null) return;
                var ret = new NewSignalParameterPage().ShowDialog(HostWindow);
                // A null result means the dialog was cancelled, and nothing is raised.
                if (ret != null)
                {
                    SignalParamsChanged(this, new SignalParamsChangedEventArgs(ret));
                }
            }
            else if (e.OriginalSource.GetType() == typeof(Border) && (e.OriginalSource as Border).TemplatedParent.GetType() == typeof(ListViewItem))
            {
                var ret = new NewSignalParameterPage().ShowDialog(HostWindow);
                if (ret != null)
                {
                    SignalParamsChanged(this, new SignalParamsChangedEventArgs(ret));
                }
            }
        }
        private void SelectSignals_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("SelectSignals_Click"));
        }
        public void MinColumnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The event fires before the column and check state change, so handlers still see the
            // old ShowMin value.
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("MinColumnAdd_Click"));
            // The menu item's check state records whether the column exists, and ShowMin and the
            // other Show properties read it. Adding a column without setting the check would break
            // removal and those properties.
            if (!(sender as MenuItem).IsChecked)
            {
                //if not yet existing, add the column
                LegendAddHeader("Min.");
                (sender as MenuItem).IsChecked = true;
            }
            else
            {
                // Finds the column by its header text, so it finds the one added by
                // LegendAddHeader whatever its position. The loop stops after the first match.
                for (int i = 0; i < ((GridView)Legend.View).Columns.Count; i++)
                    if (((GridView)Legend.View).Columns[i].Header.ToString() == "Min.")
                    {
                        ((GridView)Legend.View).Columns.RemoveAt(i);
                        break;
                    }
                (sender as MenuItem).IsChecked = false;
            }
            AutoSetLegendSize();
        }

        public void DeltaColumnAdd_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("DeltaColumnAdd_Click"));
            if (!(sender as MenuItem).IsChecked)
            {
                //if not yet existing, add the column
                LegendAddHeader("Delta");
                (sender as MenuItem).IsChecked = true;
            }
            else
            {
                for (int i = 0; i < ((GridView)Legend.View).Columns.Count; i++)
                    if (((GridView)Legend.View).Columns[i].Header.ToString() == "Delta")
                    {
                        ((GridView)Legend.View).Columns.RemoveAt(i);
                        break;
                    }
                (sender as MenuItem).IsChecked = false;
            }
            AutoSetLegendSize();
        }

        public void MaxColumnAdd_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("MaxColumnAdd_Click"));
            if (!(sender as MenuItem).IsChecked)
            {
                LegendAddHeader("Max.");
                (sender as MenuItem).IsChecked = true;
            }
            else
            {
                for (int i = 0; i < ((GridView)Legend.View).Columns.Count; i++)
                    if (((GridView)Legend.View).Columns[i].Header.ToString() == "Max.")
                    {
                        ((GridView)Legend.View).Columns.RemoveAt(i);
                        break;
                    }
                (sender as MenuItem).IsChecked = false;
            }
            AutoSetLegendSize();
        }

        public void AverageColumnAdd_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("AverageColumnAdd_Click"));
            if (!(sender as MenuItem).IsChecked)
            {
                LegendAddHeader("Average");
                (sender as MenuItem).IsChecked = true;
            }
            else
            {
                for (int i = 0; i < ((GridView)Legend.View).Columns.Count; i++)
                    if (((GridView)Legend.View).Columns[i].Header.ToString() == "Average")
                    {
                        ((GridView)Legend.View).Columns.RemoveAt(i);
                        break;
                    }
                (sender as MenuItem).IsChecked = false;
            }
            AutoSetLegendSize();
        }

        /// <summary>
        /// Mouse drag events from specific SignalCluster to another. The full selection should be changed. 
        /// This concerns the model.Signals variable and the Legend.SelectedItems collection. 
        /// The Clusters iteration is very performance intensive, but changing to the Clusters.Move function doesn't provide any performance improvements.
        /// </summary>
        private void GridViewRowPresenter_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
        }
        private void GridViewRowPresenter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SignalCluster selectedCluster = (sender as Border).DataContext as SignalCluster;
            // A drag only starts from a row that is already selected, and it carries the whole
            // selection. Clicking an unselected row leaves normal selection handling alone.
            if (Legend.SelectedItems.Contains(selectedCluster))
            {
                if (Legend.SelectedItems.Count == 0) return;
                var selectedClusters = new List<SignalCluster>(Legend.SelectedItems.Count);
                // Clusters are collected in list order, not click order. The drop code depends on
                // this, because it treats selectedClusters[0] as the topmost dragged row and keeps
                // this order when inserting.
                foreach (SignalCluster sig in Clusters)
                {
                    if (Legend.SelectedItems.Contains(sig)) selectedClusters.Add(sig);
                }
                if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                {
                    // DoDragDrop does not return until the drag ends. All reordering happens in
                    // DragEnter while the drag is still running.
                    DragDrop.DoDragDrop(sender as Border, selectedClusters, DragDropEffects.Move);
                }
            }
        }
        private void GridViewRowPresenter_DragEnter(object sender, DragEventArgs e)
        {
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            if (e.Data.GetDataPresent(typeof(List<SignalCluster>)))
            {
                Border targetBorder = sender as Border;
                SignalCluster selectedCluster = (sender as Border).DataContext as SignalCluster;
                // The hovered row's index is read before anything is removed, and both branches
                // below compute with this old index. Hovering a row that is itself selected
                // changes nothing.
                int mouseoverPosIndex = Legend.Items.IndexOf(selectedCluster);

                var selectedClusters = e.Data.GetData(typeof(List<SignalCluster>)) as List<SignalCluster>;
                if (selectedClusters.Count == 0) return;
                // Reordering only happens when the dragged clusters carry the same WindowID as
                // this legend. Clusters from another legend group are ignored.
                bool sameWIndow = this.WindowID == selectedClusters.FirstOrDefault().WindowID;
                // Dereferences HostWindow, so SetHostWindow must be called before rows receive
                // drags. A ScatterPlot host never reorders.
                if (HostWindow.GetType() == typeof(ScatterPlot)) return;
                string test1 = WindowID;
                string test2 = selectedClusters.FirstOrDefault().WindowID;
                string test3 = selectedCluster.WindowID;
                int numberOfClusters = Clusters.Count;

                //if mouse is hovering over a selected item, do nothing
                if (!Legend.SelectedItems.Contains(selectedCluster))
                {
                    if (sameWIndow)
                    {
                        if (selectedClusters != null && selectedClusters[0].WindowID == WindowID)

                            //if mouse is hovering over a item left to the selected items, insert the selecteditems accordingly
                            if (mouseoverPosIndex < Legend.Items.IndexOf(selectedClusters[0]))
                            {
                                // Stays true while Clusters is rebuilt, so collection-change
                                // listeners can check IsReordering and tell a drag reorder from a
                                // real list change.
                                m_IsReordering = true;
                                //guideline: first move dragged signals to end of legend, then move them all to specified index
                                foreach (SignalCluster sigClust in selectedClusters)
                                {
                                    // Removing the clusters also drops them from
                                    // Legend.SelectedItems, which is why the selection is restored
                                    // after the inserts.
                                    Clusters.Remove(sigClust);
                                }
                                //backwards iteration because signals get inserted at specific index and therefor in front of already moved signals
                                for (int i = selectedClusters.Count - 1; i >= 0; i--)
                                {
                                    // Inserting in reverse at one fixed index leaves the dragged
                                    // clusters in their original order, starting at the hovered
                                    // row. Example: A B C D E, drag D,E over B (index 1): removal
                                    // gives A B C, E goes in at 1 (A E B C), then D at 1, giving A
                                    // D E B C.
                                    Clusters.Insert(mouseoverPosIndex, selectedClusters[i]);
                                }
                                //restore selection
                                Legend.SelectedItems.Clear();
                                foreach (SignalCluster sigClust in selectedClusters)
                                {
                                    Legend.SelectedItems.Add(sigClust);
                                }
                                m_IsReordering = false;
                            }
                            //if mouse is hovering over a item right to the selected items, insert the selecteditems accordingly
                            else
                            {
                                m_IsReordering = true;
                                foreach (SignalCluster sigClust in selectedClusters)
                                {
                                    Clusters.Remove(sigClust);
                                }
                                for (int i = selectedClusters.Count - 1; i >= 0; i--)
                                {
                                    // When every cluster was dragged the list is empty after
                                    // removal, and the computed index would be out of range, so
                                    // insertion starts at 0.
                                    if (Clusters.Count > 0)
                                    {
                                        // The hovered index was taken before the removal, so
                                        // inserting at hoveredIndex - (count - 1) makes the
                                        // dragged block end at the hovered row's old index.
                                        // Example: A B C D E, drag A,B over D (index 3): removal
                                        // gives C D E, B goes in at 2 (C D B E), then A at 2,
                                        // giving C D A B E.
                                        Clusters.Insert(Math.Max(0, mouseoverPosIndex - (selectedClusters.Count - 1)), selectedClusters[i]);
                                    }
                                    else
                                    {
                                        Clusters.Insert(0, selectedClusters[i]);
                                    }
                                }
                                //restore selection
                                Legend.SelectedItems.Clear();
                                foreach (SignalCluster sigClust in selectedClusters)
                                {
                                    Legend.SelectedItems.Add(sigClust);
                                }
                                m_IsReordering = false;
                            }
                    }
                    else
                    {
                        return;
                    }
                }

            }
            stopwatch.Stop();
            Console.WriteLine(stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Called when a signal seleciton changed event in model was fired
        /// </summary>
        private void SelectClusterToggle(SignalCluster cluster)
        {
            if (cluster == null) return;
            //check if model signals need selection change  (to prevent selecting the model.signal list again when triggered from legend)
            for (int i = 0; i < Legend.Items.Count; i++)
            {
                // Matches by name and toggles the selection of every row with that name.
                if (cluster.name == (Legend.Items[i] as SignalCluster).name)
                {
                    if (Legend.SelectedItems.Contains(Legend.Items[i]))
                    {
                        Legend.SelectedItems.Remove(Legend.Items[i]);
                    }
                    else
                    {
                        Legend.SelectedItems.Add(Legend.Items[i]);
                    }
                }
            }
        }

        private void LegendAddHeader(string propertyToBind)
        {
            GridViewColumn column = new GridViewColumn();
            DataTemplate cellTemplate1 = new DataTemplate();
            // The header text is also the key used to remove the column. It must match the strings
            // in the toggle handlers exactly, for example "Min." with the dot.
            column.Header = propertyToBind;

            //create visual tree for template
            DataTemplate legendItemtemplate = new DataTemplate();
            FrameworkElementFactory textblock = new FrameworkElementFactory(typeof(TextBlock));
            FrameworkElementFactory list = new FrameworkElementFactory(typeof(ListView));

            //scroll viewer needed to handle SignalName trimming and StackPanel height of it
            FrameworkElementFactory scrollviewer = new FrameworkElementFactory(typeof(ScrollViewer));
            //columns without cursor jump don't take mouse input
            if (!propertyToBind.Contains("Min") && !propertyToBind.Contains("Max")) scrollviewer.SetValue(IsHitTestVisibleProperty, false);
            scrollviewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            scrollviewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
            scrollviewer.SetValue(Grid.ColumnProperty, 0);
            scrollviewer.AddHandler(ScrollViewer.SizeChangedEvent, new SizeChangedEventHandler(ScrollViewer_SizeChanged));
            scrollviewer.AppendChild(textblock);

            //Create UnitLabel
            FrameworkElementFactory unitlable = new FrameworkElementFactory(typeof(TextBox));
            unitlable.SetValue(BackgroundProperty, Brushes.Transparent);
            unitlable.SetValue(BorderThicknessProperty, new Thickness(0));
            unitlable.SetValue(ForegroundProperty, new Binding("DisplayColor"));
            unitlable.SetValue(TextBoxBase.IsReadOnlyProperty, true);
            unitlable.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            unitlable.SetValue(IsHitTestVisibleProperty, false);
            unitlable.SetValue(Grid.ColumnProperty, 1);
            unitlable.SetValue(TextBox.TextProperty, "...");

            //Create Layout Grid
            FrameworkElementFactory layoutgrid = new FrameworkElementFactory(typeof(Grid));
            layoutgrid.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            layoutgrid.SetValue(VerticalAlignmentProperty, VerticalAlignment.Stretch);
            layoutgrid.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            FrameworkElementFactory coldef1 = new FrameworkElementFactory(typeof(ColumnDefinition));
            coldef1.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));
            coldef1.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            FrameworkElementFactory coldef2 = new FrameworkElementFactory(typeof(ColumnDefinition));
            // The 11 px column holds the "..." marker. ScrollViewer_SizeChanged switches it
            // between 11 and 0 px.
            coldef2.SetValue(ColumnDefinition.WidthProperty, new GridLength(11, GridUnitType.Pixel));
            layoutgrid.AppendChild(coldef1);
            layoutgrid.AppendChild(coldef2);
            layoutgrid.AppendChild(scrollviewer);
            layoutgrid.AppendChild(unitlable);


            list.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            // Only the Min and Max columns take mouse input, because only they jump the cursor.
            // The other added columns let clicks fall through to the row.
            if (!propertyToBind.Contains("Min") && !propertyToBind.Contains("Max")) list.SetValue(IsHitTestVisibleProperty, false);
            list.SetValue(BackgroundProperty, Brushes.Transparent);
            list.SetValue(BorderBrushProperty, Brushes.Transparent);
            list.SetValue(ItemsControl.ItemTemplateProperty, legendItemtemplate);
            list.SetValue(ItemsControl.ItemsSourceProperty, new Binding("Signals"));
            // Clears any selection in the inner per-signal list at once, so only the outer legend
            // rows ever show as selected.
            list.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((s, e) =>
            {
                if ((s as ListView).SelectedItems.Count > 0) (s as ListView).SelectedItems.Clear();
            }));
            legendItemtemplate.VisualTree = layoutgrid;

            // Delta and Average bind straight to a property of the same name. Min and Max bind to
            // ActualMinimum and ActualMaximum and add a cursor-jump click handler.
            if (propertyToBind == "Delta" || propertyToBind == "Average")
            {
                textblock.SetValue(TextBlock.TextProperty, new Binding(propertyToBind));
            }
            else if (propertyToBind == "Min.")
            {
                //set min bindings
                Converter.MultiLayerAndNameCombiner cbToBind = new Converter.MultiLayerAndNameCombiner();    //create converter, which should be used
                MultiBinding multiData = new MultiBinding();   //create new multibinding. Will be caught as input for converter
                multiData.Bindings.Add(new Binding("Name"));   //bind first item to Name
                multiData.Bindings.Add(new Binding("Layer"));  //bind layer item to Name
                multiData.Converter = cbToBind;                //set converter
                // The converter's output is stored in Tag. The Min handler reads it as an object[]
                // whose first element is the signal name.
                textblock.SetValue(FrameworkElement.TagProperty, multiData);    //set content placeholder, content will be filled by converter
                textblock.SetValue(FrameworkElement.CursorProperty, Cursors.Hand);
                textblock.SetValue(TextBlock.TextProperty, new Binding("ActualMinimum"));    //set text value to access content placeholder
                textblock.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(LegendMinimum_MouseClickEvent));
            }
            else if (propertyToBind == "Max.")
            {
                //set max bindings
                Converter.MultiLayerAndNameCombiner cbToBind = new Converter.MultiLayerAndNameCombiner();      //create converter, which should be used
                MultiBinding multiData = new MultiBinding();   //create new multibinding. Will be caught as input for converter
                multiData.Bindings.Add(new Binding("Name"));   //bind first item to Name
                multiData.Bindings.Add(new Binding("Layer"));  //bind layer item to Name
                multiData.Converter = cbToBind;                //set converter
                textblock.SetValue(FrameworkElement.TagProperty, multiData);    //set content placeholder, content will be filled by converter
                textblock.SetValue(FrameworkElement.CursorProperty, Cursors.Hand);
                textblock.SetValue(TextBlock.TextProperty, new Binding("ActualMaximum"));    //set text value to access content placeholder
                textblock.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(LegendMaximum_MouseClickEvent));
            }
            textblock.SetValue(TextBlock.ForegroundProperty, new Binding("DisplayColor"));
            textblock.SetValue(TextBlock.TextDecorationsProperty, new Binding("Textdeco"));
            cellTemplate1.VisualTree = list;
            column.CellTemplate = cellTemplate1;
            ((GridView)Legend.View).Columns.Add(column);
            AutoSetLegendSize();
        }

        /// <summary>
        /// Handles the minimum button event on a signalsvalue row inside the legend by setting the cursor position onto the minimum of a signal
        /// </summary>
        private void LegendMinimum_MouseClickEvent(object s, MouseButtonEventArgs e)
        {
            object sender = e;
            TextBlock senderTB = (sender as MouseEventArgs).Source as TextBlock;
            if (model.isRefFlagOn == false)
            {
                // Without a reference cursor, the search covers the visible plot range. With one,
                // it covers the span between the two cursors in either order.
                MinRange = model.PlotActualMin;
                MaxRange = model.PlotActualMax;
            }
            else
            {
                MinRange = Math.Min(model.RefCursorPosition, model.cursorPosition);
                MaxRange = Math.Max(model.RefCursorPosition, model.cursorPosition);
            }

            for (int index = 0; index < Clusters.Count; index++)
            {
                // The signal is matched by its layer number and by the first element of the Tag
                // array, which the Min column's MultiBinding fills with the name.
                LayerInfo tmp = model.LayerInfos.Where(x => x.Number == ((senderTB.DataContext as MySignal).Layer)).FirstOrDefault();
                int i = -1;
                for (int j = 0; j < Clusters[index].Signals.Count(); j++)
                    if (Clusters[index].Signals[j] != null && Clusters[index].Signals[j].Layer == tmp.Number && Clusters[index].Signals[j].Name == ((senderTB.Tag as object[])[0]).ToString())
                    {
                        i = j;
                        break;
                    }
                if (i == -1)
                {
                    continue;
                }

                MySignal sig = Clusters[index].Signals[i];

                // Plot times are shifted by the layer's TimeVectorOffset into signal time before
                // looking up indices. The result is shifted back before it is assigned to the
                // cursor.
                int actualtimeIndex = getTimeIndex(MinRange - model.LayerInfos.Where(x => x.Number == (senderTB.DataContext as MySignal).Layer).FirstOrDefault().TimeVectorOffset, this.model.controller.GetTimeVectorFromSignal(sig));
                int maximumTimeIndex = getTimeIndex(MaxRange - model.LayerInfos.Where(x => x.Number == (senderTB.DataContext as MySignal).Layer).FirstOrDefault().TimeVectorOffset, this.model.controller.GetTimeVectorFromSignal(sig));

                float overallMinimum = 0;
                // Holds the smallest non-NaN sample value in the range. It starts at positive
                // infinity, so any real sample replaces it.
                double overallMinimumIndex = double.PositiveInfinity;

                //iterate to get the minimumIndex (the sample in whole visible range which has lowest value)
                for (int t = actualtimeIndex; t <= maximumTimeIndex; t++)
                {
                    // NaN samples are skipped, because a NaN would make every comparison with the
                    // minimum false. Indices past the end of Values are skipped as well.
                    if (Clusters[index].Signals[i].Values.Count() > t && float.IsNaN(Clusters[index].Signals[i].Values[t]) == false)
                        if (Clusters[index].Signals[i].Values.Count() > t)
                            overallMinimumIndex = Math.Min(Clusters[index].Signals[i].Values[t], overallMinimumIndex);
                }

                //search in the whole visible range for the previous found index
                for (int t = actualtimeIndex; t <= maximumTimeIndex; t++)
                {
                    // Every sample equal to the minimum overwrites overallMinimum, so with ties
                    // the time of the last one in the range wins.
                    try
                    {
                        //if the minimum is found, inside the given value bound, set the model cursor to the time of that sample
                        if (Clusters[index].Signals[i].Values.Count() > t && Clusters[index].Signals[i].Values[t] != float.NaN && overallMinimumIndex == Clusters[index].Signals[i].Values[t])
                            overallMinimum = (this.model.controller.GetTimeVectorFromSignal(sig)[t] + model.LayerInfos.Where(x => x.Number == (senderTB.DataContext as MySignal).Layer).FirstOrDefault().TimeVectorOffset);
                    }
                    catch (Exception xy)
                    {
                        Console.WriteLine("ERROR in Legend_Control Min getTimeVectorFromSignal:\n" + xy.Message);
                    }
                }

                // Runs once for each cluster that holds a signal with this name and layer, so the
                // last matching cluster sets the cursor. If the range holds no valid sample, the
                // cursor goes to 0.
                model.cursorPosition = overallMinimum;
            }
            // Marks the click handled so it does not bubble on to the row and legend mouse
            // handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the maximum button event on a signalsvalue row inside the legend by setting the cursor position onto the maximum of a signal
        /// </summary>
        private void LegendMaximum_MouseClickEvent(object s, MouseButtonEventArgs e)
        {
            object sender = e;
            // The cast chain assumes the Max column's template: TextBlock in a ContentPresenter in
            // a Border in a ListViewItem. The next line deselects that inner row.
            TextBlock senderTextBlock = (sender as MouseEventArgs).Source as TextBlock;
            (((senderTextBlock.TemplatedParent as ContentPresenter).Parent as Border).TemplatedParent as ListViewItem).IsSelected = false;

            if (model.isRefFlagOn==false)
            {
                MinRange = model.PlotActualMin;
                MaxRange = model.PlotActualMax;
            }
            else
            {
                MinRange = Math.Min(model.RefCursorPosition, model.cursorPosition);
                MaxRange = Math.Max(model.RefCursorPosition, model.cursorPosition);
            }

            //Get the layer of the text block which was calling the event
            MySignal sig = senderTextBlock.DataContext as MySignal;
            if (sig != null)
            {
                LayerInfo tmp = model.LayerInfos.Where(x => x.Number == ((senderTextBlock.DataContext as MySignal).Layer)).FirstOrDefault();

                int actualtimeIndex = getTimeIndex(MinRange - tmp.TimeVectorOffset, this.model.controller.GetTimeVectorFromSignal(sig));
                int maximumTimeIndex = getTimeIndex(MaxRange - tmp.TimeVectorOffset, this.model.controller.GetTimeVectorFromSignal(sig));
                int count = maximumTimeIndex - actualtimeIndex;

                // A range that lies within a single sample has a count of zero or less, and the
                // cursor is left where it is.
                if (count <= 0) { return; }

                float[] tmpArray = sig.Values.Skip(actualtimeIndex).Take(count).ToArray();
                if ((tmpArray == null) || (tmpArray.Length == 0) || (count <= 0)) return;
                float maxCandidate = tmpArray.Max();
                // IndexOf returns the first occurrence, so with ties the earliest sample's time is
                // used.
                int maxCandidateIndexInActuel = Array.IndexOf(tmpArray, maxCandidate) + actualtimeIndex;
                float tmp2 = model.controller.GetTimeVectorFromSignal(sig)[maxCandidateIndexInActuel];
                // The layer offset is added back so the cursor is in plot time again.
                model.cursorPosition = (tmp2 + tmp.TimeVectorOffset);
            }
        }

        /// <summary>
        /// Gets the time index, of the given value
        /// </summary>
        /// <param name="value">Time of cursor</param>
        /// <param name="Time">float Array with available time information</param>
        private int getTimeIndex(float value, float[] Time)
        {
            // A null time vector, or a time at or before the first sample, maps to index 0.
            if (Time == null || value <= Time[0]) return 0;

            else
            {
                int startvalue = 0;
                int index = Array.BinarySearch(Time, value);

                //Item not found, only been larger or smaller
                if (index < 0)
                {
                    // BinarySearch needs Time sorted ascending. A miss returns the complement of
                    // the first larger element's index, and minus one gives the last sample at or
                    // before the value. Example: Time {0,1,2,3}, value 2.5, search returns ~3,
                    // result 2. A value past the end gives Length - 1.
                    startvalue = ~index - 1;
                }
                else startvalue = index;

                return startvalue;
            }
        }

        /// <summary>
        /// Returns a random Color from the system library of colors
        /// </summary>
        public System.Windows.Media.Brush getRandomColor()
        {
            Brush resultColor = Brushes.Transparent;
            Type typeBrush = typeof(System.Windows.Media.Brushes);
            PropertyInfo[] properties = typeBrush.GetProperties();
            // Brushes hands out shared instances, so comparing references excludes exactly
            // Transparent and Black. Every public Brushes property is a brush, which makes the
            // cast safe to repeat.
            while (resultColor == Brushes.Transparent || resultColor == Brushes.Black)    //prevent transparent return and black (on black background there wouldn't be any signal visible)
            {
                int RandomProperty = RandomNumber.Next(properties.Length);
                resultColor = (System.Windows.Media.Brush)properties[RandomProperty].GetValue(null, null);
            }
            return resultColor;
        }
        #endregion

        #region Context Menu logic
        private void CustomLayout_Click(object sender, RoutedEventArgs e)
        {
            // Raised before the check marks change, while AutomaticLayout_Click raises after them,
            // so handlers see different check states for the two items.
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("CustomLayout_Click"));

            CustomLayout_Button.IsChecked = true;
            AutomaticLayout_Button.IsChecked = false;
        }
        private void AutomaticLayout_Click(object sender, RoutedEventArgs e)
        {
            CustomLayout_Button.IsChecked = false;
            AutomaticLayout_Button.IsChecked = true;
            ContextMenuFunctionClicked(sender, new ContextMenuFunctionClickedEventArgs("AutomaticLayout_Click"));
        }

        /// <summary>
        /// Calculates range for (min,max) tuple for YAxis which should have the desired distribution by setting the complete bottom/
        /// </summary>
        private float[] CalculateDistributedRange(float Minimum, float Maximum, string Distribution)
        {
            float[] valueRange = new float[2];

            float Delta = Maximum - Minimum;

            //convert string values to run calculation
            string[] distributionStrings = Distribution.Split(new char[] { '-' });
            // Distribution must be "a-b" with two integers. The first is the Top margin in
            // percent, and the second is turned into a Bottom margin as 100 minus it.
            int Top = int.Parse(distributionStrings[0]);
            int Bottom = 100 - int.Parse(distributionStrings[1]);

            // Delta is stretched so that the data fills 100 - Top - Bottom percent of the range.
            // Example: "10-90" on 0..8 gives Top 10, Bottom 10, and 100*8/80 = 10, so the range is
            // -1..9. If Top plus Bottom reaches 100, the divisor becomes zero.
            float linePerPercentage = 100 * (Delta / (100 - Top - Bottom));

            float Range_Min = Minimum - linePerPercentage / 100 * Top;
            float Range_Max = Maximum + linePerPercentage / 100 * Bottom;

            valueRange[0] = Range_Min;
            valueRange[1] = Range_Max;

            return valueRange;
        }
        /// <summary>
        /// Creates the default MenuItem, which is used for intial custom and default context menu
        /// </summary>
        /// <param name="Name">Header title of the context menu item</param>
        public MenuItem CreateDefaultContextMenuItem(string Name)
        {
            MenuItem MI = new MenuItem();
            MI.Header = Name;
            MI.Background = Brushes.Black;
            MI.BorderThickness = new Thickness(0);
            // The brush in use at creation time is copied. A later background switch does not
            // recolour this item, and its background is always black.
            MI.Foreground = (SolidColorBrush)Resources["FontColor"];
            return MI;
        }

        #endregion

        /// <summary>
        /// Changes the xtime value of the cursor and stops playing, if the parameter is set true.
        /// </summary>
        private void SetModelCursorPos(float value, bool stopPlayer)
        {
            model.cursorPosition = value;
            // The controller is asked to seek only if stopPlayer is set and a player exists.
            // Otherwise only the cursor moves.
            if (stopPlayer && Model.Player != null) model.controller.SeekToPosition(value);
        }
        /// <summary>
        /// Iterates trough every existing signal and sets their color back to default color.
        /// </summary>
        public void SetDefaultSignalColor()
        {
            // The colours themselves are reset by the event's subscriber. The refresh makes the
            // rows pick up the new DisplayColor values.
            ContextMenuFunctionClicked(this, new ContextMenuFunctionClickedEventArgs("SetDefaultSignalColor_Click"));
            Legend.Items.Refresh();
        }
        /// <summary>
        /// Sets the signal legend width accordingly to the displayed information
        /// </summary>
        public void AutoSetLegendSize()
        {
            double characterWidth = 6.5d, characterWidthValue = 6.5d;
            int gapWidth = 32;

            //set first column width
            double sigcolumnwidth = "Values".Count() * characterWidth + gapWidth;	//init width, so at least "Values" got room
            // Each column is sized from character counts at an estimated 6.5 px per character.
            // Example: the floor is "Values" at 6*6.5 + 32 = 71 px, and a 20-character name widens
            // it to 130 px, with no gap added.
            foreach (var sig in Clusters)
            {
                if (sig != null)
                    sigcolumnwidth = Math.Max(sigcolumnwidth, ((sig as SignalCluster).DisplayName.Count() * characterWidth));
            }

            // Needs Clusters to be set through SetSignals, because the column toggles call this
            // method.
            LegendHeader.Columns[0].Width = sigcolumnwidth;

            //set second column (value column) width
            bool noneFilteredClusters = false;
            //check extrema length
            double valColumnWidth = "Value".Count() * characterWidthValue + gapWidth;  //init width, so at least "Value" got room
            for (int k = 0; k < Clusters.Count; k++)
            {
                if (Clusters[k] != null)
                    for (int i = 0; i < Clusters[k].Signals.Count(); i++)
                    {
                        if (Clusters[k].Signals[i] != null)
                        {
                            MySignal sigtmp = Clusters[k].Signals[i];
                            // The value column must fit the widest formatted absolute extreme plus
                            // unit. Example: "1234.56" with unit "V" is 8 characters, giving 8*6.5
                            // + 32 = 84 px.
                            if ((sigtmp.AbsoluteMaximum.ToString(sigtmp.Format) + sigtmp.Unit).Length * characterWidthValue + gapWidth > valColumnWidth)
                            {
                                var val = sigtmp.AbsoluteMaximum.ToString(sigtmp.Format) + sigtmp.Unit;
                                valColumnWidth = (sigtmp.AbsoluteMaximum.ToString(sigtmp.Format) + sigtmp.Unit).Length * characterWidthValue + gapWidth;
                            }
                            if ((sigtmp.AbsoluteMinimum.ToString(sigtmp.Format) + sigtmp.Unit).Length * characterWidthValue + gapWidth > valColumnWidth)
                                valColumnWidth = (sigtmp.AbsoluteMinimum.ToString(sigtmp.Format) + sigtmp.Unit).Length * characterWidthValue + gapWidth;
                            if (sigtmp.Filter)
                                noneFilteredClusters = true;
                        }
                    }
            }
            // If any signal has Filter set, the value column gets two more characters of width (13
            // px).
            if (noneFilteredClusters) valColumnWidth = valColumnWidth + 2 * characterWidthValue;

            LegendHeader.Columns[1].Width = valColumnWidth;

            // Added Min, Max, Delta and Average columns take the value column's width. Columns 0
            // and 1 must stay Signal and Value.
            if (LegendHeader.Columns.Count > 2)
            {
                for (int col = 2; col < LegendHeader.Columns.Count; col++)
                {
                    LegendHeader.Columns[col].Width = valColumnWidth;
                }
            }

            //publish desired size change
            double tmpTotalWidth = 0;
            foreach (GridViewColumn tmp in LegendHeader.Columns)
                tmpTotalWidth += tmp.ActualWidth;

            DesiredSizeChanged(this, new DesiredSizeChangedEventArgs(tmpTotalWidth));
        }

        /// <summary>
        /// Gets the size of a string value by its font and size
        /// </summary>
        private Size MeasureString(string Text, Arction.Wpf.SemibindableCharting.Axes.AxisY YAxis)
        {
            Arction.Wpf.SemibindableCharting.RectangleXY bounds = YAxis.GetActiveAxisArea();
            // Measures with the current culture and the label font size, using the family's first
            // typeface for style, weight and stretch.
            FormattedText formattedText = new FormattedText(
                Text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(YAxis.LabelsFont.Family, YAxis.LabelsFont.Family.FamilyTypefaces[0].Style, YAxis.LabelsFont.Family.FamilyTypefaces[0].Weight, YAxis.LabelsFont.Family.FamilyTypefaces[0].Stretch),
                YAxis.LabelsFont.Size,
                Brushes.Black,
                new NumberSubstitution());
            return new Size(formattedText.Width, formattedText.Height);
        }
        #region private methods
        /// <summary>
        /// Gets a new but not blinding similar to Brushes.Black and Brushes.White color
        /// </summary>
        /// <returns>New color to be assinged to a graph</returns>
        public Brush getColor()
        {
            var bc = new BrushConverter();
            Brush color = Brushes.Transparent;
            Brush[] colors = new Brush[] {            //new considered printing colors -> only these, which doesnt blind with black and white background
                            (Brush)bc.ConvertFromString("#FFFFFFFF"), //white
	            			(Brush)bc.ConvertFromString("#FFFF3333"), //red
	            			(Brush)bc.ConvertFromString("#FF00FF00"), //green
	            			(Brush)bc.ConvertFromString("#FFFFFF00"), //yellow
	            			(Brush)bc.ConvertFromString("#FF00FFFF"), //cyan
	            			(Brush)bc.ConvertFromString("#FF9999FF"), //blue
                            (Brush)bc.ConvertFromString("#FFFFFFCC"),//New
                            (Brush)bc.ConvertFromString("#FFCCFFFF"),//New
                            (Brush)bc.ConvertFromString("#FFFF8080"),//New
                            (Brush)bc.ConvertFromString("#FFCCCCFF"),//New
                            (Brush)bc.ConvertFromString("#FFFF00FF"),//New
                            (Brush)bc.ConvertFromString("#FFFFFF00"),//New
                            (Brush)bc.ConvertFromString("#FF00FFFF"),//New
                            (Brush)bc.ConvertFromString("#FF00CCFF"),//New
                            (Brush)bc.ConvertFromString("#FFCCFFFF"),//New
                            (Brush)bc.ConvertFromString("#FFCCFFCC"),//New
                            (Brush)bc.ConvertFromString("#FFFFFF99"),//New
                            (Brush)bc.ConvertFromString("#FF99CCFF"),//New
                            (Brush)bc.ConvertFromString("#FFFF99CC"),//New
                            (Brush)bc.ConvertFromString("#FFCC99FF"),//New
                            (Brush)bc.ConvertFromString("#FFFFCC99"),//New
                            (Brush)bc.ConvertFromString("#FF3366FF"),//New
                            (Brush)bc.ConvertFromString("#FF33CCCC"),//New
                            (Brush)bc.ConvertFromString("#FF99CC00"),//New
                            (Brush)bc.ConvertFromString("#FFFFCC00"),//New
                            (Brush)bc.ConvertFromString("#FFFF9900"),//New
                            (Brush)bc.ConvertFromString("#FFFF6600"),//New
                            (Brush)bc.ConvertFromString("#FF000000"),//New
                            (Brush)bc.ConvertFromString("#FF0000FF"),//New
                            (Brush)bc.ConvertFromString("#FF3A812C"),//New
                            (Brush)bc.ConvertFromString("#FFDB0000"),//New
                            (Brush)bc.ConvertFromString("#FF636363"),//New
                            (Brush)bc.ConvertFromString("#FFAD008E")//New
            };
            // Takes the first list colour that no cluster already shows and that passes the
            // contrast test. Brushes are compared by their string form, so equal colours from
            // different instances count as used.
            for (int i = 0; i < colors.Count(); i++)
            {
                bool found = false;
                for (int j = 0; j < Clusters.Count; j++)
                {
                    if (Clusters[j] != null)
                        if (
                            colors[i].ToString() ==
                            Clusters[j].DisplayColor.ToString())
                        {
                            found = true;
                            break;
                        }
                }
                if (!found)
                {
                    Brush bgBrush = BackgroundBrush;
                    // A null BackgroundBrush means the default background, resolved from
                    // model.DefaultBackground the same way the setter resolves it.
                    if (bgBrush == null) if (model.DefaultBackground == "White") { bgBrush = Brushes.White; } else bgBrush = Brushes.Black;
                    color = colors[i];
                    // Perceived brightness uses the 299/587/114 weights in integer math, on a
                    // 0..255 scale. A colour is accepted only if it differs from the background by
                    // more than 125. Example: #FF3333 gives (76245+29937+5814)/1000 = 111, so it
                    // is rejected on black but accepted on white (255-111 = 144).
                    double c = Math.Abs((299 * ((color as SolidColorBrush).Color.R) + 587 * ((color as SolidColorBrush).Color.G) + 114 * ((color as SolidColorBrush).Color.B)) / 1000 - (299 * ((bgBrush as SolidColorBrush).Color.R) + 587 * ((bgBrush as SolidColorBrush).Color.G) + 114 * ((bgBrush as SolidColorBrush).Color.B)) / 1000);
                    if (c > 125) //background colors are very dark (besides white) -> brightness range = [0-255] so take the difference of the both colors and compare it to a threshold
                    {
                        break;
                    }
                    color = Brushes.Transparent;
                }
            }
            // If every listed colour is in use or too close to the background, a random named
            // brush is used instead, and it may repeat an existing colour.
            if (color == Brushes.Transparent) color = getRandomColor(); //preventing color is not set
            return color;
        }
        /// <summary>
        /// Handles the signal name trimming, if resizing/resized the legend
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The cell must be a Grid with the ScrollViewer as its first child, and the
            // ScrollViewer's content must be a TextBlock or a StackPanel.
            var legendWidth = ((sender as ScrollViewer).Parent as Grid).ActualWidth;
            double TextWidth = 0;
            if ((((sender as ScrollViewer).Parent as Grid).Children[0] as ScrollViewer).Content is TextBlock) TextWidth = ((((sender as ScrollViewer).Parent as Grid).Children[0] as ScrollViewer).Content as TextBlock).DesiredSize.Width;
            else TextWidth = ((((sender as ScrollViewer).Parent as Grid).Children[0] as ScrollViewer).Content as StackPanel).DesiredSize.Width;

            // The "..." column is shown only while the text is wider than its grid. Width is
            // written only when it changes, which avoids an endless SizeChanged and layout loop.
            if (legendWidth < TextWidth)
            {
                if (((sender as ScrollViewer).Parent as Grid).ColumnDefinitions[1].Width.Value != 11)
                    ((sender as ScrollViewer).Parent as Grid).ColumnDefinitions[1].Width = new GridLength(11, GridUnitType.Pixel);
            }
            else
            {
                if (((sender as ScrollViewer).Parent as Grid).ColumnDefinitions[1].Width.Value != 0)
                    ((sender as ScrollViewer).Parent as Grid).ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
            }
        }

        public void ContextMenu_AlwaysFullRange_Button_Click(object sender, RoutedEventArgs e)
        {
            // The item is not set as checkable, so the check is toggled by hand before the event
            // fires. Handlers therefore see the new state.
            if (ContextMenu_AlwaysFullRange_Button.IsChecked) ContextMenu_AlwaysFullRange_Button.IsChecked = false;
            else ContextMenu_AlwaysFullRange_Button.IsChecked = true;
            ContextMenuFunctionClicked(this, new ContextMenuFunctionClickedEventArgs("ContextMenu_AlwaysFullRange_Button_Click"));
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Needed to get mouse events on legend signal rows again. Because the view box over grid elements capture it.
            e.Handled = false;
        }
        #endregion

        public enum YAxisPlotModes
        {
            Manual = 0,
            Parallel = 1
        }
    }
}
