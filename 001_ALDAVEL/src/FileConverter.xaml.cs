/*
 * Imports a delimited text file into one layer of the Model. createPreview reads the header line
 * (start) and up to 31 lines from the first data line (values) on a worker task, pads them into
 * aligned columns and sends each row back to previewText through PreviewHandler, painting
 * ok_button red when the header and first data row disagree in field count. SetData re-reads the
 * header and lines values..end under a lock on the target layer, then parses them in one of two
 * ways: as one shared time column plus signal columns, or, when the first header cell contains
 * "(X)", as timestamp/value column pairs with one timestamp list per signal. Only when the result
 * passes the same field-count check is the layer cleared and refilled, after which the dialog
 * closes and focus returns to the main window. Worker progress reaches pBar and pPercent through
 * ProgressHandler.
 */
using ALDAVEL.LIVE_Data.Live_Data_Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static ALDAVEL.Model;

namespace ALDAVEL
{
    public partial class FileConverter : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for percentage, kept in step with pBar.Value by the setter.
        /// </summary>
        private int m_percentage;

        /// <summary>
        /// Raised by the percentage and progressString setters, so bindings on this window, which
        /// is its own DataContext, see the new values.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Progress in percent. The setter writes straight to pBar as well as notifying, so it must
        /// run on the UI thread; worker code reaches it only through ProgressHandler.
        /// </summary>
        public int percentage
        {
            get { return m_percentage; }
            set
            {
                m_percentage = value;
                pBar.Value = value;
                NotifyPropertyChanged("percentage");
            }
        }

        private string m_progressString = "";
        /// <summary>
        /// Status text shown in pPercent. Like percentage, it writes the control directly and so
        /// belongs on the UI thread.
        /// </summary>
        public string progressString
        {
            get { return m_progressString; }
            set
            {
                m_progressString = value;
                pPercent.Content = value;
                NotifyPropertyChanged("progressString");
            }
        }

        /// <summary>
        /// Created in the constructor on the UI thread, so Report calls made inside Task.Run bodies
        /// are posted back to that thread and land in SetProgressValues.
        /// </summary>
        public IProgress<Tuple<string, int>> ProgressHandler = null;
        /// <summary>
        /// Same marshalling for preview text: each report either appends to or replaces
        /// previewText.
        /// </summary>
        public IProgress<Tuple<string, bool>> PreviewHandler = null;

        /// <summary>
        /// Builds the label from status and percent, e.g. ("Loading File:", 42) gives "Loading
        /// File: 42%", then moves the bar.
        /// </summary>
        private void SetProgressValues(string status, int perc)
        {
            progressString = status + " " + perc + "%";
            percentage = perc;          
        }

        /// <summary>
        /// Separators passed to string.Split. Only element 0 is read by the acceptance checks,
        /// where an empty string counts as no usable delimiter.
        /// </summary>
        private string[] delimiter = { "\t" };
        private string path = "";
        /// <summary>
        /// Zero-based index of the header line that supplies signal names.
        /// </summary>
        private int start = 0;
        /// <summary>
        /// Zero-based index of the first data line; createPreview forces it above start.
        /// </summary>
        private int values = 1;
        /// <summary>
        /// Last line index read by SetData, inclusive; "INF" in end_Box maps to int.MaxValue.
        /// </summary>
        private int end = int.MaxValue;
        private Model Model = null;
        /// <summary>
        /// Index into Model.LayerInfos of the layer that SetData fills.
        /// </summary>
        int targetlayer = 0;

        /// <summary>
        /// Rows of split fields shared by both readers. Row 0 is the header line and rows 1 onward
        /// are data lines in file order; each run clears it first.
        /// </summary>
        private List<string[]> FormattedLines = new List<string[]>();

