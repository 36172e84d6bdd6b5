/*
 * Runs an integration server whose commands list the installer database's folders and installers
 * as XML and start a deploy console for a chosen installer. Folders and installers are numbered
 * from 1 in database order. Installer records point to folders by those numbers. DeployTo turns
 * the same installer number back into the installer's own Id for the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using QuabeNix.Foundation;
using QuabeNix.Foundation.Integration;

using Microsoft.Win32;

namespace QuabeNix.QuaneVik
{
	internal class Program : IntegrationServer
	{
		#region Constructors

		private Program() : base(AppInfo.Executing.Version)
		{
		}

		#endregion Constructors

		#region Properties

		private static string ConsoleFileName
		{
			get
			{
				return InstallDir != null ? Path.Combine(InstallDir, "QuaneVikConsole.exe") : null;
			}
		}

		/// <summary>
		/// Falls back to the Wow6432 registry key when the first value is empty; if neither is a
		/// string the result is null, and so is ConsoleFileName.
		/// </summary>
		private static string InstallDir
		{
			get
			{
				var installDir = Registry.GetValue(AppInfo.Executing.ProductRegistryPathLocalMachine, "InstallDir", null) as string;

				if (Types.IsEmpty(installDir))
				{
					installDir = Registry.GetValue(AppInfo.Executing.ProductRegistryPathWow6432LocalMachine, "InstallDir", null) as string;
				}

				return installDir;
			}
		}

		#endregion Properties

		#region Methods
		#region Integration Server Commands - to be invoked via reflection

		[IntegrationCommand]
		public XElement DeployTo(CommandLineArguments args)
		{
			var consoleFileName = ConsoleFileName;

			if (!File.Exists(consoleFileName))
			{
				throw new FileNotFoundException("ZALVOTO Deploy Console not found", consoleFileName);
			}

			var installers = ViewModel.LoadDatabaseFile().Elements("Installer").Select(item => new Installer(item)).ToArray();
			// InstallerId is 1-based, so "3" gives index 2, the third installer. Any index outside
			// the array starts nothing, and null is still returned.
			var index = Types.MakeInt(args["InstallerId"]) - 1;

			if (Types.IsInRange(index, 0, installers.Length - 1))
			{
				var targetsArgument = QuoteArgument(Formatting.FormatWith("targets={0}", args["targets"]));
				var arguments = Formatting.FormatWith("InstallerId={0} {1}", installers[index].Id, targetsArgument);

				var psi = new ProcessStartInfo(consoleFileName, arguments){ UseShellExecute = false };
				Process.Start(psi);
			}

			return null;
		}

		/// <summary>
		/// Leaves non-empty arguments with no whitespace or quotes as they are; otherwise wraps
		/// them in quotes so the console sees one argument. An empty argument becomes "".
		/// </summary>
		private static string QuoteArgument(string argument)
		{
			if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
			{
				return argument;
			}

			var builder = new StringBuilder("\"");
			var backslashes = 0;

			foreach (var c in argument)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}

				if (c == '"')
				{
					// Backslashes before a quote are doubled and one more is added so the quote
					// stays literal, e.g. a\" becomes a\\\".
					builder.Append('\\', backslashes * 2 + 1);
				}
				else
				{
					builder.Append('\\', backslashes);
				}

				builder.Append(c);
				backslashes = 0;
			}

			// Trailing backslashes are doubled so they don't escape the closing quote.
			builder.Append('\\', backslashes * 2);
			builder.Append('"');
			return builder.ToString();
		}

		private static XElement FolderToXml(InstallerFolder folder, int folderId, int? parentId)
		{
			return new XElement("Folder",
									new XElement("FolderId", folderId),
									new XElement("ParentId", parentId),
									new XElement("Name", folder.Name));
		}

		[IntegrationCommand]
		public XElement GetAllFolders()
		{
			var folders = ViewModel.LoadDatabaseFile().Elements("InstallerFolder").Select(item => new InstallerFolder(item)).ToArray();
			var folderMap = new Dictionary<Guid?, int?>();

			var index = 1;

			foreach (var folder in folders)
			{
				// Each folder is given its 1-based position so that a ParentId Guid can be
				// reported as the parent's number.
				folderMap[folder.Id] = index++;
			}

			// Reset so the FolderId written for each folder matches the number stored for it in
			// folderMap.
			index = 1;

			return new XElement("Folders", folders.Select(item => FolderToXml(item, index++, folderMap.GetValue(item.ParentId))));
		}

		[IntegrationCommand]
		public XElement GetAllInstallers()
		{
			var folders = ViewModel.LoadDatabaseFile().Elements("InstallerFolder").Select(item => new InstallerFolder(item));
			var folderMap = new Dictionary<Guid, int?>();

			var index = 1;

			foreach (var folder in folders)
			{
				folderMap[folder.Id] = index++;
			}

			var installers = ViewModel.LoadDatabaseFile().Elements("Installer").Select(item => new Installer(item));

			index = 1;

			// Installers are numbered in the same order DeployTo indexes them, and FolderId uses
			// the GetAllFolders numbering.
			return new XElement("Installer", installers.Select(item => InstallerToXml(item, index++, folderMap.GetValue(item.FolderId))));
		}

		private static XElement InstallerToXml(Installer installer, int installerId, int? folderId)
		{
			return new XElement("Installer",
									new XElement("InstallerId", installerId),
									new XElement("FolderId", folderId),
									new XElement("Name", installer.Name));
		}

		#endregion Integration Server Commands - to be invoked via reflection

		private static void Main(string[] args)
		{
			new Program().Run();
		}
		#endregion Methods
	}
}
