/*
 * Lets the user rename a tab: the dialog keeps the TabItem it is given, and the confirm handler
 * writes the text box into the header's ContentControl, then closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaktionslogik für AnchorableNameChange.xaml
    /// </summary>
    public partial class AnchorableNameChange : Window
    {
        private TabItem item;

        public AnchorableNameChange(TabItem item)
        {
            InitializeComponent();
            this.item = item;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // An empty box keeps the old header, but the dialog still closes.
            if (TBox.Text.Count() > 0)
                (item.Header as ContentControl).Content = TBox.Text;
            this.Close();
        }
    }
}
