/*
 * Lets the user edit a model's virtual channel definitions in a modal window. ShowDialog copies
 * each definition into an editable VCDefinitionViewItem, fills a signal tree whose clicked nodes
 * become sources of the selected channel, and blocks until the window closes. The view items track
 * name, formula and source edits, and pass a change on to every channel that uses the changed one
 * as a source. A formula is checked by rewriting its v, i and t references into mXparser calls;
 * sources are checked by walking channel-to-channel references and rejecting cycles. The model's
 * definitions are replaced only when OK sets DialogResult, and closing otherwise asks for
 * confirmation if anything changed.
 */
using ALDAVEL.Custom_Windows;
using ALDAVEL.custom_Controls;
using ALDAVEL.Objects;
using Microsoft.Win32;
using org.mariuszgromada.math.mxparser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ALDAVEL.CustomWindows
{
    public partial class VCEditorWindow : Window, INotifyPropertyChanged
    {
        #region variables

        /// <summary>
        /// Set by ShowDialog(Model) before any handler that reads it can run; it supplies the
        /// signals, the controller and the isBetaVersion switch.
        /// </summary>
        private Model model;
        /// <summary>
        /// Working copies of the model's definitions; the view items look up one another in this
        /// collection when they resolve channel-to-channel sources.
        /// </summary>
        public ObservableCollection<VCDefinitionViewItem> ChannelSource { get; set; } = new ObservableCollection<VCDefinitionViewItem>();
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Name of the selected channel as it was when Name_Box gained focus, so that
        /// Name_Box_LostFocus can find the source entries that still use the old name.
        /// </summary>
        private string TempName = "";

        #endregion variables

        #region constructor

        public VCEditorWindow()
        {
            // Runs on every close; it may cancel the close by setting e.Cancel when there are
            // unsaved edits and the user does not confirm.
            this.Closing += (s, e) =>
            {
                // OK already committed the edits, so no warning is needed.
                if (this.DialogResult == true) return;
                bool wannaclose = false;
                // A different count catches removed channels, which leave no change flag behind on
                // any remaining item.
                if (model.VirtualChannel_Definitions.Count != ChannelSource.Count) wannaclose = true;
                if (!wannaclose)
                    foreach (VCDefinitionViewItem def in ChannelSource)
                    {
                        // A new or edited item has at least one of these flags set, because the
                        // Name, Formula and Sources setters raise them and only SetChannelUpToDate
                        // clears them after loading.
                        if ((def.HasDefinitionChanged || def.HasSourcesChanged || def.HasNameChanged) || def.HasFormulaChanged)
                        {
                            wannaclose = true;
                            break;
                        }
                    }
                if (wannaclose)
                {
                    string msg = "Warning: Channels are modified!\nClose anyway? ";
                    WarningPopup.DialogResults result;
                    WarningPopup allowp = new WarningPopup(msg, WarningPopup.PopupLayout.YES_NO)
                    {
                        Owner = this
                    };
                    allowp.ShowDialog();

                    result = allowp.DialogResult;
                    // YES means discard, so the close is allowed to go ahead; any other answer
                    // keeps the window open.
                    if (result == WarningPopup.DialogResults.YES)
                        wannaclose = false;
                }

                if (wannaclose) e.Cancel = true;
            };
        }
        #endregion constructor

        /// <summary>
        /// Raises PropertyChanged for bindings on the window; it does nothing when no handler is
        /// attached.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region public functions

        /// <summary>
        /// Builds the window, blocks until it closes, and writes the edits back to the model only
        /// when OK was pressed. InitializeComponent is called here, not in the constructor, so the
        /// controls exist only from this point on.
        /// </summary>
        public void ShowDialog(Model model)
        {
            InitializeComponent();
            this.model = model;
            Signals_List.isDragAllowed = false;
            Signals_List.NodeClicked += Signals_NodeClicked;
            // With dragging disabled and selection mode set to none, a click in the tree only adds
            // a source through Signals_NodeClicked.
            Signals_List.SelectionMode = SignalNodeTreeView.SelectionModes.NONE;

            VCDefinitionViewItem item;
            foreach (VCDefinition def in model.VirtualChannel_Definitions)
            {
                item = new VCDefinitionViewItem(this);
                item.Name = def.Name;
                item.OldName = def.OldName;
                item.Formula = def.Formula;
                item.Description = def.Description;
                foreach (string s in def.Sources)
                    item.Sources.Add(s);
                // Setting Name and Formula above raised the change flags, so they are cleared
                // here; otherwise every loaded channel would count as modified.
                item.SetChannelUpToDate();
                ChannelSource.Add(item);
            }
            VirtualChannels_List.ItemsSource = ChannelSource;
            UpdateSignalSources();

            // Subscribed only after loading, so the initial Add calls do not trigger a refresh for
            // each item; later adds and removes re-evaluate every item's hasSources.
            ChannelSource.CollectionChanged += (s, e) => { UpdateSignalSources(); };

            PopulateSourceList();

            Help_Box.Text = mXparser.getHelp();
            this.WindowState = WindowState.Maximized;
            Signals_List.FilterByLast();
            // Blocks until the window closes through OK, Cancel or the close box.
            base.ShowDialog();


            if (this.DialogResult == true)
            {
                // The whole list is replaced, so channels removed in the editor disappear from the
                // model and the order follows the editor.
                model.VirtualChannel_Definitions.Clear();

                List<VCDefinition> list = new List<VCDefinition>();
                foreach (VCDefinitionViewItem viewitem in ChannelSource)
                    list.Add(viewitem.toVCDefinition(model));

                model.VirtualChannel_Definitions.AddRange(list);


                /* Hack to enable Display of virtual Channels */
                model.controller.UpdateVirtualChannels();
            }
        }
        #endregion public functions

        #region eventhandler
        /// <summary>
        /// Adds the clicked node's ID to the selected channel's Sources, without duplicates, then
        /// refreshes validity. Nodes whose NodeType is the enum's default value are ignored.
        /// </summary>
        private void Signals_NodeClicked(object source, SignalNodeTreeView.NodeClickedEventArgs e)
        {
            if (e.Node == null) return;
            if (VirtualChannels_List.SelectedItem is VCDefinitionViewItem)
            {
                if (e.Node.NodeType == default(SignalNode.NodeTypes)) return;
                VCDefinitionViewItem selectedVC = (VirtualChannels_List.SelectedItem as VCDefinitionViewItem);
                // The item's Sources.CollectionChanged handler marks the channel as changed, and
                // anything that depends on it.
                if (!selectedVC.Sources.Contains(e.Node.ID))
                    selectedVC.Sources.Add(e.Node.ID);
                UpdateSignalSources();
            }
        }
        /// <summary>
        /// Copies the typed text into the selected channel's Formula, whose setter raises
        /// HasFormulaChanged, then rebuilds the preview.
        /// </summary>
        private void Formula_Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (VirtualChannels_List.SelectedItem != null)
                (VirtualChannels_List.SelectedItem as VCDefinitionViewItem).Formula = (sender as TextBox).Text;
            SetPreviewText();
        }
        /// <summary>
        /// Binds Sources_List to the newly selected channel and rebuilds the signal tree, because
        /// PopulateSourceList leaves out the selected channel so that it cannot be added as its own
        /// source.
        /// </summary>
        private void VirtualChannels_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VirtualChannels_List.SelectedItem != null)
            {
                NotifyPropertyChanged("ChannelSource");
                Sources_List.ItemsSource = (VirtualChannels_List.SelectedItem as VCDefinitionViewItem).Sources;
                PopulateSourceList();
            }
        }
        /// <summary>
        /// Picks a unique default name from the trailing numbers of existing NewChannel names. For
        /// example, with "NewChannel" and "NewChannel2" present, the bare name is skipped by the
        /// length check, "NewChannel2".Split('l') gives "2", and the new item is "NewChannel3".
        /// With only "NewChannel" present, the result is "NewChannel1".
        /// </summary>
        private void Add_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (ChannelSource.Where(x => x.Name.Contains("NewChannel")).Count() > 0)
                {
                    IEnumerable<VCDefinitionViewItem> defs = ChannelSource.Where(x => x.Name.Contains("NewChannel"));
                    int highestindex = 0;
                    foreach (VCDefinitionViewItem item in defs)
                        if (item.Name.Count() > "NewChannel".Length && Int32.Parse(item.Name.Split('l')[1]) > highestindex)
                            highestindex = Int32.Parse(item.Name.Split('l')[1]);
                    VCDefinitionViewItem newItem = new VCDefinitionViewItem(this);
                    newItem.Name = "NewChannel" + (highestindex + 1);
                    ChannelSource.Add(newItem);
                }
                else
                {
                    VCDefinitionViewItem newItem = new VCDefinitionViewItem(this);
                    newItem.Name = "NewChannel";
                    ChannelSource.Add(newItem);
                }
            }
            catch (Exception ex)
            {
                // A message box appears only in beta builds; the error is logged in every case.
                if (model.isBetaVersion)
                    MessageBox.Show("Error While adding another channel: \n" + ex.Message);
                Controller.LogError("Error appeared while adding a new Virtual Channel in VCEditor : \n" + ex.Message);

            }
        }
        /// <summary>
        /// After RemoveAt the list normally has no selection, so Sources_List is unbound to avoid
        /// showing the removed channel's sources.
        /// </summary>
        private void Remove_Button_Click(object sender, RoutedEventArgs e)
        {
            if (VirtualChannels_List.SelectedItem != null)
                ChannelSource.RemoveAt(VirtualChannels_List.SelectedIndex);
            if (VirtualChannels_List.SelectedItem == null)
            {
                Sources_List.ItemsSource = null;
            }
            SetPreviewText();
        }
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
        private void Name_Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                SetPreviewText();
                NotifyPropertyChanged("ViewList");
                UpdateSignalSources();
            }
            catch (Exception ex)
            {
                Controller.LogError("Error Appeared in Name_Box_TextChanged of VCEditor : \n" + ex.Message);
            }

        }
        /// <summary>
        /// Finds the source text by walking the item template: the button's parent StackPanel, its
        /// second child Grid, then that grid's first TextBox. Any change to that template layout
        /// breaks this lookup.
        /// </summary>
        private void SourceItem_Click(object sender, RoutedEventArgs e)
        {
            // Removing from Sources raises CollectionChanged, which marks the channel as changed.
            string sourceName = ((((sender as Button).Parent as StackPanel).Children[1] as Grid).Children[0] as TextBox).Text;
            (VirtualChannels_List.SelectedItem as VCDefinitionViewItem).Sources.Remove(sourceName);
            VirtualChannels_List.Items.Refresh();
            SetPreviewText();
        }
        /// <summary>
        /// Renames a source in place. The original value comes from the DataContext of the
        /// template's third child, the remove button, and the entry equal to it is overwritten with
        /// the edited text. Only the first matching entry is changed, since IndexOf is used.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string originalName = ((((sender as TextBox).Parent as Grid).Parent as StackPanel).Children[2] as Button).DataContext as string;
                if (originalName == null) return;
                IEnumerable<string> thisSourceExists = ChannelSource[VirtualChannels_List.SelectedIndex].Sources.Where(x => x == originalName);
                if (thisSourceExists.Count() > 0)
                {
                    int index = ChannelSource[VirtualChannels_List.SelectedIndex].Sources.IndexOf(originalName);
                    // A replace through the indexer also raises CollectionChanged, so the channel
                    // is flagged as changed.
                    ChannelSource[VirtualChannels_List.SelectedIndex].Sources[index] = (sender as TextBox).Text;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("_____\nError Changing the Sourcename of a VC:\n" + ex.Message + "\n_____");
                Controller.LogError("Error Appeared in TextBox_TextChanged of VCEditor : \n" + ex.Message);
            }
        }
        private void Filter_Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            Signals_List.FilterList(Filter_Box.Text);
        }
        #endregion eventhandler

        #region private functions


        /// <summary>
        /// Returns one mXparser Argument per source, named v1 to vN and set to 0, or null when no
        /// channel is selected. With zero sources the result is an empty array, not null.
        /// </summary>
        private Argument[] getArguments()
        {
            if (VirtualChannels_List.SelectedIndex >= 0)
            {
                Argument[] arguments = new Argument[(VirtualChannels_List.SelectedItem as VCDefinitionViewItem).Sources.Count];
                for (int i = 0; i < arguments.Length; i++)
                    arguments[i] = new Argument("v" + (i + 1) + "=0");
                return arguments;
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// Shows the selected channel's full formula with each vN replaced by the name of its Nth
        /// source and v0 by the current name. Errors are caught and logged so that typing never
        /// throws.
        /// </summary>
        private void SetPreviewText()
        {
            if (VirtualChannels_List.SelectedIndex >= 0)
            {
                try
                {
                    bool hasformula = (VirtualChannels_List.SelectedItem as VCDefinitionViewItem).HasFormula;

                    Argument[] arguments = getArguments();
                    bool hasarguments = (VirtualChannels_List.SelectedItem as VCDefinitionViewItem).HasFormula;
                    Function function = new Function((VirtualChannels_List.SelectedItem as VCDefinitionViewItem).CompleteFormula);
                    string formularString = "";

                    if (arguments != null)
                    {
                        string newFormulaString = function.getFunctionExpressionString();
                        ObservableCollection<string> sources = (VirtualChannels_List.SelectedItem as VCDefinitionViewItem).Sources;
                        formularString = (VirtualChannels_List.SelectedItem as VCDefinitionViewItem).CompleteFormula;
                        //replace input and name placeholders 
                        for (int i = sources.Count; i >= 0; i--)
                            formularString = formularString.Replace("v" + i, "###" + i);

                        for (int i = sources.Count; i >= 0; i--)
                        {
                            if (i > 0)
                                formularString = formularString.Replace("###" + i, " " + sources[i - 1]);
                            else
                                formularString = formularString.Replace("###" + i, " " + Name_Box.Text);
                        }
                    }

                    string previewText = "Formula : \n";
                    previewText += formularString + "\n";
                    Preview_Box.Text = previewText;
                }
                catch (Exception ex)
                {
                    if (model.isBetaVersion)
                        MessageBox.Show("Error While adding another channel: \n" + ex.Message);
                    Controller.LogError("Error Appeared in SetPreviewText of VCEditor : \n" + ex.Message);
                }
            }
        }
        private void Export_Button_Click(object sender, RoutedEventArgs e)
        {
            List<VCDefinition> definitions = new List<VCDefinition>();
            // Exports only the channels selected in the list, converted with the model so that
            // their change state is carried over.
            foreach (var selItem in VirtualChannels_List.SelectedItems)
                definitions.Add((selItem as VCDefinitionViewItem).toVCDefinition(model));
            model.controller.ExportVirtualChannels(definitions);
        }
        private void Export_All_Button_Click(object sender, RoutedEventArgs e)
        {
            List<VCDefinition> definitions = new List<VCDefinition>();
            foreach (VCDefinitionViewItem viewItem in VirtualChannels_List.Items)
                definitions.Add(viewItem.toVCDefinition(model));
            model.controller.ExportVirtualChannels(definitions);
        }
        /// <summary>
        /// Adds the imported channels whose name is not already used in the editor; a channel with
        /// an existing name is skipped rather than overwritten. The confirmation appears whenever
        /// the import returns a list, even if every entry was skipped.
        /// </summary>
        private void Import_Button_Click(object sender, RoutedEventArgs e)
        {
            List<VCDefinition> list = model.controller.ImportVirtualChannels();
            if (list != null)
            {
                foreach (var vc in list)
                {
                    if (ChannelSource.Where(x => x.Name == vc.Name).Count() == 0)
                    {
                        VCDefinitionViewItem newItem = new VCDefinitionViewItem(this);
                        newItem.Name = vc.Name;
                        newItem.OldName = vc.OldName;
                        newItem.Formula = vc.Formula;
                        // The new item starts with an empty Sources, so any non-empty imported
                        // list differs and is assigned, which marks the item as changed.
                        newItem.Sources = vc.Sources;
                        newItem.Description = vc.Description;
                        if (!ChannelSource.Contains(newItem)) ChannelSource.Add(newItem);
                    }
                }
                CustomMessageBox msg = new CustomMessageBox("Channels imported")
                {
                    Owner = this
                };
                msg.ShowDialog();
            }
        }
        private void Help_Button_Click(object sender, RoutedEventArgs e)
        {
            string text = mXparser.getHelp();
            Help_Box.Text = text;
        }
        private void Help_Filter_Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            // mXparser.getHelp with a keyword returns only the help entries that match the typed
            // text.
            string text = mXparser.getHelp((sender as TextBox).Text);
            Help_Box.Text = text;
        }
        /// <summary>
        /// Inserts the button's caption at the caret, or replaces the selection, and then places
        /// the caret just after the inserted text. Changing Formula_Box text also runs
        /// Formula_Box_TextChanged, which updates the formula.
        /// </summary>
        private void VC_Source_Button_Click(object sender, RoutedEventArgs e)
        {
            int pos = Formula_Box.CaretIndex;
            if (Formula_Box.SelectedText.Count() > 0)
            {
                Formula_Box.SelectedText = (sender as Button).Content.ToString();
            }
            else
            {
                Formula_Box.Text = Formula_Box.Text.Insert(pos, (sender as Button).Content.ToString());

            }
            Formula_Box.CaretIndex = pos + (sender as Button).Content.ToString().Count();
            Formula_Box.Focus();


        }
        /// <summary>
        /// Re-runs every item's hasSources binding, because a channel's validity depends on the
        /// other channels it references, so any edit can change the result for a different row.
        /// </summary>
        private void UpdateSignalSources()
        {
            VirtualChannels_List.Items.Refresh();
            NotifyPropertyChanged("ViewList");
            Signals_List.FilterByLast();
            foreach (VCDefinitionViewItem def in ChannelSource)
                def.NotifyPropertyChanged("hasSources");
        }

        /// <summary>
        /// Rebuilds the tree from the non-virtual signals of every active layer, followed by each
        /// editor channel as a virtual signal. The selected channel is left out by comparing its
        /// ToString, which returns Name.
        /// </summary>
        private void PopulateSourceList()
        {
            Signals_List.ClearList();
            foreach (LayerInfo layerInfo in model.ActiveLayerInfo)
            {
                foreach (SignalDefinition def in layerInfo.SignalDefinitions)
                {
                    if (!def.IsVirtualChannel)
                        Signals_List.AddSignalDefinition(def);
                }
            }
            foreach (VCDefinitionViewItem def in ChannelSource)
                if (VirtualChannels_List.SelectedItem == null || VirtualChannels_List.SelectedItem.ToString() != def.Name)
                    Signals_List.AddSignalDefinition(new SignalDefinition()
                    {
                        Name = def.Name,
                        IsVirtualChannel = true,
                    });
            Signals_List.FilterByLast();
        }
        #endregion private functions


        /// <summary>
        /// Rejects a name already used by any channel by restoring the selected channel's name.
        /// Otherwise it rewrites every source entry "#" + TempName in all channels to "#" + the new
        /// text, matching the ID form of SourceGroup + "#" + Name with an empty SourceGroup.
        /// </summary>
        private void Name_Box_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {


                VCDefinitionViewItem selected = VirtualChannels_List.SelectedItem as VCDefinitionViewItem;
                if (VirtualChannels_List.SelectedItem != null)
                {
                    if (ChannelSource.Where(x => x.Name == Name_Box.Text).Count() > 0)
                    {
                        Name_Box.Text = selected.Name;
                        return;
                    }
                    {
                        foreach (VCDefinitionViewItem vc_item in VirtualChannels_List.ItemsSource)
                        {
                            if (vc_item != null)
                                if (vc_item.Sources.Contains("#" + TempName))
                                    for (int i = 0; i < vc_item.Sources.Count(); i++)
                                    {
                                        if (vc_item.Sources[i] == "#" + TempName) vc_item.Sources[i] = "#" + (sender as TextBox).Text;
                                    }
                        }
                    }
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Records the name before editing starts; Name_Box_LostFocus needs it to find the
        /// references to rename.
        /// </summary>
        private void Name_Box_GotFocus(object sender, RoutedEventArgs e)
        {
            TempName = (sender as TextBox).Text;
        }

        /// <summary>
        /// Display item for one signal: its ID combines SourceGroup and name around "#", and
        /// Foreground picks the application's virtual-channel brush or default font brush depending
        /// on IsVirtualChannel.
        /// </summary>
        private class SignalHeader : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void NotifyPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            private string _name = "";
            public string name
            {
                get { return _name; }
                set
                {
                    _name = value;
                    NotifyPropertyChanged("name");
                }
            }
            public string ID
            {
                get
                {
                    return SourceGroup + "#" + name;
                }
            }
            public string SourceGroup = "";
            public bool IsVirtualChannel { get; set; } = false;
            /// <summary>
            /// Looked up from application resources on each read; the result is null if the
            /// resource is not a SolidColorBrush.
            /// </summary>
            private SolidColorBrush SignalFontBrush => Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
            private SolidColorBrush VCFontBrush => Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush;

            public Brush Foreground
            {
                get
                {
                    if (IsVirtualChannel)
                        return VCFontBrush;
                    else return SignalFontBrush;
                }
            }

        }

        #region subclass

        /// <summary>
        /// Editable, bindable copy of a VCDefinition. It tracks what changed since
        /// SetChannelUpToDate and checks its own formula and source validity against the other
        /// items in the owning editor's ChannelSource.
        /// </summary>
        public class VCDefinitionViewItem : INotifyPropertyChanged
        {
            public bool HasNameChanged = false;
            /// <summary>
            /// Owning window, used to reach ChannelSource when resolving channel sources and
            /// passing changes on. It is set only by the constructor that takes a window.
            /// </summary>
            private VCEditorWindow edit;

            #region variables
            public event PropertyChangedEventHandler PropertyChanged;
            public void NotifyPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            private bool m_HasFormulaChanged = false;
            public bool HasFormulaChanged
            {
                get { return m_HasFormulaChanged; }

                // Only setting true raises notifications and passes the change on; setting false
                // just stores the value.
                set
                {
                    m_HasFormulaChanged = value;
                    if (value)
                    {
                        hasDefChanged(true);
                        NotifyPropertyChanged("HasFormulaChanged");
                        NotifyPropertyChanged("hasSources");
                    }
                }
            }
            private bool m_HasSourcesChanged = false;
            public bool HasSourcesChanged
            {
                get { return m_HasSourcesChanged; }

                set
                {
                    m_HasSourcesChanged = value;
                    if (value)
                    {
                        NotifyPropertyChanged("HasSourcesChanged");
                        hasDefChanged(true);
                    }

                }
            }
            private string m_Name = "";
            public string SourceGroup = "";
            public string Name
            {
                get { return m_Name; }
                set
                {
                    // Returns early on an equal name, so rebinding the same text raises no change.
                    if (m_Name == value) return;
                    m_Name = value;
                    NotifyPropertyChanged("Name");
                    NotifyPropertyChanged("HasFormula");
                    NotifyPropertyChanged("hasSources");
                    // Dependents reference this channel by ID, which includes Name, so they are
                    // marked changed too.
                    hasDefChanged(true);
                }
            }
            /// <summary>
            /// With the default empty SourceGroup this is "#" + Name, the same form the signal tree
            /// uses for node IDs added as sources.
            /// </summary>
            public string ID
            {
                get
                {
                    return SourceGroup + "#" + Name;
                }
            }

            private string m_OldName = "";
            public string OldName
            {
                get { return m_OldName; }
                set { m_OldName = value; }
            }
            private ObservableCollection<string> m_Sources = new ObservableCollection<string>();
            public ObservableCollection<string> Sources
            {
                get { return m_Sources; }
                // The collection is replaced only when its contents differ in order or value, so
                // assigning an equal list leaves the change state untouched.
                set
                {
                    if (!(m_Sources.SequenceEqual(value)))
                    {
                        m_Sources = value;
                        hasDefChanged(true);
                    }
                }
            }
            private string m_Formula = "";
            public string Formula
            {
                get { return m_Formula; }
                set
                {
                    if (m_Formula == value) return;
                    m_Formula = value;
                    NotifyPropertyChanged("HasFormula");
                    HasFormulaChanged = true;
                }
            }

            public string Description { get; set; } = "";
            private bool m_HasDefinitionChanged = false;
            public bool HasDefinitionChanged { get { return m_HasDefinitionChanged; } }
            #endregion variables
            #region constructors
            /// <summary>
            /// Every add, remove or replace in the initial Sources collection marks this channel,
            /// and through hasDefChanged its dependents, as changed.
            /// </summary>
            public VCDefinitionViewItem(VCEditorWindow edit)
            {
                this.edit = edit;
                Sources.CollectionChanged += (s, e) =>
                {
                    HasSourcesChanged = true;
                    NotifyPropertyChanged("hasSources");
                    NotifyPropertyChanged("HasFormula");
                    hasDefChanged(true);
                };
            }
            public VCDefinitionViewItem()
            {
            }
            #endregion constructors
            #region public functions
            /// <summary>
            /// Marks the current state as saved. OldName becomes the current Name, and the flags
            /// are cleared through their fields or through a false assignment, so no notification
            /// or propagation happens.
            /// </summary>
            public void SetChannelUpToDate()
            {
                m_OldName = Name;
                m_HasDefinitionChanged = false;
                m_HasFormulaChanged = false;
                HasSourcesChanged = false;
            }

            public override string ToString()
            {
                return Name;
            }

            #region helpers
            /// <summary>
            /// Builds a model definition from this item's fields. A definition with no pending
            /// change is also marked up to date on the model side.
            /// </summary>
            public VCDefinition toVCDefinition(Model model)
            {
                VCDefinition def = new VCDefinition(model);
                def.Name = this.Name;
                def.OldName = OldName;
                def.Sources = Sources;
                def.Formula = Formula;
                def.HasFormulaChanged = HasFormulaChanged;
                def.HasSourcesChanged = HasSourcesChanged;
                def.Description = Description;
                if (!HasDefinitionChanged) def.SetChannelUpToDate();
                return def;
            }
            /// <summary>
            /// MemberwiseClone is shallow, so the copy shares the same Sources collection and
            /// owning window.
            /// </summary>
            public VCDefinitionViewItem getCopy()
            {
                return MemberwiseClone() as VCDefinitionViewItem;
            }

            #region check sources
            /// <summary>
            /// Returns false for a channel with no sources or with a cycle among channel sources. A
            /// source that matches no channel's ID counts as a plain signal and is accepted. A
            /// source that is a channel is checked recursively, starting from a path that holds
            /// only this channel's ID.
            /// </summary>
            public bool checkSourceVCNames()
            {
                if (Sources.Count == 0) return false;
                List<bool> queryresult = new List<bool>();
                List<string> recursionList = new List<string>();
                recursionList.Add(ID);
                foreach (string source in Sources)
                {
                    if (edit.ChannelSource.Where(x => x.ID == source).Count() == 0)
                    {
                        queryresult.Add(true);
                    }
                    else
                    {
                        bool isTreeClean = edit.ChannelSource.Where(x => x.ID == source).FirstOrDefault().CheckSourceVCNamesRec(new List<string>(recursionList));
                        queryresult.Add(isTreeClean);
                    }
                }
                if (queryresult.Contains(false))
                    return false;
                return true;
            }
            /// <summary>
            /// Each source gets its own copy of Names, the path walked so far, so only a channel
            /// already on that path is rejected as a cycle; one reached through two branches is not.
            /// </summary>
            private bool CheckSourceVCNamesRec(List<string> Names)
            {
                // A channel used as a source must itself have sources, so an empty one fails the
                // whole chain.
                if (Sources.Count == 0) return false;
                if (Names.Contains(ID)) return false;

                List<bool> queryresult = new List<bool>();

                foreach (string source in Sources)
                {
                    // Meeting a source already on the path is a cycle. For example, if A has
                    // source "#B" and B has source "#A", B's check sees "#A" on the path and
                    // returns false.
                    if (!Names.Contains(source))
                        if (edit.ChannelSource.Where(x => x.ID == source).Count() == 0)
                        {
                            queryresult.Add(true);
                        }
                        else
                        {
                            Names.Add(ID);
                            bool isTreeClean = edit.ChannelSource.Where(x => x.ID == source).FirstOrDefault().CheckSourceVCNamesRec(new List<string>(Names));
                            queryresult.Add(isTreeClean);
                        }
                    else return false;
                }
                if (queryresult.Contains(false))
                    return false;
                else return true;
            }

            /// <summary>
            /// Same check as checkSourceVCNames, except that the recursive step puts its own ID on
            /// the path before looking at its sources.
            /// </summary>
            public bool checkSourceVCIDs()
            {
                if (Sources.Count == 0) return false;
                List<bool> queryresult = new List<bool>();
                List<string> recursionList = new List<string>();
                recursionList.Add(ID);
                foreach (string source in Sources)
                {
                    if (edit.ChannelSource.Where(x => x.ID == source).Count() == 0)
                    {
                        queryresult.Add(true);
                    }
                    else
                    {
                        bool isTreeClean = edit.ChannelSource.Where(x => x.ID == source).FirstOrDefault().CheckSourceVCIDsRec(new List<string>(recursionList));
                        queryresult.Add(isTreeClean);
                    }
                }
                if (queryresult.Contains(false))
                    return false;
                return true;
            }
            private bool CheckSourceVCIDsRec(List<string> IDs)
            {
                if (Sources.Count == 0) return false;
                if (IDs.Contains(ID)) return false;
                // Adding the ID before the loop lets a channel that lists itself as a source be
                // found by the IDs.Contains test below.
                IDs.Add(ID);
                List<bool> queryresult = new List<bool>();

                foreach (string source in Sources)
                {
                    if (!IDs.Contains(source))
                        if (edit.ChannelSource.Where(x => x.ID == source).Count() == 0)
                        {
                            queryresult.Add(true);
                        }
                        else
                        {
                            bool isTreeClean = edit.ChannelSource.Where(x => x.ID == source).FirstOrDefault().CheckSourceVCIDsRec(new List<string>(IDs));
                            queryresult.Add(isTreeClean);
                        }
                    else return false;
                }
                if (queryresult.Contains(false))
                    return false;
                else return true;
            }

            #endregion check sources
            /// <summary>
            /// Builds the mXparser function definition from the sources and the formula. For
            /// example, with two sources and the formula "v1*2\n+v2" it returns "f(v1 , v2 ) =
            /// v1*2+v2"; with no sources it returns "f( ) = " followed by the formula. Line breaks
            /// are removed because the definition must be a single line.
            /// </summary>
            public string CompleteFormula
            {
                get
                {
                    string completeFormulaCode = "f(";
                    for (int i = 0; i < Sources.Count; i++)
                    {
                        if (i < Sources.Count - 1)
                            completeFormulaCode += "v" + (i + 1) + " , ";
                        else
                            completeFormulaCode += "v" + (i + 1);
                    }
                    completeFormulaCode += " ) = " + Formula.Replace("\n", "");
                    return completeFormulaCode;
                }
            }
            /// <summary>
            /// Sets this channel's changed flag, then marks as changed every channel that lists
            /// this ID as a source. That marking calls hasDefChanged on each of them, so the change
            /// climbs the dependency chain. Because the flag is set before the loop and channels
            /// already flagged are skipped, a cycle of references ends instead of looping.
            /// </summary>
            private void hasDefChanged(bool value)
            {
                m_HasDefinitionChanged = value;

                foreach (VCDefinitionViewItem vc in edit.ChannelSource)
                {
                    if (vc.Sources.Contains(ID))
                    {
                        if (!vc.HasDefinitionChanged)
                            vc.HasSourcesChanged = true;
                    }
                }
            }

            #region check formula and sources
            /// <summary>
            /// True when the formula parses once every v, i and t reference is bound to a dummy
            /// function. An empty formula is always false.
            /// </summary>
            public bool HasFormula
            {
                get
                {

                    if (Formula == "")
                        return false;
                    // Count + 1 entries, so index 0 exists as well as indexes 1 to N; v0, i0 and
                    // t0 are therefore defined and accepted by the check.
                    Function[] vDummyFunctions = new Function[Sources.Count + 1];
                    Function[] iDummyFunctions = new Function[Sources.Count + 1];
                    Function[] tDummyFunctions = new Function[Sources.Count + 1];

                    SignalFunction[] signalFunctions = new SignalFunction[Sources.Count + 1];
                    SignalFunction[] iSignalFunctions = new SignalFunction[Sources.Count + 1];
                    SignalFunction[] tSignalFunctions = new SignalFunction[Sources.Count + 1];

                    for (int i = 0; i < vDummyFunctions.Count(); i++)
                    {
                        signalFunctions[i] = new SignalFunction();
                        vDummyFunctions[i] = new Function("v" + i, signalFunctions[i]);
                        signalFunctions[i].setIndex(0);
                    }
                    for (int i = 0; i < iDummyFunctions.Count(); i++)
                    {
                        iSignalFunctions[i] = new SignalFunction();
                        iDummyFunctions[i] = new Function("i" + i, iSignalFunctions[i]);
                        iSignalFunctions[i].setIndex(0);
                    }
                    for (int i = 0; i < tDummyFunctions.Count(); i++)
                    {
                        tSignalFunctions[i] = new SignalFunction();
                        tDummyFunctions[i] = new Function("t" + i, tSignalFunctions[i]);
                        tSignalFunctions[i].setIndex(0);
                    }

                    string dummyFormula = Formula;

                    // Rewrites bare references into calls that mXparser can resolve. For example,
                    // with two sources "v1+t2" becomes "v1(i1(0))+t2(0)". The "([^\(\d]|$)" part
                    // skips references already followed by "(", so each insertion removes its own
                    // match and the while loops end, and a name followed by a digit ("v1" in "v10").
                    for (int i = Sources.Count(); i >= 0; i--)
                    {
                        Regex vRegex = new Regex("v" + i + "([^\\(\\d]|$)");
                        while (vRegex.Matches(dummyFormula).Count > 0)
                        {
                            Match match = vRegex.Match(dummyFormula);
                            dummyFormula = dummyFormula.Insert(match.Index + ("v" + i).Length, "(i" + i + "(0))");
                        }
                        Regex iRegex = new Regex("i" + i + "([^\\(\\d]|$)");
                        while (iRegex.Matches(dummyFormula).Count > 0)
                        {
                            Match match = iRegex.Match(dummyFormula);
                            dummyFormula = dummyFormula.Insert(match.Index + ("i" + i).Length, "(0)");
                        }
                        Regex tRegex = new Regex("t" + i + "([^\\(\\d]|$)");
                        while (tRegex.Matches(dummyFormula).Count > 0)
                        {
                            Match match = tRegex.Match(dummyFormula);
                            dummyFormula = dummyFormula.Insert(match.Index + ("t" + i).Length, "(0)");
                        }
                    }

                    // The v, i and t dummies are merged into one array because the Expression
                    // takes all its user-defined functions at once.
                    Function[] functions = new Function[vDummyFunctions.Count() + iDummyFunctions.Count() + tDummyFunctions.Count()];
                    vDummyFunctions.CopyTo(functions, 0);
                    iDummyFunctions.CopyTo(functions, vDummyFunctions.Length);
                    tDummyFunctions.CopyTo(functions, vDummyFunctions.Length + iDummyFunctions.Length);
                    org.mariuszgromada.math.mxparser.Expression e = new org.mariuszgromada.math.mxparser.Expression(dummyFormula, functions);


                    // checkSyntax only tests whether the rewritten text parses with these
                    // definitions; it does not evaluate the formula against any signal data.
                    return e.checkSyntax();
                }
            }
            /// <summary>
            /// True when the source tree is valid and every channel used as a source also has valid
            /// sources, all the way down. checkSourceVCNames runs first and rejects cycles, so the
            /// recursive calls below always end.
            /// </summary>
            public bool hasSources
            {
                get
                {
                    bool result = true;
                    if (!checkSourceVCNames()) return false;
                    List<string> recursionList = new List<string>();
                    recursionList.Add(ID);
                    foreach (string source in Sources)
                    {

                        bool noChildrenExist = false;
                        bool iAmJaChild = false;
                        if (edit.ChannelSource.Where(x => x.ID == source).Count() == 0) noChildrenExist = true;
                        if (edit.ChannelSource.Where(x => x.ID == source).Count() > 0) iAmJaChild = true;
                        // A source that is not a channel is a plain signal and is accepted.
                        if (noChildrenExist) result = true;
                        else if (iAmJaChild)
                        {
                            VCDefinitionViewItem child = edit.ChannelSource.Where(x => x.ID == source).FirstOrDefault();
                            result = child.hasSources;
                            // A channel source without valid sources fails the whole check.
                            if (!result) break;
                        }
                        else if (!iAmJaChild && !noChildrenExist)
                        {
                            result = false;
                        }
                    }
                    if (Sources.Count == 0) result = false;
                    return result;
                }
            }
            #endregion check formula and sources
            #endregion helpers
            #endregion public functions
        }
        #endregion subclass
    }
}
