using System.Windows.Input;
using QuabeNix.Foundation.Windows;

namespace QuabeNix.QuaneVik
{
	public static class Commands
	{
		static Commands()
		{
			GalmeViaCollection = GeneralCommands.NewCommand(typeof(Commands), nameof(GalmeViaCollection));
			AbortDeployment = NewCommand(nameof(AbortDeployment));
			ActiveDirectory = NewCommand(nameof(ActiveDirectory));
			AddItem = NewCommand(nameof(AddItem));
			QuabeNixCollection = NewCommand(nameof(QuabeNixCollection));
			CheckForUpdate = NewCommand(nameof(CheckForUpdate));
			ClearFinished = NewCommand(nameof(ClearFinished));
			Duplicate = NewCommand(nameof(Duplicate), new KeyGesture(Key.Insert, ModifierKeys.Alt));
			EditInstaller = NewCommand(nameof(EditInstaller), new KeyGesture(Key.I, ModifierKeys.Alt | ModifierKeys.Control));
			EnableItem = NewCommand(nameof(EnableItem), new KeyGesture(Key.E, ModifierKeys.Alt | ModifierKeys.Shift));
			ExportComputers = NewCommand(nameof(ExportComputers));
			ExportInstaller = NewCommand(nameof(ExportInstaller), new KeyGesture(Key.E, ModifierKeys.Control));
			ExportTargets = NewCommand(nameof(ExportTargets), new KeyGesture(Key.E, ModifierKeys.Shift | ModifierKeys.Control));
			ImportInstaller = NewCommand(nameof(ImportInstaller), new KeyGesture(Key.I, ModifierKeys.Control));
			ImportTargets = NewCommand(nameof(ImportTargets), new KeyGesture(Key.I, ModifierKeys.Shift | ModifierKeys.Control));
			NewInstaller = NewCommand(nameof(NewInstaller), new KeyGesture(Key.N, ModifierKeys.Control));
			NewInstallerFolder = NewCommand(nameof(NewInstallerFolder), new KeyGesture(Key.N, ModifierKeys.Shift | ModifierKeys.Control));
			RedeployToFailed = NewCommand(nameof(RedeployToFailed));
			Rename = NewCommand(nameof(Rename), new KeyGesture(Key.F2));
			ShowDeploymentStatus = NewCommand(nameof(ShowDeploymentStatus), new KeyGesture(Key.D, ModifierKeys.Control));
			ShowDiagnose = NewCommand(nameof(ShowDiagnose));
			ShowInstaller = NewCommand(nameof(ShowInstaller));
			ShowPreferences = NewCommand(nameof(ShowPreferences), new KeyGesture(Key.OemComma, ModifierKeys.Control, "Ctrl+,"));
			StartDeployment = NewCommand(nameof(StartDeployment), new KeyGesture(Key.D, ModifierKeys.Control));
		}

		public static readonly RoutedUICommand GalmeViaCollection;
		public static RoutedUICommand AbortDeployment { get; private set; }
		public static RoutedUICommand ActiveDirectory { get; private set; }
		public static RoutedUICommand AddItem { get; private set; }
		public static RoutedUICommand QuabeNixCollection { get; private set; }
		public static RoutedUICommand CheckForUpdate { get; private set; }
		public static RoutedUICommand ClearFinished { get; private set; }
		public static RoutedUICommand Duplicate { get; private set; }
		public static RoutedUICommand EditInstaller { get; private set; }
		public static RoutedUICommand EnableItem { get; private set; }
		public static RoutedUICommand ExportComputers { get; private set; }
		public static RoutedUICommand ExportInstaller { get; private set; }
		public static RoutedUICommand ExportTargets { get; private set; }
		public static RoutedUICommand ImportInstaller { get; private set; }
		public static RoutedUICommand ImportTargets { get; private set; }
		public static RoutedUICommand NewInstaller { get; private set; }
		public static RoutedUICommand NewInstallerFolder { get; private set; }
		public static RoutedUICommand RedeployToFailed { get; private set; }
		public static RoutedUICommand Rename { get; private set; }
		public static RoutedUICommand ShowDeploymentStatus { get; private set; }
		public static RoutedUICommand ShowDiagnose { get; private set; }
		public static RoutedUICommand ShowInstaller { get; private set; }
		public static RoutedUICommand ShowPreferences { get; private set; }
		public static RoutedUICommand StartDeployment { get; private set; }

		private static RoutedUICommand NewCommand(string name)
		{
			return new RoutedUICommand(name, name, typeof(Commands));
		}

		private static RoutedUICommand NewCommand(string name, InputGesture keyGesture)
		{
			var result = NewCommand(name);
			result.InputGestures.Add(keyGesture);
			return result;
		}
	}
}
