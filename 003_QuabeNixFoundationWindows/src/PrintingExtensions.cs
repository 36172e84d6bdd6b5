/*
 * Lets callers mark elements as printable or not, converts a C1DataGrid into a print table, and
 * wires the Print and PrintPreview commands to a document factory. The IsPrintable attached
 * property defaults to true and, on each change, raises one static event shared by all elements.
 * ToRenderTable reads that flag to skip columns. AddPrinting calls the supplied generator anew on
 * every command execution. The Add helpers create render objects bound to the parent's document
 * and attach them as children, so content can be built in nested calls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using C1.C1Preview;
using C1.WPF.DataGrid;

namespace QuabeNix.Foundation.Windows
{
    /// <summary>
    /// 打印扩展方法。
    /// </summary>
    public static class PrintingExtensions
    {
        /// <summary>
        /// 获取指定元素的IsPrintable标记的值。
        /// </summary>
        /// <param name="element">指定元素。</param>
        /// <returns>返回元素是否可以打印。</returns>
        public static bool GetIsPrintable(this DependencyObject element)
        {
            return (bool)element.GetValue(IsPrintableProperty);
        }

        /// <summary>
        /// 设置指定元素IsPrintable标记的值。
        /// </summary>
        /// <param name="element">指定元素。</param>
        /// <param name="value">新值。</param>
        public static void SetIsPrintable(this DependencyObject element, bool value)
        {
            element.SetValue(IsPrintableProperty, value);
        }

        /// <summary>
        /// 表示IsPrintable属性的附属属性。
        /// </summary>
        public static readonly DependencyProperty IsPrintableProperty = DependencyProperty.RegisterAttached("IsPrintable", typeof(bool),
            typeof(PrintingExtensions), new FrameworkPropertyMetadata(true, OnPrintableChanged));

        /// <summary>
        /// 当IsPrintable属性值发异变化时发生。
        /// </summary>
        public static event DependencyPropertyChangedEventHandler IsPrintableChanged;
        /// <summary>
        /// 触发IsPrintableChanged事件。
        /// </summary>
        /// <param name="d">属性对象。</param>
        /// <param name="e">包含事件数据的事件数据。</param>
        private static void OnPrintableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The event is static, so one subscriber hears changes from every element; the null
            // check skips raising it when nobody has subscribed.
            if (IsPrintableChanged != null)
                IsPrintableChanged(d, e);
        }

        /// <summary>
        /// 将C1DataGrid控件及其单元格转换为渲染表格（RenderTable）。
        /// </summary>
        /// <param name="grid">C1DataGrid控件。</param>
        /// <returns>返回转换的渲染表格对象。</returns>
        public static RenderTable ToRenderTable(this C1DataGrid grid)
        {
            // Only visible columns whose IsPrintable value is true reach the table, so setting the
            // flag to false on a column drops it from printed output.
            var columns = grid.GetVisibleColumns().Where(GetIsPrintable).ToList();
            // One extra row is reserved at index 0 for the column headers; data rows start at
            // index 1.
            var table = new RenderTable(grid.Rows.Count + 1, columns.Count);
            var i = 0;
            var totalWidth = columns.Sum(item => item.ActualWidth);
            foreach (var column in columns)
            {
                table.Cells[0, i].Text = column.GetExportHeader();
                table.Cells[0, i].Style.FontBold = true;
                // Each width is the column's share of the total actual width, e.g. widths 100 and
                // 300 give 0.25 and 0.75 of the table width.
                table.Cols[i].Width = new Unit(column.ActualWidth / totalWidth, DimensionEnum.Width);
                // Marking row group 0 with length 1 as a page header repeats the header row on
                // each printed page; it is set on every column pass but has the same effect each
                // time.
                table.RowGroups[0, 1].PageHeader = true;
                var j = 1;
                foreach (var row in grid.Rows)
                {
                    table.Cells[j, i].Text = column.GetExportValue(row);
                    // Shading falls on odd table rows, and since data starts at row 1, the first,
                    // third, fifth data rows get the light grey background.
                    if (j.IsOdd())
                        table.Rows[j].Style.BackColor = Color.FromRgb(250, 250, 250);
                    j++;
                }
                i++;
            }
            return table;
        }

        /// <summary>
        /// 为控件添加打印和打印预览命令的实现。
        /// </summary>
        /// <param name="element">指定元素。</param>
        /// <param name="documentGenerator">文档生成委托。</param>
        public static void AddPrinting(this FrameworkElement element, Func<PrintDocument> documentGenerator)
        {
            // Existing Print and PrintPreview bindings are removed first, so calling this again
            // replaces the handlers instead of adding a second set.
            element.CommandBindings.RemoveWhere(item => item.Command.IsOneOf(ApplicationCommands.Print, ApplicationCommands.PrintPreview));
            var binding = new CommandBinding(ApplicationCommands.Print);
            binding.Executed += (sender, e) =>
            {
                Prompt.ShowWaitPointer();
                try
                {
                    // The generator runs on each execution, so every print gets a freshly built
                    // document reflecting current data.
                    documentGenerator().PrintDialog();
                }
                catch (Exception ex)
                {
                    // Failures while building or printing are shown as a warning instead of
                    // propagating out of the command handler.
                    Prompt.Warning(ex);
                }
            };
            element.CommandBindings.Add(binding);
            binding = new CommandBinding(ApplicationCommands.PrintPreview);
            binding.Executed += (sender, e) =>
            {
                Prompt.ShowWaitPointer();
                try
                {
                    documentGenerator().PrintPreview();
                }
                catch (Exception ex)
                {
                    Prompt.Warning(ex);
                }
            };
            element.CommandBindings.Add(binding);
        }

        /// <summary>
        /// 向渲染元素添加表格。
        /// </summary>
        /// <param name="element">指定渲染元素。</param>
        /// <returns>返回新添加的表格对象。</returns>
        public static RenderTable AddTable(this RenderObject element)
        {
            // The table is created against the parent's document before being added as a child,
            // keeping it in the same document as its container.
            var table = new RenderTable(element.Document);
            element.Children.Add(table);
            return table;
        }

        /// <summary>
        /// 向渲染元素添加段落。
        /// </summary>
        /// <param name="element">指定渲染元素。</param>
        /// <returns>返回新添加的段落对象。</returns>
        public static RenderParagraph AddParagraph(this RenderObject element)
        {
            var paragraph = new RenderParagraph(element.Document);
            element.Children.Add(paragraph);
            return paragraph;
        }

        /// <summary>
        /// 向渲染元素添加文本。
        /// </summary>
        /// <param name="element">指定渲染元素。</param>
        /// <returns>返回新添加的文本对象。</returns>
        public static RenderText AddText(this RenderObject element)
        {
            var text = new RenderText(element.Document);
            element.Children.Add(text);
            return text;
        }

        /// <summary>
        /// 向段落添加文本。
        /// </summary>
        /// <param name="paragraph">指定段落。</param>
        /// <param name="text">文本内容。</param>
        /// <returns>返回新添加的文本对象。</returns>
        public static ParagraphText AddText(this RenderParagraph paragraph, string text)
        {
            var p = new ParagraphText(text);
            // The text goes into the paragraph's content list, so repeated calls append runs in
            // order within the same paragraph.
            paragraph.Content.Add(p);
            return p;
        }
    }
}
