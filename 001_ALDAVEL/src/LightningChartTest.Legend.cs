/*
 * Connects the legend control LCon to this chart. It passes in the model and creates the cluster
 * collection that the legend and Signals share. It subscribes this control's handlers to the
 * legend's events and binds the legend list to that collection. Each call adds the handlers again.
 */
using ALDAVEL.custom_Controls;
using Arction.Wpf.SemibindableCharting;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace ALDAVEL
{
    /// <summary>
    /// Interaction logic for LightningChartTest.xaml
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// Initialise Legend
        /// </summary>
        public void InitializeLegend()
        {
            try
            {
                #region Legend creation

                LCon.SetModel(model);
                Legend = LCon.Legend;

                // Signals is read back from LCon.Clusters after the assignment, so it refers to
                // whatever collection the legend holds.
                LCon.Clusters = new ObservableCollection<SignalCluster>();
                Signals = LCon.Clusters;
                LCon.ClusterRemoved += LegendControlRemoveClusters;
                LCon.BackgroundBrushChanged += LegendControlBackgroundChanged;
                LCon.SignalParamsChanged += LegendControlSignalParamsChanged;
                LCon.SignalListChanged += LegendControlSignalListChanged;
                LCon.DragEnter += GridViewRowPresenter_DragEnter;
                LCon.SetID(ContentID);
                LCon.KeyDown += LegendKeyDown;
                LCon.KeyUp += LegendKeyUp;
                LCon.ContextMenuFunctionClicked += ContextMenuFunctionClicked;
                // The legend's width sizes plot grid column 1 only while IsPlotWidthLinked is
                // false. For example, a TotalWidth of 180 makes that column 180 pixels wide.
                LCon.DesiredSizeChanged += (s, e) => { if (!IsPlotWidthLinked) PlotwindowGrid.ColumnDefinitions[1].Width = new GridLength(e.TotalWidth); };

                LCon.SetContextmenu_SetLayoutItemVisibility(Visibility.Visible);
                LCon.SetHostWindow(this);

                // Setting ItemsSource to null first makes the list rebind even when Signals is the
                // same instance.
                Legend.ItemsSource = null;
                Legend.ItemsSource = Signals;
                Legend.DataContext = this;

                // Extended selection allows several signals to be selected with Shift or Ctrl.
                Legend.SelectionMode = SelectionMode.Extended;
                Legend.SelectionChanged += (s, e) =>
                {
                    LegendSelectionChanged();
                };
                #endregion
            }
            catch (Exception)
            {
            }
        }
    }
}
