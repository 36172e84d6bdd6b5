namespace C1.WPF.DataGrid.Excel {
	/// <summary>
	/// Specifies the format of a file.
	/// </summary>
	public enum ExcelFileFormat {
		/// <summary>
		/// The Excel 97-2003 binary file format.
		/// </summary>
		Xls,

		/// <summary>
		/// The Excel 2007 Open XML file format.
		/// </summary>
		Xlsx,
	}
}
