using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace QuabeNix.Foundation.Windows.Converters
{
    /// <summary>
    /// 按键手势到说明文本的转换器。
    /// </summary>
    [ValueConversion(typeof(KeyGesture), typeof(string))]
    public class KeyGestureToStringConverter : IValueConverter
    {
        /// <summary>
        /// 转换逻辑。
        /// </summary>
        /// <param name="value">需要转换的值。</param>
        /// <param name="targetType">绑定的目标属性的类型。</param>
        /// <param name="parameter">要使用的转换器参数。</param>
        /// <param name="culture">要在转换器中使用的区域性。</param>
        /// <returns>返回一个字符串对象。</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new KeyGestureConverter().ConvertTo(value, typeof(string));
        }

        /// <summary>
        /// 转换逻辑。
        /// </summary>
        /// <param name="value">需要转换的值。</param>
        /// <param name="targetType">绑定的目标属性的类型。</param>
        /// <param name="parameter">要使用的转换器参数。</param>
        /// <param name="culture">要在转换器中使用的区域性。</param>
        /// <returns>返回一个 System.Windows.Input.KeyGesture 对象。</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return new KeyGestureConverter().ConvertFrom(value.MakeString().Trim());
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
