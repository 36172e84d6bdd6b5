/*
 * Runs a test processor's tests on a background worker behind a modal progress dialog. A
 * dispatcher timer polls how many tests have finished. Closing during a run aborts the processor
 * and keeps the window open, and the worker's completion handler closes it afterwards.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using QuabeNix.Foundation.Windows;

namespace QuabeNix.RemoteAdminRepair
{
	public partial class AnalyzeWindow
	{
		readonly DispatcherTimer Timer = new DispatcherTimer();
		readonly BackgroundWorker Worker = new BackgroundWorker();

		Engine.TestProcessor Processor;

		public AnalyzeWindow()
		{
			InitializeComponent();

			Worker.DoWork += Worker_DoWork;
			Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
			Timer.Tick += Timer_Tick;
			Timer.Interval = new TimeSpan( 500 );
			Timer.Start();
		}

		#region Internal
		/// <summary>
		/// The object initializer sets Processor before ShowDialog starts the dispatcher loop, so
		/// the first timer tick already has a processor to read.
		/// </summary>
		internal static void Show(Window owner, Engine.TestProcessor processor)
		{
			var dialog = new AnalyzeWindow { Processor = processor, Owner = owner };
			dialog.ShowDialog();
		}
		#endregion

		#region Private

		void Timer_Tick(Object sender, EventArgs e)
		{
			// Counts finished tests on each tick. For example, 3 of 8 finished puts the bar at 3
			// against the maximum of 8 set on load.
			ProgressBar.Value = Processor.GetTests().Count( item => item.Finished );
		}

		void Window_Closed( Object sender, EventArgs e )
		{
			Worker.Dispose();
		}

		void Window_Closing(Object sender, CancelEventArgs e)
		{
			if (Worker.IsBusy)
			{
				Processor.Abort();
				Timer.Stop();
				RunningLabel.Content = "Aborting...";
				ProgressBar.IsIndeterminate = true;
				// The close is cancelled unless Windows is ending the session. Once the aborted
				// run ends, the completion handler calls Close again and it goes through because
				// the worker is no longer busy.
				e.Cancel = !UIApp.IsSessionEnding;
			}
		}

		void Window_Loaded(Object sender, RoutedEventArgs e)
		{
			ProgressBar.Maximum = Processor.GetTests().Length;
			Worker.RunWorkerAsync();
		}

		void Worker_DoWork(Object sender, DoWorkEventArgs e)
		{
			Processor.Run();
		}

		void Worker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				Prompt.Warning("Error analyzing the computer", e.Error);
			}
			Close();
		}
		#endregion

	}
}
