using System;
using System.IO;
using System.Xml.Linq;
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik
{
	/// <summary>The installer database part of the view model; no WPF here, as the integration server (011) compiles this file too.</summary>
	public static partial class ViewModel
	{
		/// <summary>The installer database: {ApplicationData}\{Company}\{Product}\Database.xml, the same file for the console and the integration server.</summary>
		public static string DatabaseFileName
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.Executing.CompanyName, AppInfo.Executing.ProductName, "Database.xml"); }
		}

		/// <summary>Reads the database: a root element whose children are the InstallerFolder and Installer elements; no file is an empty database.</summary>
		public static XElement LoadDatabaseFile()
		{
			var fileName = DatabaseFileName;
			return File.Exists(fileName) ? XElement.Load(fileName) : new XElement("Installers");
		}
	}
}
