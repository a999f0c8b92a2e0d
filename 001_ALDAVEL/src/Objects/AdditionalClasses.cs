using csmatio.io;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Interop;
using GarroTix;





namespace ALDAVEL.Objects
{
    /// <summary>
    /// Contains information for a loaded data file
    /// </summary>
    public class DataFile
    {
        /// <summary>
        /// Empty until a file is assigned.
        /// </summary>
        public string Path = "";
   
        public FILETYPES FileType = FILETYPES.UNKNOWN; //Inidcates the file type (MAT/RECORD/ANY/...)
    }

    /// <summary>
    /// Actually used file container
    /// Contains information about a MAT File
    /// </summary>
    public class MatFile : DataFile
    {
        /// <summary>
        /// Lists the different MAT file types
        /// </summary>
        public enum MATFILETYPES
        {
            UNKNOWN = 0,
            DEFAULT, //file is default DAAS mat file
            DATALOG, //file is IPG 3mb16 breadcrumb file
            DSPACE,  //file is recorded from dspace system
            ATLAS,
        };
        public MATFILETYPES MAT_File_Type = MATFILETYPES.UNKNOWN; //Inidcates the mat file type (unknown, datalog, dspace, atlas)
        /// <summary>
        /// NaN means the version could not be read, so test it with float.IsNaN because NaN never
        /// equals itself.
        /// </summary>
        public float MatFileVersion = float.NaN; //if the mat file version can be readout
        /// <summary>
        /// Null until a reader is opened for this file.
        /// </summary>
        public MatFileReader CSMatIO_Reader = null; //the csmatio library MatIOReader object which enables the parsing of the mat file

    }


    public static class DongleManagement
    {
        /// <summary>
        /// Hands the fixed serial list to the licensing library. Only serials in the list are
        /// passed to it, so adding a dongle means editing WhiteList.
        /// </summary>
        public static void ApplyWhitelist()
        {
            EnkyDongleLicense.SetWhitelist(WhiteList);
        }

        /// <summary>
        /// Serials are kept as strings so their leading zeros are preserved.
        /// </summary>
        private static string[] WhiteList { get; } = new string[]{
            "05738363",
            "05738096",
            "05738297",
            "05738251",
            "05738272",
            "05738384",
            "05738263",
            "05738380",
            "05738627",
            "05738191",
            "05738091",
            "05738376",
            "05738256",
            "05738183",
            "05738308",
            "05738364",
            "05738427",
            "05738299",
            "05738016"
        };
    }

    /// <summary>
    /// Only this class is marked Serializable. Serializing it also includes its Entries and
    /// AssignedSignals.
    /// </summary>
    [Serializable]
    public class EnumCategory
    {
        public string Name = "toBeSet";
        public List<Enumeration> Entries = new List<Enumeration>();
        public List<Objects.SignalDefinition> AssignedSignals = new List<SignalDefinition>();


    }

    public class Enumeration
    {
        public string Display { get; set; } = "";
        public float Value { get; set; }
        public string Description { get; set; } = "";
    }
}
