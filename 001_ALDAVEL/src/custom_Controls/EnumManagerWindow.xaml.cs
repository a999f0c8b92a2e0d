/*
 * Edits the workbook's enumeration categories in a window that works on detached view copies, so
 * nothing reaches the model until the user saves. The constructor turns each EnumCategory into a
 * CategoryViewItem, and builds a list of source signals from the model's layer signal definitions
 * and virtual channels. Grids bind to these view items, and IDataErrorInfo indexers flag duplicate
 * names, values and signal assignments. Import adds categories from .enum files or two MATLAB .m
 * layouts, asking what to do with each name clash. Save runs IsValid, converts everything back
 * with ConvertToObject and replaces the workbook list; Export writes the same conversion without
 * signal assignments.
 */
using ALDAVEL.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaction logic for EnumManagerWindow.xaml
    /// </summary>
    /// 

    public partial class EnumManagerWindow : Window
    {
        /// <summary>
        /// Kinds of .m file the import can parse. NONE (-1) marks a file whose first non-comment
        /// line matches neither layout. When the type is NONE, no category is produced and an error
        /// box is shown.
        /// </summary>
        private enum MatFileTypes
        {
            NONE = -1,
            BASIC,
            ADDSOURCE
        }
        #region SubClasses
        /// <summary>
        /// Datagrid will need ViewItems without interfaces so as not to propegate
        /// the changes to the actions behind it
        /// the items get converted back at save/check
        /// </summary>
        protected class MySignalViewItem : IDataErrorInfo
        {
            /// <summary>
            /// Brushes are looked up in the application resources on every read, so they follow
            /// whatever resource dictionary is loaded at that moment.
            /// </summary>
            private SolidColorBrush SignalFontBrush
            {
                get
                {
                    return Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
                }
            }
            private SolidColorBrush VCFontBrush
            {
                get
                {
                    return Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush;
                }
            }
            /// <summary>
            /// Set by the AssignedSignals CollectionChanged handler of the owning CategoryViewItem.
            /// The Name validation below reads it to reach the sibling categories.
            /// </summary>
            public CategoryViewItem ParentCategory = null;
            public string Name { get; set; } = "";
            public bool isVC { get; set; } = false;
            /// <summary>
            /// Only per-column messages are used; the whole-row error is always null.
            /// </summary>
            public string Error { get { return null; } }

            /// <summary>
            /// Name is flagged when the same name with the same isVC flag is assigned more than
            /// once across all categories of the window. A normal signal and a virtual channel that
            /// share a name are not counted as a clash.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    if (columnName == "Name")
                    {
                        if (ParentCategory.SignalAssignedTwice(this))
                            return "Signal assigned multiple times";
                    }
                    return string.Empty;
                }
            }

            public string Tag
            {
                get
                {
                    return "";
                }
            }

            /// <summary>
            /// Virtual channels get their own font brush, so a VC and a normal signal with the same
            /// name can be told apart in the lists.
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
        }
        /// <summary>
        /// One value/display/description row of a category. Duplicate checks compare against
        /// EnumEntries, which the owning category points at its own Dataset.
        /// </summary>
        protected class MyEnumViewItem : IDataErrorInfo
        {
            private SolidColorBrush SignalFontBrush
            {
                get
                {
                    return Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
                }
            }
            private SolidColorBrush VCFontBrush
            {
                get
                {
                    return Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush;
                }
            }
            public SolidColorBrush FontColor
            {
                get
                {
                    return SignalFontBrush;
                }
            }
            /// <summary>
            /// Stored as float even though the first constructor takes an int, so imported values
            /// such as 0.5 or NaN are kept.
            /// </summary>
            public float Value { get; set; }
            /// <summary>
            /// Starts as a private empty collection. It is replaced by the category's Dataset as
            /// soon as the item is added there, so the duplicate checks see the sibling rows.
            /// </summary>
            public ObservableCollection<MyEnumViewItem> EnumEntries = new ObservableCollection<MyEnumViewItem>();
            public string Display { get; set; } = "";
            public string Description { get; set; } = "";
            /// <summary>
            /// The row counts itself, so a value that appears twice gives a count of 2 and HasError
            /// is true. A single NaN never matches itself with ==, so NaN rows never set HasError
            /// here.
            /// </summary>
            public bool HasError
            {
                get
                {
                    if (EnumEntries.Where(x => x.Value == Value).Count() > 1)
                        return true;
                    return false;
                }
            }
            /// <summary>
            /// Display and Value are set after the base call, so the given values replace the
            /// property defaults.
            /// </summary>
            public MyEnumViewItem(int value, string display)
                : base()
            {
                Display = display;
                Value = value;
            }

            /// <summary>
            /// Placeholder row with Display "Default" and Value -1. ConvertToViewObject also uses
            /// this constructor and then overwrites both values through an object initializer.
            /// </summary>
            public MyEnumViewItem()
                : base()
            {
                Display = "Default";
                Value = -1;
            }

            public string Tag
            {
                get
                {
                    return "";
                }
            }
            public string Error { get { return null; } }

            /// <summary>
            /// Two checks are needed because NaN == NaN is false. The first catches ordinary
            /// duplicates such as two rows with 3. The second counts NaN rows separately, so two
            /// NaN rows are reported as well.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    if (columnName == "Value")
                    {
                        if (EnumEntries.Where(x => x.Value == Value).Count() > 1)
                            return "The Value is already existing";
                        // Reached only when the first test found no duplicate, which is always the
                        // case for NaN, because NaN never equals itself with ==.
                        if (float.IsNaN(Value) && EnumEntries.Where(x => float.IsNaN(x.Value)).Count() > 1)
                            return "NaN - value is already existing";
                    }
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// One enumeration category as shown in the grids. It holds its value rows, its assigned
        /// signals, and a link to the full category list for checks that span categories.
        /// </summary>
        protected class CategoryViewItem : IDataErrorInfo
        {
            private SolidColorBrush SignalFontBrush
            {
                get
                {
                    return Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
                }
            }
            private SolidColorBrush VCFontBrush
            {
                get
                {
                    return Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush;
                }
            }
            public SolidColorBrush FontColor
            {
                get
                {
                    return SignalFontBrush;
                }
            }
            /// <summary>
            /// Set on every category by the window's CategoryDataSet CollectionChanged handler.
            /// Name uniqueness and the cross-category signal check both read it.
            /// </summary>
            public ObservableCollection<CategoryViewItem> CategorySet = new ObservableCollection<CategoryViewItem>(); //needed to check for Double reference Names
            public ObservableCollection<MyEnumViewItem> Dataset { get; set; } = new ObservableCollection<MyEnumViewItem>();
            public ObservableCollection<MySignalViewItem> AssignedSignals = new ObservableCollection<MySignalViewItem>();
            public string Name { get; set; } = "";

            /// <summary>
            /// Each handler rewrites the link on every item after any change, not only on the added
            /// ones. Items therefore always point at this category's collections, whichever way
            /// they entered.
            /// </summary>
            public CategoryViewItem()
                : base()
            {
                Name = "default";
                // Makes each row's duplicate check run against this Dataset.
                Dataset.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs e) {
                    foreach (var item in Dataset)
                        item.EnumEntries = Dataset;
                };
                // Gives each assigned signal the parent it needs for its duplicate check.
                AssignedSignals.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs e) {
                    foreach (var item in AssignedSignals)
                        item.ParentCategory = this;
                };
            }

            /// <summary>
            /// Returns "DataSetError" when any value row has a duplicate; otherwise an empty
            /// string.
            /// </summary>
            public string Tag
            {
                get
                {
                    if (HasDatasetError)
                        return "DataSetError";
                    return "";
                }
            }
            /// <summary>
            /// True as soon as one row reports HasError.
            /// </summary>
            private bool HasDatasetError
            {
                get
                {
                    if (Dataset.Where(x => x.HasError).Count() > 0)
                        return true;
                    return false;
                }
            }

            public string Error { get { return null; } }

            /// <summary>
            /// Name checks run in order and the first failure is returned: empty name, then the
            /// same name appearing more than once in CategorySet, then duplicate values in Dataset.
            /// The Name cell therefore also shows value errors.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    if (columnName == "Name")
                    {
                        if (String.IsNullOrEmpty(Name))
                            return "The name of the item must be entered";

                        // The category is in CategorySet itself, so a count above 1 means another
                        // category has the same name.
                        if (CategorySet.Where(x => x.Name == Name).Count() > 1)
                            return "The name can not be given twice";

                        if (HasDatasetError)
                            return "Multiple occurencies of the same value";
                    }
                    return string.Empty;
                }
            }

            /// <summary>
            /// returns if the signal was assigned twice
            /// </summary>
            /// <param name="signal"></param>
            /// <returns></returns>
            public bool SignalAssignedTwice(MySignalViewItem signal)
            {
                // Counts matches by name and isVC across all categories, including this one.
                // Example: "Speed" (not VC) assigned in categories A and B gives 2, so it returns
                // true; assigned only in A gives 1, so false.
                int count = 0;
                foreach (var avelement in CategorySet)
                {
                    foreach (var item in avelement.AssignedSignals.Where(x => x.Name == signal.Name && x.isVC == signal.isVC))
                        count++;
                }
                if (count > 1)
                    return true;
                return false;
            }

        }
        #endregion

        /// <summary>
        /// Source of the signal lists and the enumeration categories, and the target of Save.
        /// </summary>
        private Model model;

        /// <summary>
        /// Representation of the DataSet
        /// </summary>
        private ObservableCollection<CategoryViewItem> CategoryDataSet { get; set; } = new ObservableCollection<CategoryViewItem>(); //dataset for the GUI
        /// <summary>
        /// Pool of signals the user can assign, built once in the constructor. These items have no
        /// ParentCategory.
        /// </summary>
        private ObservableCollection<MySignalViewItem> SourceSignals { get; set; } = new ObservableCollection<MySignalViewItem>();
        public string CategoryFilterText { get { return m_CategoryFilterText; } set { m_CategoryFilterText = value; } }


        private string m_CategoryFilterText = "";

        /// <summary>
        /// Builds the view data from the model and binds the grids. The CollectionChanged handler
        /// must be attached before the categories are added, or their CategorySet links would not
        /// be set.
        /// </summary>
        public EnumManagerWindow(Model model)
        {
            InitializeComponent();


            this.model = model;

            //create sourcedata for reference waves
            for (int layeritem = 0; layeritem < model.ActiveLayerInfo.Count; layeritem++)
            {
                // For each index below model.ActiveLayerInfo.Count, this reads the signal
                // definitions of the layer at the same index in model.LayerInfos.
                foreach (var signal in model.LayerInfos[layeritem].SignalDefinitions)
                {
                    SourceSignals.Add(new MySignalViewItem() { Name = signal.Name, isVC = false});
                }
            }
            // Virtual channels are appended after the layer signals, marked with isVC true.
            foreach (var item in model.VirtualChannel_Definitions)
                SourceSignals.Add(new MySignalViewItem() { Name = item.Name, isVC = true });

            //open Window in center screen
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            //the datagrid doesnt like the datasource in the code behind so its added here
            //all other functions thath add/remove from the dataset are in the code behind
            //because it was easier that way
            CategoryDataSet.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs e) {
                // Runs on every add or remove and points each category at this shared collection,
                // so name and signal duplicate checks see all categories.
                foreach (var item in CategoryDataSet)
                    item.CategorySet = CategoryDataSet;
            };

            //generate view dataset from original

            foreach (var item in model.Workbook.EnumCategories)
                CategoryDataSet.Add(ConvertToViewObject(item));

            //set the datasources
            CategoryDisplay.ItemsSource = CategoryDataSet;
            Attribution_SourceSignals_List.ItemsSource = SourceSignals;
        }
        /// <summary>
        /// Builds one text block with each category's name, value rows and assigned signals, with
        /// VC marked, and writes it to the console in a single call.
        /// </summary>
        public void WriteEnumSetToConsole()
        {
            string s = "";
            foreach (var elem in CategoryDataSet)
            {
                s += "Category Name =" + elem.Name + Environment.NewLine;
                s += "Enum Key-Value-Pairs:" + Environment.NewLine;
                foreach (var item in elem.Dataset)
                    s += item.Value + "    " + item.Display + "    " + item.Description + Environment.NewLine;
                s += "Assigned Signals:" + Environment.NewLine;
                foreach (var item in elem.AssignedSignals)
                {
                    if (item.isVC)
                        s += item.Name + "   VC" + Environment.NewLine;
                    else
                        s += item.Name + Environment.NewLine;
                }

                // True for every element except the last (index up to last index minus one), so
                // separators appear only between categories.
                if (CategoryDataSet.IndexOf(elem) <= CategoryDataSet.IndexOf(CategoryDataSet.Last()) - 1)//the last one doesnt need the underlining tables
                    s += "___________________________________________" + Environment.NewLine;
            }
            Console.WriteLine(s);
        }
        /// <summary>
        /// Shows the value rows of the newly selected category. With nothing selected, or with an
        /// item that is not a CategoryViewItem, the values grid is cleared.
        /// </summary>
        private void CategoryDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
                if (e.AddedItems[0] is CategoryViewItem)
                    EnumDisplay.ItemsSource = (e.AddedItems[0] as CategoryViewItem).Dataset; //workaround because adding to item causes dataset to dissapear
                else
                    EnumDisplay.ItemsSource = null;
            else
                EnumDisplay.ItemsSource = null;
        }

        /// <summary>
        /// Simple conversion - only copies the attributes not adresses
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected EnumCategory ConvertToObject(CategoryViewItem item)
        {
            // Builds a new model category from the view item. Each assigned signal becomes a
            // SignalDefinition whose EnumName is the category's name at save time.
            EnumCategory result = new EnumCategory();
            result.Name = item.Name;
            foreach (var sig in item.AssignedSignals)
                result.AssignedSignals.Add(new SignalDefinition() { Name = sig.Name, EnumName = item.Name, IsVirtualChannel = sig.isVC });
            foreach (var pair in item.Dataset)
                result.Entries.Add(new Enumeration() { Value = pair.Value, Display = pair.Display, Description = pair.Description });

            return result;
        }

        /// <summary>
        /// Simple conversion - only copies the attributes not adresses
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected CategoryViewItem ConvertToViewObject(EnumCategory item)
        {
            // Reverse of ConvertToObject. Adding to the new item's collections fires its handlers,
            // so EnumEntries and ParentCategory are set to the new collections.
            CategoryViewItem result = new CategoryViewItem();
            result.Name = item.Name;
            foreach (var sig in item.AssignedSignals)
                result.AssignedSignals.Add(new MySignalViewItem() { Name = sig.Name, isVC= sig.IsVirtualChannel});
            foreach (var pair in item.Entries)
                result.Dataset.Add(new MyEnumViewItem() { Value = pair.Value, Display = pair.Display, Description = pair.Description });

            return result;
        }

        #region GUI Callbacks

        /// <summary>
        /// An empty filter text removes the filter. Any other text installs a predicate that passes
        /// the upper-cased category name and the filter text to Controller.StringFilterCompare.
        /// </summary>
        private void Category_Filter_Function(string filterText, ICollectionView cv)
        {
            string filter = filterText;

            //Return if no Text in the Filter textbox
            if (filter == "")
                cv.Filter = null;
            else
            {
                // The predicate is evaluated later by the view for each item, using the filter
                // text captured here.
                cv.Filter = (object o) =>
                {
                    CategoryViewItem tItem = o as CategoryViewItem;
                    return Controller.StringFilterCompare(tItem.Name.ToUpper(), filter);
                };
            }
        }
        /// <summary>
        /// Same as Category_Filter_Function but for signal lists, and it returns without change
        /// when no view exists.
        /// </summary>
        private void Signal_Filter_Function(string filterText, ICollectionView cv)
        {
            // GetDefaultView returns null when the grid has no ItemsSource yet, for example when
            // no category is selected on the attribution tab.
            if (cv == null)
                return;
            string filter = filterText;

            //Return if no Text in the Filter textbox
            if (filter == "")
                cv.Filter = null;
            else
            {
                cv.Filter = (object o) =>
                {
                    MySignalViewItem signal = o as MySignalViewItem;
                    return Controller.StringFilterCompare(signal.Name.ToUpper(), filter);
                };
            }
        }

        #endregion

        #region Savechecks
        /// <summary>
        /// checks all double referencing
        /// returns false if error - could be extended to show more erors
        /// </summary>
        /// <returns></returns>
        private bool IsValid()
        {
            // Repeats the checks behind the grid error messages: duplicate category names, signals
            // assigned more than once, and duplicate values within a category.
            bool result = true;

            // CategoryDisplay's ItemsSource is CategoryDataSet, set in the constructor.
            foreach (CategoryViewItem cat in CategoryDisplay.ItemsSource)
            {
                // Once a category has failed, the loop stops at the start of the next pass; the
                // remaining checks of the current category still run but cannot restore true.
                if (!result)
                    break;

                //check if the Enumeration Category Name is already existing
                if (CategoryDataSet.Where(x => x.Name == cat.Name).Count() > 1)
                    result = false;
                //check if a signal is assigned twice (aceross EnumSetList)
                foreach (var item in cat.AssignedSignals)
                    if (cat.SignalAssignedTwice(item))
                        result = false;
                //check for doublereferences in Enums
                foreach (var pair in cat.Dataset)
                {
                    // Each row matches itself, so a count above 1 means another row holds the same
                    // value.
                    if (cat.Dataset.Where(x => x.Value == pair.Value).Count() > 1)
                        result = false;
                }
            }
            return result;
        }
        #endregion

        #region MainButtons
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// save 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Save: on success the workbook gets a fresh list of converted categories and the
            // window closes. On failure the window stays open with the edits kept.
            if (IsValid())
            {
                List<EnumCategory> catToSet = new List<EnumCategory>();
                foreach (var item in CategoryDataSet)
                {
                    catToSet.Add(ConvertToObject(item));
                }
                // The whole list is replaced, so categories deleted in the window disappear from
                // the workbook.
                model.Workbook.EnumCategories = catToSet;
                model.Workbook.NotifyEnumChanged();
                // Marks the model as changed after the new categories are set.
                model.hasLayoutChanged = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please resolve the errors before saving");
            }


        }
        #endregion

        #region EnumCategoryTab

        /// <summary>
        /// given in enumcategory tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filters the category grid on the editing tab. The sender is the filter box.
            TextBox category_filter_textbox = (TextBox)sender;
            string filterText = category_filter_textbox.Text;

            //Get View for Category
            ICollectionView Category_cv = CollectionViewSource.GetDefaultView(CategoryDisplay.ItemsSource);
            Category_Filter_Function(filterText, Category_cv);
        }
        /// <summary>
        /// like above
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AttributionEnumFilter_Textchanged(object sender, TextChangedEventArgs e)
        {
            // Reads the text box directly rather than sender, which lets TabItem_Selected call
            // this with null arguments to reapply the filter.
            TextBox category_filter_textbox = AttributionEnumFilter_TextBox;
            string filterText = category_filter_textbox.Text;

            // The view comes from the list that TabItem_Selected builds each time the tab is
            // shown, so the filter must be reapplied on every rebuild.
            ICollectionView Category_cv = CollectionViewSource.GetDefaultView(Attribution_EnumList.ItemsSource);
            Category_Filter_Function(filterText, Category_cv);
        }

        /// <summary>
        /// occours once user applies to merge file on ok
        /// when error or not there (first import)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Import_Button_Click(object sender, RoutedEventArgs e)
        {
            // Decision carried over for later name clashes in this import, across all selected
            // files. 0 asks each time, 1 replaces, 2 creates a new name, and 3 (set by Ignore)
            // skips.
            int applyForAll = 0; // 1=Replace 2=Create New
            // A path of "DEFAULT" in any letter case means the current working directory.
            var folder = model.DefaultBrowserPath;
            if (folder.ToUpper() == "DEFAULT")
                folder = Environment.CurrentDirectory;

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.InitialDirectory = folder;
            openFileDialog.Filter = "Enumeration (*.enum) | *.enum|Mat (*.m)|*.m";
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == true)
            {
                
                foreach (var fileName in openFileDialog.FileNames)
                {
                    List<EnumCategory> loadedEnum = null;
                    // FilterIndex is 1-based and refers to the filter picked in the dialog, so
                    // every selected file is read as .enum or as .m according to that choice, not
                    // by its extension.
                    if (openFileDialog.FilterIndex == 1)
                    {
                        // Deserialized through the model's controller. The result can hold several
                        // categories, including names already present here.
                        loadedEnum = model.controller.DeSerializeObject<List<EnumCategory>>(fileName); //contains all enumsettings, contains also duplicates
                    }
                    else
                    {
                        // The .m path reads the file line by line and builds at most one category
                        // from it.
                        MatFileTypes type = MatFileTypes.NONE;
                        string line = "";
                        string[] namesplit; //workaround for getting the filename only
                        string filename = "";

                        // The leading loop skips empty lines and lines starting with '%'. line is
                        // then the first other line, or null at end of file.
                        StreamReader f = new StreamReader(fileName);
                        while ((line = f.ReadLine()) != null)
                        {
                            if (line != string.Empty && line[0] != '%')
                                break;
                        }
                        //identify type
                        if (line != null && line.Contains("classdef"))
                            type = MatFileTypes.BASIC;
                        else if (line != null && line.Contains("function enumStruct ="))
                            type = MatFileTypes.ADDSOURCE;

                        //get name
                        namesplit = fileName.Split('\\');
                        // Takes the part after the last backslash and drops its last two
                        // characters, the ".m". Example: "C:\data\GearState.m" gives "GearState".
                        // Only the ADDSOURCE layout uses this as the category name.
                        filename = namesplit.Last();
                        filename = filename.Substring(0, filename.Length - 2);

                        //generate
                        if (type == MatFileTypes.BASIC)
                        {
                            loadedEnum = new List<EnumCategory>();
                            EnumCategory enumcat = new EnumCategory();
                            // The name is the second space-separated token of the classdef line.
                            // Example: "classdef Gear < Base" gives "Gear".
                            enumcat.Name = line.Split(' ')[1];
                            enumcat.Entries = new List<Enumeration>();
                            // Entries are collected only after a line that is exactly
                            // "enumeration" when trimmed. The first trimmed "end" ends reading, so
                            // anything after it is ignored.
                            bool startcollect = false;
                            while ((line = f.ReadLine()) != null)
                            {
                                if (line.Trim() == "end")
                                {
                                    startcollect = false;
                                    break;
                                }
                                if (line.Trim() == "enumeration")
                                {
                                    startcollect = true;
                                }
                                else if (startcollect)
                                {
                                    // Lines without '(' inside the enumeration block are skipped.
                                    if (line.Contains("("))
                                    {
                                        Enumeration enumeration = new Enumeration();
                                        // Display is everything before '(' and is not trimmed.
                                        // Value is the text between '(' and the following ')',
                                        // read with the invariant culture. Example: "    Off(0)"
                                        // gives Display "    Off" and Value 0.
                                        enumeration.Display = line.Split('(')[0];
                                        enumeration.Value = float.Parse(line.Split('(')[1].Split(')')[0], CultureInfo.InvariantCulture);
                                        enumcat.Entries.Add(enumeration);
                                    }
                                    else
                                    {
                                        //empty line
                                    }
                                }
                            }
                            loadedEnum.Add(enumcat);
                        }
                        if (type == MatFileTypes.ADDSOURCE)
                        {
                            // This layout takes its category name from the file name, not from the
                            // file's contents.
                            loadedEnum = new List<EnumCategory>();
                            EnumCategory enumcat = new EnumCategory();
                            enumcat.Name = filename;
                            enumcat.Entries = new List<Enumeration>();
                            bool startcollect = false;
                            while ((line = f.ReadLine()) != null)
                            {
                                // A line containing '}' holds the last entries, if any, and ends
                                // reading. This test comes before the "enumCell = {" test, so a
                                // one-line cell goes through here.
                                if (line.Contains("}"))
                                {
                                    // Takes the text after '{' (or from the line start when there
                                    // is none), up to the first '}', and splits it at ';'.
                                    // Example: "2, 'On'};" gives the entries "2, 'On'" and "", and
                                    // only the one with a comma becomes an entry.
                                    foreach (string entry in line.Substring(line.IndexOf('{') + 1).Split('}')[0].Split(';'))
                                    {
                                        if (entry.Contains(","))
                                        {
                                            Enumeration lastEnumeration = new Enumeration();
                                            lastEnumeration.Value = float.Parse(entry.Split(',')[0], CultureInfo.InvariantCulture);
                                            // Display is the text between the first two single
                                            // quotes of the entry.
                                            lastEnumeration.Display = entry.Split('\'')[1];
                                            enumcat.Entries.Add(lastEnumeration);
                                        }
                                    }
                                    startcollect = false;
                                    break;
                                }
                                // Starts collecting, and the opening line itself carries the first
                                // entry.
                                if (line.Contains("enumCell = {"))
                                {
                                    startcollect = true;
                                    Enumeration firstEnumeration = new Enumeration();
                                    // The substring starts after the 12 characters of "enumCell = {",
                                    // wherever it sits in the line. Example: "enumCell = {0, 'Off';"
                                    // gives Value 0 and Display "Off".
                                    firstEnumeration.Value = float.Parse(line.Substring(line.IndexOf("enumCell = {") + 12).Split(',')[0], CultureInfo.InvariantCulture);
                                    firstEnumeration.Display = line.Split('\'')[1];
                                    enumcat.Entries.Add(firstEnumeration);
                                }
                                else if (startcollect)
                                {
                                    // Middle lines use the same "value, 'display'" form. The value
                                    // is the text before the first comma, read with the invariant
                                    // culture.
                                    if (line.Contains(","))
                                    {
                                        Enumeration middleEnumeration = new Enumeration();
                                        middleEnumeration.Display = line.Split('\'')[1];
                                        middleEnumeration.Value = float.Parse(line.Split(',')[0], CultureInfo.InvariantCulture);
                                        enumcat.Entries.Add(middleEnumeration);
                                    }
                                    else
                                    {
                                        //empty line
                                    }
                                }

                            }
                            loadedEnum.Add(enumcat);
                        }
                        // The first non-comment line matched neither layout, so this file gives no
                        // categories and reaches the error message below.
                        if (type == MatFileTypes.NONE)
                        {
                            loadedEnum = null;
                        }

                        //Close file
                        f.Close();
                    }
                    //sort it in

                    if (loadedEnum != null)
                    {
                        // Each loaded category is either added directly or, when a category of the
                        // same name exists, handled by the dialog or by the remembered decision.
                        foreach (var item in loadedEnum)
                        {
                            //check if Category name exists (multireference)
                            if (CategoryDataSet.Where(x => x.Name == item.Name).Count() >= 1)
                            {
                                //Check if setting is supposed to be set for all
                                //if no checkbox is ticked - do for every instance
                                if (applyForAll == 0)
                                {
                                    #region "Reference Name window"

                                    //window
                                    Window w = new Window();
                                    // Modal three-row dialog: message, "apply for all" check box,
                                    // and Replace / Create New / Ignore buttons.
                                    w.Width = 316;
                                    w.Height = 150;
                                    w.ResizeMode = ResizeMode.NoResize;
                                    w.Title = "Warning";
                                    w.WindowStyle = WindowStyle.ToolWindow;
                                    w.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                                    //setup grid

                                    Grid warningwindowgrid = new Grid();
                                    warningwindowgrid.Background = (SolidColorBrush)FindResource("MenuBackgroundBrush");

                                    // The first row takes the remaining height (star); the check
                                    // box and button rows are fixed at 20.
                                    for (int i = 0; i < 3; i++)
                                    {
                                        RowDefinition r = new RowDefinition();
                                        GridLength g;
                                        if (i == 0)
                                            g = new GridLength(40, GridUnitType.Star);
                                        else
                                            g = new GridLength(20);
                                        r.Height = g;
                                        warningwindowgrid.RowDefinitions.Add(r);
                                    }

                                    //Setup Content
                                    TextBox foundtext = new TextBox();
                                    foundtext.Background = (SolidColorBrush)FindResource("MenuBackgroundBrush");
                                    foundtext.Foreground = (SolidColorBrush)FindResource("DefaultFontBrush");
                                    foundtext.Text = "Duplicate element \"" + item.Name + "\" found." + Environment.NewLine + "What do you want to do?";
                                    foundtext.IsReadOnly = true;
                                    Grid.SetRow(foundtext, 0);

                                    CheckBox dosoforall = new CheckBox();
                                    dosoforall.Content = "Apply for all findings";
                                    Grid.SetRow(dosoforall, 1);
                                    dosoforall.Foreground = (SolidColorBrush)FindResource("DefaultFontBrush");

                                    //Setup Buttons
                                    Button replacebutton = new Button();
                                    replacebutton.Content = "Replace";
                                    replacebutton.Width = 100;
                                    replacebutton.HorizontalAlignment = HorizontalAlignment.Left;
                                    replacebutton.Style = FindResource(typeof(Button)) as Style;
                                    replacebutton.Background = (SolidColorBrush)FindResource("MenuBackgroundBrush");
                                    replacebutton.Foreground = (SolidColorBrush)FindResource("DefaultFontBrush");
                                    // Replace swaps in only the imported value rows. The existing
                                    // category keeps its name and assigned signals, and signals
                                    // from the imported category are dropped.
                                    replacebutton.Click += delegate (object s, RoutedEventArgs ea)
                                    {
                                        if (dosoforall.IsChecked == true)
                                            applyForAll = 1;

                                        // The first category with that name is the one replaced,
                                        // if several share it.
                                        CategoryViewItem found = CategoryDataSet.Where(x => x.Name == item.Name).FirstOrDefault();
                                        if (found != null)
                                            found.Dataset = ConvertToViewObject(item).Dataset;

                                        w.Close();
                                    };
                                    Button createnewbutton = new Button();
                                    createnewbutton.Content = "Create New";
                                    createnewbutton.Width = 100;
                                    createnewbutton.HorizontalAlignment = HorizontalAlignment.Center;
                                    createnewbutton.Style = FindResource(typeof(Button)) as Style;
                                    createnewbutton.Background = (SolidColorBrush)FindResource("MenuBackgroundBrush");
                                    createnewbutton.Foreground = (SolidColorBrush)FindResource("DefaultFontBrush");
                                    createnewbutton.Click += delegate (object s, RoutedEventArgs ea)
                                    {

                                        if (dosoforall.IsChecked == true)
                                            applyForAll = 2;

                                        // Renames the imported category until no existing one has
                                        // its name. A numeric suffix is increased, otherwise "_1"
                                        // is appended. Examples: "Gear" becomes "Gear_1" and then
                                        // "Gear_2" if that also exists; "Mode_A" becomes
                                        // "Mode_A_1"; "a_b_3" becomes "a_b_4".
                                        while (CategoryDataSet.Where(x => x.Name == item.Name).Count() != 0)
                                        {
                                            //check if name has a number at the end
                                            if (item.Name.Contains('_'))
                                            {
                                                // All parts except the last are rejoined with '_',
                                                // then the incremented number is appended.
                                                string[] wordparts = item.Name.Split('_');
                                                int resulttext = 1;
                                                if (Int32.TryParse(wordparts.Last(), out resulttext))
                                                {
                                                    string overnameresult = "";
                                                    for (int i = 0; i < wordparts.Count() - 1; i++)
                                                    {
                                                        overnameresult += (wordparts[i] + '_');
                                                    }
                                                    // item.Name changes on the loaded object itself, so
                                                    // the view object created next carries the new name.
                                                    item.Name = overnameresult + (resulttext + 1).ToString();
                                                }
                                                else
                                                    item.Name += "_1";
                                            }
                                            else
                                                item.Name += "_1";
                                        }
                                        // Adding fires the CategoryDataSet handler, which links
                                        // the new category to CategorySet.
                                        CategoryDataSet.Add(ConvertToViewObject(item));

                                        w.Close();
                                    };
                                    Button ignorebutton = new Button();
                                    ignorebutton.Content = "Ignore";
                                    ignorebutton.Width = 100;
                                    ignorebutton.HorizontalAlignment = HorizontalAlignment.Right;
                                    ignorebutton.Style = FindResource(typeof(Button)) as Style;
                                    ignorebutton.Background = (SolidColorBrush)FindResource("MenuBackgroundBrush");
                                    ignorebutton.Foreground = (SolidColorBrush)FindResource("DefaultFontBrush");
                                    // Ignore leaves the data unchanged; with the check box ticked,
                                    // later clashes in this import are skipped silently.
                                    ignorebutton.Click += delegate (object s, RoutedEventArgs ea)
                                    {

                                        if (dosoforall.IsChecked == true)
                                            applyForAll = 3;
                                        w.Close();
                                    };

                                    StackPanel bottomPanel = new StackPanel()
                                    {
                                        Orientation = Orientation.Horizontal
                                    };

                                    bottomPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                                    bottomPanel.Background = (SolidColorBrush)FindResource("MenuBackgroundBrush");
                                    Grid.SetRow(bottomPanel, 2);
                                    bottomPanel.Children.Add(replacebutton);
                                    bottomPanel.Children.Add(createnewbutton);
                                    bottomPanel.Children.Add(ignorebutton);

                                    //Put Grid in Window
                                    warningwindowgrid.Children.Add(bottomPanel);
                                    warningwindowgrid.Children.Add(foundtext);
                                    warningwindowgrid.Children.Add(dosoforall);

                                    //Put all inside the Window and open
                                    w.Content = warningwindowgrid;
                                    // Blocks until a button or the window's close box ends the
                                    // dialog. Closing by the close box does nothing and leaves
                                    // applyForAll at 0, so the next clash asks again.
                                    w.ShowDialog();

                                    #endregion

                                }
                                else if (applyForAll == 1) //replace
                                {
                                    // Same as the Replace button, used without a dialog once
                                    // "apply for all" was chosen with Replace.
                                    CategoryViewItem found = CategoryDataSet.Where(x => x.Name == item.Name).FirstOrDefault();
                                    if (found != null)
                                        found.Dataset = ConvertToViewObject(item).Dataset;
                                }
                                else if (applyForAll == 2)//create new
                                {
                                    // Same renaming as the Create New button, without a dialog.
                                    while (CategoryDataSet.Where(x => x.Name == item.Name).Count() != 0)
                                    {
                                        //check if name has a number at the end
                                        if (item.Name.Contains('_'))
                                        {
                                            string[] wordparts = item.Name.Split('_');
                                            int resulttext = 1;
                                            if (Int32.TryParse(wordparts.Last(), out resulttext))
                                            {
                                                string overnameresult = "";
                                                for (int i = 0; i < wordparts.Count() - 1; i++)
                                                {
                                                    overnameresult += (wordparts[i] + '_');
                                                }
                                                item.Name = overnameresult + (resulttext + 1).ToString();
                                            }
                                            else
                                                item.Name += "_1";
                                        }
                                        else
                                            item.Name += "_1";
                                    }
                                    // Reached only after the loop has made the name unique among
                                    // existing categories.
                                    CategoryDataSet.Add(ConvertToViewObject(item));
                                }
                                else
                                {
                                    //duplicate ignore
                                }
                            }
                            else
                                CategoryDataSet.Add(ConvertToViewObject(item));
                        }
                    }
                    else
                    {
                        MessageBox.Show("File Error : could not accquire enum info");
                    }
                }
            }

            // Rebinds the values grid to the selected category's current Dataset. Replace assigns
            // a new collection to Dataset, so the grid would otherwise keep showing the old one.
            if (CategoryDisplay.SelectedItems.Count >= 1)
                if (CategoryDisplay.SelectedItem is CategoryViewItem)
                    EnumDisplay.ItemsSource = (CategoryDisplay.SelectedItem as CategoryViewItem).Dataset; //workaround because adding to item causes dataset to dissapear
                else
                    EnumDisplay.ItemsSource = null;
            else
                EnumDisplay.ItemsSource = null;
        }


        /// <summary>
        /// export occours on button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Export_Button_Click(object sender, RoutedEventArgs e)
        {
            // Export writes all categories to an .enum file through the controller, using the same
            // conversion as Save.
            var folder = model.DefaultBrowserPath;
            if (folder.ToUpper() == "DEFAULT")
                folder = Environment.CurrentDirectory;

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.InitialDirectory = folder;
            saveFileDialog.DefaultExt = ".enum";
            saveFileDialog.AddExtension = true;
            saveFileDialog.Filter = "Enumeration (*.enum) | *.enum";
            if (saveFileDialog.ShowDialog() == true)
            {
                //Convert to EnumCategory List Type
                List<EnumCategory> enumToSave = new List<EnumCategory>();
                foreach (var item in CategoryDataSet)
                {
                    EnumCategory enumCat = ConvertToObject(item);
                    // Only the converted copies lose their assignments; the view items and the
                    // workbook keep theirs.
                    enumCat.AssignedSignals.Clear();  // do not allow signals to be exported, delete assignments before saving
                    enumToSave.Add(enumCat);
                }
                //Save Enumlist
                model.controller.SerializeObject(enumToSave, saveFileDialog.FileName);
            }
        }
        #endregion

        #region AttributionTab
        /// <summary>
        /// Runs when the attribution tab is shown and rebuilds its category list from
        /// CategoryDataSet.
        /// </summary>
        private void TabItem_Selected(object sender, RoutedEventArgs e)
        {
            //refresh enumlist
            List<CategoryViewItem> updatedenumlist = new List<CategoryViewItem>();
            foreach (var item in CategoryDataSet)
                updatedenumlist.Add(item);
            // A plain List is a snapshot, so categories added or renamed later appear here only
            // when the tab is selected again.
            Attribution_EnumList.ItemsSource = updatedenumlist;
            // The handler reads the filter box itself, so the null sender and args are not used.
            AttributionEnumFilter_Textchanged(null,null);
        }

        private void Attribution_EnumList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Binds the assigned-signal grid to the selected category's own collection, so
                // additions there change the category directly. Any exception here is written to
                // the console instead of being raised.
                if (Attribution_EnumList.Items.Count > 0)
                    Attribution_SelectedSignals.ItemsSource = (Attribution_EnumList.SelectedItem as CategoryViewItem).AssignedSignals;
                else
                    Attribution_SelectedSignals.ItemsSource = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in EnumManager Enumlist selectionChanged" + ex.Message);
            }
        }

        /// <summary>
        /// Double-clicking a source signal assigns a copy of it to the single selected category on
        /// the attribution tab.
        /// </summary>
        private void Attribution_SourceSignals_List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var datagrid = sender as DataGrid;

            if (datagrid != null)
            {
                // Get the point where user has clicked on the DataGrid
                DependencyObject clickedElement = (DependencyObject)e.OriginalSource;

                // Acts only when the click hit a TextBlock inside a DataGridCell under the mouse,
                // so clicks on headers, empty space or scroll bars do nothing.
                if (clickedElement != null && clickedElement is TextBlock)
                {
                    if ((clickedElement as TextBlock).Parent is DataGridCell && ((clickedElement as TextBlock).Parent as DataGridCell).IsMouseOver )
                    {
                        // Exactly one category must be selected; otherwise the click is ignored.
                        if (Attribution_EnumList.SelectedItems.Count == 1)
                        {
                            var rawsignal = datagrid.SelectedItem as MySignalViewItem;
                            var enum_category = Attribution_EnumList.SelectedItem as CategoryViewItem;

                            // A new object is added rather than the source item, so each category
                            // owns its own signal instance. Its ParentCategory is then set by the
                            // category's AssignedSignals handler.
                            MySignalViewItem signal = new MySignalViewItem() { Name = rawsignal.Name, isVC = rawsignal.isVC, ParentCategory = rawsignal.ParentCategory };

                            // prevent signal from being assigned twice
                            if (enum_category.AssignedSignals.Where(x => x.isVC == signal.isVC && x.Name == signal.Name).Count() == 0)
                                enum_category.AssignedSignals.Add(signal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters the assigned-signal grid. Signal_Filter_Function returns without change when no
        /// category is bound yet.
        /// </summary>
        private void AttributionSelectedSignalsFilter_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox Selectedsignals_filter_textbox = sender as TextBox;
            string filterText = Selectedsignals_filter_textbox.Text;

            ICollectionView Category_cv = CollectionViewSource.GetDefaultView(Attribution_SelectedSignals.ItemsSource);
            Signal_Filter_Function(filterText, Category_cv);
        }

        /// <summary>
        /// Filters the pool of source signals by name in the same way.
        /// </summary>
        private void AttributionSourceSignalsFilter_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox Sourcesignals_filter_textbox = sender as TextBox;
            string filterText = Sourcesignals_filter_textbox.Text;

            ICollectionView Category_cv = CollectionViewSource.GetDefaultView(Attribution_SourceSignals_List.ItemsSource);
            Signal_Filter_Function(filterText, Category_cv);
        }
        #endregion

    }
}
