// Stand-in for System.Data.SqlServerCe.SqlCeConnection (Microsoft SQL Server Compact): opens the "Data Source" file of the
// connection string with SQLite through Mono.Data.Sqlite (Mono's GAC, Debian package libmono-sqlite4.0-cil); the "ssce:" settings are ignored.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection
    {
        private const string SqliteConnectionType =
            "Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";

        private readonly DbConnection _connection;

        public SqlCeConnection(string connectionString)
        {
            var settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // SQL CE fails on a missing file; SQLite would create an empty one.
            var sqlite = new DbConnectionStringBuilder { { "Data Source", settings["Data Source"] }, { "FailIfMissing", "True" } };
            _connection = (DbConnection)Activator.CreateInstance(Type.GetType(SqliteConnectionType, true), sqlite.ConnectionString);
        }

        public void Open()
        {
            _connection.Open();
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(_connection.CreateCommand());
        }
    }
}
