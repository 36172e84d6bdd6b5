using System.Windows;
using System.Windows.Controls;

namespace QuabeNix.Foundation.Windows
{
    /// <summary>
    /// A small dialog built in code: labelled fields above an OK/Cancel bar. OK calls <see cref="Accept" />, and the dialog
    /// closes with the result true when it returns true.
    /// </summary>
    internal abstract class FormWindow : Window
    {
        private readonly StackPanel _fields = new StackPanel();

        protected FormWindow(string title)
        {
            Title = title;
            Width = 340;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var okButton = new Button { Content = "_OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
            okButton.Click += delegate
            {
                if (Accept())
                {
                    this.Close(true);
                }
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(new Button { Content = "_Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(4) });

            Content = new StackPanel { Margin = new Thickness(8), Children = { _fields, buttons } };
        }

        protected T AddField<T>(string label, T control) where T : Control
        {
            control.Margin = new Thickness(4, 0, 4, 8);
            _fields.Children.Add(new Label { Content = label, Target = control });
            _fields.Children.Add(control);
            return control;
        }

        protected abstract bool Accept();
    }
}
