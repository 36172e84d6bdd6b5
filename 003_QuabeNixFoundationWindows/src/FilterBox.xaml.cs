/*
 * Delays filtering until typing pauses: each text change restarts a 600 ms DispatcherTimer, and
 * its tick stops the timer and raises DoFilter once. ResetText stops the timer after clearing, so
 * the clear itself does not trigger a filter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QuabeNix.Foundation.Windows
{
public partial class FilterBox
{
    private readonly DispatcherTimer _timer = new DispatcherTimer();

    public FilterBox()
        : base()
    {
        InitializeComponent();

        _timer.Interval = TimeSpan.FromMilliseconds(600);
        _timer.Tick += TimerTick;
    }

    public string Text
    {
        get
        {
            return FilterText.Text;
        }
    }

    private void ClearButton_Click(object sender, RoutedEventArgs e)
    {
        FilterText.Clear();
    }

    public event EventHandler DoFilter;

    private void FilterText_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Stop before Start restarts the interval, so keystrokes 400 ms apart keep postponing the
        // tick until 600 ms after the last one.
        _timer.Stop();
        _timer.Start();

        ClearButton.Visibility = FilterText.Text.Trim().IsNotEmpty().ToVisibilityCollapsed();
    }

    protected void OnDoFilter(EventArgs e)
    {
        if (DoFilter != null)
            DoFilter(this, e);
    }

    public void ResetText()
    {
        FilterText.Clear();
        _timer.Stop();
    }

    private void TimerTick(object sender, EventArgs e)
    {
        // Stopping here makes one pause raise DoFilter once, not every 600 ms.
        _timer.Stop();
        OnDoFilter(EventArgs.Empty);
    }

}
}
