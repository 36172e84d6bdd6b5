using System;
using System.Windows;
using System.Windows.Data;

namespace QuabeNix.Foundation.Windows.Converters
{
    /// <summary>
    /// Converts true to <see cref="Visibility.Collapsed"/> (or <see cref="Visibility.Hidden"/> when the parameter says so) and false to <see cref="Visibility.Visible"/>.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InvertBoolToVisbilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Convert a boolean value to a visibility value
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return parameter.ToEnum(Visibility.Visible) == Visibility.Hidden
                       ? (!value.MakeBool()).ToVisibilityHidden()
                       : (!value.MakeBool()).ToVisibilityCollapsed();
        }

        /// <summary>
        /// Convert a visibility value to a boolean value
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return parameter.ToEnum(Visibility.Visible) == Visibility.Hidden
                       ? (Visibility) value == Visibility.Hidden
                       : (Visibility) value == Visibility.Collapsed;
        }

        #endregion //IValueConverter Members
    }
}
