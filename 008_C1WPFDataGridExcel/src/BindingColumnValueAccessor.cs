using System.Windows;
using System.Windows.Controls;
using C1.WPF.DataGrid;
using System.Windows.Data;

namespace C1.WPF.DataGrid.Excel {
	/// <summary>
	/// Reads values from rows using <see cref="Binding"/>.
	/// </summary>
	/// <typeparam name="TSink">Hint for type that will be produced by evaluation of the binding.</typeparam>
	internal class BindingColumnValueAccessor<TSink> : BoundColumnValueAccessor {
		private static readonly DependencyProperty ValueSinkProperty = DependencyProperty.Register(
			"ValueSink",
			typeof(TSink),
			typeof(BindingColumnValueAccessor<TSink>),
			new FrameworkPropertyMetadata(default(TSink)));

		/// <summary>
		/// Initializes a new instance of the <see cref="BindingColumnValueAccessor{TSink}"/> class for a given column.
		/// </summary>
		/// <param name="column">A column to create accessor for.</param>
		public BindingColumnValueAccessor(DataGridBoundColumn column)
			: base(column) {
		}

		/// <summary>
		/// This method is called by <see cref="ReadValue"/> method to read values.
		/// </summary>
		/// <param name="row">Item to read value from.</param>
		/// <returns>The read value.</returns>
		protected override object ReadValueImpl(DataGridRow row) {
			var binding = Column.CopyBinding(Column.Binding);
			binding.Mode = BindingMode.OneTime;
			binding.Source = row.DataItem;

			BindingOperations.SetBinding(this, ValueSinkProperty, binding);
			return GetValue(ValueSinkProperty);
		}
	}
}
