/*
 * Shows a WPF hyperlink that, when clicked, starts RemoteAdminRepair.exe from the running
 * assembly's directory and passes the stored computer name as its argument. A missing executable
 * or a failed start is shown as a warning prompt and is not thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Documents;
using Path = System.IO.Path;

namespace QuabeNix.Foundation.Windows
{
    [Obsolete]
    public class RemoteAdminRepairLink : Hyperlink
    {
        public RemoteAdminRepairLink(string computerName)
        {
            ComputerName = computerName;
            Click += Hyperlink_Click;
            Inlines.Add(new TextBlock { Text = "Try Remote Admin Repair" });
        }

        private string ComputerName { get; set; }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string exePath = Path.Combine(AppInfo.Executing.AssemblyDirectory, "RemoteAdminRepair.exe");
            
            if (!File.Exists(exePath))
            {
                Prompt.Warning("RemoteAdminRepair.exe not found in " + AppInfo.Executing.AssemblyDirectory);
                return;
            }

            try
            {
                // Quotes are stripped and the name is wrapped in quotes, so a name with spaces
                // stays one argument: My"PC becomes "MyPC". A null or empty name is passed
                // unchanged.
                var arguments = string.IsNullOrEmpty(ComputerName) ? ComputerName : "\"" + ComputerName.Replace("\"", string.Empty) + "\"";
                System.Diagnostics.Process.Start(exePath, arguments);
            }
            catch (Exception ex)
            {
                Prompt.Warning("Unable to start RemoteAdminRepair.exe", ex);
            }
        }
    }
}
