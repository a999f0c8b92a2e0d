/*
 * Serializable contents of one workbook page: version and layout strings, page index, and the
 * plot, scatter plot, value display and CAN reception window models shown on it.
 */
using ALDAVEL.XML_Window_Models;
using System.Collections.Generic;

namespace ALDAVEL.Objects
{
    [System.Serializable]
    public class WorkbookPage
    {

        public string Version = "";



        public string WindowLayout = "";


        public int PageIndex = 0;



        public List<LightningPlotModel> PlotWindows = new List<LightningPlotModel>();


        public List<ScatterPlotModel> ScatterPlots = new List<ScatterPlotModel>();

  
        public List<ValueDisplayModel> ValueDisplays = new List<ValueDisplayModel>();


        public List<CAN_Reception_Control_WindowModel> CAN_Reception_Controls = new List<CAN_Reception_Control_WindowModel>();


    }
}