        public FileConverter(string path, Model model, int targetlayer)
        {
            this.InitializeComponent();
            this.DataContext = this;
            // Both Progress objects are built here so their callbacks run on the dispatcher that
            // owns the window's controls.
            this.ProgressHandler = new Progress<Tuple<string, int>>(t => this.SetProgressValues(t.Item1, t.Item2));
            this.PreviewHandler = new Progress<Tuple<string, bool>>(tuple => this.SetPreviewValue(tuple.Item1, tuple.Item2));
            this.path = path;
            // A monospaced font keeps the padded preview columns aligned.
            this.previewText.FontFamily = new FontFamily("Consolas");
            this.Model = model;
            this.targetlayer = targetlayer;
            this.other_Button.IsChecked = true;
            // The preview is built once at open with the current box values and delimiter.
            this.createPreview();
        }

        /// <summary>
        /// Appends TXT when Add is true, otherwise replaces the whole preview text.
        /// </summary>
        private void SetPreviewValue(string TXT, bool Add)
        {
            if (Add)
                this.previewText.Text += TXT;
            else
                this.previewText.Text = TXT;
        }

        private void cancel_button_Click(object sender, RoutedEventArgs e)
        {
            // Closing here never calls SetData, so the layer is left as it was.
            this.Close();
            this.Model.mainWindow.Focus();
        }

        private void ok_button_Click(object sender, RoutedEventArgs e)
        {
            // SetData writes the layer only if the parsed result passes its checks; otherwise the
            // dialog stays open with a red button.
            this.SetData();
        }

        private void tab_Button_Checked(object sender, RoutedEventArgs e)
        {
            // Each fixed delimiter choice rebuilds the preview at once.
            this.delimiter = new string[] { "\t" };
            this.createPreview();
        }

        private void comma_Button_Checked(object sender, RoutedEventArgs e)
        {
            this.delimiter = new string[] { "," };
            this.createPreview();
        }

        private void semicolon_Button_Checked(object sender, RoutedEventArgs e)
        {
            this.delimiter = new string[] { ";" };
            this.createPreview();
        }

        private void space_Button_Checked(object sender, RoutedEventArgs e)
        {
            this.delimiter = new string[] { " " };
            this.createPreview();
        }

        private void other_Button_Checked(object sender, RoutedEventArgs e)
        {
            // Takes whatever other_Box holds, which may be empty, without rebuilding the preview;
            // the preview follows when Return is pressed in the box.
            this.delimiter = new string[] { this.other_Box.Text };
        }

        private void other_Box_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key typed in other_Box selects the custom delimiter option.
            if (this.other_Button.IsChecked == false)
                this.other_Button.IsChecked = true;

