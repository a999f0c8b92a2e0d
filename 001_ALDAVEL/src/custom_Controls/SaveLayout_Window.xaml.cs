/*
 * Manages saved layouts, which are the subfolders of a Layouts folder under the current working
 * directory. The list shows those folders, and the buttons save, overwrite, delete or rename one
 * of them. Saving passes a folder path to the Controller's saveLayout. Delete and rename change
 * the folders directly and then reload the list from disk. Selecting an entry copies its name into
 * the text box, and a double-click on an entry reuses the save handler; each action first exits
 * through a popup while MainWindow.DemoMode is set.
 */
using ALDAVEL.Custom_Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaktionslogik für SaveLayout_Window.xaml
    /// </summary>
    public partial class SaveLayout_Window : Window
    {
        /// <summary>
        /// The Controller passed in by the caller; only its saveLayout writes layout contents.
        /// </summary>
        private Controller con;
        /// <summary>
        /// Filled at the end of the constructor; the save handler builds every target folder from
        /// it.
        /// </summary>
        private string path = "";
        public SaveLayout_Window(Controller c)
        {
            InitializeComponent();
            con = c;

            {
                // Creates the folder on first use so that GetDirectories below has a folder to
                // read.
                if (System.IO.Directory.Exists(System.IO.Directory.GetCurrentDirectory() + "\\Layouts") == false)
                {
                    System.IO.Directory.CreateDirectory(System.IO.Directory.GetCurrentDirectory() + "\\Layouts");
                }
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(System.IO.Directory.GetCurrentDirectory() + "\\Layouts");
                // Each item is a DirectoryInfo; every handler appends its ToString() to the
                // Layouts path as the layout name.
                LayoutList.ItemsSource = dir.GetDirectories();

                LayoutList.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler((object s, System.Windows.Controls.SelectionChangedEventArgs e) =>
                {
                    if (LayoutList.SelectedItem == null)
                        return;
                    tbox.Text = LayoutList.SelectedItem.ToString();
                    tbox.SelectionStart = tbox.Text.Length;
                    // Focus is queued at Background priority, so it runs after the current
                    // selection handling instead of inside this callback.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => tbox.Focus()));
                });
                LayoutList.MouseDoubleClick += ListView_MouseDoubleClick;

                // No trailing separator, so callers add "\\" before the layout name.
                path = System.IO.Directory.GetCurrentDirectory() + "\\Layouts";
            }
        }

        /// <summary>
        /// Closes the Save Layout Window
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Save Layout. If the Textbox is empty, the selected Layout will be overwritten, otherwise an new one will be created.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // In demo mode nothing is written; the popup replaces the save.
            if (MainWindow.DemoMode)
            {
                Controller.DemoMode_Popup();
                return;
            }

            // With an empty box the selected entry is the target; with nothing selected as well,
            // nothing is saved and the window stays open.
            if (tbox.Text.Equals(""))
            {
                // Only used after the null check below; with no selection it would just end in a
                // separator.
                string newpath = path + "\\" + LayoutList.SelectedItem?.ToString();
                if (LayoutList.SelectedItem != null)
                    if (System.IO.Directory.Exists(newpath))
                    {
                        // This prompt is owned by this window, while the other prompts are owned
                        // by the main window.
                        WarningPopup ww = new WarningPopup("Warning, Layout does already Exist.\n" + "Overwrite Layout?\n" + LayoutList.SelectedItem?.ToString() + "\"", WarningPopup.PopupLayout.YES_NO)
                        {
                            Owner = this
                        };
                        ww.ShowDialog();

                        // Any answer other than YES leaves the window open without saving.
                        if (ww.DialogResult == WarningPopup.DialogResults.YES)
                        {
                            con.saveLayout(path + "\\" + LayoutList.SelectedItem?.ToString());

                            this.Close();
                        }
                    }
                    else
                    {
                        // A selected entry whose folder is no longer on disk is saved under the
                        // fixed name "LastLayout" instead.
                        con.saveLayout(path + "\\" + "LastLayout");

                        this.Close();
                    }
            }
            else
            {
                // For example, typing "Test" targets Layouts\Test, which is created new or
                // overwritten after a prompt.
                string newpath = path + "\\" + tbox.Text;
                if (System.IO.Directory.Exists(newpath))
                {
                    WarningPopup ww = new WarningPopup("Warning, Layout does already Exist.\n" + "Overwrite Layout?\n" + "\"" + tbox.Text + "\"", WarningPopup.PopupLayout.YES_NO)
                    {
                        Owner = System.Windows.Application.Current.MainWindow
                    };
                    ww.ShowDialog();

                    if (ww.DialogResult == WarningPopup.DialogResults.YES)
                    {
                        con.saveLayout(path + "\\" + tbox.Text);

                        this.Close();
                    }
                }
                else
                {
                    con.saveLayout(path + "\\" + tbox.Text);

                    this.Close();
                }
            }
        }

        /// <summary>
        /// Handles the Doubleclick on Listview Items
        /// </summary>
        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MainWindow.DemoMode)
            {
                Controller.DemoMode_Popup();
                return;
            }

            // OriginalSource is the element actually hit, such as a text element inside a row, not
            // the ListView itself.
            DependencyObject dep = e.OriginalSource as DependencyObject;

            // iteratively traverse the visual tree
            while ((dep != null) && dep != LayoutList)
            {
                if (dep.GetType() == typeof(ListViewItem))
                {
                    // Filling the box sends the save into the named branch, so an existing layout
                    // still asks before it is overwritten.
                    tbox.Text = LayoutList.SelectedItem.ToString();
                    Button_Click_1(sender, e);
                    return;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
        }

        /// <summary>
        /// Deletes a selected Layout
        /// </summary>
        private void Delete_button_click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.DemoMode)
            {
                Controller.DemoMode_Popup();
                return;
            }

            // Without a selection there is nothing to delete, and no prompt is shown.
            if (LayoutList.SelectedItem == null)
                return;

            // Warning Box
            WarningPopup ww = new WarningPopup("Delete Layout:\n" + "\"" + LayoutList.SelectedItem?.ToString() + "\" ?" + "\"" + tbox.Text + "\"", WarningPopup.PopupLayout.YES_NO)
            {
                Owner = System.Windows.Application.Current.MainWindow
            };
            ww.ShowDialog();

            if (ww.DialogResult == WarningPopup.DialogResults.YES)
            {
                // The recursive delete removes the folder together with every file inside it.
                System.IO.Directory.Delete(System.IO.Directory.GetCurrentDirectory() + "\\Layouts\\" + LayoutList.SelectedItem.ToString(), true);
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(System.IO.Directory.GetCurrentDirectory() + "\\Layouts");
                // The list is rebound to a fresh folder listing, and Refresh redraws it so the
                // deleted entry disappears.
                LayoutList.ItemsSource = dir.GetDirectories();
                LayoutList.Items.Refresh();
            }
        }

        /// <summary>
        /// Renames the selected Layout
        /// </summary>
        private void Rename_button_click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.DemoMode)
            {
                Controller.DemoMode_Popup();
                return;
            }

            if (LayoutList.SelectedItem == null)
                return;

            WarningPopup ww = new WarningPopup("Rename Layout:  \n" + "\"" + LayoutList.SelectedItem?.ToString() + "\"" + "\nto: \n" + "\"" + tbox.Text + "\" ?", WarningPopup.PopupLayout.YES_NO)
            {
                Owner = System.Windows.Application.Current.MainWindow
            };
            ww.ShowDialog();

            if (ww.DialogResult == WarningPopup.DialogResults.YES)
            {
                string source = System.IO.Directory.GetCurrentDirectory() + "\\Layouts\\" + LayoutList.SelectedItem.ToString();
                string destination = System.IO.Directory.GetCurrentDirectory() + "\\Layouts\\" + tbox.Text;

                try
                {
                    // Handles a change of case only, e.g. "test" to "Test". The paths compare
                    // equal, so the folder is moved to "###Test" and then to the new name.
                    if (source.ToLower() == destination.ToLower())
                    {
                        System.IO.Directory.Move(source, System.IO.Directory.GetCurrentDirectory() + "\\Layouts\\###" + tbox.Text);
                        System.IO.Directory.Move(System.IO.Directory.GetCurrentDirectory() + "\\Layouts\\###" + tbox.Text, destination);
                    }
                    else
                        System.IO.Directory.Move(source, System.IO.Directory.GetCurrentDirectory() + "\\Layouts\\" + tbox.Text);
                    // The workbook inside is named after its folder ("Layouts\Test\Test.wb") and is renamed with it.
                    string workbook = destination + "\\" + LayoutList.SelectedItem.ToString() + ".wb";
                    // The workbook still has the old name, but it now sits in the renamed folder,
                    // so it is looked up there.
                    if (System.IO.File.Exists(workbook))
                        System.IO.File.Move(workbook, destination + "\\" + tbox.Text + ".wb");
                }
                catch (System.IO.IOException exp)
                {
                    // Only IOException is caught. The full message goes to the log, and the user
                    // sees a short generic error.
                    string tmp = "ERROR in SaveLayout_Window - RenameLayout :\n" + exp.Message;
                    CustomMessageBox cmb = new CustomMessageBox("Error renaming Layout.", MessageBoxImage.Error) { Owner = System.Windows.Application.Current.MainWindow };
                    cmb.ShowDialog();
                    Controller.LogError(tmp);
                }


                // The list is reloaded whether the move succeeded or failed, so it always shows
                // what is on disk.
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(System.IO.Directory.GetCurrentDirectory() + "\\Layouts");
                LayoutList.ItemsSource = dir.GetDirectories();
                LayoutList.Items.Refresh();
            }
        }
    }
}
