/*
 * Binding converter that negates a bool in both directions; a null or non-bool value throws at the
 * cast.
 */
using System;
using System.Windows.Data;

namespace Framework
{
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }
        public object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
