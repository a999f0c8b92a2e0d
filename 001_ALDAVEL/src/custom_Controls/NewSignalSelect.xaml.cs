/*
 * A window that lists signal items and narrows them to the names matching the text in the Filter
 * box. The constructor does not build the XAML content; ShowDialog calls InitializeComponent, so
 * it must run before the filter or the signal_Box list can be used. FilterList rebuilds ViewList
 * from Source on every change to the filter text and then refreshes signal_Box. Each myItem picks
 * its text brush from application resources, depending on whether it is a virtual channel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Range = Arction.Wpf.SemibindableCharting.Axes.Range;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaction logic for NewSignalSelect.xaml
    /// </summary>
    public partial class NewSignalSelect : Window,INotifyPropertyChanged
    {

        private Model model;

        /// <summary>
        /// Full, unfiltered list of items; FilterList reads it but never changes it.
        /// </summary>
        private List<myItem> Source = new List<myItem>();

        /// <summary>
        /// Filtered subset of Source, cleared and refilled by FilterList.
        /// </summary>
        private ObservableCollection<myItem> m_ViewList = new ObservableCollection<myItem>();
        private ObservableCollection<myItem> ViewList
        {
            get { return m_ViewList; }
            set { m_ViewList = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // Raises the event only when a handler is subscribed, so nothing is thrown when no one
            // listens.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// One entry in the signal list; the foreground is worked out each time it is read rather
        /// than stored.
        /// </summary>
        class myItem
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public string Name { get; set; } = "";

            public bool isVirtualChannel { get; set; } = false;

            /// <summary>
            /// The resource is looked up on every read, and 'as' yields null if the resource is
            /// missing or is not a SolidColorBrush.
            /// </summary>
            private System.Windows.Media.SolidColorBrush SignalFontBrush
            {
                get
                {
                    return System.Windows.Application.Current.FindResource("DefaultFontBrush") as System.Windows.Media.SolidColorBrush;
                }
            }
            private System.Windows.Media.SolidColorBrush VCFontBrush
            {
                get
                {
                    return System.Windows.Application.Current.FindResource("VirtualChannelFontBrush") as System.Windows.Media.SolidColorBrush;
                }
            }
            public System.Windows.Media.SolidColorBrush Foreground
            {
                get
                {
                    // For example, an item with isVirtualChannel true is drawn with
                    // VirtualChannelFontBrush, and any other item with DefaultFontBrush.
                    if (isVirtualChannel) return VCFontBrush; else return SignalFontBrush;
                }
            }
            public System.Windows.Media.Brush BorderBrush { get; set; } = System.Windows.Media.Brushes.Transparent;

            /// <summary>
            /// Returning Name lets a list without an item template show the signal name.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }

        private List<SignalCluster> PlottedSignals;

        private System.Windows.Media.SolidColorBrush SignalFontBrush
        {
            get
            {
                return System.Windows.Application.Current.FindResource("DefaultFontBrush") as System.Windows.Media.SolidColorBrush;
            }
        }

        private System.Windows.Media.SolidColorBrush VCFontBrush
        {
            get
            {
                return System.Windows.Application.Current.FindResource("VirtualChannelFontBrush") as System.Windows.Media.SolidColorBrush;
            }
        }

        /// <summary>
        /// InitializeComponent is deliberately absent here; the controls are created when
        /// ShowDialog is called.
        /// </summary>
        public NewSignalSelect()
        {

        }
        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {

        }

        private void SignalsToPlotItem_Selected(object sender, RoutedEventArgs e)
        {

        }

        private void Submit_Button_Click(object sender, RoutedEventArgs e)
        {
            
        }

        

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public List<string> ShowDialog(Model model, List<SignalCluster> PlottedSignals, List<string> MemSignals)
        {
            // Builds the window's controls, so a second call on the same instance repeats this
            // step.
            this.InitializeComponent();

            List<string> StringifiedPlottedSignals = new List<string>();

            // Keeps the input order: clusters named "A" then "B" give ["A", "B"]; a null list
            // throws here.
            foreach (SignalCluster ps in PlottedSignals) StringifiedPlottedSignals.Add(ps.name);

            return StringifiedPlottedSignals; 
        }

        /// <summary>
        /// Rebuilds from Source each time, so removing filter characters widens the list again and
        /// matches keep their Source order. Controller.StringFilterCompare decides whether a name
        /// matches.
        /// </summary>
        private void FilterList()
        {
            int a = signal_Box.Items.Count;
            ViewList.Clear();
            foreach (myItem item in Source)
            {
                if (Controller.StringFilterCompare(item.Name,Filter.Text))
                {
                    ViewList.Add(item);
                }
            }
            // Makes signal_Box re-read its items after the rebuild.
            signal_Box.Items.Refresh();
        }

        private void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every edit of the filter text.
            FilterList();
        }
    }
}
