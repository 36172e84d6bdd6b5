using System;
using System.Windows.Data;

namespace QuabeNix.Foundation.Windows
{
    /// <summary>
    /// Converts true to false and false to true (both ways).
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !value.MakeBool();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !value.MakeBool();
        }
    }
}
