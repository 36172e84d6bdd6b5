using System;
using System.ComponentModel;
using C1.WPF.DataGrid;

namespace C1.WPF.DataGrid.Excel {
	/// <summary>
	/// Reads values from rows using property get chain.
	/// </summary>
	internal class PropertyChainColumnValueAccessor : BoundColumnValueAccessor {
		private readonly string[] _propChain;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyChainColumnValueAccessor"/> class for a given column.
		/// </summary>
		/// <param name="column">A column to create accessor for.</param>
		public PropertyChainColumnValueAccessor(DataGridBoundColumn column)
			: base(column) {
			// This assumes Binding and Path are non-null. For example, "Order.Customer.Name"
			// becomes three links.
			_propChain = column.Binding.Path.Path.Split('.');
		}

		/// <summary>
		/// This method is called by <see cref="ReadValue"/> method to read values.
		/// </summary>
		/// <param name="row">Item to read value from.</param>
		/// <returns>The read value.</returns>
		protected override object ReadValueImpl(DataGridRow row) {
			return EvaluatePropGetChain(row.DataItem, _propChain);
		}

		private static object EvaluatePropGetChain(object obj, params string[] propChain) {
			if (propChain == null) {
				return obj;
			}

			object currValue = obj;
			foreach (string propName in propChain) {
				// A null at any link, or a missing property, yields null instead of throwing.
				if (currValue == null) {
					return null;
				}
				// TypeDescriptor is used so that properties supplied by custom type descriptors
				// are found, not only CLR properties.
				var prop = TypeDescriptor.GetProperties(currValue)[propName];
				if (prop == null) {
					return null;
				}
				currValue = prop.GetValue(currValue);
			}
			return currValue;
		}
	}
}
