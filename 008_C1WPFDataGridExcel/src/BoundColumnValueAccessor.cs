using System.Windows.Controls;

namespace C1.WPF.DataGrid.Excel {
	/// <summary>
	/// Provides functionality common for Binding and PropertyChain based accessors.
	/// </summary>
	internal abstract class BoundColumnValueAccessor : ColumnValueAccessor {
		private readonly DataGridBoundColumn _column;

		public BoundColumnValueAccessor(DataGridBoundColumn column)
			: base(column) {
			_column = column;
		}

		public new DataGridBoundColumn Column {
			get { return _column; }
		}
	}
}
