/*
 * Holds serializable workbook state (last data path and type index, virtual channels, enum
 * categories, version) and raises PropertyChanged to subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace ALDAVEL.Objects
{
    [Serializable]
    public class Workbook
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers the event is null, and invoking it would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void NotifyEnumChanged()
        {
            // EnumCategories is a plain field with no setter, so list changes must be announced by
            // calling this.
            NotifyPropertyChanged("EnumCategories");
        }

        public string lastDataPath = "";

        public int LastDataTypeIndex = 0;
        public List<VCDefinition> VirtualChannels = new List<VCDefinition>();

        public List<EnumCategory> EnumCategories = new List<EnumCategory>();

        public string Version = "not-set";
    }
}
