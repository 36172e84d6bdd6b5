using System.Collections.Generic;
using C1.WPF.DataGrid;

namespace C1.WPF.DataGrid.Excel {
	/// <summary>
	/// Links DataGrid column object with accessor used to read values from underlying source.
	/// </summary>
	internal class ExportColumn {
		private readonly DataGridColumn _gridColumn;
		private readonly ColumnValueAccessor _valueAccessor;

		public ExportColumn(DataGridColumn gridColumn, ColumnValueAccessor valueAccessor) {
			_gridColumn = gridColumn;
			_valueAccessor = valueAccessor;
		}

		/// <summary>
		/// Gets the reference to column of source <see cref="DataGridColumn"/> object.
		/// </summary>
		public DataGridColumn GridColumn {
			get { return _gridColumn; }
		}

		/// <summary>
		/// Get column value accessor.
		/// </summary>
		private ColumnValueAccessor ValueAccessor {
			get { return _valueAccessor; }
		}

		/// <summary>
		/// Returns value for cell of column represented by current <see cref="ExportColumn"/>.
		/// </summary>
		/// <param name="row">Data source.</param>
		/// <returns>The property value accessed from <paramref name="row"/> for column represented by current <see cref="ExportColumn"/>.</returns>
		public object GetValue(DataGridRow row) {
			return ValueAccessor.ReadValue(row);
		}

		/// <summary>
		/// Returns value for header cell of column represented by current <see cref="ExportColumn"/>.
		/// </summary>
		public string GetHeaderText() {
			return GridColumn.GetColumnText();
		}
	}

	/// <summary>
	/// Represents a strongly typed list of <see cref="ExportColumn"/> objects.
	/// </summary>
	internal class ExportColumnCollection : List<ExportColumn> {
	}
}
