/*
 * Holds a saved layout as a plain serializable object. It has public fields with defaults and no
 * behaviour, so callers read and write every value directly.
 */
using ALDAVEL.Objects;
using System;
using System.Collections.Generic;

namespace ALDAVEL
{
    [Serializable]
    public class Layout
    {
        public string lastDataPath = "";
        public int LastDataTypeIndex = 0;
        public List<VCDefinition> VirtualChannels = new List<VCDefinition>();
        public List<EnumCategory> EnumCategories = new List<EnumCategory>();
        public string Version = "not-set";
        public string WindowLayout = "";
        /// <summary>
        /// Starts at -1, outside any zero-based index, until a page is set.
        /// </summary>
        public int PageIndex = -1;


        /// <summary>
        /// The window and plot lists start empty rather than null, so a new layout can be appended
        /// to without checks.
        /// </summary>
        public List<string> WindowIDs = new List<string>();
        public List<string> Backgroundbrushes = new List<string>();
        public List<List<bool>> LegendHeader = new List<List<bool>>();
        public List<List<ClusterForXML>> ListOfListOfMySignalXML = new List<List<ClusterForXML>>();
        public List<SegmentInfo> SegmentInformation = new List<SegmentInfo>();
        public List<string> PlotAxisLayouts = new List<string>();
        public List<bool> IsWidthLinked = new List<bool>();
    }
}
