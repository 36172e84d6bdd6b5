// Stand-in for System.Data.SqlServerCe.SqlCeCommand (Microsoft SQL Server Compact): runs its text on the SQLite connection.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : IDisposable
    {
        private readonly DbCommand _command;

        internal SqlCeCommand(DbCommand command)
        {
            _command = command;
        }

        public string CommandText
        {
            get { return _command.CommandText; }
            set { _command.CommandText = value; }
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(_command.ExecuteReader());
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
