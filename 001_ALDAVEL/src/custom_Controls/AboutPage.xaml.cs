/*
 * Shows a modal about window whose bindings read the entry assembly's version and the build date,
 * underlines text blocks on hover and opens a web or mail link through the shell on click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaktionslogik für AboutPage.xaml
    /// </summary>
    public partial class AboutPage : Window
    {
        /// <summary>
        /// Use this instead of ShowDialog: it loads the markup and sets the binding source before
        /// blocking.
        /// </summary>
        public void _ShowDialog()
        {
            InitializeComponent();
            DataContext = this;
            ShowDialog();
        }

        public string BuildVersion
        {
            get
            {
                return "v" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Takes the executing assembly file's last-write time as the build date, in the current
        /// culture's short date format.
        /// </summary>
        public string BuildDate
        {
            get
            {
                return new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LastWriteTime.ToShortDateString();
            }
        }

        private void TextBlock_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            // A default TextDecoration draws an underline.
            tb.TextDecorations.Add(new System.Windows.TextDecoration());
        }

        private void TextBlock_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            tb.TextDecorations.Clear();
        }

        private void WebPage_TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string targetURL = "http://www.vendor.example/";
            // UseShellExecute lets the operating system open the URL with its default handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(targetURL) { UseShellExecute = true });
        }

        private void EMail_Textblock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string targetURL = "mailto:support@vendor.example";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(targetURL) { UseShellExecute = true });
        }
    }
}
