using System.Windows;
using System.Windows.Controls;
using C1.WPF.DataGrid;

namespace C1.WPF.DataGrid.Excel {
	/// <summary>
	/// Reads values from rows using <see cref="DataGridColumn.GetCellText"/>.
	/// </summary>
	internal class CellTextColumnValueAccessor : ColumnValueAccessor {
		/// <summary>
		/// Initializes a new instance of the <see cref="CellTextColumnValueAccessor"/> class for a given column.
		/// </summary>
		/// <param name="column">A column to create accessor for.</param>
		public CellTextColumnValueAccessor(DataGridColumn column)
			: base(column) {
		}

		/// <summary>
		/// This method is called by <see cref="ReadValue"/> method to read values.
		/// </summary>
		/// <param name="row">Item to read value from.</param>
		/// <returns>The read value.</returns>
		protected override object ReadValueImpl(DataGridRow row) {
			return Column.GetCellText(row);
		}
	}
}
