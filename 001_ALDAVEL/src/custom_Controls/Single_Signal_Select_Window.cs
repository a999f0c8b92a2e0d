using ALDAVEL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ALDAVEL.custom_Controls
{
    //-----Single Select Control, asking for a signal-----
    public partial class Single_Signal_Select_Window : Window
    {
        // the model it uses to draw available signals
        private Model model;

        // private storage for the name of the signal, after the dialog closes
        private string SignalName;

        /// <summary>
        /// Holds every available signal. The filter always works from this full list.
        /// </summary>
        private List<myItem> Source = new List<myItem>();

        // same as source, but used to display a subset
        private List<myItem> ViewList = new List<myItem>();

        /// <summary>
        /// get the correct font brush from the library
        /// </summary>
        private SolidColorBrush SignalFontBrush
        {
            get
            {
                return Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
            }
        }

        /// <summary>
        /// get the correct font brush from the library
        /// </summary>
        private SolidColorBrush VCFontBrush
        {
            get
            {
                return Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush;
            }
        }

        public string ShowDialog(Model model, int TargetLayer)
        {
            // link control
            this.InitializeComponent();
            return "";
        }

        /// <summary>
        /// OK stores the selected item's text as the signal name, or null when nothing is selected.
        /// The dialog result is set to true even if reading the selection throws, so callers must
        /// handle a null name.
        /// </summary>
        private void Submit_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.signal_Box.SelectedItem != null)
                    this.SignalName = this.signal_Box.SelectedItem.ToString();
                else
                    this.SignalName = null;
            }
            catch (Exception ex)
            {
                Controller.LogError("Error Appeared in Submit of SingleSignalSelect :\n" + ex.Message);
            }

            // close
            this.DialogResult = true;
            this.Close();
        }

        private class myItem
        {

            /// <summary>
            /// Returns Name so that SelectedItem.ToString() in Submit gives back the signal name.
            /// </summary>
            public override string  ToString()
            {
 	            return Name;
            }
            public string Name { get; set; } = "";
            /// <summary>
            /// Each item looks up the default font brush from application resources when it is
            /// created, so Application.Current must exist first.
            /// </summary>
            public SolidColorBrush Foreground { get; set; } = Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
            public bool isVirtualChannel { get; set; } = false;
            public Brush BorderBrush { get; set; } = Brushes.Transparent;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Rebuilds ViewList from Source on every call, so it never keeps stale matches. Source
        /// itself is never changed here.
        /// </summary>
        private void FilterList(EventArgs args)
        {
            ViewList.Clear();
            foreach (myItem item in Source)
            {
                if (Controller.StringFilterCompare(item.Name, Filter.Text))
                {
                    ViewList.Add(item);
                }
            }

            // The list is refreshed in place rather than rebound, so signal_Box shows the new
            // contents of ViewList.
            signal_Box.Items.Refresh();
        }

    }
}
