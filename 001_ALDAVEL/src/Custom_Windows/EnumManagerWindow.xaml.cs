/*
 * A WPF dialog for editing a model's enumeration categories: value/label pairs grouped under a
 * category name, plus the signals assigned to each category. When the window opens, it converts
 * each EnumCategory from model.Workbook into a CategoryViewItem. Until the save button replaces
 * model.Workbook.EnumCategories with the converted-back list, every edit stays in those view
 * objects. The view items use IDataErrorInfo to flag empty or duplicate names and duplicate
 * values. For these checks they hold references to the window's category collection and to their
 * own entry collection. Import reads .enum files or MATLAB .m enum definitions and asks what to do
 * when a category name already exists. On the attribution tab, double clicks move signal nodes
 * between the source tree and the selected category.
 */
using ALDAVEL.custom_Controls;
using ALDAVEL.Objects;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows;
using System.Windows.Interop;

namespace ALDAVEL.Custom_Windows
{
    /// <summary>
    /// Interaction logic for EnumManagerWindow.xaml
    /// </summary>
    public partial class EnumManagerWindow : Window
    {
        /// <summary>
        /// Row object for a signal; its IDataErrorInfo indexer flags a name that is assigned as a
        /// channel more than once across all categories.
        /// </summary>
        protected class MySignalViewItem : IDataErrorInfo
        {
            /// <summary>
            /// The brushes are looked up in the application resources on every get, so a theme
            /// change to these keys shows on the next read; the as-cast yields null if the resource
            /// is not a SolidColorBrush.
            /// </summary>
            private SolidColorBrush SignalFontBrush
            {
                get { return (Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush); }
            }

            private SolidColorBrush VCFontBrush
            {
                get { return (Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush); }
            }

            #region IDataErrorInfo

            public string Error
            {
                get { return null; }
            }

            /// <summary>
            /// Only the "Name" column is validated; every other column returns an empty string,
            /// which WPF binding treats as no error.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    if (columnName == "Name")
                    {
                        if (ParentCategory.SignalAssignedTwice(this))
                            return ("Signal assigned multiple times");
                    }

                    return string.Empty;
                }
            }

            #endregion //IDataErrorInfo

            public string Tag { get { return ""; } }
            /// <summary>
            /// ParentCategory must be set before the "Name" column is validated, because the
            /// indexer calls SignalAssignedTwice on it.
            /// </summary>
            public CategoryViewItem ParentCategory = null;

