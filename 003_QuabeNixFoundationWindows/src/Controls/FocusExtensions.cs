using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuabeNix.Foundation.Windows.Controls
{
    /// <summary>
    /// Focus behaviour for the whole application: a text box reached with the keyboard (Tab, access key) selects its whole text,
    /// so that typing replaces it.
    /// </summary>
    public static class FocusExtensions
    {
        /// <summary>
        /// Registers the class handlers; called once by <see cref="UIApp.Initialize" />.
        /// </summary>
        public static void Initialize()
        {
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotKeyboardFocusEvent, (KeyboardFocusChangedEventHandler)TextBox_GotKeyboardFocus);
        }

        private static void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (e.NewFocus == textBox && Mouse.LeftButton != MouseButtonState.Pressed)
            {
                textBox.SelectAll();
            }
        }
    }
}
