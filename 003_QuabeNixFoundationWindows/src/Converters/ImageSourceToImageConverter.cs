using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuabeNix.Foundation.Windows.Converters
{
    /// <summary>
    /// 图像源到图像控件的转换器。
    /// </summary>
    [ValueConversion(typeof(System.Windows.Media.ImageSource), typeof(Image))]
    public class ImageSourceToImageConverter : IValueConverter
    {
        /// <summary>
        /// 获取或设置返回图像控件的宽度（与高度相等）。
        /// </summary>
        public int ImageSize { get; set; }

        /// <summary>
        /// 创建图像源到图像控件的转换器（默认图像大小为 16 ）。
        /// </summary>
        public ImageSourceToImageConverter()
        {
            ImageSize = 16;
        }

        /// <summary>
        /// 创建指定图像大小的图像源到图像控件的转换器。
        /// </summary>
        /// <param name="imageSize">图像大小。</param>
        public ImageSourceToImageConverter(int imageSize)
        {
            ImageSize = imageSize;
        }

        /// <summary>
        /// 转换逻辑。
        /// </summary>
        /// <param name="value">需要转换的值。</param>
        /// <param name="targetType">绑定的目标属性的类型。</param>
        /// <param name="parameter">要使用的转换器参数, 可以指定图像的大小。</param>
        /// <param name="culture">要在转换器中使用的区域性。</param>
        /// <returns>返回一个 System.Windows.Controls.Image 对象。</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Windows.Media.ImageSource)
                return new Image { Width = parameter.MakeInt(ImageSize), Source = (System.Windows.Media.ImageSource)value };
            return null;
        }

        /// <summary>
        /// 不支持反向转换。
        /// </summary>
        /// <param name="value">未使用。</param>
        /// <param name="targetType">未使用。</param>
        /// <param name="parameter">未使用。</param>
        /// <param name="culture">未使用。</param>
        /// <returns>不返回。</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
