/*
 * Lets the user pick one signal for each scatterplot axis. Each axis button opens a
 * SingleSignalSelectionWindow over the model passed to ShowDialog and stores the returned
 * SignalDefinition as that button's Content. OK closes the window only when both buttons have
 * content, and ShowDialog then reads both buttons back as an (X, Y) pair.
 */
using ALDAVEL.Objects;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ALDAVEL.Custom_Windows
{
    /// <summary>
    /// Interaction logic for ScatterplotSelectionWindow.xaml
    /// </summary>
    /// 
    public partial class ScatterplotSelectionWindow : Window
    {
        /// <summary>
        /// Set by ShowDialog before the window appears; the axis handlers hand it to each child
        /// picker.
        /// </summary>
        private Model model = null;

        public ScatterplotSelectionWindow()
        {
            InitializeComponent();
            DataContext = this;

        }


        public Tuple<SignalDefinition, SignalDefinition> ShowDialog(Model model)
        {
            this.model = model;
            // The dialog result is not used here; the pair is read from the buttons whichever way
            // the window closed.
            if (ShowDialog() == true)
            {

            }

            // A button whose Content is not a SignalDefinition, such as before any pick, gives
            // null for that axis.
            return new Tuple<SignalDefinition, SignalDefinition>(XAXIS_Button.Content as SignalDefinition, YAXIS_Button.Content as SignalDefinition);
        }

        //--------------------------------------------------------------------------------------------------
        //-- windows specific handlers
        //--------------------------------------------------------------------------------------------------
        private void XAXIS_Button_Click(object sender, RoutedEventArgs e)
        {
            SingleSignalSelectionWindow win = new SingleSignalSelectionWindow();
            win.Owner = this;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var result = win.ShowDialog(model);
            // The button keeps its previous content when the child picker is cancelled.
            if (win.DialogResult == true)
            {
                XAXIS_Button.Content = result;
            }
        }


        private void YAXIS_Button_Click(object sender, RoutedEventArgs e)
        {
            SingleSignalSelectionWindow win = new SingleSignalSelectionWindow();
            win.Owner = this;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var result = win.ShowDialog(model);
            if (win.DialogResult == true)
            {
                YAXIS_Button.Content = result;
            }
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // This only checks for non-null content; otherwise the click does nothing and the
            // dialog stays open.
            if (XAXIS_Button.Content != null && YAXIS_Button.Content != null)
            {
                DialogResult = true;
                Close();
            }

        }
        private void CANCEL_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
