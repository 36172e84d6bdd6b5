using C1.WPF.Excel;

namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// Specifies the format of a file.
	/// </summary>
	public enum FileFormat
	{
		/// <summary>
		/// The Excel 2007 Open XML file format.
		/// </summary>
		Xlsx = 0,

		/// <summary>
		/// The Excel 97-2003 binary file format.
		/// </summary>
		Xls = 1
	}
}
