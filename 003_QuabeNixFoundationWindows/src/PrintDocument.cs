using System.Windows;
using System.Windows.Controls;
using C1.C1Preview;

namespace QuabeNix.Foundation.Windows
{
    /// <summary>
    /// A titled document of render objects (built with <see cref="PrintingExtensions" />: AddTable, AddParagraph, ToRenderTable, ...
    /// on <c>Document.Body</c>) that the Print and PrintPreview commands of <see cref="PrintingExtensions.AddPrinting" /> print or preview.
    /// </summary>
    public class PrintDocument
    {
        private static readonly Size PreviewPageSize = new Size(8.5 * 96, 11 * 96);

        public PrintDocument(string title, C1PrintDocument document)
        {
            Title = title;
            Document = document;
        }

        public C1PrintDocument Document { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// Shows the print dialog and prints the document on pages of the chosen printer.
        /// </summary>
        public void PrintDialog()
        {
            var dialog = new System.Windows.Controls.PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                var pages = Document.ToFixedDocument(new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                dialog.PrintDocument(pages.DocumentPaginator, Title);
            }
        }

        /// <summary>
        /// Shows the document on letter-size pages in a window over the active window.
        /// </summary>
        public void PrintPreview()
        {
            var window = new Window
            {
                Title = Title,
                Width = 900,
                Height = 700,
                Content = new DocumentViewer { Document = Document.ToFixedDocument(PreviewPageSize) }
            };
            window.ShowDialog(UIApp.App.GetActiveWindow());
        }
    }
}
