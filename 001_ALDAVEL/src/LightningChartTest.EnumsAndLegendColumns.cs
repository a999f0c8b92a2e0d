/*
 * Partial of a WPF chart user control that exposes the legend control's Min, Max, Delta and
 * Average column flags, dispatches legend context-menu commands to layout and signal handlers, and
 * restyles the chart from application resources. The Display properties read the flags straight
 * from LCon and report false while LCon is null. The Set methods compare against those properties
 * before invoking LCon's click handlers. RefreshPlotStyle reads theme resources, so it can be
 * called again after the resource dictionary changes.
 */
using ALDAVEL.custom_Controls;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using ALDAVEL.Objects;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Arction.Wpf.SemibindableCharting.Titles;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using Newtonsoft.Json.Linq;
using System.Windows.Markup;
using Microsoft.VisualBasic.FileIO;

namespace ALDAVEL
{
    /// <summary>
    /// Interaction logic for LightningChartTest.xaml
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        #region Public Enums
        /// <summary>
        /// Y-axis plot modes; nothing in this part reads or assigns them.
        /// </summary>
        public enum YAxisPlotModes
        {
            Manual,
            Parallel
        }

        /// <summary>
        /// Zoom modes for the chart; nothing in this part switches on them.
        /// </summary>
        public enum ZoomModes
        {
            None,
            ZoomXY,
            ZoomX,
            ZoomY
        }
        #endregion

        #region Properties

        /// <summary>
        /// Reads LCon.ShowMin on each access rather than caching it, so it always follows the
        /// legend's current state.
        /// </summary>
        public bool DisplayMin
        {
            get
            {
                if (LCon != null)
                {
                    return LCon.ShowMin;
                }

                return false;
            }
        }

        public bool DisplayMax
        {
            get
            {
                if (LCon != null)
                {
                    return LCon.ShowMax;
                }

                return false;
            }
        }

        public bool DisplayDelta
        {
            get
            {
                if (LCon != null)
                {
                    return LCon.ShowDelta;
                }

                return false;
            }
        }

