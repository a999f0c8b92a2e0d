/*
 * Shows a modal three-button prompt, playing the asterisk system sound when it is created, and
 * returns the button the user chose from ShowDialog once the window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace ALDAVEL.Custom_Windows
{
    /// <summary>
    /// Interaktionslogik für UnsavedLayoutWarning.xaml
    /// </summary>
    public partial class UnsavedLayoutWarning : Window
    {
        public enum DialogResults
        {
            YES = 1,
            NO = -1,
            CANCEL = 0
        }
        /// <summary>
        /// Starts as CANCEL, so closing the window any other way, such as the title-bar close
        /// button, reports CANCEL.
        /// </summary>
        public DialogResults DialogResult = DialogResults.CANCEL;

        public UnsavedLayoutWarning()
        {
            InitializeComponent();
            System.Media.SystemSounds.Asterisk.Play();
        }

        /// <summary>
        /// Hides Window.ShowDialog and blocks until a button handler or the user closes the window.
        /// </summary>
        public DialogResults ShowDialog()
        {
            base.ShowDialog();
            return DialogResult;
        }

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResults.YES;
            Close();
        }

        private void No_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResults.NO;
            Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResults.CANCEL;
            Close();
        }
    }
}
