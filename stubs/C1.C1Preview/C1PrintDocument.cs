// Stand-in for ComponentOne's C1.C1Preview document model (C1.WPF.C1Report.dll, third-party): C1PrintDocument with its Body of render objects
// (RenderTable, RenderParagraph, RenderText), laid out on pages as a WPF FixedDocument for printing and preview.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace C1.C1Preview
{
    public class C1PrintDocument
    {
        private const double PageMargin = 48;

        public C1PrintDocument()
        {
            Body = new RenderArea(this);
        }

        /// <summary>The content of the document, in reading order.</summary>
        public RenderObject Body { get; private set; }

        /// <summary>
        ///     Lays the body out on pages of <paramref name="pageSize" /> (device-independent pixels) with a half-inch margin; rows of a table
        ///     group marked PageHeader are repeated at the top of each page the table continues on.
        ///     Print it with PrintDialog.PrintDocument(document.DocumentPaginator, …) or show it in a DocumentViewer.
        /// </summary>
        public FixedDocument ToFixedDocument(Size pageSize)
        {
            var width = pageSize.Width - 2 * PageMargin;
            var height = pageSize.Height - 2 * PageMargin;
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = pageSize;
            StackPanel page = null;
            var used = 0d;

            Func<FrameworkElement, double> measure = element =>
            {
                element.Measure(new Size(width, double.PositiveInfinity));
                return element.DesiredSize.Height;
            };

            foreach (var line in Body.GetLines())
            {
                var lineHeight = measure(line.Element);
                if (page == null || (used > 0 && used + lineHeight > height))
                {
                    page = new StackPanel { Width = width };
                    var fixedPage = new FixedPage { Width = pageSize.Width, Height = pageSize.Height };
                    FixedPage.SetLeft(page, PageMargin);
                    FixedPage.SetTop(page, PageMargin);
                    fixedPage.Children.Add(page);
                    var content = new PageContent();
                    ((IAddChild)content).AddChild(fixedPage);
                    document.Pages.Add(content);
                    used = 0;
                    if (line.Header != null)
                    {
                        foreach (var header in line.Header())
                        {
                            used += measure(header);
                            page.Children.Add(header);
                        }
                    }
                }

                page.Children.Add(line.Element);
                used += lineHeight;
            }
            return document;
        }
    }

    /// <summary>One element laid on a page; Header makes the elements to repeat above it when it starts a page.</summary>
    internal class PrintLine
    {
        public PrintLine(FrameworkElement element, Func<IEnumerable<FrameworkElement>> header = null)
        {
            Element = element;
            Header = header;
        }

        public FrameworkElement Element { get; private set; }

        public Func<IEnumerable<FrameworkElement>> Header { get; private set; }
    }

    public abstract class RenderObject
    {
        protected RenderObject(C1PrintDocument document)
        {
            Document = document;
            Children = new RenderObjectCollection(this);
        }

        public C1PrintDocument Document { get; internal set; }

        public RenderObjectCollection Children { get; private set; }

        internal IEnumerable<PrintLine> GetLines()
        {
            return GetOwnLines().Concat(Children.SelectMany(item => item.GetLines()));
        }

        internal abstract IEnumerable<PrintLine> GetOwnLines();
    }

    public class RenderObjectCollection : Collection<RenderObject>
    {
        private readonly RenderObject _parent;

        internal RenderObjectCollection(RenderObject parent)
        {
            _parent = parent;
        }

        protected override void InsertItem(int index, RenderObject item)
        {
            item.Document = _parent.Document;
            base.InsertItem(index, item);
        }
    }

    /// <summary>A container of other render objects (the document body).</summary>
    public class RenderArea : RenderObject
    {
        public RenderArea(C1PrintDocument document) : base(document)
        {
        }

        internal override IEnumerable<PrintLine> GetOwnLines()
        {
            return Enumerable.Empty<PrintLine>();
        }
    }

    public class RenderText : RenderObject
    {
        public RenderText(C1PrintDocument document) : base(document)
        {
        }

        public string Text { get; set; }

        internal override IEnumerable<PrintLine> GetOwnLines()
        {
            yield return new PrintLine(new TextBlock { Text = Text ?? "", TextWrapping = TextWrapping.Wrap });
        }
    }

    public class RenderParagraph : RenderObject
    {
        public RenderParagraph(C1PrintDocument document) : base(document)
        {
            Content = new ParagraphObjectCollection();
        }

        public ParagraphObjectCollection Content { get; private set; }

        internal override IEnumerable<PrintLine> GetOwnLines()
        {
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
            foreach (var item in Content.OfType<ParagraphText>())
            {
                text.Inlines.Add(new Run(item.Text));
            }
            yield return new PrintLine(text);
        }
    }

    public abstract class ParagraphObject
    {
    }

    public class ParagraphText : ParagraphObject
    {
        public ParagraphText(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class ParagraphObjectCollection : Collection<ParagraphObject>
    {
    }
}
