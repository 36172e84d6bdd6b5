/*
 * Maps an integer binding value to a Visibility, either by comparing it with an integer converter
 * parameter or, when there is none, by treating the value as a boolean.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuabeNix.Foundation.Windows.Converters
{
    [ValueConversion(typeof (Int32), typeof (Visibility))]
    public class IntegerToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Convert an integer value to a visibility value
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = value.MakeInt();
            // With parameter "2", a value of 2 gives true and any other value gives false, and
            // that result goes to ToVisibilityCollapsed.
            if (parameter.MakeString().IsInt())
            {
                return (parameter.MakeString().MakeInt() == val).ToVisibilityCollapsed();
            }

            return value.MakeBool().ToVisibilityCollapsed();
        }

        /// <summary>
        /// Convert a visibility value to an integer value
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a Visibility counts as Collapsed, and the parameter is ignored:
            // Visible maps back to 1, Hidden or Collapsed to 0.
            var visibility = value is Visibility ? (Visibility) value : Visibility.Collapsed;
            return (visibility == Visibility.Visible) ? 1 : 0;
        }

        #endregion
    }
}