            // Return applies the box text as the delimiter and rebuilds the preview.
            if (e.Key.ToString() == Key.Return.ToString())
            {
                this.delimiter = new string[] { this.other_Box.Text };
                this.createPreview();
            }
        }

        /// <summary>
        /// Parses the box settings, reads and formats the preview rows on a worker task, then
        /// checks the header and first data row against the acceptance rule. Any parse failure,
        /// including fewer than two rows, ends with a red ok_button.
        /// </summary>
        private async void createPreview()
        {
            try
            {
                // Non-numeric box text throws here and reaches the outer catch.
                this.start = Int32.Parse(this.start_Box.Text);
                this.values = Int32.Parse(this.values_Box.Text);

                int counter = 0;
                String lines = "";

                
                    // Data must start after the header; e.g. start 5 with values 3 becomes values
                    // 6, and values_Box is updated to show it.
                    if (start >= values)
                    {
                        values = start + 1;
                        values_Box.Text = values.ToString();
                    }

                if (end_Box.Text == "INF")
                    end = int.MaxValue;
                else
                    end = Int32.Parse(end_Box.Text);

                // Cleared on the UI thread before the worker starts, so rows from an earlier
                // preview never mix into the new one.
                FormattedLines.Clear();
                this.previewText.Text = "";

                        // The await resumes on the UI thread, so the button checks after it may
                        // touch controls directly.
                        int TaskFinished = await Task.Run(() =>
                        {
                            try
                            {
                                    // A missing file adds no rows, so the later FormattedLines[1]
                                    // access throws and the button goes red.
                                    if (File.Exists(this.path))
                                    {
                                        StreamReader file = new StreamReader(this.path);
                                        while ((lines = file.ReadLine()) != null)
                                        {
                                            if (counter <= this.values + 30)
                                            {
                                                // Lines between start and values are skipped; the
                                                // header line is kept even though it sits before
                                                // them.
                                                if (counter >= this.values || counter == this.start)
                                                {
                                                    // Runs of two or more spaces collapse to one before
                                                    // trimming, so column-aligned text splits into one
                                                    // field per value when space is the delimiter; e.g.
                                                    // "1.0    2.5" becomes "1.0 2.5".
                                                    lines = new Regex("[ ]{2,}", RegexOptions.None).Replace(lines, " ").Trim();
                                                    string[] line = { lines };

                                                    if (this.delimiter != null)
                                                        line = lines.Split(this.delimiter, StringSplitOptions.None);

                                                    this.FormattedLines.Add(line);
                                                }
                                            }
                                            else
                                                break;
                                            counter++;
                                        }

                                        file.Close();

                                    List<int> lengths = new List<int>();

                                        // First pass: lengths[j] ends as the widest field in
                                        // column j across all rows, and the list grows when a row
                                        // has more columns than any before it.
                                        for (int i = 0; i < this.FormattedLines.Count; i++)
                                        {
                                            for (int j = 0; j < this.FormattedLines[i].Length; j++)
                                            {
                                                if (lengths.Count <= j)
                                                    lengths.Add(this.FormattedLines[i][j].Length);
                                                else if (lengths[j] < this.FormattedLines[i][j].Length)
                                                    lengths[j] = this.FormattedLines[i][j].Length;
                                            }
                                        }

                                        // Second pass: one padded text row per stored line, led by
                                        // a right-aligned 11-character label.
                                        for (int i = 0; i < this.FormattedLines.Count; i++)
                                        {
                                            string outputLine = "";

                                            if (i == 0)
                                                outputLine += String.Format("{0,11}", "line " + this.start) + " | ";
                                            else
                                                outputLine += String.Format("{0,11}", "line " + (this.values + i - 1)) + " | ";

                                        for (int j = 0; j < this.FormattedLines[i].Length; j++)
                                        {
                                            // Only the first 60 columns are drawn. Column 60 adds
                                            // a single "..." and later columns add nothing.
                                            if (j < 60)
                                            {
                                                // With an empty delimiter the fields are joined
                                                // without padding or separators.
                                                if (delimiter[0] == "")
                                                {
                                                    outputLine += this.FormattedLines[i][j];
                                                }
                                                else
                                                {
                                                    // Empty fields show as NaN, padded to the column
                                                    // width like any other value.
                                                    if (this.FormattedLines[i][j] == "")
                                                    {
                                                        outputLine += String.Format("{0,"+ lengths[j] +"}", "NaN") + " |";
                                                    }
                                                    else
                                                    {
                                                        // A positive width in the format string right-aligns
                                                        // the field; e.g. width 6 turns "1.5" into "   1.5".
                                                        outputLine += String.Format("{0," + lengths[j] + "}", this.FormattedLines[i][j]) + " |";
                                                    }
                                                }
                                            }                                               
                                            else if (j == 60)
                                                outputLine += "...";
                                        }
                                        // Each row is sent as soon as it is built; PreviewHandler
                                        // appends it on the UI thread.
                                        this.PreviewHandler.Report(new Tuple<string, bool>(outputLine + "\n", true));

                                    }

                                    }
                            }
                            catch (Exception)
                            {
                            }
                             return 0;
                        });
                
                // Acceptance rule: the header and first data row must split into the same number
                // of fields, more than one, with a non-empty delimiter. Fewer than two rows throws
                // here and is caught below.
                if(this.FormattedLines[0].Length == this.FormattedLines[1].Length && this.FormattedLines[0].Length>1 && delimiter[0]!="")
                    this.ok_button.Background = Application.Current.FindResource("ButtonBackgroundBrush") as SolidColorBrush;             
                else
                    this.ok_button.Background = Brushes.Red;
            }
            catch (Exception ex)
            {
                string showme = ex.Message;
                // Any parse or index failure ends with only the red button as feedback.
                this.ok_button.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Parsing runs on a worker task under lock(LAYER), and the layer is written afterwards
        /// only if the same field-count check as the preview passes. On success the dialog closes
        /// and focus returns to the main window. SpeedTestEnd is called both when the box values
        /// fail to parse and at the end of every other path.
        /// </summary>
        private async void SetData()
        {
            this.FormattedLines.Clear();
            // Filled only in the "(X)" paired format, with one container per timestamp/value
            // column pair.
            List<BasicSignalContainer> SignalContainers = new List<BasicSignalContainer>();
            // Signal names of the shared-time format. SignalValues[k] holds one raw value string
            // per data row for SignalNames[k].
            List<String> SignalNames = new List<string>();
            List<string[]> SignalValues = new List<string[]>();

            List<double[]> TempTime = new List<double[]>();

            // Captured before the worker starts; it is also the lock object for both worker tasks.
            var LAYER = this.Model.LayerInfos[targetlayer];

            // Set when the first header cell contains "(X)"; it selects the paired-column parser
            // and the multi-rate import.
            bool PCANExport = false;

            // Offset subtracted from raw times so the imported time axis starts near zero. In the
            // shared-time format it also joins a restarting time column onto the values before it.
            double starttime = 0;

            int counter = 0;
            int LastPercent = 0;
            String lines = "";

            try
            {
                // The boxes are read again here rather than reused from the last preview, and bad
                // text aborts before the file is opened.
                this.start = Int32.Parse(this.start_Box.Text);
                this.values = Int32.Parse(this.values_Box.Text);

                if (end_Box.Text == "INF")
                    end = int.MaxValue;
                else
                    end = Int32.Parse(end_Box.Text);
            }
            catch (Exception)
            {
                this.ok_button.Background = Brushes.Red;
                this.Model.mainWindow.SpeedTestEnd();
                return;
            }

            // Shared time vector with one entry per data row. It is allocated only when the first
            // header cell contains "Time", and the shared-time import refuses to proceed without
            // it.
            double[] temp = null;

            // Set directly because this part still runs on the UI thread.
            progressString = "loading file";
            percentage = 0;

            // The whole read-and-parse pass runs off the UI thread, with lock(LAYER) keeping it
            // apart from the container-building task below.
            int TaskDone = await Task.Run(delegate ()
            {
                lock (LAYER)
                {
                    try
                    {
                        if (File.Exists(this.path))
                        {
                            StreamReader file = new StreamReader(this.path);
                            while ((lines = file.ReadLine()) != null)
                            {
                                // Same line selection as the preview, but bounded by end instead
                                // of a fixed count.
                                if (counter >= this.values || counter == this.start)
                                {
                                    if (counter <= this.end)
                                    {
                                        // Same space cleanup as the preview, so the field counts
                                        // match what the preview showed.
                                        lines = new Regex("[ ]{2,}", RegexOptions.None).Replace(lines, " ").Trim();
                                        string[] line = { lines };


                                        // Percent of the file consumed by the reader's underlying
                                        // stream. StreamReader reads ahead in buffered blocks, so
                                        // this rises in steps and is reported only when it grows.
                                        int percentAuftrag = (int)(file.BaseStream.Position * 100L / file.BaseStream.Length);

                                        if (LastPercent < percentAuftrag)
                                        {
                                            this.ProgressHandler.Report(new Tuple<string, int>("Loading File:", percentAuftrag));
                                            LastPercent = percentAuftrag;
                                        }

                                        int percent = ((counter * 100) / this.end);

                                        if (this.delimiter != null)
                                            line = lines.Split(this.delimiter, StringSplitOptions.None);

                                        FormattedLines.Add(line);
                                    }
                                }
                                counter++;
                            }
                            file.Close();
                            CultureInfo cultureinfo = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                            cultureinfo.NumberFormat.NumberDecimalSeparator = ".";

                            // The paired format is recognised by the first header cell alone. With
                            // no rows this throws and the catch below clears the list.
                            if (FormattedLines[0][0].Contains("(X)"))
                            {
                                PCANExport = true;
                            }

                            

                            if (!PCANExport)
                            {
                                LastPercent = 0;
                                    // Shared-time format: column 0 is the time and each other
                                    // column is one signal sampled on the same rows.
                                    for (int i = 0; i < FormattedLines.Count; i++)
                                    {

                                        // Percent of rows parsed, reported only when it rises
                                        // above the last reported value.
                                        var percentNew = i * 100 / FormattedLines.Count;
                                        if (percentNew > LastPercent)
                                        {
                                            int progressValue = (int)((i / (double)FormattedLines.Count) * 100);

                                            this.ProgressHandler.Report(new Tuple<string, int>("Parsing Lines", progressValue));
                                            LastPercent = percentNew;
                                        }

                                        for (int j = 0; j < FormattedLines[i].Length; j++)
                                        {
                                            //1. First line
                                            if (i == 0)
                                            {
                                                //Signalname
                                                // Time determination 
                                                if (j == 0)
                                                {
                                                    // The time column is recognised only by "Time" in
                                                    // the first header cell; without it temp stays null.
                                                    if (FormattedLines[i][j].Contains("Time"))
                                                    {
                                                        temp = new double[FormattedLines.Count - 1];
                                                    }
                                                }
                                                else
                                                {
                                                    // Each header cell after the first names a signal
                                                    // and gets one value slot per data row, the header
                                                    // excluded.
                                                    SignalNames.Add(FormattedLines[i][j]);
                                                    SignalValues.Add(new string[FormattedLines.Count - 1]); //Add Timevector and Remove Title
                                                }
                                            }
                                            else
                                            {
                                                // Column 0 fills temp[i-1]. If no Time header was
                                                // found, temp is null, this step throws, and the
                                                // catch below clears all rows so the import is
                                                // rejected.
                                                if (j == 0)
                                                {
                                                    // Raw times are read with commas and colons turned
                                                    // into points under an English culture. On the first
                                                    // data row, a value above 100000 becomes starttime,
                                                    // so an absolute clock such as 123456.7 yields
                                                    // temp[0] = 0.
                                                    if (i == 1 && float.Parse(FormattedLines[i][j].Replace(',', '.').Replace(':', '.'), new CultureInfo("en")) > 100000)
                                                    {
                                                        starttime = double.Parse(FormattedLines[i][j].Replace(',', '.').Replace(':', '.'), new CultureInfo("en"));

                                                    }

                                                    // A time smaller than the previous row's marks a
                                                    // restart of the clock. starttime then becomes minus
                                                    // the last adjusted time, so counting continues from
                                                    // it; e.g. adjusted 0, 1, 2 followed by raw 0.5
                                                    // gives 2.5, and a later raw 1.5 gives 3.5.
                                                    if(i > 1)
                                                    {
                                                        if (float.Parse(FormattedLines[i][j].Replace(',', '.').Replace(':', '.'), new CultureInfo("en")) < float.Parse(FormattedLines[i - 1][j].Replace(',', '.').Replace(':', '.'), new CultureInfo("en")))
                                                            starttime = -temp[i - 2];
                                                    }

                                                    //add time vector                                                  
                                                    temp[i - 1] = ((double.Parse(FormattedLines[i][j].Replace(',', '.').Replace(':', '.'), new CultureInfo("en")) - starttime));
                                                }
                                                else
                                                {
                                                    // A value containing 'h' is parsed as hex without
                                                    // its last character and stored as decimal text;
                                                    // e.g. "1Fh" becomes "31".
                                                    if (FormattedLines[i][j].Contains('h'))
                                                    {
                                                        SignalValues[j - 1][i - 1] = Int32.Parse(FormattedLines[i][j].Substring(0, FormattedLines[i][j].Length - 1), NumberStyles.HexNumber).ToString();
                                                    }
                                                    else if (FormattedLines[i][j] != "" && !FormattedLines[i][j].Contains("#"))
                                                    {
                                                        // Any other non-empty value without '#' is kept as
                                                        // written if it parses as a float under the current
                                                        // culture; otherwise it becomes "NaN", which
                                                        // float.Parse reads back as NaN when containers are
                                                        // built.
                                                        float dummy = 0;
                                                        var isNumber = float.TryParse(FormattedLines[i][j], out dummy);

                                                        if (isNumber)
                                                            SignalValues[j - 1][i - 1] = FormattedLines[i][j];
                                                        else
                                                            SignalValues[j - 1][i - 1] = "NaN";
                                                    }
                                                    else
                                                    {
                                                        // Empty cells and cells containing '#' become NaN.
                                                        SignalValues[j - 1][i - 1] = "NaN";
                                                    }
                                                }
                                            }
                                        }
                                    }
                            }
                            else
                            {
                                LastPercent = 0;
                                    // Paired format: column 2k holds timestamps and column 2k+1
                                    // holds values for signal k, so signals may have different
                                    // sample counts.
                                    for (int i = 0; i < FormattedLines.Count; i++)
                                    {
                                        // Set when this row's timestamp for a pair is missing or
                                        // unreadable, so the matching value in the next column is
                                        // skipped. It is cleared after every value column, so each
                                        // pair is judged on its own.
                                        bool corrupted = false;
                                        var percentNew = i * 100 / FormattedLines.Count;
                                        if (LastPercent < percentNew)
                                        {
                                            this.ProgressHandler.Report(new Tuple<string, int>("Parsing Lines :", percentNew));
                                            LastPercent = percentNew;
                                        }


                                        for (int j = 0; j < FormattedLines[i].Length; j++)
                                        {
                                            //1. First line
                                            if (i == 0)
                                            {
                                                // Each even header column containing "(X)" opens a
                                                // container named by the cell with "(X)" removed;
                                                // its lists then grow row by row.
                                                if (j % 2 == 0 && FormattedLines[i][j].Contains("(X)"))
                                                {
                                                    BasicSignalContainer container = new BasicSignalContainer();

                                                    container.Name = FormattedLines[i][j].Replace("(X)", "");
                                                    container.TimeStamps = new List<float>();
                                                    container.Values = new List<float>();
                                                    container.Distance = null;

                                                    SignalContainers.Add(container);
                                                }
                                            }
                                            else
                                            {
                                                if (j % 2 == 0)
                                                {
                                                    try
                                                    {
                                                        string timestampString = FormattedLines[i][j];

                                                        if (timestampString != "")
                                                        {                                                           
                                                            // This format uses a lower threshold, 10000.
                                                            // starttime is shared by all columns and is taken
                                                            // from the first such value on row 1, so signals
                                                            // keep their offsets to one another.
                                                            if (i == 1 && starttime == 0 && float.Parse(FormattedLines[i][j].Replace(',', '.').Replace(':', '.'), new CultureInfo("en")) > 10000)
                                                            {
                                                                starttime = double.Parse(FormattedLines[i][j].Replace(',', '.').Replace(':', '.'), new CultureInfo("en"));

                                                            }

                                                                // Same number cleanup as the shared-time format; the
                                                                // result is relative to starttime.
                                                                var timestamp = double.Parse(FormattedLines[i][j].Replace(',', '.').Replace(':', '.'), new CultureInfo("en")) - starttime;

                                                            if (!Double.IsNaN(timestamp))
                                                            {
                                                                TimeSpan interval = TimeSpan.FromSeconds(timestamp);
                                                                // Stored in the container for pair j/2.
                                                                SignalContainers[j / 2].TimeStamps.Add((float)interval.TotalSeconds);
                                                            }
                                                            else
                                                                corrupted = true;

                                                        }
                                                        else
                                                            corrupted = true;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // An unreadable timestamp marks the pair corrupted
                                                        // and writes the message to the console; the row
                                                        // continues with the next pair.
                                                        Console.WriteLine(ex.Message);
                                                        corrupted = true;
                                                    }


                                                }
                                                else
                                                {
                                                    if (!corrupted)
                                                    {
                                                        // Values follow the same rules as the shared-time
                                                        // format but are stored as floats: an 'h' suffix
                                                        // means hex, empty or '#' means NaN, and anything
                                                        // else is parsed with comma as decimal point under
                                                        // the invariant culture. A failure here is not
                                                        // caught per cell, so it clears all rows and rejects
                                                        // the file.
                                                        if (FormattedLines[i][j].Contains('h'))
                                                        {
                                                            SignalContainers[j / 2].Values.Add(Int32.Parse(FormattedLines[i][j].Substring(0, FormattedLines[i][j].Length - 1), NumberStyles.HexNumber));
                                                        }
                                                        else if (FormattedLines[i][j] != "" && !FormattedLines[i][j].Contains("#"))
                                                        {
                                                            SignalContainers[j / 2].Values.Add(float.Parse(FormattedLines[i][j].Replace(',', '.'), CultureInfo.InvariantCulture));
                                                        }
                                                        else
                                                        {
                                                            SignalContainers[j / 2].Values.Add(float.NaN);

                                                        }
                                                        
                                                    }                                                    

                                                    corrupted = false;
                                                }


                                            }
                                        }
                                    }


                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while reading or parsing clears the rows. The checks after
                        // the task then throw on FormattedLines[0], and the outer catch marks the
                        // button red with the layer untouched.
                        FormattedLines.Clear();
                    }
                }
                return 0;
                });
            try
            {
                if (!PCANExport)
                {
                    // Same acceptance rule as the preview, plus a time vector. The layer is cleared
                    // only after it passes.
                    if (FormattedLines[0].Length == FormattedLines[1].Length && FormattedLines[0].Length > 1 && delimiter[0] != "" && temp != null)
                    {
                        // The layer is emptied only now, after the check, and then given the file
                        // path, type and name.
                        LAYER.ClearLayer();
                        LAYER.FilePaths.Add(path);
                        LAYER.StructureType = StructureTypes.ASCII;
                        // The file name is the text after the last backslash; e.g.
                        // C:\data\run1.txt gives run1.txt.
                        LAYER.FileName = path.Split('\\')[path.Split('\\').Length - 1];
                        // A single float time list is built from temp and handed to every
                        // container below.
                        List<float> TimeVector = Array.ConvertAll<double, float>(temp, x => (float)x).ToList();

                        // Container building also runs on a worker task under lock(LAYER).
                        TaskDone = await Task.Run(() =>
                        {
                                lock (LAYER)
                                {
                                    foreach (string Signalname in SignalNames)
                                    {
                                        LastPercent = 0;
                                        // Progress is the signal's position in the name list as a
                                        // share of all names.
                                        var percentNew = (SignalNames.LastIndexOf(Signalname) * 100 / SignalNames.Count);
                                        if (percentNew > LastPercent)
                                        {
                                            LastPercent = percentNew;
                                            this.ProgressHandler.Report(new Tuple<string, int>("Creating Definitions", percentNew));
                                        }


                                        BasicSignalContainer container = new BasicSignalContainer();
                                        container.Name = Signalname;
                                        // Values come from the column matching this name. With
                                        // duplicate names, IndexOf returns the first such column
                                        // for each of them.
                                        container.Values = Array.ConvertAll<string, float>(SignalValues[SignalNames.IndexOf(Signalname)], x => float.Parse(x.Replace(',', '.'), CultureInfo.InvariantCulture)).ToList();
                                        // All containers reference this same list instance.
                                        container.TimeStamps = TimeVector;

                                        LAYER.AddBasicSignalContainer(container);
                                    }
                                }
                                return 0;
                                });

                        Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);

                        // The main window's offset list and the plot windows are refreshed to pick
                        // up the new layer content.
                        this.Model.mainWindow.OffsetList.Items.Refresh();
                        this.Model.controller.CheckPlotWindows();

                        LAYER.DeActivate(true);
                        Close();
                        this.Model.mainWindow.Focus();
                    }
                    else
                    {
                        // On rejection the layer stays untouched, and progress is reset so the
                        // settings can be changed and OK pressed again.
                        this.percentage = 0;
                        this.progressString = "";
                        this.ok_button.Background = Brushes.Red;
                    }
                }
                else
                {
                    // The paired format uses the same field-count check but needs no time vector;
                    // it does not require any container to have been created.
                    if (FormattedLines[0].Length == FormattedLines[1].Length && FormattedLines[0].Length > 1 && delimiter[0] != "")
                    {
                        // Shown as complete directly, since no further worker step follows.
                        this.percentage = 100;
                        this.progressString = this.percentage + "%";
                         
                        LAYER.ClearLayer();
                        // Marked multi-rate because each signal carries its own timestamps.
                        LAYER.StructureType = StructureTypes.ASCII_MultiRate;
                        LAYER.FilePaths.Add(path);
                        LAYER.FileName = path.Split('\\')[path.Split('\\').Length - 1];
                        LAYER.Title = "";

                        // MaxTimeIndexes receives the longest timestamp count; e.g. signals with
                        // 120 and 80 timestamps add 120. With no containers, nothing is added.
                        if (SignalContainers.Count > 0)
                        {
                            int max = 0;
                            foreach (BasicSignalContainer container in SignalContainers)
                            {
                                LAYER.AddSignalValueContainer(container);
                                max = Math.Max(max, container.TimeStamps.Count());
                            }

                            LAYER.MaxTimeIndexes.Add(max);
                        }

                        this.Model.controller.CheckPlotWindows();
                        Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
                        this.Model.mainWindow.OffsetList.Items.Refresh();

                        LAYER.DeActivate(true);
                        Close();
                        this.Model.mainWindow.Focus();
                    }
                    else
                    {
                        this.percentage = 0;
                        this.progressString = "";
                        this.ok_button.Background = Brushes.Red;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the checks or from the container task end here, including
                // results with fewer than two rows.
                this.ok_button.Background = Brushes.Red;
                this.percentage = 0;
                this.progressString = "";
            }
            // Reached after success, rejection and failure alike.
            this.Model.mainWindow.SpeedTestEnd();
        }


        /// <summary>
        /// refreshes UI if it is blocked by a big function
        /// </summary>
        private void AllowUIToUpdate()
        {
            // Runs a nested dispatcher loop until a Render-priority callback clears
            // frame.Continue, so queued work at Render priority or higher is processed before
            // returning. It must be called on a thread that owns a dispatcher.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate (object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);

            Dispatcher.PushFrame(frame);
        }


        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return re-reads the boxes and rebuilds the preview; the three TextBox_KeyDown
            // handlers behave identically.
            if (e.Key == Key.Return)
                this.createPreview();
        }

        private void TextBox_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                this.createPreview();
        }

        private void TextBox_KeyDown_2(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                this.createPreview();
        }
    }
}
