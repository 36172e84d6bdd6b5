/*
 * Provides an attached property naming the element inside a UserControl that should take focus
 * when the control itself receives keyboard focus. Setting the property makes the UserControl
 * focusable and subscribes to its preview focus event. When focus lands on the control itself, the
 * handler moves focus to the named element and clears the property. The redirect therefore happens
 * once for each assignment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuabeNix.Foundation.Windows {
    public static class UserControlExtensions {
        public static readonly DependencyProperty FirstFocusControlProperty =
            DependencyProperty.RegisterAttached("FirstFocusControl", typeof(FrameworkElement),
                typeof(UserControlExtensions), new FrameworkPropertyMetadata(null, FirstFocusControlChanged));

        public static FrameworkElement GetFirstFocusControl(DependencyObject element) =>
            (FrameworkElement)element.GetValue(FirstFocusControlProperty);

        public static void SetFirstFocusControl(DependencyObject element, FrameworkElement value) =>
            element.SetValue(FirstFocusControlProperty, value);

        private static void FirstFocusControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is UserControl) {
                UserControl ctl = (UserControl)d;

                ctl.Focusable = true;
                ctl.PreviewGotKeyboardFocus += UserControl_PreviewGotKeyboardFocus;
            }
        }

        private static void UserControl_PreviewGotKeyboardFocus(object sender,
                                                                KeyboardFocusChangedEventArgs e) {
            // The redirect happens only when focus arrives at the UserControl itself; focus moving
            // to one of its children passes through unchanged.
            if (e.NewFocus == sender) {
                FrameworkElement firstFocusControl = GetFirstFocusControl((DependencyObject)sender);

                if (firstFocusControl != null) {
                    firstFocusControl.Focus();
                    SetFirstFocusControl((DependencyObject)sender, null);
                }
            }
        }
    }
}
