/*
 * An attached property links an element to a target element, and the target's DataContext follows
 * the element's visibility. While the element is visible, the target's DataContext is the element
 * itself. When the element is hidden, it is set to null. Setting a new target clears the old
 * target's DataContext first.
 */
using System.Windows;

namespace QuabeNix.Foundation.Windows
{
    public class IsVisibleBinding
    {
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.RegisterAttached(
                "DataContext", typeof(UIElement), typeof(IsVisibleBinding),
                new FrameworkPropertyMetadata((UIElement)null,
                    FrameworkPropertyMetadataOptions.None,
                    DataContextChanged));

        private static void BindDataContext(UIElement newValue, UIElement target)
        {
            // Only FrameworkElement has a DataContext, so other targets are left unchanged.
            if (!(target is FrameworkElement))
                return;
            ((FrameworkElement)target).DataContext = newValue;
        }

        private static void DataContextChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)obj;
            var oldValue = e.OldValue as UIElement;
            var newValue = e.NewValue as UIElement;
            // The old target's DataContext is cleared so that it stops pointing at this element.
            if (oldValue != null)
                BindDataContext(null, oldValue);

            // A target set while the element is hidden stays unbound until the element becomes
            // visible.
            if (newValue != null && element.IsVisible)
                BindDataContext(element, newValue);

            element.IsVisibleChanged += element_IsVisibleChanged;
        }

        public static UIElement GetDataContext(UIElement element)
        {
            return (UIElement)element.GetValue(DataContextProperty);
        }

        public static void SetDataContext(UIElement element, UIElement value)
        {
            element.SetValue(DataContextProperty, value);
        }

        private static void element_IsVisibleChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)sender;
            var target = GetDataContext(element);
            // If the attached property has been cleared, a visibility change does nothing.
            if (target != null)
                BindDataContext(e.NewValue.MakeBool() ? element : null, target);
        }
    }
}
