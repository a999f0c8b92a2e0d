/*
 * Keeps the left plot margins of the linked chart windows in model.LCPlotWindows equal, so their
 * plot areas line up. It also sets bottom margins, shows or hides the X axis and styles series
 * colors. UpdateMarginsAfterRendering reads the axis areas the chart has already laid out, while
 * UpdateMargin estimates axis widths by measuring label text. Both find the widest Y-axis column
 * among all visible, width-linked plots and pass that width to the other plots through
 * ManageMarginWidth. SetMarginWidth only raises MarginNeedsUpdate; neither update method does
 * anything until that flag is set, and each clears it once it runs.
 */
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ALDAVEL
{
    /// <summary>
    /// Logica di interazione per LightningChartTest.xaml
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// Relies on GetActiveAxisArea, so it gives correct widths only once the axes have been
        /// laid out. The work runs inside _chart.BeginUpdate/EndUpdate.
        /// </summary>
        private void UpdateMarginsAfterRendering()
        {
            // Questa va chiamata solo se il plot che deve essere allineato è visibile altrimenti ritorna volume con margine a 0
            if (MarginNeedsUpdate)
            {
                _chart.BeginUpdate();
                double plotMargin = 0;

                //Cycle between plots to find the max width of the YAxes
                //Meaning it finds the YAxis page size to move the left margin adjusting
                //that with sum of widths
                foreach (LightningChartTest plot in model.LCPlotWindows)
                {
                    // Hidden plots and plots not linked by width add nothing, so an empty or fully
                    // hidden set leaves plotMargin at 0 before padding.
                    if (plot.IsVisible && plot.IsPlotWidthLinked)
                    {
                        float MaxWidth = 0;
                        IEnumerable<AxisY> YAx = plot.YAxes.Where(x => x.Visible);

                        int YAxes_Visibile = plot.YAxes.Where(x => x.Visible).Count();
                        // In the "Parallel" layout the margin is the single widest visible axis.
                        // In any other layout the widths of the axes that share a segment are
                        // summed, and the widest segment wins; for example, a segment with axes 40
                        // and 30 wide (total 70) beats a segment with one 55-wide axis.
                        if (plot.YAxisLayout == "Parallel")
                        {
                            float tempWidth = 0;
                            foreach (AxisY axis in YAx)
                            {
                                tempWidth = axis.GetActiveAxisArea().Width;
                                MaxWidth = Math.Max(tempWidth, MaxWidth);
                            }
                        }
                        else
                        {
                            // The loop starts at index 1, so entry 0 of SegmentIndexes is never
                            // measured.
                            for (var i = 1; i < plot.SegmentIndexes.Count; i += 1)
                            {
                                float totalWidth = 0;
                                foreach (AxisY axis in YAx.Where(x => x.SegmentIndex == plot.SegmentIndexes[i].Key))
                                {
                                    totalWidth += axis.GetActiveAxisArea().Width;

                                }
                                MaxWidth = Math.Max(totalWidth, MaxWidth);

                            }
                        }
                        plotMargin = Math.Max(plotMargin, MaxWidth);
                    }
                }
                double dpiScaleX = Controller.GetDPI()[0];
                double verticalSpace = 5;
                // Adds 5 pixels of spacing, then converts pixels to device-independent units, with
                // 96 DPI as 100%; for example, a widest column of 95 at a DPI of 144 gives (95 +
                // 5) / 1.5 = 66.67.
                plotMargin = (plotMargin + verticalSpace) / (dpiScaleX / 96.0);
                Thickness mar = xy.Margins;
                // Top and right margins are forced to 0, and the current bottom margin is kept.
                xy.Margins = new Thickness(plotMargin, 0, 0, mar.Bottom);

   
                ManageYAxisGrid();
                if (IsPlotWidthLinked && (xy.YAxes.Last().Title.Text == "MarginAxis") && this.IsVisible)
                {
                }

                // Cleared here, so later calls do nothing until SetMarginWidth raises the flag
                // again.
                MarginNeedsUpdate = false;

                //For all other plots that are not this one
                foreach (LightningChartTest plot in model.LCPlotWindows)
                {
                    // This plot already set its own margin above, so only the other plots get the
                    // shared value; ManageMarginWidth ignores any plot that is hidden or not
                    // linked.
                    if (plot != this)
                    {
                        //Adjust the LeftMargin of other LightningChartUltimate with the present one YAxe max Width
                        plot.ManageMarginWidth(plotMargin);
                    }
                }
                //Needed to enable again lower charts to rerender upperscreen axeses after changing left margins
                _chart.EndUpdate();
            }


        }

        /// <summary>
        /// Applies value as the left margin, sets top and right to 0 and takes the bottom margin
        /// from calculateBottomMargin. It does nothing unless this plot is linked by width and
        /// visible.
        /// </summary>
        public void ManageMarginWidth(double value)
        {
            if (IsPlotWidthLinked && this.IsVisible)
            {
                //Left margin change     
                Thickness mar = xy.Margins;
                
                var rightMargin = 0;
                var topMargin = 0;
                int yAxes = xy.XAxes.Count();

                //bottom margin change
                double yAxesHeight = 0;
                double dpiScaleX = Controller.GetDPI()[0];
                double dpiScaleY = Controller.GetDPI()[1];
                double verticalSpace = ((dpiScaleY / 96.0));

                // The bottom margin is always recomputed here, so a call meant to change only the
                // left margin also resets the bottom.
                yAxesHeight=calculateBottomMargin();
                
                xy.Margins = new Thickness(value, topMargin, rightMargin, yAxesHeight);
            }
        }

        /// <summary>
        /// Needs no render pass, because widths come from CalculateAxisWidth rather than from the
        /// laid-out axis areas. Unlike UpdateMarginsAfterRendering, it does not apply the DPI
        /// conversion or the 5-pixel spacing, and it sends the result to every plot, this one
        /// included.
        /// </summary>
        private void UpdateMargin()
        {
            if (MarginNeedsUpdate)
            {
                double plotMargin = 0;

                //Cycle between plots to find the max measured width of the YAxes
                foreach (LightningChartTest plot in model.LCPlotWindows)
                {
                    if (plot.IsVisible && plot.IsPlotWidthLinked)
                    {
                        float MaxWidth = 0;
                        IEnumerable<AxisY> YAx = plot.YAxes.Where(x => x.Visible);

                        if (plot.YAxisLayout == "Parallel")
                        {
                            foreach (AxisY axis in YAx.Where(x => x.Visible))
                            {
                                float tempWidth = CalculateAxisWidth(axis);
                                // Each axis gets 10 units of padding in the Parallel layout, so
                                // the padding is counted once in the resulting maximum.
                                tempWidth += 10;
                                MaxWidth = Math.Max(tempWidth, MaxWidth);
                            }
                        }
                        else
                        {
                            for (var i = 1; i < plot.SegmentIndexes.Count; i += 1)
                            {
                                float totalWidth = 0;
                                foreach (AxisY axis in YAx.Where(x => x.SegmentIndex == plot.SegmentIndexes[i].Key && x.Visible))
                                {
                                    totalWidth += CalculateAxisWidth(axis);
                                }
                                // Padding goes only to segments that have visible axes, so an
                                // empty segment stays at 0 and cannot set the margin by padding
                                // alone.
                                if (totalWidth > 0)
                                    totalWidth += 10;
                                MaxWidth = Math.Max(totalWidth, MaxWidth);
                            }
                        }
                        plotMargin = Math.Max(plotMargin, MaxWidth);
                    }
                }

                MarginNeedsUpdate = false;

                foreach (LightningChartTest plot in model.LCPlotWindows)
                {
                    plot.ManageMarginWidth(plotMargin);
                }
            }
        }

        public void SetMarginWidth()
        {
            MarginNeedsUpdate = true;
        }

        /// <summary>
        /// Measures text in the axis label font, using the first typeface's style, weight and
        /// stretch, the label size and this control's pixels-per-DIP. It returns the text's width
        /// and height.
        /// </summary>
        private Size MeasureString(string Text, AxisY YAxis)
        {
            RectangleXY activeAxesArea = YAxis.GetActiveAxisArea();

            FormattedText Size = new FormattedText(Text, System.Globalization.CultureInfo.CurrentCulture,
                                        FlowDirection.LeftToRight, new Typeface(YAxis.LabelsFont.Family, YAxis.LabelsFont.Family.FamilyTypefaces[0].Style, YAxis.LabelsFont.Family.FamilyTypefaces[0].Weight, YAxis.LabelsFont.Family.FamilyTypefaces[0].Stretch), YAxis.LabelsFont.Size, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);

            return new Size(Size.Width, Size.Height);
        }
        /// <summary>
        /// Width is the fixed parts plus the widest major-tick label. For example, a gap of 5,
        /// thickness 2 and tick length 6, plus the margin of 3, make 16; a widest label 30 wide
        /// brings the total to 46. An axis with no major ticks returns 0.
        /// </summary>
        private float CalculateAxisWidth(AxisY axis)
        {
            float width = 0;

            double gap = axis.LabelTicksGap;
            double axisThickness = axis.AxisThickness;
            int tick = axis.MajorDivTickStyle.LineLength;
            int titleMargin = 3;

            width += (float)gap + (float)axisThickness + tick + titleMargin;

            double[] values = axis.GetMajorTicks();
            int MajorDivCount = axis.MajorDivCount;
            string Text = axis.Title.Text;

            if (values.Count() == 0) return 0;

            System.Collections.Generic.ICollection<Typeface> tf = axis.LabelsFont.Family.GetTypefaces();
            Arction.Wpf.SemibindableCharting.WpfFont Font = new Arction.Wpf.SemibindableCharting.WpfFont();
            string[] Width = Array.ConvertAll(axis.GetMajorTicks(), x => x.ToString());
            // Labels use the default number format. Sorting by measured width leaves the widest
            // label first, which is not always the longest string.
            var s = Width.OrderByDescending(str => MeasureString(str, axis).Width).FirstOrDefault();
            if (s != null)
                width += (float)MeasureString(s, axis).Width;
            else
            {
                // The fallback formats the minimum, maximum and major division with the Format of
                // the signal whose name matches the axis title, or "0.00" if none matches, and
                // measures the widest of the three.
                SignalCluster signal = Signals.Where(x => x.name == axis.Title.Text).FirstOrDefault();
                string format = "0.00";
                if (signal != null)
                    format = signal.Format;
                string[] AxisWidth = new string[] { axis.Minimum.ToString(format), axis.Maximum.ToString(format), axis.MajorDiv.ToString(format) };
                s = AxisWidth.OrderByDescending(str => MeasureString(str, axis).Width).FirstOrDefault();
                width += (float)MeasureString(s, axis).Width;
            }
            return width;
        }
        /// <summary>
        /// A transparent AxisColor serves as the "hidden" state, so each call flips between shown
        /// and hidden. Both branches recompute the bottom margin, set the right margin to 0 and
        /// refresh the Y-axis grid.
        /// </summary>
        private void ToggleXVisibility()
        {
            double dpiScaleY = Controller.GetDPI()[1];

            if (XAxis.AxisColor == Colors.Transparent)
            {
                BrushConverter bc = new BrushConverter();
                //Enable XAxis then
                XAxis.LabelsVisible = true;
                XAxis.Title.Visible = true;
                // The shown color comes from the application resource "XAxis_Axis_Color", and the
                // labels, title and both tick styles copy it so the axis reads as one color.
                XAxis.AxisColor=(Color) Application.Current.FindResource("XAxis_Axis_Color");
                XAxis.LabelsColor = XAxis.AxisColor;
                XAxis.Title.Color = XAxis.AxisColor;
                XAxis.MinorDivTickStyle.Color = XAxis.AxisColor;
                XAxis.MajorDivTickStyle.Color = XAxis.AxisColor;

                //Update BottomMargin to match xaxis width
                Thickness mar = xy.Margins;
                double yaxisPixelSize = XAxis.GetActiveAxisArea().Height + XAxis.Title.Font.Size + XAxis.LabelsFont.Size + 2 * XAxis.LabelTicksGap;
                if (OffsetMode)
                    yaxisPixelSize += OffsetAxis.GetActiveAxisArea().Height + OffsetAxis.Title.Font.Size + OffsetAxis.LabelsFont.Size + 2 * OffsetAxis.LabelTicksGap;
                yaxisPixelSize /= (dpiScaleY / 96.0);
                double yAxesHeight = 0;
                yAxesHeight = calculateBottomMargin();
                xy.Margins = new Thickness(mar.Left, mar.Top, 0, yAxesHeight);

                // change on when x axis visible and left
                ManageYAxisGrid();
            }
            else
            {

                XAxis.Title.Visible = false;
                XAxis.LabelsVisible = false;
                // This transparent color is what the next call checks to decide whether to show
                // the axis again.
                XAxis.AxisColor = Colors.Transparent;
                XAxis.MajorDivTickStyle.Color = XAxis.AxisColor;
                XAxis.MinorDivTickStyle.Color = XAxis.AxisColor;
                XAxis.LabelsColor = XAxis.AxisColor;


                //Update BottomMargin to match xaxis width
                Thickness mar = xy.Margins;
                double yaxisPixelSize = 0;
                if (OffsetMode)
                    yaxisPixelSize += OffsetAxis.GetActiveAxisArea().Height + OffsetAxis.Title.Font.Size + OffsetAxis.LabelsFont.Size + 2 * OffsetAxis.LabelTicksGap;
                yaxisPixelSize /= (dpiScaleY / 96.0);
                double yAxesHeight = 0;
                yAxesHeight = calculateBottomMargin();
                xy.Margins = new Thickness(mar.Left, mar.Top, 0, yAxesHeight);

                // change on when x axis not visible and left
                ManageYAxisGrid();
            }
        }

        /// <summary>
        /// Changes the color of a point line series
        /// </summary>
        /// <param name="serie"></param>
        /// <param name="c"></param>
        private void SetSeriesColor(PointLineSeries serie, System.Windows.Media.Color c)
        {
            // Color2 and Color3 keep the RGB of c with reduced alpha, c.A / 2.55 and c.A / 25.5;
            // an alpha of 255 gives 100 and 10, and an alpha of 128 gives 50 and 5.
            if (serie.LineStyle.Color != c)
            {
                serie.LineStyle.Color = c;
                serie.PointStyle.Color1 = c;
                byte alpha2 = (byte)(c.A / 2.55);
                byte alpha3 = (byte)(c.A / 25.5);
                serie.PointStyle.Color2 = System.Windows.Media.Color.FromArgb(alpha2, c.R, c.G, c.B);
                serie.PointStyle.Color3 = System.Windows.Media.Color.FromArgb(alpha3, c.R, c.G, c.B);
            }
            if (serie.PointStyle.BodyThickness != 1)
                serie.PointStyle.BodyThickness = 1;
            // Colors that are not fully opaque get 4×4 points and opaque colors get 6×6. Each
            // property is written only when it differs.
            if (c.A < 255)
            {
                if (serie.PointStyle.Width != 4 || serie.PointStyle.Height != 4)
                {
                    serie.PointStyle.Width = 4;
                    serie.PointStyle.Height = 4;
                }
            }
            else
            {
                if (serie.PointStyle.Width != 6 || serie.PointStyle.Height != 6)
                {
                    serie.PointStyle.Width = 6;
                    serie.PointStyle.Height = 6;
                }
            }
        }
    }
}
