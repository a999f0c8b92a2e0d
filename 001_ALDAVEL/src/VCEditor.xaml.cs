/*
 * Edits virtual channels, each defined by a name, an ordered list of source names and an mXparser
 * formula in which v1, v2 and so on stand for those sources. Each VCDefinitionViewItem checks
 * itself against its editor. HasFormula rewrites the formula into function calls and asks mXparser
 * for a syntax check, while hasSources and checkSourceVCNames follow source names through the
 * editor's ChannelSource and SignalSource to confirm each chain ends in a signal without looping.
 * An edit to a channel flags it and, through hasDefChanged, each channel that lists it as a
 * source. The window rebuilds a preview of the formula with source names filled in, filters the
 * signal list, inserts source tokens into the formula box, shows mXparser help and imports or
 * exports definitions through the model's controller.
 */
using org.mariuszgromada.math.mxparser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ALDAVEL
{
    /// <summary>
    /// Interaction logic for VCEditor.xaml
    /// </summary>
    /// 
    public partial class VCEditor : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Entries of SignalSource that pass the filter box; Filter_Box_TextChanged clears and
        /// rebuilds it on every change of the filter text.
        /// </summary>
        private ObservableCollection<SignalHeader> ViewList = new ObservableCollection<SignalHeader>();
        /// <summary>
        /// Known signal names; hasSources counts a source as existing only if its name appears
        /// here, even when that name also belongs to a channel.
        /// </summary>
        private ObservableCollection<SignalHeader> SignalSource = new ObservableCollection<SignalHeader>();
        /// <summary>
        /// All channel items being edited; each item looks up other channels here by Name, and
        /// where names repeat the first match is used.
        /// </summary>
        public ObservableCollection<VCDefinitionViewItem> ChannelSource { get; set; } = new ObservableCollection<VCDefinitionViewItem>();

        private Model model;

        /// <summary>
        /// A name in the signal list, with a flag that picks which brush from the application
        /// resources colours its text.
        /// </summary>
        private class SignalHeader : System.ComponentModel.INotifyPropertyChanged
        {
            private string _name = "";
            public string name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                    NotifyPropertyChanged("name");
                }
            }

            public bool IsVirtualChannel { get; set; } = false;

            private System.Windows.Media.SolidColorBrush SignalFontBrush
            {
                get
                {
                    return Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
                }
            }

            private System.Windows.Media.SolidColorBrush VCFontBrush
            {
                get
                {
                    return Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush;
                }
            }

            /// <summary>
            /// Looks the brush up again on each read, taking the virtual-channel brush when
            /// IsVirtualChannel is set; FindResource throws if the key is not in the application's
            /// resources.
            /// </summary>
            public System.Windows.Media.Brush Foreground
            {
                get
                {
                    if (IsVirtualChannel)
                        return VCFontBrush;
                    else
                        return SignalFontBrush;
                }
            }

            public void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Editable view of one virtual channel, holding a back reference to the editor so that its
        /// validity checks and change flags can consult the other channels.
        /// </summary>
        public class VCDefinitionViewItem : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Editor whose ChannelSource and SignalSource are searched by the checks and by change
            /// propagation; it is set only by the constructor that takes an editor.
            /// </summary>
            private VCEditor edit;
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }


            private string m_Name = "";
            /// <summary>
            /// Renaming also re-raises HasFormula and hasSources, since the loop check compares
            /// names. It marks this channel, and each channel whose sources list the new name, as
            /// changed.
            /// </summary>
            public string Name
            {
                get
                {
                    return m_Name;
                }
                set
                {
                    m_Name = value;
                    NotifyPropertyChanged("Name");
                    NotifyPropertyChanged("HasFormula");
                    NotifyPropertyChanged("hasSources");
                    hasDefChanged();
                }
            }

            private string m_OldName = "";
            /// <summary>
            /// Name the channel had when SetChannelUpToDate last ran, so comparing it with Name
            /// shows whether the channel was renamed since then.
            /// </summary>
            public string OldName
            {
                get
                {
                    return m_OldName;
                }
                set
                {
                    m_OldName = value;
                }
            }

            private ObservableCollection<string> m_Sources = new ObservableCollection<string>();
            /// <summary>
            /// Assigning a different collection marks the channel as changed, while assigning the
            /// instance it already holds does nothing.
            /// </summary>
            public ObservableCollection<string> Sources
            {
                get
                {
                    return m_Sources;
                }
                set
                {
                    if (m_Sources != value)
                    {
                        m_Sources = value;
                        hasDefChanged();
                    }
                }
            }

            private string m_Formula = "";
            public string Formula
            {
                get
                {
                    return m_Formula;
                }
                set
                {
                    m_Formula = value;
                    NotifyPropertyChanged("HasFormula");
                    NotifyPropertyChanged("hasSources");
                    hasDefChanged();
                }
            }

            /// <summary>
            /// Builds an mXparser function definition with one parameter per source and the
            /// formula's newlines removed. For two sources and Formula "v1+v2" it yields "f(v1 , v2
            /// ) = v1+v2"; with no sources it yields "f( ) = " followed by the formula.
            /// </summary>
            public string CompleteFormula
            {
                get
                {
                    string text = "f(";
                    for (int i = 0; i < Sources.Count; i++)
                    {
                        if (i < Sources.Count - 1)
                            text += $"v{i + 1} , ";
                        else
                            text += $"v{i + 1}";
                    }

                    text += $" ) = {Formula.Replace("\n", "")}";

                    return text;
                }
            }

            private bool m_HasDefinitionChanged = false;
            /// <summary>
            /// Set by each edit through hasDefChanged and cleared only by SetChannelUpToDate.
            /// </summary>
            public bool HasDefinitionChanged
            {
                get
                {
                    return m_HasDefinitionChanged;
                }
            }

            /// <summary>
            /// Flags this channel, then each channel whose Sources contain its current name, and
            /// recurses into their dependants in turn. Skipping channels that are already flagged
            /// ends the recursion when sources form a loop: for A and B listing each other, A flags
            /// B, and B then finds A already flagged.
            /// </summary>
            private void hasDefChanged(bool value = true)
            {
                m_HasDefinitionChanged = value;
                foreach (var source in edit.ChannelSource)
                {
                    if (source.Sources.Contains(this.m_Name))
                    {
                        if (!source.HasDefinitionChanged)
                            source.hasDefChanged();
                    }
                }
            }

            /// <summary>
            /// An empty formula counts as invalid. Otherwise, for N sources, it declares functions
            /// v0 to vN, i0 to iN and t0 to tN, turns each bare name in the formula into a call,
            /// and returns mXparser's syntax check of the result.
            /// </summary>
            public bool HasFormula
            {
                get
                {
                    if (Formula == "")
                        return false;

                    // Index 0 is declared alongside 1 to N; the preview shows v0 as the channel's
                    // own name taken from Name_Box.
                    Function[] v = new Function[Sources.Count + 1];
                    Function[] i = new Function[Sources.Count + 1];
                    Function[] t = new Function[Sources.Count + 1];

                    SignalFunction[] vT = new SignalFunction[Sources.Count + 1];
                    SignalFunction[] iT = new SignalFunction[Sources.Count + 1];
                    SignalFunction[] tT = new SignalFunction[Sources.Count + 1];

                    for (int j = 0; j < v.Count(); j++)
                    {
                        vT[j] = new SignalFunction();
                        v[j] = new Function("v" + j.ToString(), vT[j]);
                        vT[j].setIndex(0);
                    }
                    for (int j = 0; j < i.Count(); j++)
                    {
                        iT[j] = new SignalFunction();
                        i[j] = new Function("i" + j.ToString(), iT[j]);
                        iT[j].setIndex(0);
                    }
                    for (int j = 0; j < t.Count(); j++)
                    {
                        tT[j] = new SignalFunction();
                        t[j] = new Function("t" + j.ToString(), tT[j]);
                        tT[j].setIndex(0);
                    }

                    string modifiedFormula = Formula;

                    // Each regex matches a name only when neither "(" nor a digit follows it, so
                    // v1 does not match inside v10 or inside a v1 that has already been rewritten.
                    // Inserting text right after the name puts a "(" behind it, which ends that
                    // match, so each while loop stops once every occurrence has been rewritten.
                    for (int j = Sources.Count(); j >= 0; j--)
                    {
                        System.Text.RegularExpressions.Regex regexV = new System.Text.RegularExpressions.Regex("v" + j + "([^\\(\\d]|$)");
                        while (regexV.Matches(modifiedFormula).Count > 0)
                        {
                            System.Text.RegularExpressions.Match m = regexV.Match(modifiedFormula);
                            // A bare vj becomes vj(ij(0)); for two sources, "v1+v2*2" turns into
                            // "v1(i1(0))+v2(i2(0))*2". The inserted ij is already followed by "(",
                            // so the ij pass below leaves it alone.
                            modifiedFormula = modifiedFormula.Insert(m.Index + ("v" + j).Count(), "(i" + j + "(0))");
                        }
                        // Bare ij and tj names get "(0)" appended, for example i1 becomes i1(0).
                        System.Text.RegularExpressions.Regex regexI = new System.Text.RegularExpressions.Regex("i" + j + "([^\\(\\d]|$)");
                        while (regexI.Matches(modifiedFormula).Count > 0)
                        {
                            System.Text.RegularExpressions.Match m = regexI.Match(modifiedFormula);
                            modifiedFormula = modifiedFormula.Insert(m.Index + ("i" + j).Count(), "(0)");
                        }
                        System.Text.RegularExpressions.Regex regexT = new System.Text.RegularExpressions.Regex("t" + j + "([^\\(\\d]|$)");
                        while (regexT.Matches(modifiedFormula).Count > 0)
                        {
                            System.Text.RegularExpressions.Match m = regexT.Match(modifiedFormula);
                            modifiedFormula = modifiedFormula.Insert(m.Index + ("t" + j).Count(), "(0)");
                        }
                    }

                    // All 3(N+1) functions go into one array so the expression knows every name
                    // the rewrite can produce.
                    Function[] functions = new Function[v.Count() + i.Count() + t.Count()];
                    Array.Copy(v, functions, v.Length);
                    Array.Copy(i, 0, functions, v.Length, i.Length);
                    Array.Copy(t, 0, functions, v.Length + i.Length, t.Length);

                    org.mariuszgromada.math.mxparser.Expression e = new org.mariuszgromada.math.mxparser.Expression(modifiedFormula, functions);
                    return e.checkSyntax();
                }
            }

            /// <summary>
            /// True only when the channel has sources, passes the loop check and has each source
            /// listed by name in edit.SignalSource. A source that is also a channel must pass
            /// hasSources itself.
            /// </summary>
            public bool hasSources
            {
                get
                {
                    bool res = true;
                    // The loop check runs first, so the recursive hasSources call below only
                    // follows chains already shown to be free of loops and cannot recurse without
                    // end.
                    if (!checkSourceVCNames())
                        return false;
                    List<string> signals = new List<string>();
                    foreach (var item in edit.SignalSource)
                    {
                        signals.Add(item.name);
                    }
                    if (signals.Count == 0)
                        res = false;
                    // The first source whose name is not a known signal ends the loop with false.
                    foreach (var source in Sources)
                    {
                        if (!signals.Contains(source))
                        {
                            res = false;
                            break;
                        }
                        else
                        {
                            bool containsCompletely = false;
                            bool containsWidely = false;

                            // A name with no matching channel is a plain signal and is valid;
                            // otherwise the first matching channel's own hasSources decides.
                            if (edit.ChannelSource.Where(x => x.Name == source).Count() == 0)
                                containsCompletely = true;

                            if (edit.ChannelSource.Where(x => x.Name == source).Count() > 0)
                                containsWidely = true;

                            if (containsCompletely)
                            {
                                res = true;
                            }
                            else if (containsWidely)
                            {
                                VCDefinitionViewItem d = edit.ChannelSource.Where(x => x.Name == source).FirstOrDefault();
                                res = d.hasSources;
                                // A channel source without valid sources fails the whole check.
                                if (!res) break;
                            }
                            else
                            {
                                if (!containsWidely && !containsCompletely) // not a signal nor a virtual channel
                                    res = false;
                            }
                        }
                    }
                    if (Sources.Count == 0)
                        res = false;
                    return res;
                }
            }

            public string Description { get; set; } = "";

            /// <summary>
            /// Adding or removing sources re-raises both validity properties, so bindings on them
            /// update.
            /// </summary>
            public VCDefinitionViewItem(VCEditor edit)
            {
                this.edit = edit;
                Sources.CollectionChanged += (s, e) =>
                {
                    NotifyPropertyChanged("hasSources");
                    NotifyPropertyChanged("HasFormula");
                };
            }

            /// <summary>
            /// Leaves edit unset. The Name, Sources and Formula setters and the validity checks all
            /// read edit.ChannelSource, so on an item built this way they throw a
            /// NullReferenceException.
            /// </summary>
            public VCDefinitionViewItem()
            {
            }

            /// <summary>
            /// Marks the current definition as saved: OldName catches up with Name and the changed
            /// flag is cleared directly, without passing through hasDefChanged or notifying
            /// dependants.
            /// </summary>
            public void SetChannelUpToDate()
            {
                m_OldName = Name;
                m_HasDefinitionChanged = false;
            }

            public override string ToString()
            {
                return this.Name;
            }

            /// <summary>
            /// Copies the item's fields into a VCDefinition for the given model. SetChannelUpToDate
            /// is called on the result only when this item is unchanged, so the changed state
            /// carries over.
            /// </summary>
            public VCDefinition toVCDefinition(Model model)
            {
                VCDefinition vcd = new VCDefinition(model);
                vcd.Name = this.Name;
                vcd.OldName = this.OldName;
                vcd.Sources = this.Sources;
                vcd.Formula = this.Formula;
                vcd.Description = this.Description;
                if (!HasDefinitionChanged)
                    vcd.SetChannelUpToDate();

                return vcd;
            }

            /// <summary>
            /// Shallow copy: the copy shares the Sources collection, the editor reference and the
            /// PropertyChanged subscribers, so adding a source to the copy also adds it to the
            /// original.
            /// </summary>
            public VCDefinitionViewItem getCopy()
            {
                return this.MemberwiseClone() as VCDefinitionViewItem;
            }

            /*
            * Used to check if all sources chain lead to a signal and not itself
            */
            public bool checkSourceVCNames()
            {
                // Having no sources fails at once. The path starts with this channel's name. A
                // source with no matching channel counts as a signal; otherwise the first matching
                // channel continues the walk. For A with sources [B] and B with sources [A], B's
                // walk finds A on the path and returns false.
                if (Sources.Count == 0)
                    return false;
                List<bool> results = new List<bool>();
                // Each source gets its own copy of the path, so only a channel already on that
                // path is treated as a loop.
                List<string> Names = new List<string>();
                Names.Add(Name);
                foreach (var source in Sources)
                {
                    if (edit.ChannelSource.Where(x => x.Name == source).Count() == 0)
                    {
                        results.Add(true);
                    }
                    else
                    {
                        bool b = edit.ChannelSource.Where(x => x.Name == source).FirstOrDefault().CheckSourceVCNamesRec(new List<string>(Names));
                        results.Add(b);
                    }
                }
                // Every source must succeed; the result list cannot be empty here, because Sources
                // has at least one entry.
                if (results.Contains(false))
                    return false;
                else
                    return true;
            }

            /*
            * Used to check via Recurison if all sources chain lead to a signal and not itself
            */
            private bool CheckSourceVCNamesRec(List<string> Names)
            {
                // A channel reached along the chain that has no sources of its own breaks the
                // chain.
                if (Sources.Count == 0)
                    return false;

                // Finding its own name on the path means the chain has come back to it; for A with
                // sources [A], this call receives the path [A] and returns false at once.
                if (Names.Contains(Name))
                    return false;
                else
                    Names.Add(Name);

                List<bool> results = new List<bool>();
                foreach (var source in Sources)
                {
                    // A source already on the path is a loop and fails without checking the
                    // remaining sources.
                    if (!Names.Contains(source))
                    {
                        if (edit.ChannelSource.Where(x => x.Name == source).Count() == 0)
                        {
                            results.Add(true);
                        }
                        else
                        {
                            bool b = edit.ChannelSource.Where(x => x.Name == source).FirstOrDefault().CheckSourceVCNamesRec(new List<string>(Names));
                            results.Add(b);
                        }
                    }
                    else
                        return false;
                }
                if (results.Contains(false))
                    return false;
                else
                    return true;
            }
        }

        #region Constructor /Loaded Event
        /// <summary>
        /// Does nothing itself; the XAML controls are created only when ShowDialog(Model) runs
        /// InitializeComponent, so the named controls are null until then.
        /// </summary>
        public VCEditor()
        {
        }

        /// <summary>
        /// Builds the window's controls from its XAML through InitializeComponent.
        /// </summary>
        public void ShowDialog(Model model)
        {
            InitializeComponent();
        }

        #endregion



        /// <summary>
        /// Formula edits, signal selection and source clicks all rebuild the preview in the same
        /// way.
        /// </summary>
        private void Formula_Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetPreviewText();
        }

        private void VirtualChannels_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        private void Add_Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Remove_Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closes without setting DialogResult, so a caller of Window.ShowDialog receives false.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The true value is what a caller of Window.ShowDialog receives; WPF allows this
        /// assignment only when the window was opened as a modal dialog.
        /// </summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Signals_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetPreviewText();
        }

        /// <summary>
        /// Renaming refreshes the preview, where v0 shows this box's text, and raises a change for
        /// ViewList; any exception is logged instead of leaving the handler.
        /// </summary>
        private void Name_Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                SetPreviewText();
                NotifyPropertyChanged("ViewList");
                UpdateSignalSources();
            }
            catch (Exception a)
            {
                Controller.LogError("Error Appeared in Name_Box_TextChanged of VCEditor : \n" + a.Message);
            }
        }

        #region VC Formula / Source/ Libs/ Stats
        private void SourceItem_Click(object sender, RoutedEventArgs e)
        {
            SetPreviewText();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception a)
            {
                Console.WriteLine("_____\nError Changing the Sourcename of a VC:\n" + a.Message + "\n_____");
                Controller.LogError("Error Appeared in TextBox_TextChanged of VCEditor : \n" + a.Message);
            }
        }
        #endregion
        /// <summary>
        /// Clears ViewList, then adds each signal that Controller.StringFilterCompare accepts, but
        /// only if at least one signal name contains the filter text ignoring case; otherwise the
        /// list stays empty. An empty filter passes that first test whenever SignalSource has
        /// entries.
        /// </summary>
        private void Filter_Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewList.Clear();
            if (SignalSource.Where(x => x.name.ToUpper().Contains(Filter_Box.Text.ToUpper())).Count() > 0)
                foreach (var item in SignalSource.Where(x => Controller.StringFilterCompare(x.name, Filter_Box.Text)))
                    ViewList.Add(item);
            Signals_List.Items.Refresh();
        }



        /// <summary>
        /// Returns one mXparser argument per source of the selected channel, named v1 to vN and
        /// each set to 0. It returns null when nothing is selected, and SetPreviewText then shows
        /// an empty formula.
        /// </summary>
        private Argument[] getArguments()
        {
            if (VirtualChannels_List.SelectedIndex >= 0)
            {
                Argument[] a = new Argument[(VirtualChannels_List.SelectedItem as VCDefinitionViewItem).Sources.Count];
                for (int i = 0; i < a.Length; i++)
                    a[i] = new Argument($"v{i + 1}=0");
                return a;
            }

            return null;
        }

        /// <summary>
        /// Shows the selected channel's CompleteFormula with each vk replaced by the k-th source
        /// name and v0 by Name_Box's text; nothing happens without a selection. Errors are logged,
        /// and are also shown in a message box when the model reports a beta version.
        /// </summary>
        private void SetPreviewText()
        {
            if (VirtualChannels_List.SelectedIndex >= 0)
            {
                try
                {
                    Function FormulaFunction = new Function((VirtualChannels_List.SelectedItem as VCDefinitionViewItem).CompleteFormula);

                    string COMPLETE_FORMULA = "";
                    if (getArguments() != null)
                    {
                        string Formula_INFIX = FormulaFunction.getFunctionExpressionString();

                        ObservableCollection<string> Sources = (VirtualChannels_List.SelectedItem as VCDefinitionViewItem).Sources;

                        List<Argument> Args = new List<Argument>();

                        COMPLETE_FORMULA = (VirtualChannels_List.SelectedItem as VCDefinitionViewItem).CompleteFormula;


                        // Two passes: each vk first becomes a ###k marker, then the markers become
                        // names, so a source name that contains "v2" is not rewritten again. Both
                        // passes run from the highest index down, so ###12 is replaced before ###1
                        // could take its prefix. For sources [Speed, Time], "f(v1 , v2 ) = v1*v2"
                        // becomes "f( Speed ,  Time ) =  Speed* Time".
                        for (int i = Sources.Count; i >= 0; i--)
                        {
                            COMPLETE_FORMULA = COMPLETE_FORMULA.Replace($"v{i}", $"###{i}");
                        }

                        for (int i = Sources.Count; i >= 0; i--)
                        {
                            if (i > 0)
                                COMPLETE_FORMULA = COMPLETE_FORMULA.Replace($"###{i}", $" {Sources[i - 1]}");
                            else
                                COMPLETE_FORMULA = COMPLETE_FORMULA.Replace($"###{i}", $" {Name_Box.Text}");
                        }
                    }

                    string PreviewText = "Formula : \n";
                    PreviewText += COMPLETE_FORMULA + "\n";
                    Preview_Box.Text = PreviewText;
                }
                catch (Exception e)
                {
                    if (model.isBetaVersion)
                        MessageBox.Show("Error While adding another channel: \n" + e.Message);
                    Controller.LogError("Error Appeared in SetPreviewText of VCEditor : \n" + e.Message);
                }
            }
        }


        #region import export
        /// <summary>
        /// Converts every selected channel, not only the focused one, and passes the list to the
        /// controller for export.
        /// </summary>
        private void Export_Button_Click(object sender, RoutedEventArgs e)
        {
            List<VCDefinition> l = new List<VCDefinition>();
            foreach (var i in VirtualChannels_List.SelectedItems)
                l.Add((i as VCDefinitionViewItem).toVCDefinition(model));
            model.controller.ExportVirtualChannels(l);
        }

        /// <summary>
        /// A null list from the controller means nothing is imported and no message appears. A
        /// channel whose name already exists in ChannelSource is skipped, so existing definitions
        /// are never overwritten, and the confirmation appears even if every channel was skipped.
        /// </summary>
        private void Import_Button_Click(object sender, RoutedEventArgs e)
        {
            List<VCDefinition> list = model.controller.ImportVirtualChannels();
            if (list != null)
            {
                foreach (VCDefinition vc in list)
                {
                    if (ChannelSource.Where(x=> x.Name == vc.Name).Count() == 0)
                    {
                        // Built with this editor so its checks work. The Name and Formula setters
                        // below flag the new item as changed, so HasDefinitionChanged ends up true
                        // even though OldName comes from the imported definition.
                        VCDefinitionViewItem item = new VCDefinitionViewItem(this);
                        item.Name = vc.Name;
                        item.OldName = vc.OldName;
                        item.Formula = vc.Formula;
                        item.Sources = vc.Sources;
                        item.Description = vc.Description;
                        if (!ChannelSource.Contains(item))
                            ChannelSource.Add(item);
                    }
                }
                MessageBox.Show("Channels imported");
            }
        }
        #endregion

        #region help_menu
        /// <summary>
        /// Fills the help box with mXparser's full help text; the filter box handler below passes
        /// its text as a keyword to narrow that help.
        /// </summary>
        private void Help_Button_Click(object sender, RoutedEventArgs e)
        {
            String helpStr = mXparser.getHelp();
            Help_Box.Text = helpStr;
        }

        private void Help_Filter_Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            String helpStr = mXparser.getHelp((sender as TextBox).Text);
            Help_Box.Text = helpStr;
        }
        #endregion



        /// <summary>
        /// Inserts the clicked button's caption into the formula, replacing any selection, and puts
        /// the caret right after it. The caret index is read first because assigning Text resets
        /// the caret; with no selection, caret 3 and caption "v2", the caret ends at 5.
        /// </summary>
        private void VC_Source_Button_Click(object sender, RoutedEventArgs e)
        {
            int index = Formula_Box.CaretIndex;
            if (Formula_Box.SelectedText.Count() > 0)
            {
                Formula_Box.SelectedText = (sender as Button).Content.ToString();
            }
            else
            {
                Formula_Box.Text = Formula_Box.Text.Insert(index, (sender as Button).Content.ToString());
            }
            Formula_Box.CaretIndex = index + (sender as Button).Content.ToString().Count();
            Formula_Box.Focus();
        }

        private void UpdateSignalSources()
        {
        }
    }


}
