/*
 * Defines shared routed commands for item editing and help menu entries, each created once as a
 * static readonly field through NewCommand. NewCommand gives each command the same string as its
 * text and name, registers it under the owner type, and attaches a key gesture only when one is
 * passed. BindShowHideVersionType connects one of these commands to a window so that running it
 * toggles a flag on UIApp.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace QuabeNix.Foundation.Windows
{
    public static class GeneralCommands
    {
        #region General Commands

        /// <summary>
        /// Commands created without a gesture, like this one, have no keyboard shortcut and run
        /// only when a control or code invokes them.
        /// </summary>
        public static readonly RoutedUICommand DeselectItem = NewCommand(typeof(GeneralCommands), "DeselectItem");

        public static readonly RoutedUICommand Export = NewCommand(typeof(GeneralCommands), "Export",
            new KeyGesture(Key.E, ModifierKeys.Control));

        public static readonly RoutedUICommand Import = NewCommand(typeof(GeneralCommands), "Import",
            new KeyGesture(Key.I, ModifierKeys.Control));

        /// <summary>
        /// The four move commands share Alt+Shift and differ only by arrow key.
        /// </summary>
        public static readonly RoutedUICommand MoveItemDown = NewCommand(typeof(GeneralCommands), "MoveItemDown",
            new KeyGesture(Key.Down, ModifierKeys.Alt | ModifierKeys.Shift));

        public static readonly RoutedUICommand MoveItemLeft = NewCommand(typeof(GeneralCommands), "MoveItemLeft",
            new KeyGesture(Key.Left, ModifierKeys.Alt | ModifierKeys.Shift));

        public static readonly RoutedUICommand MoveItemRight = NewCommand(typeof(GeneralCommands), "MoveItemRight",
            new KeyGesture(Key.Right, ModifierKeys.Alt | ModifierKeys.Shift));

        public static readonly RoutedUICommand MoveItemUp = NewCommand(typeof(GeneralCommands), "MoveItemUp",
            new KeyGesture(Key.Up, ModifierKeys.Alt | ModifierKeys.Shift));

        public static readonly RoutedUICommand SelectItem = NewCommand(typeof(GeneralCommands), "SelectItem");

        public static readonly RoutedUICommand ShowDiagnose = NewCommand(typeof(GeneralCommands), "ShowDiagnose");

        /// <summary>
        /// Ctrl+Alt+Shift+F1 does something only in windows that have called
        /// BindShowHideVersionType.
        /// </summary>
        public static readonly RoutedUICommand ShowHideVersionType = NewCommand(typeof(GeneralCommands), "ShowHideVersionType",
            new KeyGesture(Key.F1, ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift));

        #endregion General Commands

        #region Help Menu Commands

        /// <summary>
        /// None of the help menu commands carry a key gesture.
        /// </summary>
        public static readonly RoutedUICommand HelpBlog = NewCommand(typeof(GeneralCommands), "HelpBlog");

        public static readonly RoutedUICommand HelpBuyNow = NewCommand(typeof(GeneralCommands), "HelpBuyNow");

        public static readonly RoutedUICommand HelpTry = NewCommand(typeof(GeneralCommands), "HelpTry");

        public static readonly RoutedUICommand HelpFeedback = NewCommand(typeof(GeneralCommands), "HelpFeedback");

        public static readonly RoutedUICommand HelpForums = NewCommand(typeof(GeneralCommands), "HelpForums");

        public static readonly RoutedUICommand HelpOnlineDocumentation = NewCommand(typeof(GeneralCommands), "HelpOnlineDocumentation");

        public static readonly RoutedUICommand HelpVideos = NewCommand(typeof(GeneralCommands), "HelpVideos");

        #endregion

        public static void BindShowHideVersionType(Window window)
        {
            // The binding supplies no CanExecute handler, and each execution flips the current
            // value, so pressing the gesture twice restores the original setting.
            window.CommandBindings.Add(new CommandBinding(ShowHideVersionType, (sender, e) => { UIApp.ShowVersionTypeInformation = !UIApp.ShowVersionTypeInformation; }));
        }

        public static RoutedUICommand NewCommand(Type ownerType, string name, InputGesture keyGesture = null)
        {
            // Text and name are both set to name, so the displayed text equals the identifier, for
            // example "Export".
            var result = new RoutedUICommand(name, name, ownerType);

            // A null gesture leaves InputGestures empty rather than adding a null entry.
            if (keyGesture != null) result.InputGestures.Add(keyGesture);

            return result;
        }
    }
}
