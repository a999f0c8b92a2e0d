/*
 * Renames a tab in a small window. The window fills its box with the tab header's current content,
 * puts the caret at the end, and writes the edited text back when the user confirms. Pressing
 * Enter in the box takes the same path as the confirm button, and the other button closes without
 * changes. The constructor itself shows the window without blocking.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaction logic for TabItemNameChange.xaml
    /// </summary>
    public partial class TabItemNameChange : Window
    {
        TabItem item;
        public TabItemNameChange(TabItem item)
        {
            InitializeComponent();
            this.item = item;
            // center window
            System.Drawing.Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds; 
            // Measures from the primary screen's bounds, so on a 1920x1080 screen Left becomes 810
            // and Top 490.
            this.Left = r.Width/2 - 150;
            this.Top = r.Height/2 - 50;
            TBox.KeyDown += (s,e) =>
            {                
                if (e.Key == Key.Return)
                {
                    Button_Click_1(s, e);
                }
            };
            // The header must be a ContentControl, or the cast gives null and this line throws.
            TBox.Text = (item.Header as ContentControl).Content.ToString();
            TBox.SelectionStart = TBox.Text.Length;
            TBox.Focus();
            this.Show();
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Empty text leaves the header as it was, but the window closes either way.
            if (TBox.Text.Count() > 0)
                (item.Header as ContentControl).Content = TBox.Text;
            this.Close();
        }
    }
}
