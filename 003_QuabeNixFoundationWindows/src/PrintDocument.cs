using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace QuabeNix.Foundation.Windows
{
    /// <summary>
    /// A titled document that can be printed (after the print dialog) or previewed; the document handed on by
    /// <see cref="PrintingExtensions.AddPrinting" /> to the Print and PrintPreview commands.
    /// </summary>
    public class PrintDocument
    {
        public PrintDocument(string title, FlowDocument document)
        {
            Title = title;
            Document = document;
        }

        public FlowDocument Document { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// Shows the print dialog and prints the document on the chosen printer.
        /// </summary>
        public void PrintDialog()
        {
            var dialog = new System.Windows.Controls.PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                Document.PageWidth = dialog.PrintableAreaWidth;
                Document.PageHeight = dialog.PrintableAreaHeight;
                Document.ColumnWidth = dialog.PrintableAreaWidth;
                dialog.PrintDocument(((IDocumentPaginatorSource)Document).DocumentPaginator, Title);
            }
        }

        /// <summary>
        /// Shows the document page by page in a window over the active window.
        /// </summary>
        public void PrintPreview()
        {
            var window = new Window
            {
                Title = Title,
                Width = 800,
                Height = 600,
                Content = new FlowDocumentReader { Document = Document, ViewingMode = FlowDocumentReaderViewingMode.Page }
            };
            window.ShowDialog(UIApp.App.GetActiveWindow());
        }
    }
}
