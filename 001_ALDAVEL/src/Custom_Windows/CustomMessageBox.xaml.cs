/*
 * Shows a modal WPF message window that is its own data context and closes when its OK button is
 * clicked. The static ShowDialog builds a text-only box, sets its owner and blocks until it
 * closes. The two-argument constructor also picks an icon and a system sound from a
 * MessageBoxImage value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Media;

namespace ALDAVEL.Custom_Windows
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers the call
        /// does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string m_WarningText = "No text set";
        public string Message
        {
            get
            {
                return this.m_WarningText;
            }
            private set
            {
                // Only a changed value raises a notification, so assigning the same text twice
                // sends at most one event.
                if (this.m_WarningText != value)
                {
                    this.m_WarningText = value;
                    this.NotifyPropertyChanged("WarningText");
                }
            }
        }

        public CustomMessageBox(string WarningMessage)
        {
            InitializeComponent();

            this.Message = WarningMessage;
            this.DataContext = this;
        }

        public CustomMessageBox(string WarningMessage, MessageBoxImage Image)
        {
            InitializeComponent();

            this.Message = WarningMessage;

            // Hand shares its numeric value with Error and Stop, and Exclamation shares its value
            // with Warning, so those aliases reach the same cases. Information, Question, None and
            // any other value leave the Image control as the XAML sets it and play no sound.
            switch (Image)
            {
                case MessageBoxImage.Hand: // Equal to MessageBoxImage.Error
                    this.Image.Visibility = Visibility.Visible;
                    this.Image.Source = new BitmapImage(new Uri("/ALDAVEL;component/Pictures/StrongWarning.png", UriKind.Relative));
                    SystemSounds.Beep.Play();
                    break;

                case MessageBoxImage.Exclamation: // Equal to MessageBoxImage.Exclamation
                    this.Image.Visibility = Visibility.Visible;
                    this.Image.Source = new BitmapImage(new Uri("/ALDAVEL;component/Pictures/LightWarning.png", UriKind.Relative));
                    SystemSounds.Asterisk.Play();
                    break;

                default:
                    break;
            }

            this.DataContext = this;
        }

        /// <summary>
        /// The name matches the inherited instance ShowDialog, but msgBox.ShowDialog() below still
        /// calls the instance method, which blocks until the box closes. Because the one-argument
        /// constructor is used, the box shows no icon and plays no sound.
        /// </summary>
        public static void ShowDialog(string Message, Window Owner)
        {
            CustomMessageBox msgBox = new CustomMessageBox(Message);
            msgBox.Owner = Owner;
            msgBox.ShowDialog();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
