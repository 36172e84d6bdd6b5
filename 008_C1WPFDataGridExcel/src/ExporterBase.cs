/*
 * Keeps a source grid and its save options and, during construction, builds an export source
 * context from them through an overridable factory. Subclasses supply the stream export, and the
 * file-name overload opens a file and hands it to that export.
 */
using System.IO;
using C1.WPF.Excel;
using C1.WPF.DataGrid.Excel;

namespace C1.WPF.DataGrid.Excel
{
    internal abstract class ExporterBase
    {
        private readonly C1.WPF.DataGrid.C1DataGrid _dataGrid;
        private readonly SaveOptions _options;

        /// <summary>
        /// Creates new instance of ExporterBase.
        /// </summary>
        /// <param name="dataGrid">
        /// Source C1DataGrid.
        /// </param>        
        /// <param name="options">
        /// Save options.
        /// </param>
        public ExporterBase(C1.WPF.DataGrid.C1DataGrid dataGrid, SaveOptions options)
        {
            _dataGrid = dataGrid;
            _options = options;
            // An override of CreateSourceContext runs here, before the derived constructor body,
            // so it can rely only on its arguments.
            _sourceContext = CreateSourceContext(dataGrid, options);
        }

        #region public interface
        public abstract void Export(Stream stream);

        public void Export(string fileName)
        {
            // FileMode.Create overwrites an existing file, and the using block closes the file
            // even if Export throws.
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                Export(stream);
            }
        }
        #endregion

        /// <summary>
        /// Source C1DataGrid.
        /// </summary>
        public C1.WPF.DataGrid.C1DataGrid DataGrid
        {
            get { return _dataGrid; }
        }

        /// <summary>
        /// Save options
        /// </summary>
        public SaveOptions Options
        {
            get { return _options; }
        }

        private readonly ExportSourceContext _sourceContext;

        public ExportSourceContext SourceContext
        {
            get { return _sourceContext; }
        }       

        /// <summary>
        /// By default the context is built directly from the grid and options, and overrides can
        /// return a different context.
        /// </summary>
        protected virtual ExportSourceContext CreateSourceContext(C1.WPF.DataGrid.C1DataGrid dataGrid, SaveOptions options)
        {
            return new ExportSourceContext(dataGrid, options);
        }
    }
}
