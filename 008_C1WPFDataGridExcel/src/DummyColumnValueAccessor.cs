using System.Windows;
using System.Windows.Controls;
using C1.WPF.DataGrid;

namespace C1.WPF.DataGrid.Excel {
	/// <summary>
	/// Dummy accessor realization - returns null for every row.
	/// </summary>
	internal class DummyColumnValueAccessor : ColumnValueAccessor {
		/// <summary>
		/// Initializes a new instance of the <see cref="DummyColumnValueAccessor"/> class for a given column.
		/// </summary>
		/// <param name="column">A column to create accessor for.</param>
		public DummyColumnValueAccessor(DataGridColumn column)
			: base(column) {
		}

		/// <summary>
		/// This method is called by <see cref="ReadValue"/> method to read values.
		/// </summary>
		/// <param name="row">Item to read value from.</param>
		/// <returns>The read value.</returns>
		protected override object ReadValueImpl(DataGridRow row) {
			return null;
		}
	}
}
