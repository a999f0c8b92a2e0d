/*
 * Small progress window whose Text and Value properties are bound by its own XAML, because the
 * window is its own DataContext. Each constructor centres the window, on its owner if it has one
 * and otherwise on the primary screen. The first constructor also applies a starting visibility.
 * Callers change the values through the properties or SetValues. They can call AllowUIToUpdate to
 * let the new values render while long work runs on the UI thread.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaktionslogik für MyProgressBar.xaml
    /// </summary>
    public partial class MyProgressBar : Window, INotifyPropertyChanged
    {

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Starting with an empty handler lets OnPropertyChanged invoke the event without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; OnPropertyChanged("Text"); }
        }
        public int Value
        {
            get { return m_Value; }
            set { m_Value = value; OnPropertyChanged("Value"); }
        }
        /// <summary>
        /// True only when Visibility is Visible; both Hidden and Collapsed count as not visible.
        /// </summary>
        public bool isVisible
        {
            get
            {
                if (Visibility == System.Windows.Visibility.Collapsed || Visibility == System.Windows.Visibility.Hidden)
                    return false;
                else
                    return true;
            }
        }
        private string m_Text = "1234";
        private int m_Value = 10;

        public MyProgressBar(string Text,int Value,Visibility Visiblity)
        {
                      
            InitializeComponent();
            DataContext = this;
            this.Text = Text;
            this.Value = Value;
            if (Owner != null)
            {
                // Centres on the owner's size: for an owner 800 wide and a window 300 wide, Left =
                // 400 − 150 = 250.
                Left = (Owner.Width / 2) - (this.Width / 2);
                Top = (Owner.Height / 2) - (this.Height / 2);
            }
            else
            {
                // For a 1920-pixel-wide primary screen and a 400-wide window, Left = 960 − 200 =
                // 760.
                Left = (SystemParameters.PrimaryScreenWidth / 2) - ((this.Width)/ 2);
                Top = (SystemParameters.PrimaryScreenHeight / 2) - ((this.Height) / 2);
            }
            // Closing the window disables it.
            Closed += (s, e) => { IsEnabled = false; };
            // The requested visibility is applied last, after the position is set.
            Visibility = Visiblity;
        }
        public MyProgressBar(string Text, int Value)
        {

            InitializeComponent();
            DataContext = this;
            this.Text = Text;
            this.Value = Value;
            if (Owner != null)
            {
                Left = (Owner.Width / 2) - (this.Width / 2);
                Top = (Owner.Height / 2) - (this.Height / 2);
            }
            else
            {
                Left = (SystemParameters.PrimaryScreenWidth / 2) - ((this.Width) / 2);
                Top = (SystemParameters.PrimaryScreenHeight / 2) - ((this.Height) / 2);
            }
            Closed += (s, e) => { IsEnabled = false; };
        }


        public void AllowUIToUpdate(Dispatcher dispatcher)
        {
            // A nested frame runs the message loop until the Render-priority callback sets
            // Continue to false. This lets pending work queued at Render priority or higher, such
            // as layout and drawing, run before the method returns. The frame is pushed on the
            // calling thread, so the call blocks until that callback runs.
            DispatcherFrame frame = new DispatcherFrame();
            dispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate (object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);

            Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// Sets both values, raising a notification for each.
        /// </summary>
        public async void SetValues(string text,int value)
        {
            Text = text;
            Value = value;
        }

        private void Progress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
