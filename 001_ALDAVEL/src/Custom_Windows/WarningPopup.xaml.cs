/*
 * Shows a modal WPF warning with up to three buttons and reports which button closed it as its own
 * DialogResults value. A constructor sets the text, hides the buttons that the chosen layout
 * leaves out, plays the asterisk sound and makes the window its own data context. The ShowDialog
 * defined here then blocks until a click handler stores a result and closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Media;

namespace ALDAVEL.Custom_Windows
{
    /// <summary>
    /// Interaction logic for WarningPopup.xaml
    /// </summary>
    public partial class WarningPopup : Window, INotifyPropertyChanged
    {
	    public event PropertyChangedEventHandler PropertyChanged;
	    public void NotifyPropertyChanged(string propertyName)
	    {
		    if (this.PropertyChanged != null)
		    {
			    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		    }
	    }


	    private string m_WarningText = "No text set";
	    public string WarningText
	    {
		    get
		    {
			    return this.m_WarningText;
		    }
		    private set
		    {
			    if (this.m_WarningText != value)
			    {
				    this.m_WarningText = value;
				    this.NotifyPropertyChanged("WarningText");
			    }
		    }
	    }

        public enum PopupLayout
        {
            YES, YES_NO, YES_NO_CANCEL
        }

        public enum DialogResults
        {
            /// <summary>
            /// CANCEL is 0, so it is also default(DialogResults).
            /// </summary>
            YES= 1, NO= -1, CANCEL= 0
        }

        /// <summary>
        /// This public field hides Window.DialogResult (a bool?). It starts as CANCEL, so closing
        /// the window without a button, for example from the title bar, yields CANCEL.
        /// </summary>
        public DialogResults DialogResult = DialogResults.CANCEL;

        /// <summary>
        /// Leaves every button as the XAML defines it.
        /// </summary>
        public WarningPopup(string WarningMessage)
        {
            InitializeComponent();
            this.WarningText = WarningMessage;
            SystemSounds.Asterisk.Play();
            this.DataContext = this;
        }

        public WarningPopup(string WarningMessage, PopupLayout Buttons)
        {
            InitializeComponent();
            this.WarningText = WarningMessage;

            // YES hides No and Cancel, and YES_NO hides only Cancel. YES_NO_CANCEL and any other
            // value keep all buttons. Hidden keeps each button's layout space, unlike Collapsed.
            switch (Buttons)
            {
                case PopupLayout.YES: 
                    this.No_Button.Visibility = Visibility.Hidden;
                    this.Cancel_Button.Visibility = Visibility.Hidden;                                
                    break;

                case PopupLayout.YES_NO:
                    this.Cancel_Button.Visibility = Visibility.Hidden;
                    break;

                default:
                    break;
            }

            SystemSounds.Asterisk.Play();
            this.DataContext = this;
        }

	    /// <summary>
	    /// This hides Window.ShowDialog and runs only through a WarningPopup-typed reference; a
	    /// Window-typed reference reaches the base method returning bool?. base.ShowDialog blocks
	    /// until Close, then the stored result is returned.
	    /// </summary>
	    public DialogResults ShowDialog()
	    {
		    base.ShowDialog();
		    return DialogResult;
	    }

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResults.YES;
            this.Close();
        }

        private void No_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResults.NO;
            this.Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResults.CANCEL;
            this.Close();
        }
    }
}
