/*
 * Makes a ToggleButton act as a menu button through an attached bool property: checking the button
 * opens its ContextMenu below it, and closing that menu unchecks the button. Changing the property
 * subscribes or unsubscribes the Checked and Unloaded handlers. Unloading swaps those handlers for
 * a one-shot Loaded handler, which puts them back if the button is loaded again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuabeNix.Foundation.Windows {
    [Obsolete]
    public static class ButtonExtensions {
        public static readonly DependencyProperty IsMenuButtonProperty = DependencyProperty.RegisterAttached("IsMenuButton", typeof(bool), typeof(ButtonExtensions),
                                                                                                              new FrameworkPropertyMetadata(false,
                                                                                                                                            IsMenuButtonChanged));

        public static bool GetIsMenuButton(this ToggleButton element) {
            return (bool)element.GetValue(IsMenuButtonProperty);
        }

        public static void SetIsMenuButton(this ToggleButton element, bool value) {
            element.SetValue(IsMenuButtonProperty, value);
        }

        private static void IsMenuButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (!(d is ToggleButton)) {
                // This runs only when the value changes, so a non-ToggleButton fails as soon as
                // the property is set to a different value on it.
                throw new ArgumentOutOfRangeException(nameof(d), "IsMenuButton only applies to ToggleButton");
            }
            var button = (ToggleButton)d;

            if (e.NewValue.MakeBool()) {
                button.Checked += button_Checked;
                button.Unloaded += button_Unloaded;
            } else {
                // Removing a handler that was never added does nothing, so all three can be
                // removed whatever state the button is in.
                button.Checked -= button_Checked;
                button.Unloaded -= button_Unloaded;
                button.Loaded -= button_Loaded;
            }
        }

        private static void button_Checked(object sender, RoutedEventArgs e) {
            var button = (ToggleButton)sender;

            if (button.ContextMenu != null) {
                button.ContextMenu.Placement = PlacementMode.Bottom;
                // The button is stored as the placement target so ContextMenu_Closed can find it
                // from the menu alone.
                button.ContextMenu.PlacementTarget = button;
                // This subscribes again on each opening, and the handler unsubscribes itself, so
                // subscriptions don't pile up.
                button.ContextMenu.Closed += ContextMenu_Closed;
                button.ContextMenu.IsOpen = true;
            }
        }

        private static void ContextMenu_Closed(object sender, RoutedEventArgs e) {
            var menu = (ContextMenu)sender;

            menu.Closed -= ContextMenu_Closed;

            var button = (ToggleButton)menu.PlacementTarget;
            // Unchecking resets the button, so the next click raises Checked again and reopens the
            // menu.
            button.IsChecked = false;
        }

        private static void button_Unloaded(object sender, RoutedEventArgs e) {
            var button = (ToggleButton)sender;
            button.Checked -= button_Checked;
            button.Unloaded -= button_Unloaded;
            button.Loaded += button_Loaded;
        }

        private static void button_Loaded(object sender, RoutedEventArgs e) {
            var button = (ToggleButton)sender;
            button.Loaded -= button_Loaded;
            button.Checked += button_Checked;
            button.Unloaded += button_Unloaded;
        }
    }
}
