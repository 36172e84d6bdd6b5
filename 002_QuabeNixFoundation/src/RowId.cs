using System;

namespace QuabeNix.Foundation
{
    /// <summary>The rowid of a SQLite row.</summary>
    [Serializable]
    public class RowId
    {
        public RowId(long value)
        {
            Value = value;
        }

        public long Value { get; private set; }

        /// <summary>RowId of a database value; null when the value is empty.</summary>
        public static RowId Create(object value)
        {
            var id = Types.MakeLong0(value);
            return id.HasValue ? new RowId(id.Value) : null;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
