using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;

namespace QuabeNix.RemoteAdminRepair
{
	public partial class MainWindow
	{
		readonly BackgroundWorker RepairWorker = new BackgroundWorker();

		Engine.TestProcessor Tests;
		Engine.RepairProcessor Repairs;

		public MainWindow()
		{
			InitializeComponent();

			ComputerText.Text = App.ComputerName ?? "This computer";
			UserNameBox.Text = App.UserName;
			UserNameBox.IsEnabled = PasswordBox.IsEnabled = App.ComputerName != null;

			RepairWorker.DoWork += RepairWorker_DoWork;
			RepairWorker.RunWorkerCompleted += RepairWorker_RunWorkerCompleted;
		}

		/// <summary>
		/// One line of the result list: a test, or a repair that failed.
		/// </summary>
		public class ResultRow
		{
			internal ResultRow(Engine.ProcessorItem item)
			{
				Item = item;
			}

			internal Engine.ProcessorItem Item { get; private set; }

			public String Title { get { return Item.GetTitle(); } }
			public String Error { get { return Item.Error == null ? String.Empty : Item.Error.Message; } }

			public String Result
			{
				get
				{
					if (!Item.Finished)
						return "Not run";
					if (Item.Error != null)
						return "Failed";

					var test = Item as Engine.Test;
					if (test != null && test.GetRepairs().Length > 0)
						return "Needs repair: " + String.Join(", ", test.GetRepairs().Select(repair => repair.GetTitle()));

					return "Passed";
				}
			}
		}

		#region Private

		void ShowItems(IEnumerable<Engine.ProcessorItem> items)
		{
			ResultList.ItemsSource = items.Select(item => new ResultRow(item)).ToArray();
		}

		void Analyze_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !RepairWorker.IsBusy;
		}

		void Analyze_Executed(Object sender, ExecutedRoutedEventArgs e)
		{
			if (App.ComputerName != null)
			{
				// An empty box keeps the password given on the command line (or none: the current logon).
				App.SetAuthentication(UserNameBox.Text, PasswordBox.SecurePassword.Length > 0 ? PasswordBox.SecurePassword : App.Password);
			}

			Tests = new Engine.TestProcessor(App.ComputerName, App.UserName, App.Password);
			AnalyzeWindow.Show(this, Tests);

			ShowItems(Tests.GetTests());
			var failed = Tests.GetTests().Count(test => test.Error != null || !test.Finished);
			var repairs = Tests.GetRepairs().Length;
			StatusText.Text = failed == 0 && repairs == 0
				? "All tests passed."
				: "{0} test(s) failed, {1} repair(s) available.".FormatWith(failed, repairs);
		}

		void Repair_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Tests != null && Tests.GetRepairs().Length > 0 && !RepairWorker.IsBusy;
		}

		void Repair_Executed(Object sender, ExecutedRoutedEventArgs e)
		{
			Repairs = new Engine.RepairProcessor(Tests.GetRepairs());
			Tests = null;
			StatusText.Text = "Repairing...";
			Cursor = Cursors.Wait;
			RepairWorker.RunWorkerAsync();
		}

		void RepairWorker_DoWork(Object sender, DoWorkEventArgs e)
		{
			Repairs.Run();
		}

		void RepairWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
		{
			Cursor = null;
			if (e.Error != null)
			{
				Prompt.Warning("Error repairing the computer", e.Error);
			}

			var failed = Repairs.GetFailedRepairs();
			ShowItems(failed);
			StatusText.Text = failed.Length == 0
				? "All repairs succeeded. Analyze again to check the computer."
				: "{0} repair(s) failed.".FormatWith(failed.Length);
			CommandManager.InvalidateRequerySuggested();
		}

		void Show_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ResultList.SelectedItem != null;
		}

		void Show_Executed(Object sender, ExecutedRoutedEventArgs e)
		{
			var row = (ResultRow)ResultList.SelectedItem;
			var topic = row.Item.GetHelpTopic();

			if (topic != null)
			{
				Documentation.OpenRedirect(topic, null);
				return;
			}

			Prompt.Notify("{0}\r\n\r\nResult: {1}\r\n{2}".FormatWith(row.Title, row.Result, row.Item.Error));
		}

		#endregion
	}
}
