/*
 * Opens a single shared SQL Server Compact connection and keeps it in Current, which stays null
 * until Connect is called. Connect takes the file path from DatabaseFileName, which tries a
 * registry value, then environment variables, then a per-user default. It then builds the
 * connection string from that path with MakeConnectionString.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using QuabeNix.Foundation;
using Microsoft.Win32;

namespace QuabeNix.BriroTro
{
    internal static class Database
    {
        #region Public Properties

        public static SqlCeConnection Current { get; private set; }

        #endregion

        #region Public Methods

        public static void Connect()
        {
            Current = new SqlCeConnection(MakeConnectionString(DatabaseFileName));
            Current.Open();
        }

        #endregion

        #region Private Properties

        private static string DatabaseFileName
        {
            get
            {
                // A registry value wins outright and is returned without checking that the file
                // exists.
                var registeredFileName = Types.MakeString(Registry.GetValue(
                                                   @"HKEY_CURRENT_USER\SOFTWARE\Pelrilor\QuabeNix",
                                                   "Main Database", ""));

                if (registeredFileName != "")
                {
                    return registeredFileName;
                }

                // AADBPath may name the database file itself.
                var dbPath = Types.MakeString(Environment.GetEnvironmentVariable("AADBPath"));
                if (dbPath != "" && File.Exists(dbPath))
                {
                    return dbPath;
                }

                // Otherwise AADBPath is read as a folder and AADBName as the file in it. If both
                // variables are unset, Path.Combine yields an empty string, which the check
                // rejects.
                var dbFile = Path.Combine(Types.MakeString(Environment.GetEnvironmentVariable("AADBPath")),
                                          Types.MakeString(Environment.GetEnvironmentVariable("AADBName")));
                if (dbFile != "" && File.Exists(dbFile))
                {
                    return dbFile;
                }

                // With AADBPath unset this becomes just "Main.sdf", so the existence check looks
                // in the current working directory.
                dbFile = Path.Combine(Types.MakeString(Environment.GetEnvironmentVariable("AADBPath")), "Main.sdf");
                if (dbFile != "" && File.Exists(dbFile))
                {
                    return dbFile;
                }

                // This last fallback is returned without an existence check.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    @"Pelrilor\QuabeNix\Main.sdf");
            }
        }

        #endregion

        #region Private Methods

        private static string MakeConnectionString(string fileName)
        {
            // The temp file directory is the user's temp path. The same 4091 limit is used for the
            // database and temp file size settings, and the lock timeout is 30000 milliseconds.
            return Formatting.FormatWith(
                "Data Source={0};ssce:max database size=4091;ssce:autoshrink threshold=60;ssce:temp file directory={1};ssce:temp file max size=4091;ssce:default lock timeout=30000;",
                fileName, Path.GetTempPath());
        }

        #endregion
    }
}
