/*
 * Shows a modal WPF prompt and returns what the user typed, or an empty string when they cancel or
 * close the window. A public ShowDialog overload builds the XAML controls and sets the title,
 * message and starting text. It picks the text box or the password box, then calls a private
 * helper. The helper wires the Enter key and the Submit and Cancel buttons, then blocks in
 * Window.ShowDialog. The handlers store the input in a captured local that the helper returns once
 * the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ALDAVEL
{
    public partial class InputDialog : Window
    {
        private string PrevText = "";
        private bool m_IsPWBox = false;
        private bool IsPWBox
        {
            get => m_IsPWBox;
            set
            {
                // m_IsPWBox starts false, so setting false first does nothing and both boxes keep
                // their XAML visibility.
                if (m_IsPWBox == value) return;
                m_IsPWBox = value;
                if (value)
                {
                    ValueBox.Visibility = Visibility.Hidden;
                    PWValueBox.Visibility = Visibility.Visible;
                }
                else
                {
                    ValueBox.Visibility = Visibility.Visible;
                    PWValueBox.Visibility = Visibility.Hidden;
                }
            }
        }
        public string ShowDialog(string Title, string MessageText, string PrevText)
        {
            // The controls must exist before the IsPWBox setter or the message label touches them.
            InitializeComponent();
            IsPWBox = false;
            this.WindowStyle = WindowStyle.ToolWindow;
            this.Title = Title;
            this.MessageText.Content = MessageText;
            this.PrevText = PrevText;
            return TextShowDialog();
        }
        public string ShowDialog(string Title, string MessageText, string PrevText, bool PWBox)
        {
            InitializeComponent();
            IsPWBox = PWBox;
            this.Title = Title;
            this.MessageText.Content = MessageText;
            this.PrevText = PrevText;
            this.WindowStyle = WindowStyle.ToolWindow;
            if (PWBox)
            {
                return PWShowDialog();
            }
            else
            {
                return TextShowDialog();
            }
        }
        private string PWShowDialog()
        {
            // The value stays empty unless Enter or Submit runs, so Cancel or the close button
            // returns "".
            string ReturnValue = "";
            PWValueBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    ReturnValue = PWValueBox.Password;
                    Close();
                }
            };
            PWValueBox.Focus();
            Submit_Button.Click += (s, e) =>
            {
                ReturnValue = PWValueBox.Password;
                Close();
            };
            Cancel_Button.Click += (s, e) =>
            {
                Close();
            };
            // This blocks until a handler calls Close, so the return below sees the captured
            // password.
            this.ShowDialog();
            return ReturnValue;
        }
        private string TextShowDialog()
        {
            string ReturnValue = "";
            ValueBox.Text = PrevText;
            // The caret goes after the filled-in text: with "abc" it sits at index 3, so typing
            // appends.
            ValueBox.SelectionStart = ValueBox.Text.Length;
            ValueBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    ReturnValue = ValueBox.Text;
                    Close();
                }
            };
            ValueBox.Focus();
            Submit_Button.Click += (s, e) =>
            {
                ReturnValue = ValueBox.Text;
                Close();
            };
            Cancel_Button.Click += (s, e) =>
            {
                Close();
            };

            // Control comes back here only after the window closes.
            this.ShowDialog();
            
            return ReturnValue;

        }

    }
}
