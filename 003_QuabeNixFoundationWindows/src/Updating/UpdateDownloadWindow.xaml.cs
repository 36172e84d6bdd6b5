/*
 * Downloads an update installer in a background worker, shows progress, saves the installer as a
 * temporary .exe or .msi, and on confirmation closes the other windows and starts it. Loading the
 * window starts the worker and closing it requests cancellation. The worker starts an asynchronous
 * WebClient download and polls flags that the completion callback sets, every 100 ms. A stored
 * error is rethrown so that RunWorkerCompleted receives it, and the Install button is enabled only
 * when a file was written.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace QuabeNix.Foundation.Windows.Updating
{
public partial class UpdateDownloadWindow
{
    private readonly BackgroundWorker _worker = new BackgroundWorker();

    private readonly string _downloadUrl;

    /// <summary>
    /// Set by the WebClient callbacks and read by the worker loop and the UI handlers; these fields
    /// are the only link between them.
    /// </summary>
    private bool _downloadComplete;
    private Exception _downloadError;
    private string _installTempFile;

    public UpdateDownloadWindow()
    {
        InitializeComponent();

        _worker.DoWork += Worker_DoWork;
        _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        _worker.WorkerReportsProgress = true;
        _worker.ProgressChanged += Worker_ProgressChanged;
        _worker.WorkerSupportsCancellation = true;
    }

    public UpdateDownloadWindow(string url)
        : this()
    {
        _downloadUrl = url;
    }

    /// <summary>
    /// Any URL not ending in ".exe" is treated as an MSI package.
    /// </summary>
    private bool IsDownloadExe
    {
        get
        {
            return _downloadUrl.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase);
        }
    }

    private void CancelButtonClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void InstallButton_Click(object sender, RoutedEventArgs e)
    {
        var question = "In order to install the new version all {0} windows must be closed.\r\n\r\nIs it okay to close them now?".FormatWith(AppInfo.Entry.ProductName);
        if (Prompt.Ask(question, false))
        {
            foreach (var window in UIApp.App.Windows.Cast<Window>().Where(item => item != this))
                window.Close();

            // More than one window means a window besides this one stayed open, for example
            // because it cancelled its own closing.
            if (UIApp.App.Windows.Count > 1)
            {
                Prompt.Warning("Not all windows were closed, please try again later");
                return;
            }
            // An exe is run directly; an MSI is passed to msiexec /i with its path in quotes.
            if (IsDownloadExe)
                Process.Start(_installTempFile);
            else
                Process.Start("msiexec", "/i \"{0}\"".FormatWith(_installTempFile));
            Close();
        }
    }

    private void UpdateDownloadWindow_Closing(object sender, CancelEventArgs e)
    {
        // CancelAsync only sets CancellationPending; the polling loop notices it within about 100
        // ms and cancels the download.
        _worker.CancelAsync();
    }

    private void UpdateDownloadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        _worker.RunWorkerAsync();
    }

    private void WebClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
    {
        if (e.Error != null)
        {
            _downloadError = e.Error;
        }
        else if (!e.Cancelled)
        {
            // GetTempFileName creates an empty file; it is deleted and the name gets an installer
            // extension, for example "tmp1A.tmp" becomes "tmp1A.tmp.msi".
            _installTempFile = Path.GetTempFileName();
            File.Delete(_installTempFile);
            _installTempFile += IsDownloadExe ? ".exe" : ".msi";
            File.WriteAllBytes(_installTempFile, e.Result);
        }
        // Also set after cancellation, when no file is written and _installTempFile stays null.
        _downloadComplete = true;
    }

    private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        // Passed through the worker so that Worker_ProgressChanged updates the bar on the UI
        // thread.
        _worker.ReportProgress(e.ProgressPercentage);
    }

    private void Worker_DoWork(object sender, DoWorkEventArgs e)
    {
        using (var client = new WebClient())
        {
            client.Proxy.Credentials = ProxySettings.Current.Credentials;
            client.DownloadDataCompleted += WebClientDownloadDataCompleted;
            client.DownloadProgressChanged += WebClientDownloadProgressChanged;
            client.DownloadDataAsync(new Uri(_downloadUrl));
            while (!_downloadComplete && _downloadError == null)
            {
                if (_worker.CancellationPending)
                {
                    client.CancelAsync();
                    break;
                }
                Thread.Sleep(100);
            }
            // Rethrowing here makes the error appear as e.Error in Worker_RunWorkerCompleted.
            if (_downloadError != null)
                throw _downloadError;
        }
    }

    private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        Progress.Value = e.ProgressPercentage;
    }

    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Skips the UI updates when the window was closed before the worker finished.
        if (IsVisible)
        {
            StatusLabel.Content = "Finished!";
            Progress.IsEnabled = false;
            if (e.Error != null)
                Prompt.Warning("An error has occurred while downloading the update", e.Error);
            else
            {
                if (_installTempFile != null)
                    InstallButton.IsEnabled = true;
            }
        }
    }
}
}
