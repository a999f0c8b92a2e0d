/*
 * Shows a modal license-status window that checks the license every three seconds and closes
 * itself as soon as a valid license is found. ShowDialog wires up the timer and runs one check at
 * once, so the texts are filled before the window appears. It then blocks and returns whether the
 * license became valid. Each check updates InfoText and EndDate, which the XAML binds through a
 * DataContext set to the window itself, to describe a missing, expired or unsupported-dongle
 * license. Buttons let the user create a seed file, read and copy the dongle serial, or show the
 * expiration date.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GarroTix;

namespace ALDAVEL.Custom_Windows
{
    public partial class LicenseErrorWindow
        : Window, INotifyPropertyChanged
    {
        private MainWindow mainWindow;

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The setter is private, so only the license check changes the message; equal values are
        /// ignored, so no redundant change notification is raised.
        /// </summary>
        public string InfoText { get => m_InfoText; private set { if (m_InfoText == value) return; m_InfoText = value; NotifyPropertyChanged("InfoText"); } }

        /// <summary>
        /// Setting this to true closes the window, which ends the modal ShowDialog call; it raises
        /// no change notification.
        /// </summary>
        private bool LicenseValid
        {
            get { return m_LicenseValid; }
            set
            {
                if (m_LicenseValid == value) return;
                m_LicenseValid = value;
                if (value == true) this.Close();
            }
        }
        /// <summary>
        /// This is the default message, and it stays in place in demo mode because the check
        /// returns before touching any text.
        /// </summary>
        private string m_InfoText = "ALDAVEL is currently running in Demo Mode,\nsome features are disabled.\nPlease contact us to order a license";
        private bool m_LicenseValid = false;
        public string EndDate
        {
            get { return m_Enddate; }
            private set { if (m_Enddate == value) return; m_Enddate = value; NotifyPropertyChanged("EndDate"); }
        }
        private string m_Enddate = "";
        private DispatcherTimer SerialCheck = new DispatcherTimer();

        /// <summary>
        /// Hides Window.ShowDialog so callers get the license result instead of the dialog result.
        /// The Closing handler detaches the tick handler so no check runs after the window is gone.
        /// </summary>
        public new bool ShowDialog()
        {
            Closing += (s, e) => SerialCheck.Tick -= CheckLicense_Tick;
            SerialCheck.Interval = TimeSpan.FromSeconds(3); //check every 3 seconds
            SerialCheck.Tick += new EventHandler(CheckLicense_Tick);
            // Runs the first check synchronously; without it the window would show the default
            // text for up to three seconds.
            CheckLicense_Tick(null, null);
            SerialCheck.Start();
            base.ShowDialog();
            // True only if some check saw a valid license; closing by button leaves it false.
            return LicenseValid;
        }

        public LicenseErrorWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            if (mainWindow != null)
            {
                this.mainWindow = mainWindow;
                // Owner is set only for a non-null main window, so the dialog is tied to it only
                // when one is given.
                Owner = this.mainWindow;
            }
            this.DataContext = this;
        }

        /// <summary>
        /// Outside demo mode, with no valid license, closing the dialog also closes the main
        /// window.
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            if (MainWindow.DemoMode) Close();
            else if (mainWindow != null && !LicenseValid) mainWindow.Close();
        }

        private void Create_Seed_Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Please write a mail to licensing@vendor.example \nand append the file you will create now.");
            GarroTix.License.CreateOriginSeed();
        }

        private void About_Button_Click(object sender, RoutedEventArgs e)
        {
            custom_Controls.AboutPage aboutPage = new custom_Controls.AboutPage();
            aboutPage._ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }
        /// <summary>
        /// Demo mode skips the check and leaves the texts unchanged. For an invalid license, the
        /// message depends on the dongle and the expiry. No dongle and a default expiration date
        /// means no license at all. No dongle with a real date means an expired node-locked
        /// license. A present dongle means its serial is not accepted.
        /// </summary>
        public void CheckLicense_Tick(object sender, EventArgs e)
        {
            bool hasDongle = EnkyDongleLicense.CheckForDonglePresence();
            if (MainWindow.DemoMode)
                return;
            LicenseValid = GarroTix.License.Check();
            if (!LicenseValid)
            {
                DateTime expDate = GarroTix.License.GetExpirationDate();
                if (!hasDongle)
                {
                    // A default DateTime is taken to mean that no license date is available.
                    if (expDate == default)
                    {
                        EndDate = "Unknown";
                        InfoText = "No Valid License found.\nPlease request a Nodelocked-,\nor Dongle-License";
                    }

                    else
                    {
                        EndDate = expDate.ToShortDateString();
                        InfoText = "The Nodelocked License is expired.\nPlease request a new one, or a Dongle-License.";

                    }
                }
                else
                {
                    InfoText = "Dongle Serial: " + EnkyDongleLicense.GetSerialNumber() + ".\nis not supported by this Aldavel version\nPlease contact us for further information";
                    EndDate = "None";
                }
            }

        }

        private void Get_Dongle_Serial_Button_Click(object sender, RoutedEventArgs e)
        {
            string serial = EnkyDongleLicense.GetSerialNumber();
            // An empty serial is read as no dongle attached, so the user is only told how to order
            // one and the clipboard is left untouched.
            if (serial != "")
            {
                System.Windows.MessageBox.Show("Dongle SerialNumber: " + serial + "\nSerial has been copied into clipboard.\nPLease send a Mail together with this Number to\nlicensing@vendor.example ");
                System.Windows.Clipboard.SetText(serial);
            }
            else
                System.Windows.MessageBox.Show("Please mail to licensing@vendor.example to order a Dongle License.");
        }
        private void Get_Dongle_Expiration_Date_Button_Click(object sender, RoutedEventArgs e)
        {
            // Shows whatever date the license call returns; when there is none, this prints the
            // default DateTime.
            System.Windows.MessageBox.Show("Expiration Date : " + GarroTix.License.GetExpirationDate().ToShortDateString());
        }
    }
}
