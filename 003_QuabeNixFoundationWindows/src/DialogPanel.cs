/*
 * Builds a dialog button bar in code: a DockPanel with a help button on the left, OK, Cancel and
 * Close on the right, and a ContentControl for HostedContent. The buttons raise the routed
 * commands Help, Save and Close instead of acting themselves, so an ancestor must handle those
 * commands. ShowHelp, ShowClose, IsDefault and SaveCommandTarget steer the buttons through
 * bindings to the panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace QuabeNix.Foundation.Windows
{
    /// <summary>
    /// Direct XAML content goes to HostedContent, because setting Content would replace the
    /// DockPanel built in the constructor.
    /// </summary>
    [ContentProperty("HostedContent")]
    public class DialogPanel : UserControl
    {
        public static readonly DependencyProperty HostedContentProperty = DependencyProperty.Register("HostedContent", typeof(UIElement), typeof(DialogPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ShowCloseProperty = DependencyProperty.Register("ShowClose", typeof(bool), typeof(DialogPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Defaults are ShowHelp true, ShowClose false and IsDefault true; HostedContent and
        /// SaveCommandTarget start null.
        /// </summary>
        public static readonly DependencyProperty ShowHelpProperty = DependencyProperty.Register("ShowHelp", typeof(bool), typeof(DialogPanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty SaveCommandTargetProperty = DependencyProperty.Register("SaveCommandTarget", typeof(IInputElement), typeof(DialogPanel), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty IsDefaultProperty = DependencyProperty.Register("IsDefault", typeof (bool), typeof (DialogPanel), new FrameworkPropertyMetadata(true));

        public bool IsDefault { get { return (bool)GetValue(IsDefaultProperty); } set { SetValue(IsDefaultProperty, value); } }

        public IInputElement SaveCommandTarget { get { return (IInputElement)GetValue(SaveCommandTargetProperty); } set { SetValue(SaveCommandTargetProperty, value); } }

        public DialogPanel()
        {
            // These attached values place the panel at the bottom when its parent is a DockPanel,
            // or in the second row when its parent is a Grid; each kind of parent ignores the
            // other setting.
            DockPanel.SetDock(this, Dock.Bottom);
            Grid.SetRow(this, 1);

            // With the panel as DataContext, bindings below that give no Source, such as ShowHelp,
            // ShowClose and HostedContent, resolve against this control.
            var contentPanel = new DockPanel {DataContext = this};
            Content = contentPanel;

            // TabIndex 303 puts the help button after the 301 buttons in tab order.
            var helpButton = new Button
            {
                TabIndex = 303,
                Margin = new Thickness(6),
                Content = NewImage("/Images/Help.ico"),
                Command = ApplicationCommands.Help
            };
            DockPanel.SetDock(helpButton, Dock.Left);
            contentPanel.Children.Add(helpButton);
            helpButton.SetBinding(VisibilityManager.IsVisibleProperty, new Binding("ShowHelp"));

            var buttonPanel = new StackPanel {Orientation = Orientation.Horizontal};
            DockPanel.SetDock(buttonPanel, Dock.Right);
            contentPanel.Children.Add(buttonPanel);

            var okButton = new Button
            {
                TabIndex = 301,
                Margin = new Thickness(6),
                Content = "_OK",
                Command = ApplicationCommands.Save,
                Padding = new Thickness(10, 0, 10, 0),
            };
            // With a null SaveCommandTarget, WPF routes Save from the element that has keyboard
            // focus; IsDefault lets Enter press this button.
            okButton.SetBinding(Button.CommandTargetProperty, new Binding("SaveCommandTarget") { Source = this });
            okButton.SetBinding(Button.IsDefaultProperty, new Binding("IsDefault") { Source = this });
            buttonPanel.Children.Add(okButton);
            // OK and Cancel bind ShowClose through InvertBoolConverter, while Close binds it
            // directly.
            okButton.SetBinding(VisibilityManager.IsVisibleProperty, new Binding("ShowClose") { Converter = new InvertBoolConverter() });

            // Cancel and Close both set IsCancel, so Escape presses a cancel button and raises
            // ApplicationCommands.Close.
            var cancelButton = new Button
            {
                TabIndex = 301,
                Margin = new Thickness(6),
                Content = "_Cancel",
                Command = ApplicationCommands.Close,
                Padding = new Thickness(4),
                IsCancel = true
            };
            buttonPanel.Children.Add(cancelButton);
            cancelButton.SetBinding(VisibilityManager.IsVisibleProperty, new Binding("ShowClose") { Converter = new InvertBoolConverter() });

            var closeButton = new Button
            {
                TabIndex = 301,
                Margin = new Thickness(6),
                Content = "_Close",
                Command = ApplicationCommands.Close,
                Padding = new Thickness(4),
                IsCancel = true
            };
            okButton.SetBinding(Button.IsDefaultProperty, new Binding("IsDefault") { Source = this });
            buttonPanel.Children.Add(closeButton);
            closeButton.SetBinding(VisibilityManager.IsVisibleProperty, new Binding("ShowClose"));


            // Not focusable, so Tab skips the wrapper and goes into the hosted content; as the
            // last DockPanel child it fills the space the docked buttons leave.
            var contentControl = new ContentControl
            {
                Focusable = false
            };
            contentControl.SetBinding(ContentProperty, new Binding("HostedContent"));
            contentPanel.Children.Add(contentControl);
        }


        public UIElement HostedContent
        {
            get { return (UIElement) GetValue(HostedContentProperty); }
            set { SetValue(HostedContentProperty, value); }
        }

        public bool ShowClose
        {
            get { return (bool)GetValue(ShowCloseProperty); }
            set { SetValue(ShowCloseProperty, value); }
        }

        public bool ShowHelp
        {
            get { return (bool)GetValue(ShowHelpProperty); }
            set { SetValue(ShowHelpProperty, value); }
        }

        /// <summary>
        /// Builds a 24 by 24 Image from path, taken as a relative URI.
        /// </summary>
        private static System.Windows.Controls.Image NewImage(string path)
        {
            return new Image { Width = 24, Height = 24, Source = new BitmapImage(new System.Uri(path, System.UriKind.Relative)) };
        }
    }
}