        public bool DisplayAverage
        {
            get
            {
                if (LCon != null)
                {
                    return LCon.ShowAverage;
                }

                return false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calls the Min column click handler only when the requested value differs from
        /// DisplayMin, so passing the current value, or calling while LCon is null, does nothing.
        /// LCon.DisplayMin is passed as the sender and the event args are null.
        /// </summary>
        public void SetDisplayMinimum(bool value)
        {
            if (LCon != null)
            {
                if (DisplayMin != value)
                {
                    LCon.MinColumnAdd_Click(LCon.DisplayMin, null);
                }
            }
        }

        /// <summary>
        /// Same guard as SetDisplayMinimum, applied to the Max column handler and DisplayMax.
        /// </summary>
        public void SetDisplayMaximum(bool value)
        {
            if (LCon != null)
            {
                if (DisplayMax != value)
                {
                    LCon.MaxColumnAdd_Click(LCon.DisplayMax, null);
                }
            }
        }

        /// <summary>
        /// Same guard as SetDisplayMinimum, applied to the Delta column handler and DisplayDelta.
        /// </summary>
        public void SetDisplayDelta(bool value)
        {
            if (LCon != null)
            {
                if (DisplayDelta != value)
                {
                    LCon.DeltaColumnAdd_Click(LCon.DisplayDelta, null);
                }
            }
        }

        /// <summary>
        /// Same guard as SetDisplayMinimum, applied to the Average column handler and
        /// DisplayAverage.
        /// </summary>
        public void SetDisplayAverage(bool value)
        {
            if (LCon != null)
            {
                if (DisplayAverage != value)
                {
                    LCon.AverageColumnAdd_Click(LCon.DisplayAverage, null);
                }
            }
        }


        /// <summary>
        /// Routes a legend context-menu command to the matching handler by comparing the exact name
        /// string in e.FucntionName. Names not listed are ignored without error. Each handler is
        /// called with null sender and args, so those handlers must not read them.
        /// </summary>
        public void ContextMenuFunctionClicked(object sender, Legend_Control.ContextMenuFunctionClickedEventArgs e)
        {
            switch (e.FucntionName)
            {
                case "CustomLayout_Click":
                    {
                        CustomLayout_Click(null, null);
                        break;
                    }
                case "AutomaticLayout_Click":
                    {
                        AutomaticLayout_Click(null, null);
                        break;
                    }
                case "SelectSignals_Click":
                    {
                        SelectSignals_Click(null, null);
                        break;
                    }
                case "SetDefaultSignalColor_Click":
                    {
                        SetDefaultSignalColor();
                        break;
                    }
            }
        }

        /// <summary>
        /// Each FindResource call throws if its key is missing from the application resources, and
        /// each cast throws if the resource has a different type. A missing or wrong theme entry
        /// therefore stops the restyle partway, leaving some parts updated and others not.
        /// </summary>
        public void RefreshPlotStyle()
        {
            _chart.ChartBackground.GradientColor = (Color)System.Windows.Application.Current.FindResource("Chart_BackgroundGradient_Color");
            _chart.ChartBackground.Color = (Color)System.Windows.Application.Current.FindResource("Chart_Background_Color");
            // The ChartGradientFill resource is stored as text and converted by name to a
            // GradientFill value. A name that is not a member of that enum makes Enum.Parse throw.
            _chart.ChartBackground.GradientFill = (GradientFill)Enum.Parse(typeof(GradientFill), System.Windows.Application.Current.FindResource("ChartGradientFill").ToString());

            // The zoom-in and zoom-out rectangles share one fill colour resource and the same
            // fixed grey gradient with alpha 96, so both look alike.
            xy.ZoomPanOptions.ZoomRectFill.Color = (Color)System.Windows.Application.Current.FindResource("ZoomRectangle_Fill_Color");
            xy.ZoomPanOptions.ZoomOutRectFill.Color = (Color)System.Windows.Application.Current.FindResource("ZoomRectangle_Fill_Color");
            xy.ZoomPanOptions.ZoomRectFill.GradientColor = Color.FromArgb(96, 80, 80, 80);
            xy.ZoomPanOptions.ZoomOutRectFill.GradientColor = Color.FromArgb(96, 80, 80, 80);
            xy.ZoomPanOptions.ZoomRectLine.Pattern = (LinePattern)(-1);
            xy.ZoomPanOptions.ZoomRectLine.Width = 1;
            xy.ZoomPanOptions.ZoomRectLine.Color = (Color)System.Windows.Application.Current.FindResource("ZoomRectangle_ZoomOutLine_Color");
            xy.ZoomPanOptions.ZoomRectFill.GradientFill = GradientFill.Linear;

            xy.ZoomPanOptions.ZoomOutRectLine.Pattern = (LinePattern)(-1);
            xy.ZoomPanOptions.ZoomOutRectLine.Width = 1;
            xy.ZoomPanOptions.ZoomOutRectLine.Color = (Color)System.Windows.Application.Current.FindResource("ZoomRectangle_ZoomOutLine_Color");
            xy.ZoomPanOptions.ZoomOutRectFill.GradientFill = GradientFill.Linear;

            // The graph area uses a solid fill with no visible border, regardless of the chart
            // background's gradient setting.
            _chart.ViewXY.GraphBackground.GradientFill = GradientFill.Solid; //foreground
            _chart.ViewXY.GraphBackground.Color = (Color)System.Windows.Application.Current.FindResource("Chart_GraphBackground_Color");
            _chart.ViewXY.GraphBorderColor = Colors.Transparent;


            // Lightingchart bue plugin hatasi nedeniyle (bg: http://www.arction.com/forum/viewtopic.php?f=7&t=2741)
            //xAxis verisindeki Colora ambient deki veriye göre gidildiginde LC dispatcher sorunundan axisbase'in parent'inin sıkıntı cıktığı bilinyor..
            if (XAxis.AxisColor != Colors.Transparent)
            {
                // Title, labels and both tick styles copy the newly set axis colour, so the whole
                // X axis changes colour together. An axis already set to Transparent skips this
                // block and keeps its hidden colour.
                XAxis.AxisColor = (Color)System.Windows.Application.Current.FindResource("XAxis_Axis_Color");
                XAxis.Title.Color = XAxis.AxisColor;
                XAxis.LabelsColor = XAxis.AxisColor;
                XAxis.MajorDivTickStyle.Color = XAxis.AxisColor;
                XAxis.MinorDivTickStyle.Color = XAxis.AxisColor;
            }
        }
        #endregion
    }
}
