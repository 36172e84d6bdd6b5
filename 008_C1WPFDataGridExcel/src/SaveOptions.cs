using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using C1.WPF.DataGrid.Storable;
using C1.WPF.Excel;

namespace C1.WPF.DataGrid.Excel {
	/// <summary>
	/// Represents export parameters - controls parts of <see cref="C1DataGrid"/> rendered during export.
	/// </summary>
	public abstract class SaveOptions {
		/// <summary>
		/// Creates <see cref="ExporterBase"/> for current <see cref="SaveOptions"/>.
		/// </summary>
		/// <param name="dataGrid">Reference to <see cref="C1DataGrid"/> object that will be exported.</param>
		/// <returns>Instance of <see cref="ExporterBase"/></returns>
		internal abstract ExporterBase CreateExporter(C1DataGrid dataGrid);
	}
}
