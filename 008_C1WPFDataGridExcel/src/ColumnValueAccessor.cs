using System.Windows;
using System.Windows.Controls;
using C1.WPF;
using C1.WPF.DataGrid;

namespace C1.WPF.DataGrid.Excel {
	/// <summary>
	/// Abstract class that provides access to cell values of a specified column.
	/// </summary>
	internal abstract class ColumnValueAccessor : DependencyObject {
		/// <summary>
		/// Column of interest.
		/// </summary>
		private readonly DataGridColumn _column;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnValueAccessor"/> class for a given column.
		/// </summary>
		/// <param name="column">A column to create accessor for.</param>
		public ColumnValueAccessor(DataGridColumn column) {
			_column = column;
		}

		/// <summary>
		/// Gets the column for which this accessor was created.
		/// </summary>
		public DataGridColumn Column {
			get { return _column; }
		}

		/// <summary>
		/// Reads the value that is associated with this column and a specified row.
		/// </summary>
		/// <param name="row">The row to get value from.</param>
		/// <returns>
		/// The value that is associated with this column and a specified row.
		/// </returns>
		public object ReadValue(DataGridRow row) {
			try {
				return ReadValueImpl(row);
			} catch {
				return null;
			}
		}

		/// <summary>
		/// This method is called by <see cref="ReadValue"/> method to read values.
		/// </summary>
		/// <param name="row">The item to read value from.</param>
		/// <returns>The read value.</returns>
		protected abstract object ReadValueImpl(DataGridRow row);
	}
}