            /// <summary>
            /// Returns the virtual-channel brush when isVC is true and the default font brush
            /// otherwise.
            /// </summary>
            public SolidColorBrush FontColor
            {
                get
                {
                    if (isVC)
                        return VCFontBrush;
                    else
                        return SignalFontBrush;
                }
            }
            public string Name { get; set; } = "";
            public bool isVC { get; set; } = false;
        }

        /// <summary>
        /// One value/label pair of a category. It finds duplicate values by comparing its Value
        /// against the sibling collection held in EnumEntries.
        /// </summary>
        protected class MyEnumViewItem : IDataErrorInfo
        {
            private SolidColorBrush SignalFontBrush
            {
                get { return (Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush); }
            }

            private SolidColorBrush VCFontBrush
            {
                get { return (Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush); }
            }
            public SolidColorBrush FontColor
            {
                get
                {
                    return SignalFontBrush;
                }
            }

            public float Value { get; set; }

            /// <summary>
            /// True when two or more entries in EnumEntries carry this Value. The count includes
            /// the item itself. For example, values 1, 2, 2 give a count of 2 for each of the two
            /// 2s, so both report an error. CategoryViewItem.Tag and its name check read this
            /// property.
            /// </summary>
            public bool HasError
            {
                get
                {
                    if (EnumEntries.Where(x => x.Value == Value).Count() > 1)
                        return true;
                    else
                        return false;
                }
            }

            public string Tag { get { return ""; } }

            #region IDataErrorInfo

            public string Error
            {
                get { return null; }
            }

            /// <summary>
            /// "Value" is checked twice because NaN never equals NaN under ==. With two NaN
            /// entries, the first test counts none for either entry, and the IsNaN test then counts
            /// 2 and returns the NaN message.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    if (columnName == "Value")
                    {
                        if (EnumEntries.Where(x => x.Value == Value).Count() > 1)
                            return ("The Value is already existing");
                        if (Single.IsNaN(Value) && EnumEntries.Where(x => Single.IsNaN(x.Value)).Count() > 1)
                        {
                            return ("NaN - value is already existing");
                        }
                    }

                    return string.Empty;
                }
            }

            #endregion //IDataErrorInfo

            /// <summary>
            /// Starts as its own empty collection, so a lone entry counts only itself. Once the
            /// entry is added to a CategoryViewItem.Dataset, the CollectionChanged handler there
            /// replaces it with that Dataset.
            /// </summary>
            public ObservableCollection<MyEnumViewItem> EnumEntries = new();
            public string Display { get; set; } = "";
            public string Description { get; set; } = "";

            /// <summary>
            /// The int value widens to float.
            /// </summary>
            public MyEnumViewItem(int value, string display)
            {
                this.Display = display;
                this.Value = value;
            }

            /// <summary>
            /// Gives "Default" and -1. ConvertToViewObject overrides both through its object
            /// initializer.
            /// </summary>
            public MyEnumViewItem()
            {
                this.Display = "Default";
                this.Value = -1;
            }

        }

        /// <summary>
        /// View form of an EnumCategory: a name, the entry rows in Dataset and a tree of assigned
        /// SignalNodes. Group nodes hold their signals as children.
        /// </summary>
        protected class CategoryViewItem : IDataErrorInfo
        {

            private SolidColorBrush SignalFontBrush
            {
                get { return (Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush); }
            }

            private SolidColorBrush VCFontBrush
            {
                get { return (Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush); }
            }



        public SolidColorBrush FontColor
            {
                get
                {
                    return SignalFontBrush;

                }
            }

            /// <summary>
            /// Replaced with the window's CategoryDataSet by the window's CollectionChanged
            /// handler, so name checks compare against every category once this item is in that
            /// set.
            /// </summary>
            public ObservableCollection<CategoryViewItem> CategorySet = new();
            /// <summary>
            /// The setter lets import swap in a whole new collection; the handler below stays
            /// attached to the collection created in the constructor.
            /// </summary>
            public ObservableCollection<MyEnumViewItem> Dataset { get; set; } = new();
            public ObservableCollection<SignalNode> AssignedSignals = new();
            public string Name { get; set; } = "";
            public CategoryViewItem() 
            { 
                Name = "default";
                // Runs on every add, remove or move and points every entry, old and new, at this
                // Dataset, so each entry's duplicate check sees all its siblings.
                Dataset.CollectionChanged += (s, e) =>
                {
                    foreach(MyEnumViewItem en in Dataset)
                    {
                        en.EnumEntries = Dataset;
                    }
                };
            }
            /// <summary>
            /// Returns "DataSetError" when any entry has a duplicate value, and an empty string
            /// otherwise.
            /// </summary>
            public string Tag
            {
                get
                {
                    if (HasDatasetError)
                        return ("DataSetError");
                    else
                        return "";
                }
            }

            private bool HasDatasetError
            {
                get
                {
                    if (Dataset.Where(x => x.HasError).Count() > 0)
                        return true;
                    else
                        return false;
                }
            }

            #region IDataErrorInfo

            public string Error
            {
                get { return null; }
            }

            /// <summary>
            /// For "Name", the checks run in order and the first failure wins: empty name, then a
            /// name shared with another category in CategorySet (the count includes this item,
            /// hence &gt; 1), then any duplicate value in Dataset.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    if (columnName == "Name")
                    {
                        if (string.IsNullOrEmpty(Name))
                            return ("The name of the item must be entered");
                        if (CategorySet.Where(x => x.Name == Name).Count() > 1)
                            return ("The name can not be given twice");
                        if (HasDatasetError)
                            return ("Multiple occurencies of the same value");
                    }

                    return string.Empty;
                }
            }

            #endregion //IDataErrorInfo

            /// <summary>
            /// Counts, across every category in CategorySet, the top-level assigned nodes of type
            /// Channel whose Name equals the signal's name; a result above one means the name is
            /// used twice. Children inside group nodes are not searched.
            /// </summary>
            public bool SignalAssignedTwice(MySignalViewItem signal)
            {
                int i = 0;
                foreach (CategoryViewItem cat in CategorySet)
                {
                    foreach (SignalNode item in cat.AssignedSignals.Where(x => x.Name == signal.Name && x.NodeType == SignalNode.NodeTypes.Channel))
                        i++;
                }
                return i > 1 ? true : false;
            }
        }

        /// <summary>
        /// Read for the workbook categories, active layers, browser path and controller; written
        /// only on save.
        /// </summary>
        private Model model;
        /// <summary>
        /// Builds the view state from the model. The order matters: the CollectionChanged handler
        /// is attached before the categories are added, so each added item receives CategorySet.
        /// </summary>
        public EnumManagerWindow(Model model)
        {
            InitializeComponent();
            this.model = model;
            
            // Both trees are driven by double clicks only; the handlers below move nodes between
            // them and the selected category.
            Attribution_SourceSignals_List.isDragAllowed = false;
            Attribution_SourceSignals_List.NodeDoubleClick += Attribution_SourceSignals_List_NodeDoubleClick;

            Attribution_SelectedSignals.isDragAllowed = false;
            Attribution_SelectedSignals.NodeDoubleClick += Attribution_SelectedSignals_List_NodeDoubleClick;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Reassigns CategorySet on every item after each change to the category set. That
            // includes items added later by import, so their duplicate-name checks cover the full
            // set.
            CategoryDataSet.CollectionChanged += (s, e) =>
            {
                //updateProperties
                foreach (CategoryViewItem item in CategoryDataSet)
                    item.CategorySet = CategoryDataSet;
            };

            foreach (EnumCategory category in model.Workbook.EnumCategories)
                CategoryDataSet.Add(ConvertToViewObject(category));

            CategoryDisplay.ItemsSource = CategoryDataSet;
            // Fills the source tree with every signal definition of every active layer, in layer
            // order.
            for(int i = 0; i < model.ActiveLayerInfo.Count; i++)
            {
                foreach (SignalDefinition signal in model.ActiveLayerInfo[i].SignalDefinitions)
                {
                    Attribution_SourceSignals_List.AddSignalDefinition(signal);
                }
            }

            //Update filter

            Attribution_SourceSignals_List.FilterList(AttributionSourceSignalsFilter_TextBox.Text);
        }

        public string CategoryFilterText
        {
            get { return m_CategoryFilterText; }
            set { m_CategoryFilterText = value; }
        }

        private string m_CategoryFilterText = "";

        /// <summary>
        /// The working copy of all categories. The category list, the import merge, validation,
        /// save and export all read or change this one collection.
        /// </summary>
        private ObservableCollection<CategoryViewItem> CategoryDataSet { get; set; } = new ObservableCollection<CategoryViewItem>();
        private ObservableCollection<SignalDefinition> SourceSignals { get; set; } = new ObservableCollection<SignalDefinition>();
        /// <summary>
        /// Binds the entry grid to the newly selected category's Dataset. When the selection is
        /// cleared, AddedItems is empty and the grid is unbound.
        /// </summary>
        private void CategoryDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is CategoryViewItem)
                EnumDisplay.ItemsSource = (e.AddedItems[0] as CategoryViewItem).Dataset;
            else
                EnumDisplay.ItemsSource = null;
        }

        /// <summary>
        /// Closing here discards every edit, since model.Workbook.EnumCategories is only replaced
        /// in the save handler.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //Cancel
            this.Close();
        }

        /// <summary>
        /// Save: runs only when IsValid passes. Otherwise a message box appears and the window
        /// stays open so the errors can be resolved.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (IsValid())
            {
                //save and close
                List<EnumCategory> workbookEnums = new();

                foreach (CategoryViewItem item in CategoryDataSet)
                {
                    
                    workbookEnums.Add(ConvertToObject(item));
                }

                // The whole list is replaced rather than merged, so categories deleted in the
                // dialog disappear from the workbook. The notification and hasLayoutChanged flag
                // follow so listeners see the new set.
                model.Workbook.EnumCategories = workbookEnums;
                model.Workbook.NotifyEnumChanged();
                model.hasLayoutChanged = true;
                this.Close();

            }
            else
                MessageBox.Show("Please resolve the errors before saving");
            
        }

        /// <summary>
        /// Filters the category list through the default collection view of CategoryDataSet. The
        /// collection itself is untouched, so hidden categories are still saved and validated.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;

            string filter = tb.Text;

            ICollectionView cv = CollectionViewSource.GetDefaultView(CategoryDisplay.ItemsSource);

            Category_Filter_Function(filter, cv);
        }

        /// <summary>
        /// Reads the text box by name instead of sender, which lets TabItem_Selected call it with
        /// null arguments to reapply the filter.
        /// </summary>
        private void AttributionEnumFilter_Textchanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = AttributionEnumFilter_TextBox;

            string filter = tb.Text;

            ICollectionView cv = CollectionViewSource.GetDefaultView(Attribution_EnumList.ItemsSource);

            Category_Filter_Function(filter, cv);
        }

        /// <summary>
        /// Imports categories from one or more files. Each file yields a list of EnumCategory, or
        /// null when the file is not recognised. Each category is then merged into CategoryDataSet,
        /// and a name clash is resolved by dialog or by the remembered choice.
        /// </summary>
        private void Import_Button_Click(object sender, RoutedEventArgs e)
        {
            
            // Declared once per import click and captured by the dialog button handlers, so "Apply
            // for all findings" holds for the rest of this import, across every selected file.
            int applyForAll = 0; // 0 = dont, 1 = rename all, 2 = replace all, 3 = ignore all

            string initialPath = model.DefaultBrowserPath;
            // The comparison is case-insensitive, so "default" in any casing falls back to the
            // process working directory.
            if (initialPath.ToUpper() == "DEFAULT")
                initialPath = Environment.CurrentDirectory;
            OpenFileDialog browser = new OpenFileDialog();
            browser.InitialDirectory = initialPath;
            // Two filters: index 1 is .enum and index 2 is .m. FilterIndex is 1-based and applies
            // to every selected file, whatever its extension.
            browser.Filter = "Enumeration (*.enum) | *.enum" + "|Mat (*.m)" + "|*.m";
            browser.Multiselect = true;
            bool? result = browser.ShowDialog();
            if (result == true)
            {
                foreach (string s in browser.FileNames)
                {
                    List<EnumCategory>? liste = null;
                    // .enum files go to the controller's deserializer; everything chosen under the
                    // second filter is parsed as MATLAB text below.
                    if (browser.FilterIndex == 1)
                    {
                        liste = model.controller.DeSerializeObject<List<EnumCategory>>(s);
                    }
                    else
                    {
                        MatFileTypes type = MatFileTypes.NONE;
                        string line = "";
                        StreamReader file = new(s);
                        // Skips empty lines and lines starting with '%'. line ends on the first
                        // other line, or null at end of file. The same reader then continues from
                        // there for the parsing below.
                        while((line = file.ReadLine()) != null)
                        {
                            if (line != String.Empty && line[0] != '%')
                            {
                                break;
                            }
                        }
                        // The first code line picks the format: "classdef" means a class with an
                        // enumeration block, and "function enumStruct =" means a function holding
                        // a cell array. Anything else, including an empty file, stays NONE.
                        if (line != null && line.Contains("classdef"))
                            type = MatFileTypes.BASIC;
                        else if (line != null && line.Contains("function enumStruct ="))
                            type = MatFileTypes.ADDSOURCE;
                        string[] splittedFilePath = s.Split('\\');
                        // Takes the last path segment and drops its last two characters:
                        // "C:\data\GearState.m" gives "GearState". Only the cell-array format uses
                        // it, as the category name.
                        string fileName = splittedFilePath.Last().Substring(0, (splittedFilePath.Last()).Length - 2);
                        if(type == MatFileTypes.BASIC)
                        {
                            
                            liste = new();
                            EnumCategory enumCategory = new();
                            
                            // The second space-separated token of the classdef line: "classdef
                            // GearState < Simulink.IntEnumType" gives "GearState".
                            enumCategory.Name = line.Split(' ')[1];
                            enumCategory.Entries = new();
                            bool foundEnum = false;
                            // Entries are read only after a line whose trimmed text is
                            // "enumeration"; lines with '(' before it are skipped.
                            while ((line = file.ReadLine()) != null)
                            {
                                // The first line whose trimmed text is exactly "end" stops
                                // reading, whichever block it closes; anything after it in the
                                // file is not read.
                                if (line.Trim() == "end")
                                {
                                    foundEnum = false;
                                    break;
                                }
                                if(line.Trim() == "enumeration")
                                {
                                    foundEnum = true;
                                }
                                else if (foundEnum)
                                {
                                    // Lines without '(' inside the block, such as blank or comment
                                    // lines, add nothing.
                                    if (line.Contains('('))
                                    {
                                        Enumeration enumeration = new();
                                        enumeration.Display = line.Split('(')[0];
                                        // For a line like "  Low(3)" the display is everything
                                        // before '(' (leading spaces kept: "  Low"). The value is
                                        // taken from between '(' and the following ')', and is
                                        // read with the invariant culture.
                                        enumeration.Value = float.Parse(line.Split('(')[1].Split(')')[0], CultureInfo.InvariantCulture);
                                        enumCategory.Entries.Add(enumeration);
                                    }
                                }
                            }
                            liste.Add(enumCategory);
                        }
                        // The cell-array format: the category takes its name from the file name,
                        // and pairs are read as value, then quoted label.
                        if (type == MatFileTypes.ADDSOURCE)
                        {
                            liste = new();
                            EnumCategory enumCategory = new();
                            enumCategory.Name = fileName;
                            enumCategory.Entries = new();
                            bool foundEnum = false;
                            while ((line = file.ReadLine()) != null)
                            {
                                // A line containing '}' closes the cell array. It holds the last
                                // value/label pairs, if any, and is parsed before the loop stops;
                                // a one-line cell goes through here too.
                                if (line.Contains('}'))
                                {
                                    // When the line has no '{', IndexOf returns -1, so the
                                    // substring starts at 0 and takes the whole line.
                                    // "2,'Fault'};" cut at '}' gives "2,'Fault'", which parses to
                                    // 2 and "Fault". A bare "};" gives an empty entry without a
                                    // comma, which adds nothing.
                                    foreach (string entry in line.Substring(line.IndexOf('{') + 1).Split('}')[0].Split(';'))
                                    {
                                        if (entry.Contains(','))
                                        {
                                            Enumeration enumeration = new();
                                            enumeration.Value = float.Parse(entry.Split(',')[0], CultureInfo.InvariantCulture);
                                            enumeration.Display = entry.Split('\'')[1];
                                            enumCategory.Entries.Add(enumeration);
                                        }
                                    }
                                    foundEnum = false;
                                    break;
                                }

                                if (line.Contains("enumCell = {"))
                                {
                                    foundEnum = true;
                                    Enumeration enumeration = new();
                                    // The substring starts after the 12 characters of
                                    // "enumCell = {", wherever it sits in the line. The first entry
                                    // sits on that same line, for example "enumCell =
                                    // {0,'Off';" gives 0 and "Off".
                                    enumeration.Value = float.Parse(line.Substring(line.IndexOf("enumCell = {") + 12).Split(',')[0], CultureInfo.InvariantCulture);
                                    // The label is the first single-quoted text on the line.
                                    enumeration.Display = line.Split('\'')[1];
                                    enumCategory.Entries.Add(enumeration);
                                }
                                else if (foundEnum)
                                {
                                    // A middle line such as "  1,'On';" gives 1 from the text
                                    // before the first comma (float.Parse accepts the leading
                                    // spaces) and "On" from the first quotes.
                                    if (line.Contains(','))
                                    {
                                        Enumeration enumeration = new();
                                        enumeration.Display = line.Split('\'')[1];
                                        enumeration.Value = float.Parse(line.Split(',')[0], CultureInfo.InvariantCulture);
                                        enumCategory.Entries.Add(enumeration);
                                    }
                                }
                            }
                            liste.Add(enumCategory);

                        }

                        // A null list routes this file to the error message below, and the other
                        // selected files are still processed.
                        if(type == MatFileTypes.NONE)
                        {
                            //error, wrong file
                            liste = null;
                        }
                        // Only the MATLAB path opens a reader here; the .enum path reads through
                        // the controller.
                        file.Close();
                    }                   
                    // Merges each imported category. A category whose name already exists is
                    // handled by the remembered choice: 0 asks, 1 replaces entries, 2 adds under a
                    // new name, 3 skips.
                    if (liste != null)
                    { 
                        foreach (EnumCategory item in liste)
                        {
                            // Names are compared case-sensitively against the current set. That
                            // set includes categories added earlier in this same import.
                            if (CategoryDataSet.Where(x => x.Name == item.Name).Count() >= 1)
                            {
                                if (applyForAll == 0)
                                {
                                    // The prompt is built in code as a small fixed-size tool
                                    // window, styled from this window's resources.
                                    System.Windows.Window w = new System.Windows.Window();
                                    w.Width = 316;
                                    w.Height = 150;
                                    w.ResizeMode = ResizeMode.NoResize;
                                    w.Title = "Warning";
                                    w.WindowStyle = WindowStyle.ToolWindow;
                                    w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    Grid grid = new Grid();
                                    grid.Background = (LinearGradientBrush)FindResource("WindowBackgroundGradientBrush");

                                    // Row 0 takes the remaining height for the message, and rows 1
                                    // and 2 are 20 pixels each for the checkbox and the three
                                    // buttons.
                                    for (int i = 0; i < 3; i++)
                                    {
                                        RowDefinition r = new();
                                        GridLength g;
                                        if (i == 0)
                                        {
                                            g = new GridLength(40, GridUnitType.Star);
                                        }
                                        else
                                        {
                                            g = new GridLength(20);
                                        }
                                        r.Height = g;
                                        grid.RowDefinitions.Add(r);
                                    }
                                    TextBox message = new TextBox();
                                    message.Style = FindResource(typeof(TextBox)) as Style;
                                    message.Text = "Duplicate element \"" + item.Name + "\" found." + Environment.NewLine + "What do you want to do?";
                                    message.IsReadOnly = true;
                                    Grid.SetRow(message, 0);
                                    CheckBox doForAll = new CheckBox();
                                    doForAll.Content = "Apply for all findings";
                                    Grid.SetRow(doForAll, 1);
                                    doForAll.Style = FindResource(typeof(CheckBox)) as Style;
                                    Button replaceExisting = new Button();
                                    replaceExisting.Content = "Replace";
                                    replaceExisting.Width = 100;
                                    replaceExisting.HorizontalAlignment = HorizontalAlignment.Left;
                                    replaceExisting.Style = FindResource(typeof(Button)) as Style;
                                    Button createNew = new Button();
                                    createNew.Content = "Create New";
                                    createNew.Width = 100;
                                    createNew.HorizontalAlignment = HorizontalAlignment.Center;
                                    createNew.Style = FindResource(typeof(Button)) as Style;
                                    Button ignore = new Button();
                                    ignore.Content = "Ignore";
                                    ignore.Width = 100;
                                    ignore.HorizontalAlignment = HorizontalAlignment.Right;
                                    ignore.Style = FindResource(typeof(Button)) as Style;


                                    StackPanel p = new StackPanel() { Orientation = Orientation.Horizontal };
                                    p.HorizontalAlignment = HorizontalAlignment.Stretch;
                                    p.Background = (SolidColorBrush)FindResource("MenuBackgroundBrush");
                                    Grid.SetRow(p, 2);
                                    p.Children.Add(replaceExisting);
                                    p.Children.Add(createNew);
                                    p.Children.Add(ignore);
                                    grid.Children.Add(p);
                                    grid.Children.Add(message);
                                    grid.Children.Add(doForAll);
                                    w.Content = grid;

                                    // Replace swaps only the entry collection. The existing
                                    // category keeps its name and its assigned signals, and the
                                    // imported category's signals are not taken over.
                                    replaceExisting.Click += (s, ea) =>
                                    {
                                        if (doForAll.IsChecked == true)
                                            applyForAll = 1;
                                        // The new Dataset was built for a temporary
                                        // CategoryViewItem whose handler already pointed each
                                        // entry's EnumEntries at it, so duplicate-value checks
                                        // keep working after the swap.
                                        CategoryDataSet.Where(x => x.Name == item.Name).FirstOrDefault().Dataset = ConvertToViewObject(item).Dataset;
                                        
                                        w.Close();
                                    };

                                    // Create New renames the imported category until no existing
                                    // name matches, then adds it as a separate category.
                                    createNew.Click += (s, ea) =>
                                    {
                                        if (doForAll.IsChecked == true)
                                            applyForAll = 2;

                                        // If the part after the last '_' is an integer, it is
                                        // incremented; otherwise "_1" is appended. With "Gear" and
                                        // "Gear_1" present, "Gear" becomes "Gear_1" and then
                                        // "Gear_2". "Gear_x" becomes "Gear_x_1". The
                                        // EnumCategory's own Name is changed.
                                        while (CategoryDataSet.Where(x => x.Name == item.Name).Count() != 0)
                                        {
                                            if (item.Name.Contains('_'))
                                            {
                                                string[] splitted = item.Name.Split('_');
                                                int i = 1;
                                                if (int.TryParse(splitted.Last(), out i))
                                                {
                                                    string baseName = "";
                                                    for (int j = 0; j < splitted.Count() - 1; j++)
                                                    {
                                                        baseName += splitted[j] + "_";
                                                    }
                                                    item.Name = baseName + (++i).ToString();
                                                }
                                                else
                                                    item.Name = item.Name + "_1";
                                            }
                                            else
                                                item.Name = item.Name + "_1";

                                        }
                                        CategoryDataSet.Add(ConvertToViewObject(item));
                                        
                                        w.Close();
                                    };

                                    // Ignore drops the imported category. Closing the prompt by
                                    // its title bar does the same and keeps asking for later
                                    // clashes.
                                    ignore.Click += (s, ea) =>
                                    {
                                        if (doForAll.IsChecked == true)
                                            applyForAll = 3;
                                        w.Close();
                                    };
                                    // ShowDialog blocks, so the loop waits for the choice before
                                    // the next category is merged.
                                    w.ShowDialog();
                                }
                                else if (applyForAll == 1)
                                {
                                    //replace existing
                                    CategoryViewItem? x = CategoryDataSet.Where(x => x.Name == item.Name).FirstOrDefault();
                                    // Same effect as the Replace button: only Dataset is swapped.
                                    if (x != null)
                                        x.Dataset = ConvertToViewObject(item).Dataset;
                                }
                                else if (applyForAll == 2)
                                {
                                    // Same renaming rule as the Create New button.
                                    while (CategoryDataSet.Where(x => x.Name == item.Name).Count() != 0)
                                    {
                                        if (item.Name.Contains('_'))
                                        {
                                            string[] splitted = item.Name.Split('_');
                                            int i = 1;
                                            if (int.TryParse(splitted.Last(), out i))
                                            {
                                                string baseName = "";
                                                for (int j = 0; j < splitted.Count() - 1; j++)
                                                {
                                                    baseName += splitted[j] + "_";
                                                }
                                                item.Name = baseName + (++i).ToString();
                                            }
                                            else
                                                item.Name = item.Name + "_1";
                                        }
                                        else
                                            item.Name = item.Name + "_1";
                                    }
                                    CategoryDataSet.Add(ConvertToViewObject(item));
                                }
                                else
                                {
                                    //ignore
                                }
                            }
                            else
                                CategoryDataSet.Add(ConvertToViewObject(item));
                        }
                    }
                    else
                    {
                        // Shown once per unrecognised file.
                        MessageBox.Show("File Error : could not accquire enum info");
                        //wrong file type, ignore => error message
                    }
                }
            }

            // Import may have replaced the Dataset of the selected category, and EnumDisplay would
            // still show the old collection, so the grid is rebound here.
            if (CategoryDisplay.SelectedItems.Count >= 1 && CategoryDisplay.SelectedItem is CategoryViewItem)
                EnumDisplay.ItemsSource = (CategoryDisplay.SelectedItem as CategoryViewItem).Dataset;
            else
                EnumDisplay.ItemsSource = null;
        }

        /// <summary>
        /// Writes every category to a single .enum file through the controller. The model is not
        /// changed.
        /// </summary>
        private void Export_Button_Click(object sender, RoutedEventArgs e)
        {
            string initialPath = model.DefaultBrowserPath;
            if (initialPath.ToUpper() == "DEFAULT")
                initialPath = Environment.CurrentDirectory;
            Microsoft.Win32.SaveFileDialog browser = new Microsoft.Win32.SaveFileDialog();
            browser.InitialDirectory = initialPath;
            browser.DefaultExt = ".enum";
            browser.AddExtension = true;
            browser.Filter = "Enumeration (*.enum) | *.enum";
            bool? result = browser.ShowDialog();
            if (result == true)
            {
                List<EnumCategory> exportedCategoryDataset = new();
                foreach (CategoryViewItem item in CategoryDataSet)
                {
                    EnumCategory category = ConvertToObject(item);
                    // The converted copy is cleared, so the file holds only category names and
                    // entries, with no signal assignments.
                    category.AssignedSignals.Clear();
                    exportedCategoryDataset.Add(category);
                    
                }
                // The file uses the format Import deserializes for filter index 1, so an exported
                // file can be imported again.
                model.controller.SerializeObject(exportedCategoryDataset, browser.FileName);
            }

        }

        private void TabItem_Selected(object sender, RoutedEventArgs e)
        {
            // We need to do this, because the attribute functions can be used via double click,
            // so the added enumerations in the edit enum window must be written to the attribution control
            // even if it is not refreshed by any tabswitching

            List<CategoryViewItem> ca = new();
            // A plain List snapshot: categories added or removed afterwards are not shown in the
            // attribution list until this tab is selected again.
            foreach (CategoryViewItem c in CategoryDataSet)
                ca.Add(c);
            Attribution_EnumList.ItemsSource = ca;
            if (Attribution_EnumList.Items.Count > 0)
            {
                Attribution_EnumList.SelectedIndex = 0;
            }
            // The new list has its own default view without a filter, so the current filter text
            // is applied again.
            AttributionEnumFilter_Textchanged(null, null);
        }

        /// <summary>
        /// Selecting the first category fires CategoryDisplay_SelectionChanged, which binds its
        /// entries to the grid.
        /// </summary>
        private void Edit_TabItem_Selected(object sender, RoutedEventArgs e)
        {
            if(CategoryDisplay.Items.Count > 0)
            {
                CategoryDisplay.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Tells whether a non-group node already belongs to any category. Group nodes always
        /// return false. The source double-click handler uses it to keep each signal in at most one
        /// category.
        /// </summary>
        public bool NodeAlreadyAssigned(SignalNode node)
        {
            bool result = false;
            switch (node.NodeType)
            {
                case SignalNode.NodeTypes.Group:
                    result = false;
                    break;
                default:
                    {
                        foreach (CategoryViewItem item in CategoryDataSet)
                        {
                            // Top-level nodes are matched by ID against each category's top-level
                            // nodes only.
                            if (node.Parent == null)
                            {
                                if (item.AssignedSignals.Where(x => x.ID == node.ID).Count() > 0)
                                {
                                    result = true;
                                    break;
                                }
                            }
                            else
                            {
                                // A child is found through a top-level node carrying its parent's
                                // name in the category, then matched by ID among that node's
                                // children.
                                SignalNode parent = item.AssignedSignals.Where(x => x.Name == node.Parent.Name).FirstOrDefault();
                                if(parent != null)
                                {
                                    if (parent.Children.Where(x => x.ID == node.ID).Count() > 0)
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                                    
                            }
                       
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Shows the selected category's assigned signals in the selected-signals tree, or clears
        /// the tree when nothing is selected. Exceptions are only written to the console.
        /// </summary>
        private void Attribution_EnumList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            try
            {

                // ToHashSet hands the tree a new set, not the category's ObservableCollection;
                // additions and removals on one side are applied to the other by the double-click
                // handlers.
                if (Attribution_EnumList.Items.Count > 0 && Attribution_EnumList.SelectedItem != null)
                    Attribution_SelectedSignals.SetSource((
                                            (Attribution_EnumList.SelectedItem
                                            as CategoryViewItem).AssignedSignals)
                                            .ToHashSet());
                else
                    Attribution_SelectedSignals.SetSource(null);
                // Runs after every source change, whether a category or none is selected.
                Attribution_SelectedSignals.FilterByLast();
            }
            catch (Exception ex) { System.Console.WriteLine("Error in EnumManager Enumlist selectionChanged" + ex.Message); }
            
        }

        /// <summary>
        /// Removes a double-clicked non-group node from the selected category and from the tree. It
        /// does nothing unless exactly one category is selected.
        /// </summary>
        private void Attribution_SelectedSignals_List_NodeDoubleClick(object source, SignalNodeTreeView.NodeClickedEventArgs e)
        {
            if (e.Node != null)
            {
                switch (e.Node.NodeType)
                {
                    case SignalNode.NodeTypes.Group:
                        break;
                    default:
                        if (Attribution_EnumList.SelectedItems.Count == 1)
                        {
                            if (e.Node.Parent != null)
                            {
                                // With siblings left, only the child is removed from the
                                // category's group node. A sole child takes its whole group node
                                // with it, so no empty group remains.
                                if (e.Node.Parent.Children.Count > 1)
                                {
                                    SignalNode m = (Attribution_EnumList.SelectedItem as CategoryViewItem).AssignedSignals
                                            .Where(x => x.Name == e.Node.Parent.Name).FirstOrDefault();
                                    if(m != null) { m.Children.Remove(m.Children.Where(x => x.ID == e.Node.ID).FirstOrDefault()); }
                                }
                                else
                                    (Attribution_EnumList.SelectedItem as CategoryViewItem).AssignedSignals.Remove((Attribution_EnumList.SelectedItem as CategoryViewItem).AssignedSignals.Where(x => x.Name == e.Node.Parent.Name).FirstOrDefault());
                            }
                            else
                                (Attribution_EnumList.SelectedItem as CategoryViewItem).AssignedSignals.Remove((Attribution_EnumList.SelectedItem as CategoryViewItem).AssignedSignals.Where(x => x.ID == e.Node.ID).FirstOrDefault());
                            // The tree is updated separately because it holds a copied set, not
                            // the category collection.
                            Attribution_SelectedSignals.RemoveNode(e.Node);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Assigns a double-clicked non-group source node to the selected category. It returns
        /// early when any category already holds it, and does nothing unless exactly one category
        /// is selected.
        /// </summary>
        private void Attribution_SourceSignals_List_NodeDoubleClick(object source, SignalNodeTreeView.NodeClickedEventArgs e)
        {
            if (e.Node != null)
            {
                if (NodeAlreadyAssigned(e.Node)) return;
                switch (e.Node.NodeType)
                {
                    case SignalNode.NodeTypes.Group:
                        break;
                    default:
                        if (Attribution_EnumList.SelectedItems.Count == 1)
                        {
                            // The copy is added to the tree before the category is changed, and
                            // independently of it.
                            Attribution_SelectedSignals.AddNode(e.Node.NodeCopy());

                            CategoryViewItem item = Attribution_EnumList.SelectedItem as CategoryViewItem;

                            // Looks for an existing group node in the category whose name equals
                            // the signal definition's Group.
                            SignalNode parent = item.AssignedSignals.Where(x => x.NodeType == SignalNode.NodeTypes.Group && x.Name == e.Node.Definition.Group).FirstOrDefault();
                            bool nodeItemHasParentGroup = !string.IsNullOrEmpty(e.Node.Definition.Group);
                            if (parent != null)
                            {
                                if(parent.Children.Where(x => x.ID == e.Node.ID).Count() == 0)
                                {
                                    parent.AddSubNode(e.Node.NodeCopy());
                                }
                            }
                            else
                            {
                                // A grouped signal with no group node yet adds a new group node
                                // that holds only a copy of the clicked signal.
                                if (e.Node.Parent == null && !nodeItemHasParentGroup && item.AssignedSignals.Where(x => x.ID == e.Node.ID).Count() == 0)
                                    item.AssignedSignals.Add(e.Node.NodeCopy());
                                else if (nodeItemHasParentGroup)
                                {
                                    // The group node is named after the clicked node's tree
                                    // parent; the lookup above finds it on later clicks only when
                                    // that name equals Definition.Group.
                                    SignalNode group = new SignalNode() { Name = e.Node.Parent.Name, NodeType = SignalNode.NodeTypes.Group };
                                    group.AddSubNode(e.Node.NodeCopy());
                                    item.AssignedSignals.Add(group);
                                }
                            }
                        }
                        break;
                }
            }
        }

        private void Attribution_SourceSignals_List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Passes the typed text to the selected-signals tree's own filter.
        /// </summary>
        private void AttributionSelectedSignalsFilter_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            string filter = tb.Text;
            Attribution_SelectedSignals.FilterList(tb.Text);
        }

        /// <summary>
        /// Passes the typed text to the source tree's own filter.
        /// </summary>
        private void AttributionSourceSignalsFilter_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            string filter = tb.Text;
            Attribution_SourceSignals_List.FilterList(tb.Text);
        }

        /// <summary>
        /// An empty text removes the filter so every category shows; any other text installs a
        /// predicate on the given view.
        /// </summary>
        private void Category_Filter_Function(string filterText, ICollectionView cv)
        {
            string filter = filterText;

            //Update filter logic
            if (filter == "")
                cv.Filter = null;
            else
            {
                cv.Filter = o =>
                {
                    CategoryViewItem p = o as CategoryViewItem;
                    // Only the category name is upper-cased here; the typed text goes to
                    // Controller.StringFilterCompare as entered.
                    return Controller.StringFilterCompare(p.Name.ToUpper(), filter);
                };
            }
        }

        /// <summary>
        /// The view argument is not used; the text goes to the source tree's FilterList.
        /// </summary>
        private void Signal_Filter_Function(string filterText, ICollectionView cv)
        {
            Attribution_SourceSignals_List.FilterList(filterText);
        }

        #region Enumeration discovery / conversion

        /// <summary>
        /// Returns false when any category name occurs twice or any category holds two equal
        /// values. The save handler calls it before writing to the model.
        /// </summary>
        private bool IsValid()
        {
            bool result = true;

            // ItemsSource is CategoryDataSet itself, not the filtered view, so hidden categories
            // are checked too.
            foreach(CategoryViewItem cat in CategoryDisplay.ItemsSource)
            {
                // Once a failure is found, the remaining categories are skipped.
                if (result == false)
                    break;
                if (CategoryDataSet.Where(x => x.Name == cat.Name).Count() > 1)
                    result = false;

                foreach (SignalNode signal in cat.AssignedSignals)
                {
                    if (cat.AssignedSignals.Where(x => x.ID == signal.Name).Count() > 1)
                        result = false;
                }
                foreach (MyEnumViewItem pair in cat.Dataset)
                {
                    // Values 0, 1, 1 give a count of 2 for value 1, so the result is false.
                    if (cat.Dataset.Where(x => x.Value == pair.Value).Count() > 1)
                        result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a text dump of every category with its entries and assigned nodes and prints it
        /// to the console.
        /// </summary>
        public void WriteEnumSetToConsole()
        {
            string s = "";
            foreach (CategoryViewItem category in CategoryDataSet)
            {
                s += "Category Name =" + category.Name + Environment.NewLine;
                s += "Enum Key-Value-Pairs:" + Environment.NewLine;
                foreach (MyEnumViewItem pair in category.Dataset)
                    s += pair.Value.ToString() + "    " + pair.Display + "    " + pair.Description + Environment.NewLine;
                s += "Assigned Signals:" + Environment.NewLine;
                foreach (SignalNode signal in category.AssignedSignals)
                {
                    // Channel nodes are marked "VC"; group and signal nodes print only their name.
                    if (signal.NodeType == SignalNode.NodeTypes.Channel)
                    {
                        s += signal.Name + "   VC" + Environment.NewLine;
                    }
                    else
                        s += signal.Name + Environment.NewLine;

                }
                
                // True for every category except the last, so separators go only between
                // categories: with three categories, after the first and the second.
                if (CategoryDataSet.IndexOf(category) <= CategoryDataSet.IndexOf(CategoryDataSet.Last()) - 1)
                    s += "___________________________________________" + Environment.NewLine;
            }
            System.Console.WriteLine(s);
        }

        /// <summary>
        /// Flattens a view category into an EnumCategory. Group nodes become one SignalDefinition
        /// per child with SourceGroup set to the group name, and other nodes become definitions
        /// without a group.
        /// </summary>
        protected EnumCategory ConvertToObject(CategoryViewItem item)
        {
            EnumCategory result = new();
            result.Name = item.Name;

            foreach (SignalNode a in item.AssignedSignals)
            {
                switch (a.NodeType)
                {
                    // Only one level is flattened: each child of a group becomes a definition, and
                    // the group node itself adds none.
                    case SignalNode.NodeTypes.Group:
                        {
                            foreach(SignalNode p in a.Children)
                            {
                                result.AssignedSignals.Add(new SignalDefinition()
                                {
                                    Name = p.Name,
                                    SourceGroup = a.Name,
                                    EnumName = item.Name,
                                    IsVirtualChannel = p.NodeType == SignalNode.NodeTypes.Channel
                                });
                            }
                        }
                        break;
                    // Channel nodes are stored with IsVirtualChannel true; signal nodes with
                    // false.
                    default:
                        {
                            result.AssignedSignals.Add(new SignalDefinition()
                            {
                                Name = a.Name,
                                EnumName = item.Name,
                                IsVirtualChannel = a.NodeType == SignalNode.NodeTypes.Channel
                            });
                        }
                        break;
                }
            }
            foreach (MyEnumViewItem pair in item.Dataset)
            {
                result.Entries.Add(new Enumeration()
                {
                    Value = pair.Value,
                    Display = pair.Display,
                    Description = pair.Description
                });
            }

            return result;
        }

        /// <summary>
        /// Inverse of ConvertToObject. Definitions with a SourceGroup are gathered under one group
        /// node per group name, created by the first definition that names it. For example, A and B
        /// in group G plus an ungrouped C give G{A, B} and C.
        /// </summary>
        protected CategoryViewItem ConvertToViewObject(EnumCategory item)
        {
            CategoryViewItem result = new();
            result.Name = item.Name;

            foreach (SignalDefinition signal in item.AssignedSignals)
            {
                SignalNode.NodeTypes type = SignalNode.NodeTypes.Signal;
                if (signal.IsVirtualChannel)
                    type = SignalNode.NodeTypes.Channel;
                bool hasSourceGroup = !string.IsNullOrEmpty(signal.SourceGroup);
                // The parent is looked up by name among the nodes already added, so later
                // definitions of the same group join the first one's node.
                if (hasSourceGroup)
                {
                    SignalNode parent = result.AssignedSignals.Where(x => x.Name == signal.SourceGroup).FirstOrDefault();
                    if (parent != null)
                    {
                        //add Child
                        parent.AddSubNode(new SignalNode() { Definition = signal, Name = signal.Name, NodeType = type });
                    }
                    else
                    {
                        //add new Parent
                        parent = new SignalNode();
                        parent.Name = signal.SourceGroup;
                        parent.NodeType = SignalNode.NodeTypes.Group;
                        parent.AddSubNode(new SignalNode() { Definition = signal, Name = signal.Name, NodeType = type });
                        result.AssignedSignals.Add(parent);
                    }
                }
                else
                    result.AssignedSignals.Add(new SignalNode() { Definition = signal, Name = signal.Name, NodeType = type });
            }

            foreach (Enumeration pair in item.Entries)
            {
                // Adding to Dataset fires its CollectionChanged handler, so each new entry is
                // linked to its siblings for the duplicate checks.
                result.Dataset.Add(new MyEnumViewItem() { Value = pair.Value, Display = pair.Display, Description = pair.Description });
            }

            return result;
        }

        #endregion



        /// <summary>
        /// The format detected from the first code line of an imported .m file; NONE is -1, and
        /// BASIC and ADDSOURCE follow as 0 and 1.
        /// </summary>
        private enum MatFileTypes
        {
            NONE = -1,
            BASIC,
            ADDSOURCE,
        }
    }

}
