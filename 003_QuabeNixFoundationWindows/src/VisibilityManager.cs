/*
 * Drives an element's Visibility from a nullable bool attached property, IsVisible. A second
 * attached property, CollapseOnHide, chooses whether the value goes through ToVisibilityCollapsed
 * or ToVisibilityHidden. Only a change to IsVisible updates Visibility, and CollapseOnHide is read
 * at that moment, with a default of true. Changing CollapseOnHide alone leaves Visibility as it
 * was.
 */
using System.Windows;

namespace QuabeNix.Foundation.Windows {
    public static class VisibilityManager {
        public static readonly DependencyProperty CollapseOnHideProperty =
            DependencyProperty.RegisterAttached("CollapseOnHide", typeof(bool), typeof(VisibilityManager),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool?), typeof(VisibilityManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                                              IsVisibleChanged));

        public static bool GetCollapseOnHide(UIElement element) => (bool)element.GetValue(CollapseOnHideProperty);

        public static bool? GetIsVisible(UIElement element) => (bool?)element.GetValue(IsVisibleProperty);

        private static void IsVisibleChanged(DependencyObject dependencyObject,
                                             DependencyPropertyChangedEventArgs e) {
            // On a DependencyObject that is not a UIElement, the value is stored but nothing else
            // happens.
            UIElement element = dependencyObject as UIElement;
            if (element != null) {
                // The new value, including null, is first passed through MakeBool; CollapseOnHide
                // only selects which conversion is applied to that result.
                element.Visibility = GetCollapseOnHide(element)
                                         ? e.NewValue.MakeBool()
                                                 .ToVisibilityCollapsed()
                                         : e.NewValue.MakeBool()
                                                 .ToVisibilityHidden();
            }
        }

        public static void SetCollapseOnHide(UIElement element, bool value) =>
            element.SetValue(CollapseOnHideProperty, value);

        public static void SetIsVisible(UIElement element, bool? value) =>
            element.SetValue(IsVisibleProperty, value);
    }
}
