/*
 * A test window whose buttons fill a signal list from a model and open various dialogs with that
 * model. RefreshList rebuilds the list from the signal definitions of every active layer plus one
 * entry per virtual channel definition, then reapplies the filter box text. ShowModal starts
 * asynchronous work and shows a shared progress window, stored in MainWindow.GlobalProgressBar,
 * only if the work is still running after a short delay. The model must come from the constructor
 * or SetModel before the model-based buttons are used.
 */
using ALDAVEL.custom_Controls;
using ALDAVEL.CustomWindows;
using ALDAVEL.Objects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace ALDAVEL.Custom_Windows
{
    /// <summary>
    /// Interaction logic for ControlTestWindow.xaml
    /// </summary>
    public partial class ControlTestWindow : Window
    {
        /// <summary>
        /// Stays null after the parameterless constructor until SetModel is called.
        /// </summary>
        private Model model;

        public ControlTestWindow()
        {
            InitializeComponent();
        }

        public ControlTestWindow(Model model)
        {
            InitializeComponent();
            this.model = model;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RefreshList();
        }

        public void RefreshList()
        {
            try
            {
                // Cleared before refilling so each refresh rebuilds the list from the model
                // instead of adding to earlier entries.
                this.SignalList.ClearList();
                // If model is null, the dereference here throws and the catch below shows its
                // message instead.
                for (int i = 0; i < model.ActiveLayerInfo.Count; i++)
                {
                    foreach (SignalDefinition item in model.ActiveLayerInfo[i].SignalDefinitions)
                    {
                        this.SignalList.AddSignalDefinition(item);
                    }
                }
                // Virtual channels have no SignalDefinition of their own, so a new one is built
                // that carries only the name and the IsVirtualChannel flag.
                foreach(VCDefinition item in model.VirtualChannel_Definitions)
                {
                    SignalDefinition sd = new SignalDefinition();
                    sd.Name = item.Name;
                    sd.IsVirtualChannel = true;
                    this.SignalList.AddSignalDefinition(sd);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("error in RefreshLists");
            }            
            // Runs after the try/catch, so the current filter text is applied even when filling
            // stopped partway.
            this.SignalList.FilterList(FilterBox.Text);
        }
        public void SetModel(Model model)
        {
            this.model = model;
        }

        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SignalList.FilterList(FilterBox.Text);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            SignalSelectionWindow window = new SignalSelectionWindow();
            window.Owner = this;
            List<SignalDefinition> list = window.ShowDialog(model, new List<string>());
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            SingleSignalSelectionWindow window = new SingleSignalSelectionWindow();
            window.Owner = this;
            SignalDefinition signal = window.ShowDialog(model);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            NewExportDataWindow window = new NewExportDataWindow();
            window.Owner = this;
            // Passes the model together with the first element of its LayerInfos.
            window.ShowDialog(model, model.LayerInfos[0]);
        }

        private void LiveData_Button_Click(object sender, RoutedEventArgs e)
        {
            LoadLiveDataWindow window = new LoadLiveDataWindow(model);
            window.Owner = this;
            window.ShowDialog();
        }

        private void EnumManager_Button_Click(object sender, RoutedEventArgs e)
        {
            EnumManagerWindow window = new EnumManagerWindow(model);
            window.ShowDialog();
        }

        private void VCEdit_Button_Click(object sender, RoutedEventArgs e)
        {
            VCEditorWindow window = new VCEditorWindow();
            window.ShowDialog(model);
        }

        private async void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // Shows the shared progress window non-modally, so this window stays usable.
            TestModal();
        }

        private async Task TestAsync()
        {
            int max = 500000000;
            var result = await Task.Run(() => {

                var TaskFinished = 1;
                int i = 0;
                while (i < max)
                {
                    i++;
                    // Reports once every max / 1000 iterations, which is 500,000 here. The
                    // percentage is truncated: at i = 250,000,000, d is 0.5 and newValue is 50.
                    if (i % (max / 1000) == 0)
                    {
                        double d = (double)i / (double)max;
                        int newValue = (int)(d * 100);
                        string text = "calculating";
                        // Called from the Task.Run thread, so the report goes through the static
                        // MainWindow.ProgressHandler rather than touching controls directly.
                        MainWindow.ProgressHandler.Report(new Tuple<string, int>(text + ": " + newValue.ToString() + "%", newValue));
                    }
                }
                return TaskFinished;
            });
        }
        
        /// <summary>
        /// The work starts as soon as workAsync is called, before any window is visible.
        /// waitTimeDialogShow defaults to 300 ms.
        /// </summary>
        public async static void ShowModal(Func<IProgress<Tuple<string,int>>, Task> workAsync, string title = null, TimeSpan? waitTimeDialogShow = null)
        {
            if (waitTimeDialogShow == null)
                waitTimeDialogShow = TimeSpan.FromMilliseconds(300);

            var window = new ALDAVEL.custom_Controls.MyProgressBar("", 0, Visibility.Collapsed);
            window.Owner = Application.Current.MainWindow;
            // The progress callback and the close step both read this static field, so another
            // caller replacing it would redirect them.
            MainWindow.GlobalProgressBar = window;

            // Progress<T> posts callbacks to the synchronization context captured here, so when
            // ShowModal runs on the UI thread, SetValues runs there too.
            var progress = new Progress<Tuple<string,int>>(tuple => MainWindow.GlobalProgressBar.SetValues(tuple.Item1, tuple.Item2));

            var workingTask = workAsync(progress);

            //Loaded event ensures the dialog is actually visible and activated before we wait for workingTask
            window.Loaded += async (s, e) =>
            {
                try
                {
                    // Whether the work succeeds or throws (its message is then shown), the handler
                    // waits a further 300 ms and closes the bar, which ends ShowDialog below.
                    await workingTask;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                await Task.Delay(300);
                MainWindow.GlobalProgressBar.Close();
            };

            // Work that finishes within this delay, for example under 300 ms by default, never
            // shows the window at all.
            await Task.Delay((int)waitTimeDialogShow.Value.TotalMilliseconds);

            // If the workingTask is already completed, we neither want to activate the window, nor want we activation any action
            if (!(workingTask.IsCompleted || workingTask.IsFaulted))
            {
                // Loaded fires only after this call shows the window, so the close step above only
                // runs on this path.
                MainWindow.GlobalProgressBar.ShowDialog();
            }
        }

        private void TestModal()
        {
            MainWindow.GlobalProgressBar.Show();
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            ScatterplotSelectionWindow window = new ScatterplotSelectionWindow();
            window.Owner = this;
            var s = window.ShowDialog(model);
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            WarningPopup window = new WarningPopup("This is a testwarning, with\nNew Line inserted!");
            window.Owner = this;
            window.ShowDialog();
        }

        private void SD_Card_Button_Click(object sender, RoutedEventArgs e)
        {
            // Delegates the check to the static Controller.Check_SD_Card.
            Controller.Check_SD_Card();
        }
    }
}
