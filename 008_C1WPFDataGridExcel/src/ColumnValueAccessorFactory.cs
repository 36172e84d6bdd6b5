/*
 * Picks how each grid column's cell values are read for export, choosing an accessor from the
 * column's type and, for bound columns, from its binding's converter and path shape.
 */
using System;
using System.Windows.Data;
using C1.WPF.Excel;

namespace C1.WPF.DataGrid.Excel {
	internal static class ColumnValueAccessorFactory {
		public static ColumnValueAccessor CreateAccessor(DataGridColumn column) {
			// These column kinds are read through their displayed cell text, before any binding
			// check.
			if (column is DataGridTemplateColumn || column is DataGridComboBoxColumn) {
				return new CellTextColumnValueAccessor(column);
			}

			var boundColumn = column as DataGridBoundColumn;
			if (boundColumn != null) {
				if (boundColumn.Binding == null) {
					// A bound column with no binding gets an accessor that yields null for every
					// cell.
					return new DummyColumnValueAccessor(column);
				}
				if (boundColumn.Binding.Converter != null) {
					return CreateBindingColumnValueAccessor(boundColumn); // Use regular Binding if Column has Converter.
				}

				// A null or empty path gives Empty, which falls through to a Binding accessor;
				// "Customer.Name" gives PropertyChain, "Items[0]" gives Complex.
				var pathComplexity = ExportUtils.GetBindingPathComplexity(boundColumn.Binding.Path != null ? boundColumn.Binding.Path.Path : null);
				switch (pathComplexity) {
					case ExportUtils.BindingPathComplexity.SingleProperty:
					case ExportUtils.BindingPathComplexity.PropertyChain:
						return new PropertyChainColumnValueAccessor(boundColumn); // Faster to reflect
				}
				return CreateBindingColumnValueAccessor(boundColumn);
			}

			// Columns that are neither these kinds nor bound get no accessor, so callers receive
			// null.
			return null;
		}

		private static BoundColumnValueAccessor CreateBindingColumnValueAccessor(DataGridBoundColumn column) {
			// The ImageSource-typed sink lets the binding produce an image source.
			if (column is DataGridImageColumn) {
				return new BindingColumnValueAccessor<System.Windows.Media.ImageSource>(column);
			}
			return new BindingColumnValueAccessor<object>(column);
		}
	}
}
