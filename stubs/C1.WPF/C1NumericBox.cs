// Stand-in for ComponentOne's C1.WPF.C1NumericBox (C1.WPF.dll, third-party): a text box that edits a double Value
// in the current culture and raises ValueChanged when the value changes.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF
{
    public class C1NumericBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(C1NumericBox),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public C1NumericBox()
        {
            Text = FormatValue(Value);
        }

        public event EventHandler<PropertyChangedEventArgs<double>> ValueChanged;

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static string FormatValue(double value)
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (C1NumericBox)d;
            double typed;
            if (!double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out typed) || typed != (double)e.NewValue)
            {
                box.Text = FormatValue((double)e.NewValue);
            }

            box.ValueChanged?.Invoke(box, new PropertyChangedEventArgs<double>((double)e.NewValue));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double typed;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out typed))
            {
                Value = typed;
            }
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Text = FormatValue(Value);
        }
    }
}
