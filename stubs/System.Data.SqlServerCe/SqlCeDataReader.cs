// Stand-in for System.Data.SqlServerCe.SqlCeDataReader (Microsoft SQL Server Compact): reads the SQLite result. The real reader is a
// DbDataReader; callers hand it on as an IDataRecord, so the rest of IDataRecord is passed through as well.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : IDataRecord, IDisposable
    {
        private readonly DbDataReader _reader;

        internal SqlCeDataReader(DbDataReader reader)
        {
            _reader = reader;
        }

        public int FieldCount => _reader.FieldCount;
        public bool Read() => _reader.Read();
        public int GetInt32(int i) => _reader.GetInt32(i);
        public object GetValue(int i) => _reader.GetValue(i);
        public string GetName(int i) => _reader.GetName(i);
        public void Dispose() => _reader.Dispose();

        object IDataRecord.this[int i] => _reader[i];
        object IDataRecord.this[string name] => _reader[name];
        bool IDataRecord.GetBoolean(int i) => _reader.GetBoolean(i);
        byte IDataRecord.GetByte(int i) => _reader.GetByte(i);
        long IDataRecord.GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length) => _reader.GetBytes(i, fieldOffset, buffer, bufferOffset, length);
        char IDataRecord.GetChar(int i) => _reader.GetChar(i);
        long IDataRecord.GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length) => _reader.GetChars(i, fieldOffset, buffer, bufferOffset, length);
        IDataReader IDataRecord.GetData(int i) => ((IDataRecord)_reader).GetData(i);
        string IDataRecord.GetDataTypeName(int i) => _reader.GetDataTypeName(i);
        DateTime IDataRecord.GetDateTime(int i) => _reader.GetDateTime(i);
        decimal IDataRecord.GetDecimal(int i) => _reader.GetDecimal(i);
        double IDataRecord.GetDouble(int i) => _reader.GetDouble(i);
        Type IDataRecord.GetFieldType(int i) => _reader.GetFieldType(i);
        float IDataRecord.GetFloat(int i) => _reader.GetFloat(i);
        Guid IDataRecord.GetGuid(int i) => _reader.GetGuid(i);
        short IDataRecord.GetInt16(int i) => _reader.GetInt16(i);
        long IDataRecord.GetInt64(int i) => _reader.GetInt64(i);
        int IDataRecord.GetOrdinal(string name) => _reader.GetOrdinal(name);
        string IDataRecord.GetString(int i) => _reader.GetString(i);
        int IDataRecord.GetValues(object[] values) => _reader.GetValues(values);
        bool IDataRecord.IsDBNull(int i) => _reader.IsDBNull(i);
    }
}
