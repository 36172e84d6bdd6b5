// Stand-in for ComponentOne's C1.WPF.DataGrid event and filter types (C1.WPF.DataGrid.dll, third-party): DataGridColumnEventArgs,
// the sort and filter event args, DataGridColumnValue<T> and DataGridFilterState.
using System;
using System.ComponentModel;
using System.Globalization;

namespace C1.WPF.DataGrid
{
    public class DataGridColumnEventArgs : EventArgs
    {
        public DataGridColumnEventArgs(DataGridColumn column)
        {
            Column = column;
        }

        public DataGridColumn Column { get; private set; }
    }

    public class DataGridSortChangingEventArgs : CancelEventArgs
    {
    }

    public class DataGridSortChangedEventArgs : EventArgs
    {
    }

    public class DataGridFilterChangedEventArgs : EventArgs
    {
        public DataGridFilterChangedEventArgs(DataGridColumnValue<DataGridFilterState>[] newFilteredColumns)
        {
            NewFilteredColumns = newFilteredColumns;
        }

        public DataGridColumnValue<DataGridFilterState>[] NewFilteredColumns { get; private set; }
    }

    public class DataGridColumnValue<T>
    {
        public DataGridColumnValue(DataGridColumn column, T value)
        {
            Column = column;
            Value = value;
        }

        public DataGridColumn Column { get; private set; }

        public T Value { get; private set; }
    }

    /// <summary>A column's filter: the text its values must contain (any case).</summary>
    public class DataGridFilterState
    {
        internal DataGridFilterState(string text)
        {
            Text = text;
        }

        internal string Text { get; private set; }

        internal bool Matches(string value)
        {
            return value != null && CultureInfo.CurrentCulture.CompareInfo.IndexOf(value, Text, CompareOptions.IgnoreCase) >= 0;
        }
    }
}
