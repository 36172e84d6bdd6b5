using System.Windows.Controls;
using System.IO;
using C1.WPF.Excel;
using System.Windows;

namespace C1.WPF.DataGrid.Excel
{
    /// <summary>
    /// Contains the <see cref="C1.WPF.DataGrid.C1DataGrid"/> extension methods for Excel support.
    /// </summary>
    public static class DataGridExtensions
    {
        /// <summary>
        /// Saves the <see cref="C1.WPF.DataGrid.C1DataGrid"/> to Excel (.xls, .xlsx) file format.
        /// </summary>
        /// <param name="datagrid"> The <see cref="C1.WPF.DataGrid.C1DataGrid"/> to save.</param>
        /// <param name="stream">The output stream.</param>
        /// <param name="format">The output <see cref="C1.WPF.DataGrid.Excel.FileFormat"/>.</param>
        public static void Save(this C1DataGrid datagrid, Stream stream, FileFormat format)
        {
            switch (format)
            {
                case FileFormat.Xls:
                    datagrid.Save(stream, new ExcelSaveOptions { FileFormat = ExcelFileFormat.Xls });
                    break;                
                case FileFormat.Xlsx:
                    datagrid.Save(stream, new ExcelSaveOptions { FileFormat = ExcelFileFormat.Xlsx });
                    break;
            }
        }

        /// <summary>
        /// Saves the <see cref="C1.WPF.DataGrid.C1DataGrid"/> to Excel (.xls, .xlsx) file format.
        /// </summary>
        /// <param name="datagrid"> The <see cref="C1.WPF.DataGrid.C1DataGrid"/> to save.</param>
        /// <param name="fileName">The output file name.</param>
        /// <param name="format">The output <see cref="C1.WPF.DataGrid.Excel.FileFormat"/>.</param>
        public static void Save(this C1DataGrid datagrid, string fileName, FileFormat format)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                datagrid.Save(stream, format);
            }
        }

        /// <summary>
        /// Saves the <see cref="C1.WPF.DataGrid.C1DataGrid"/> to Excel (.xls, .xlsx) file format.
        /// </summary>
        /// <param name="datagrid"> The <see cref="C1.WPF.DataGrid.C1DataGrid"/> to save.</param>
        /// <param name="stream">The output stream.</param>
        /// <param name="options">The output save options <see cref="C1.WPF.DataGrid.Excel.ExcelSaveOptions"/>.</param>
        public static void Save(this C1DataGrid datagrid, Stream stream, ExcelSaveOptions options)
        {
            if (options == null) 
                options = new ExcelSaveOptions();
            
            ExporterBase exporter = options.CreateExporter(datagrid);
            exporter.Export(stream);
        }

        /// <summary>
        /// Saves the <see cref="C1.WPF.DataGrid.C1DataGrid"/> to Excel (.xls, .xlsx) file format.
        /// </summary>
        /// <param name="datagrid"> The <see cref="C1.WPF.DataGrid.C1DataGrid"/> to save.</param>
        /// <param name="fileName">The output file name.</param>
        /// <param name="options">The output save options <see cref="C1.WPF.DataGrid.Excel.ExcelSaveOptions"/>.</param>
        public static void Save(this C1DataGrid datagrid, string fileName, ExcelSaveOptions options)
        {
            if (options == null) 
                options = new ExcelSaveOptions();
            
            ExporterBase exporter = options.CreateExporter(datagrid);
            exporter.Export(fileName);
        }
    }
}
