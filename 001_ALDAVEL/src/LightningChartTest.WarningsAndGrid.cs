/*
 * Adds per-signal warning threshold lines to the chart, keeps the X and Y grid display in step
 * with user or config settings, works out a bottom margin from the X axes, and handles legend
 * events. AddWarning builds an upper and a lower constant line for a cluster and tags each with
 * the cluster name; RemoveWarning later finds them by that tag. Calling AddWarning for a cluster
 * whose lines are already shown removes them, so it works as a toggle. The grid setters store a
 * BoolState and then call ApplyDefaultGridVisibilities, which resolves DEFAULT values from app
 * settings before SetGridVisibility applies the result.
 */
using Arction.Wpf.SemibindableCharting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Titles;
using static ALDAVEL.custom_Controls.Legend_Control;
using System.Configuration;
using static ALDAVEL.Controller;
using ALDAVEL.Properties;
using System.Xml.Linq;

namespace ALDAVEL
{
    /// <summary>
    /// This control wraps the LightningChart(R) Ultimate control
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// Both lines are always built and wired up, but they are only added when no constant line
        /// tagged with this cluster's name exists yet. Otherwise the existing warning lines are
        /// removed and the new ones are discarded.
        /// </summary>
        private void AddWarning(SignalCluster Cluster)
        {

            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            LinePattern WarningLinePattern = LinePattern.Dot;
            // Enum.TryParse sets the out value to the enum's zero value when parsing fails, so the
            // Dot initializer never survives. In that case the check further down falls back to
            // Solid.
            Enum.TryParse(configuration.AppSettings.Settings["WarningLinePattern"].Value, out WarningLinePattern);


            ConstantLine Upper = new ConstantLine();
            ConstantLine Lower = new ConstantLine();

            Upper.Title.Text = Cluster.MaxWarning.ToString(Cluster.Format);
            Lower.Title.Text = Cluster.MinWarning.ToString(Cluster.Format);

            // The tag format is "<name>###UpperWarning" or "<name>###LowerWarning". For a cluster
            // "Speed" this gives "Speed###UpperWarning". RemoveWarning and the toggle check split
            // on "###" and compare part 0 with the cluster name and part 1 with the suffix.
            Upper.Title.Tag = Cluster.name + "###UpperWarning";
            Lower.Title.Tag = Cluster.name + "###LowerWarning";

            Upper.LimitYToStackSegment = true;
            Lower.LimitYToStackSegment = true;

            Upper.LineStyle.Width = 2;
            Lower.LineStyle.Width = 2;

            // The upper label sits above its line and the lower label below its line, so both
            // labels stay outside the band between the thresholds.
            Upper.Title.VerticalAlign = AlignmentVertical.Top;
            Lower.Title.VerticalAlign = AlignmentVertical.Bottom;

            // The stored lock flag decides whether the user can drag the thresholds when the lines
            // are first created.
            if (Cluster.IsWarningLocked)
            {
                Upper.MoveByMouse = false;
                Lower.MoveByMouse = false;
            }
            else
            {
                Upper.MoveByMouse = true;
                Lower.MoveByMouse = true;
            }

            ContextMenu menu = new ContextMenu();

            menu.Style = this.FindResource("MyContextMenuStyle") as Style;


            // The Lock item toggles based on the current flag of the matching Signals entry, not
            // on the item's check state. It then sets dragging on both lines to match the new
            // flag.
            MenuItem LockButton = CreateDefaultContextMenuItem("Lock");
            LockButton.IsCheckable = true;
            LockButton.IsChecked = Cluster.IsWarningLocked;
            LockButton.Click += (s, e) =>
            {
                var signal = Signals.Where(x => x.name == Cluster.name).FirstOrDefault();
                if (signal.IsWarningLocked)
                {
                    signal.IsWarningLocked = false;
                    Upper.MoveByMouse = true;
                    Lower.MoveByMouse = true;
                }
                else
                {
                    signal.IsWarningLocked = true;
                    Upper.MoveByMouse = false;
                    Lower.MoveByMouse = false;
                }
            };

            // Writes the current positions of the lines back to the signal. The positions may have
            // been dragged, and they are narrowed from double to float.
            MenuItem SaveValues = CreateDefaultContextMenuItem("Save Values in Signal");
            SaveValues.Click += (s, e) =>
            {
                var signal = Signals.Where(x => x.name == Cluster.name).FirstOrDefault();
                if (signal != null)
                {
                    signal.MinWarning = (float)Lower.Value;
                    signal.MaxWarning = (float)Upper.Value;
                }
            };

            // Moves both lines back to the thresholds stored on the signal, throwing away any
            // unsaved dragging.
            MenuItem ResetValues = CreateDefaultContextMenuItem("Reset to Signal Values");
            ResetValues.Click += (s, e) =>
            {
                var signal = Signals.Where(x => x.name == Cluster.name).FirstOrDefault();
                if (signal != null)
                {
                    Lower.Value = signal.MinWarning;
                    Upper.Value = signal.MaxWarning;
                }
            };

            menu.Items.Add(LockButton);
            menu.Items.Add(SaveValues);
            menu.Items.Add(ResetValues);

            // The menu opens only on Shift plus right-click. A plain right-click does not open it.
            Upper.MouseDown += (s, e) =>
            {
                if (e.RightButton == MouseButtonState.Pressed && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                {                    
                    menu.IsOpen = true;
                }
            };

            Lower.MouseDown += (s, e) =>
            {
                if (e.RightButton == MouseButtonState.Pressed && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                {
                    menu.IsOpen = true;
                }
            };



            if (WarningLinePattern != 0)
            {
                Upper.LineStyle.Pattern = WarningLinePattern;
                Lower.LineStyle.Pattern = WarningLinePattern;
            }
            else
            {
                Upper.LineStyle.Pattern = LinePattern.Solid;
                Lower.LineStyle.Pattern = LinePattern.Solid;
            }




            // Keeps the label text in step with the line while it is dragged, using the cluster's
            // number format.
            Upper.ValueChanged += (s, e) =>
            {
                Upper.Title.Text = e.NewValue.ToString(Cluster.Format);
            };

            Lower.ValueChanged += (s, e) =>
            {
                Lower.Title.Text = e.NewValue.ToString(Cluster.Format);
            };

            // DisplayColor must be a SolidColorBrush. Any other brush type makes this cast throw.
            Upper.LineStyle.Color = ((SolidColorBrush)Cluster.DisplayColor).Color;
            Lower.LineStyle.Color = ((SolidColorBrush)Cluster.DisplayColor).Color;

            // Both lines go on the Y axis found from the cluster's axis key, so they scale with
            // that signal's axis.
            Upper.AssignYAxisIndex = getYAxisIndex(Cluster.YAxisKey);
            Lower.AssignYAxisIndex = getYAxisIndex(Cluster.YAxisKey);

            Upper.Value = Cluster.MaxWarning;
            Lower.Value = Cluster.MinWarning;

            // A highlight colour shared by both hover handlers for the label border.
            BrushConverter converter = new BrushConverter();
            Brush brush = (Brush)converter.ConvertFromString("#FF4DCEFF");

            // On hover the upper label is shown with a large font, a translucent dark fill and a
            // highlight border, but only while the cluster is still present in Signals. The label
            // colour comes from the captured Cluster.
            Upper.MouseOverOn += (s, e) =>
            {   
                SignalCluster sig = Signals.Where(x => x.name == Cluster.name).FirstOrDefault();
                if (sig != null)
                {
                    Upper.Title.Visible = true;
                    Upper.Title.Font.Size = 20;
                    Upper.Title.Color = ((SolidColorBrush)Cluster.DisplayColor).Color;
                    Upper.Title.Fill.Color = ((SolidColorBrush)converter.ConvertFromString("#55000000")).Color;
                    Upper.Title.Border.Color1 = ((SolidColorBrush)brush).Color;
                    Upper.Title.Border.Width = 3;
                    Upper.Title.Border.Style = BorderType.LineSimple;
                    Upper.Title.Fill.Style = RectFillStyle.ColorOnly;
                    Upper.Title.Fill.GradientFill = GradientFill.Solid;
                    Upper.Title.MouseInteraction = false;
                }
            };

            // Hiding the label again on mouse-out means threshold values are only visible while
            // hovering.
            Upper.MouseOverOff += (s, e) =>
            {
                Upper.Title.Visible = false;
            };

            // Same hover styling as the upper line, except the colour comes from the Signals entry
            // found by name and the border width is 2.
            Lower.MouseOverOn += (s, e) =>
            {
                SignalCluster sig = Signals.Where(x => x.name == Cluster.name).FirstOrDefault();
                if (sig != null)
                {
                    Lower.Title.Visible = true;
                    Lower.Title.Font.Size = 20;
                    Lower.Title.Color = ((SolidColorBrush)sig.DisplayColor).Color;
                    Lower.Title.Fill.Color = ((SolidColorBrush)converter.ConvertFromString("#55000000")).Color;
                    Lower.Title.Border.Color1 = ((SolidColorBrush)brush).Color;
                    Lower.Title.Border.Width = 2;
                    Lower.Title.Border.Style = BorderType.LineSimple;
                    Lower.Title.Fill.Style = RectFillStyle.ColorOnly;
                    Lower.Title.Fill.GradientFill = GradientFill.Solid;
                    Lower.Title.MouseInteraction = false;
                }
            };

            Lower.MouseOverOff += (s, e) =>
            {
                Lower.Title.Visible = false;
            };

            // Looks for any constant line whose tag prefix before "###" equals the cluster name.
            // Lines with a null tag, such as grid lines, are skipped.
            if (xy.ConstantLines.Where(x => (x.Title.Tag != null && (x.Title.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0] == Cluster.name))).Count() > 0)
            {
                var signal = Signals.Where(x => x.name == Cluster.name).FirstOrDefault();
                if (signal != null) RemoveWarning(signal);
            }
            else
            {
                xy.ConstantLines.Add(Upper);
                xy.ConstantLines.Add(Lower);
            }


        }

        /// <summary>
        /// Removes at most one upper and one lower line for the cluster. Each is matched by both
        /// the name prefix and the suffix after "###".
        /// </summary>
        private void RemoveWarning(SignalCluster Cluster)
        {

            if (xy.ConstantLines.Where(x => (x.Title.Tag != null && (x.Title.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0] == Cluster.name))).Count() > 0)
            {
                var Upper = xy.ConstantLines.Where(x =>
                x.Title.Tag != null &&
                (x.Title.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0] == Cluster.name) &&
                x.Title.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[1] == "UpperWarning")
                .FirstOrDefault();
                if (Upper != null)
                    xy.ConstantLines.Remove(Upper);

                var Lower = xy.ConstantLines.Where(x =>
                x.Title.Tag != null &&
                (x.Title.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0] == Cluster.name) &&
                x.Title.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[1] == "LowerWarning")
                .FirstOrDefault();
                if (Lower != null)
                    xy.ConstantLines.Remove(Lower);
            }
        }

        /// <summary>
        /// Adds up the vertical space taken below the plot by the X axes, then converts it from
        /// device pixels to 96-DPI units. For the main XAxis it adds thickness and label gap, then
        /// label font size plus major tick length when labels show, then title distance when the
        /// title shows. Every other X axis with a non-transparent colour adds OffsetAxis's
        /// active-area height, its title distance and the auto-adjust gap.
        /// </summary>
        private double calculateBottomMargin()
        {
            double margin = 0.0;

            double dpi = GetDPI()[0];
            // Example: at 144 DPI the scale is 1.5, so a 60-unit total becomes a margin of 40.
            double ResScale = dpi / 96.0;

            double gap = xy.AxisLayout.AutoAdjustAxisGap;


            foreach (AxisX xaxis in xy.XAxes)
            {
                if (xaxis == XAxis)
                {
                    margin += XAxis.AxisThickness + XAxis.LabelTicksGap;
                    if (XAxis.LabelsVisible) margin += XAxis.LabelsFont.Size + XAxis.MajorDivTickStyle.LineLength;
                    if (xaxis.Title.Visible) margin += XAxis.Title.DistanceToAxis;
                }
                else
                {
                    if (xaxis.AxisColor != Colors.Transparent)
                        margin += OffsetAxis.GetActiveAxisArea().Height + OffsetAxis.Title.DistanceToAxis + gap;
                }
            }
            margin = margin / ResScale;

            return margin;
        }

        /// <summary>
        /// Takes the text before the first '_' and drops its first character. For example,
        /// "S123_L4" gives "123".
        /// </summary>
        public string getIDFromName(string name)
        {
            return name.Split('_')[0].Substring(1, name.Split('_')[0].Length - 1);
        }
        /// <summary>
        /// Takes the text after the first '_', drops its first character and parses the rest as an
        /// int. For example, "S123_L4" gives 4. It throws if there is no '_' or the remainder is
        /// not numeric.
        /// </summary>
        public int getLapFromName(string name)
        {
            return int.Parse(name.Split('_')[1].Substring(1, name.Split('_')[1].Length - 1));
        }

        /// <summary>
        /// Passes the request through to the model's controller unchanged.
        /// </summary>
        public float[] GetTimeVectorFromSignal(MySignal Signal)
        {
            return model.controller.GetTimeVectorFromSignal(Signal);
        }

        /// <summary>
        /// Each grid setter stores its state and then reapplies all grid settings at once, so X and
        /// Y visibility are always recomputed together.
        /// </summary>
        public void SetDefaultGridVisibilityX(BoolState X)
        {
            DefaultGridVisibility_X = X;
            ApplyDefaultGridVisibilities();
        }

        public void SetDefaultGridVisibilityY(BoolState Y)
        {
            DefaultGridVisibility_Y = Y;
            ApplyDefaultGridVisibilities();
        }

        public void SetCustomYGridVisibility(BoolState Y)
        {
            ShowCustomGrid = Y;
            ApplyDefaultGridVisibilities();
        }


        public BoolState GetCustomYGridVisibility()
        {
            return ShowCustomGrid;
        }

        /// <summary>
        /// Resets the X major grid to the default pattern and colour. It then resolves each
        /// BoolState: TRUE and FALSE are used as they are, and DEFAULT reads an app setting. The
        /// setting counts as true only when its value equals "TRUE" ignoring case.
        /// </summary>
        public void ApplyDefaultGridVisibilities()
        {
            bool ApplyDefaultSettings = ShowCustomGrid == BoolState.DEFAULT;

            LinePattern DefaultPattern = Controller.getDefaultGridPattern();
            Color DefaultColor = ((SolidColorBrush)Controller.getDefaultGridColor()).Color;

            XAxis.MajorGrid.Pattern = DefaultPattern;
            XAxis.MajorGrid.Color = DefaultColor;

            switch (DefaultGridVisibility_X)
            {
                case BoolState.TRUE: XAxis.MajorGrid.Visible = true;
                    break;
                case BoolState.FALSE: XAxis.MajorGrid.Visible = false;
                    break;
                default: Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    bool X_visible = configuration.AppSettings.Settings["DefaultGridVisibility_X"].Value.ToUpper() == "TRUE";
                    XAxis.MajorGrid.Visible = X_visible;
                    break;
            }

            // The custom grid stays false unless at least one Y axis is visible, even if
            // ShowCustomGrid is TRUE.
            bool DefaultGridVisible = true, CustomGridVisible = false;
            switch (DefaultGridVisibility_Y)
            {
                case BoolState.TRUE: DefaultGridVisible = true;
                    break;
                case BoolState.FALSE: DefaultGridVisible = false;
                    break;
                default: Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    bool Y_DefaultGridVisibility = configuration.AppSettings.Settings["DefaultGridVisibility_Y"].Value.ToUpper() == "TRUE";
                    DefaultGridVisible = Y_DefaultGridVisibility;
                    break;
            }

            var y_axes = xy.YAxes.Where(x => x.Visible).ToList();
            if (y_axes.Count > 0)
            {
                switch (ShowCustomGrid)
                {
                    case BoolState.TRUE: CustomGridVisible = true;
                        break;
                    case BoolState.FALSE: CustomGridVisible = false;
                        break;
                    case BoolState.DEFAULT:
                        Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                        bool __CustomGridVisible__ = configuration.AppSettings.Settings["CustomYGridVisibility"].Value.ToUpper() == "TRUE";
                        CustomGridVisible = __CustomGridVisible__;
                        break;
                }


            }

            // The resolved flags go to SetGridVisibility, which owns the Y-side rendering.
            SetGridVisibility(DefaultGridVisible, CustomGridVisible);


        }



        /// <summary>
        /// Y grid lines come from two sources: constant lines titled "Y-Grid" and each Y axis's own
        /// major grid. Every branch resets the constant lines to the default pattern and colour.
        /// When both flags are off, everything is hidden. When only the default flag is on, the
        /// constant lines show and the axis grids are hidden. When the custom flag is on, the
        /// default flag is ignored: the constant lines are hidden and each visible axis shows its
        /// own grid.
        /// </summary>
        private void SetGridVisibility(bool DefaultGridVisible, bool CustomGridVisible)
        {
            List<ConstantLine> f = xy.ConstantLines.Where(x =>
            (x.Title.Text == "Y-Grid")).ToList();

            LinePattern DefaultPattern = Controller.getDefaultGridPattern();
            Color DefaultColor = ((SolidColorBrush)Controller.getDefaultGridColor()).Color;


            if (!DefaultGridVisible && !CustomGridVisible)
            {
                foreach (var grid in f)
                {
                    grid.LineStyle.Pattern = DefaultPattern;
                    grid.LineStyle.Color = DefaultColor;
                    (grid as SeriesBaseXY).Visible = false;
                }

                foreach (var axis in YAxes)
                {
                    axis.MajorGrid.Visible = false;
                }
            }
            else if (DefaultGridVisible && !CustomGridVisible)
            {
                foreach (var grid in f)
                {
                    grid.LineStyle.Pattern = DefaultPattern;
                    grid.LineStyle.Color = DefaultColor;
                    (grid as SeriesBaseXY).Visible = true;
                }

                foreach (var axis in YAxes)
                {
                    axis.MajorGrid.Visible = false;
                }
            }
            else if (CustomGridVisible)
            {
                foreach (var grid in f)
                {
                    grid.LineStyle.Pattern = DefaultPattern;
                    grid.LineStyle.Color = DefaultColor;
                    (grid as SeriesBaseXY).Visible = false;
                }

                foreach (var axis in YAxes)
                {
                    if (axis.Visible)
                    {
                        axis.MajorGrid.PatternScale = 2;
                        axis.MajorGrid.Pattern = DefaultPattern;
                        // Alpha 125 out of 255 gives roughly half opacity. The RGB comes from the
                        // axis colour, so each axis's grid matches the axis it belongs to.
                        axis.MajorGrid.Color = Color.FromArgb(125, axis.AxisColor.R, axis.AxisColor.G, axis.AxisColor.B);
                        axis.MajorGrid.Visible = true;

                    }
                    else
                    {
                        axis.MajorGrid.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes from the chart every cluster the legend reports as removed.
        /// </summary>
        private void LegendControlRemoveClusters(object sender, ClusterRemovedEventArgs e)
        {
            foreach (var cluster in e.RemovedClusters) removeCluster(cluster);
        }

        private void LegendControlBackgroundChanged(object sender, BackgroundBrushChangedEventArgs e)
        {

        }

        /// <summary>
        /// Legend clusters are matched to model signals by ID, not by name. After the properties
        /// are copied, the graph is synced once after the loop instead of once per signal.
        /// </summary>
        private void LegendControlSignalParamsChanged(object sender, SignalParamsChangedEventArgs e)
        {
            //Synch to model
            foreach (SignalCluster cluster in e.SelectedSignals)
            {
                var signal = Signals.Where(x => x.ID == cluster.ID).FirstOrDefault();
                if (signal != null)
                {
                    signal.CopyPropertiesFrom(cluster);
                    UpdateMySignalProperties(signal);
                }
            }

            //Synch with graph
            SynchGraphParameter();
        }

        /// <summary>
        /// Removals are handled before additions, so a signal listed in both lists ends up added.
        /// </summary>
        private void LegendControlSignalListChanged(object sender, SignalListChangedEventArgs e)
        {
            foreach (var x in e.RemovedSignals)
            {
                removeCluster(x);
            }

            foreach (var x in e.ActiveSignals)
            {
                AddMySignal(x);
            }
        }
    }
}
