/*
 * Shows the saved layouts, which are the subfolders of a Layouts folder under the current working
 * directory, and lets the user narrow, open or delete them. The constructor reads the folder names
 * once into Source and copies them into ViewList, the collection the list shows. Typing in Filter
 * rebuilds ViewList from Source. The button or a double-click on an item passes the chosen folder
 * path to the Controller to build tabs. The Delete key removes the folder from disk and from
 * Source. In demo mode, loading and deleting only show the demo popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaktionslogik für LoadLayout_Window.xaml
    /// </summary>
    public partial class LoadLayout_Window : Window, INotifyPropertyChanged
    {

        private Controller con;
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        ObservableCollection<string> ViewList
        {
            get
            {
                return m_ViewList;
            }
            set
            {
                m_ViewList = value;

            }
        }
        string path="";
        /// <summary>
        /// Every folder found when the window opened, minus deleted ones; the disk is not scanned
        /// again, so this is the master list that FilterList copies from.
        /// </summary>
        List<DirectoryInfo> Source = new List<DirectoryInfo>();
        ObservableCollection<string> m_ViewList = new ObservableCollection<string>();
        public LoadLayout_Window(Controller c)
        {
            InitializeComponent();
            // Each Add or Clear on the collection raises a change notice, so rebuilding a list of
            // n names sends n + 1 notices.
            ViewList.CollectionChanged += (s, e) => { NotifyPropertyChanged("ViewList"); };
            this.con = c;
            // The folder is created first so that GetDirectories below has a directory to read,
            // even on a first run.
            if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\Layouts"))
            {
                Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Layouts");
            }

            DirectoryInfo di = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\Layouts");
            LayoutList.MouseDoubleClick += ListView_MouseDoubleClick;
            LayoutList.KeyDown += DeleteLayout;
            path = Directory.GetCurrentDirectory() + "\\Layouts";
            Filter.TextChanged += (s, e) => { FilterList(); };
            Filter.Focus();
            Source.AddRange(di.GetDirectories());

            foreach (DirectoryInfo a in Source)
                ViewList.Add(a.Name);

            LayoutList.ItemsSource = ViewList;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindow.DemoMode)
                {
                    Controller.DemoMode_Popup();
                    return;
                }
                if (LayoutList.SelectedItem != null)
                {
                    // The full path is the Layouts folder plus the shown name, since each list
                    // entry is a subfolder name.
                    con.createTabsFromLayout(path + "\\" + LayoutList.SelectedItem?.ToString());
                    con.model.OldLayout = false;
                }
            }
            catch (Exception)
            {
                // Any failure while loading is only logged, and the window still closes below.
                Controller.LogError("ERROR occured in LoadLayout in LoadLayout_Window");
            }
            Close();
            Application.Current.MainWindow.BringIntoView();
            Application.Current.MainWindow.Focus();
        }
        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            // Walks up from the clicked element until it reaches a ListViewItem or the list
            // itself, so double-clicks on empty space or the scrollbar load nothing.
            while ((dep != null) && dep != LayoutList)
            {
                if (dep.GetType() == typeof(ListViewItem))
                {
                    Button_Click_1(sender, e);
                    return;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }

        }
        private void DeleteLayout(object sender, KeyEventArgs e)
        {
            if (MainWindow.DemoMode && e.Key.Equals(Key.Delete))
                Controller.DemoMode_Popup();
            else if (e.Key.Equals(Key.Delete))
            {
                if (LayoutList.SelectedItem != null)
                {
                    // The selected name is matched back to its DirectoryInfo; if no folder in
                    // Source has that name, nothing is deleted.
                    DirectoryInfo k = Source.Where(x => x.Name == LayoutList.SelectedItem.ToString()).FirstOrDefault();
                    if (k == null) return;
                    // The recursive flag removes the layout folder together with every file inside
                    // it.
                    Directory.Delete(Directory.GetCurrentDirectory() + "\\Layouts\\" + LayoutList.SelectedItem.ToString(), true);
                    Source.Remove(k);
                    LayoutList.Items.Refresh();
                }
                // Rebuilding the shown list from Source drops the deleted name while keeping the
                // current filter applied.
                FilterList();
            }
        }
        private void FilterList()
        {
            // The list is emptied and refilled in Source order, so only names that pass
            // Controller.StringFilterCompare against the current filter text remain.
            ViewList.Clear();
            foreach (DirectoryInfo d in Source)
            {
                if (Controller.StringFilterCompare(d.Name, Filter.Text))
                {
                    ViewList.Add(d.Name);
                }
            }
            NotifyPropertyChanged("ViewList");
            LayoutList.Items.Refresh();
        }
    }
}
