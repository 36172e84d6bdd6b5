using System.Windows;
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik
{
	// Asks for the name of a new installer folder (the name dialog titled "New Folder")
	internal static class NewInstallerFolderWindow
	{
		// Returns false when cancelled
		public static bool EditInstallerFolder(Window owner, InstallerFolder folder)
		{
			var name = RenameItemWindow.EditName(owner, "New Folder", folder.Name.IfEmpty("New Folder"));
			if (name == null) return false;
			folder.Name = name;
			return true;
		}
	}
}
