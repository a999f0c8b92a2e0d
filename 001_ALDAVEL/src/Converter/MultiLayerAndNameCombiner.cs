using System;
using System.Globalization;
using System.Windows.Data;

namespace ALDAVEL.Converter
{
    /// <summary>
    /// Combines a legend row's signal name and layer into one object[] { Name, Layer }, kept in the cell's Tag
    /// </summary>
    public class MultiLayerAndNameCombiner : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return value as object[];
        }
    }
}
