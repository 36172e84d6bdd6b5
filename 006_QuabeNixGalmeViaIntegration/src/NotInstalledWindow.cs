using System;
using System.Windows;
using System.Windows.Controls;

namespace QuabeNix.GalmeVia.Integration {
    public class NotInstalledWindow : Window {
        public NotInstalledWindow() {
            Title = "ZALVOTO Inventory";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var okButton = new Button {
                Content = "OK",
                IsDefault = true,
                IsCancel = true,
                MinWidth = 75,
                Margin = new Thickness(0, 12, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            okButton.Click += (sender, e) => Close();

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "ZALVOTO Inventory is not installed on this computer.\nInstall it to browse its computers and collections." });
            panel.Children.Add(okButton);
            Content = panel;
        }
    }
}
