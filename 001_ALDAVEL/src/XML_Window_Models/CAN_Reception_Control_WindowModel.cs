using System;

namespace ALDAVEL.XML_Window_Models
{
    /// <summary>
    /// A CAN reception window as saved in a layout page: its ID and the widths of the columns of
    /// its receive and send tables.
    /// </summary>
    [Serializable]
    public class CAN_Reception_Control_WindowModel
    {
        public string WindowID { get; set; } = "";

        public double REC_ID_COL_WIDTH { get; set; }
        public double REC_TYPE_COL_WIDTH { get; set; }
        public double REC_LENGTH_COL_WIDTH { get; set; }
        public double REC_DATA_COL_WIDTH { get; set; }
        public double REC_COUNT_COL_WIDTH { get; set; }
        public double REC_CYCLETIME_COL_WIDTH { get; set; }

        public double SND_ID_COL_WIDTH { get; set; }
        public double SND_TYPE_COL_WIDTH { get; set; }
        public double SND_LENGTH_COL_WIDTH { get; set; }
        public double SND_DATA_COL_WIDTH { get; set; }
        public double SND_COUNT_COL_WIDTH { get; set; }
        public double SND_CYCLETIME_COL_WIDTH { get; set; }
        public double SND_TRIGGER_COL_WIDTH { get; set; }
        public double SND_COMMENT_COL_WIDTH { get; set; }

        public CAN_Reception_Control_WindowModel()
        {
        }
    }
}
