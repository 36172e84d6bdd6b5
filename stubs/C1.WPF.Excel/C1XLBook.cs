// Stand-in for ComponentOne's C1.WPF.Excel workbook types (third-party): C1XLBook, XLSheetCollection, XLSheet, XLCell and FileFormat.
// A book holds its sheets in an NPOI HSSF workbook, which writes the .xls (BIFF8) file.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace C1.WPF.Excel
{
    public enum FileFormat
    {
        /// <summary>Excel 97-2003 (.xls).</summary>
        Biff8
    }

    public class C1XLBook
    {
        private readonly HSSFWorkbook _workbook = new HSSFWorkbook();
        private ICellStyle _dateStyle;

        /// <summary>A new book with one empty sheet.</summary>
        public C1XLBook()
        {
            Sheets = new XLSheetCollection(this);
            _workbook.CreateSheet("Sheet1");
        }

        public XLSheetCollection Sheets { get; private set; }

        internal HSSFWorkbook Workbook
        {
            get { return _workbook; }
        }

        internal ICellStyle DateStyle
        {
            get
            {
                if (_dateStyle == null)
                {
                    _dateStyle = _workbook.CreateCellStyle();
                    _dateStyle.DataFormat = _workbook.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
                }
                return _dateStyle;
            }
        }

        /// <summary>Writes the book to <paramref name="fileName" />; Biff8 is the one format this book writes.</summary>
        public void Save(string fileName, FileFormat format)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                _workbook.Write(stream);
            }
        }
    }

    public class XLSheetCollection
    {
        private readonly C1XLBook _book;
        private readonly Dictionary<int, XLSheet> _sheets = new Dictionary<int, XLSheet>();

        internal XLSheetCollection(C1XLBook book)
        {
            _book = book;
        }

        public XLSheet this[int index]
        {
            get
            {
                XLSheet sheet;
                if (!_sheets.TryGetValue(index, out sheet))
                {
                    _sheets[index] = sheet = new XLSheet(_book, _book.Workbook.GetSheetAt(index));
                }
                return sheet;
            }
        }
    }

    public class XLSheet
    {
        private readonly C1XLBook _book;
        private readonly ISheet _sheet;

        internal XLSheet(C1XLBook book, ISheet sheet)
        {
            _book = book;
            _sheet = sheet;
        }

        /// <summary>The cell at a zero-based row and column, made when first asked for.</summary>
        public XLCell this[int row, int col]
        {
            get
            {
                var sheetRow = _sheet.GetRow(row) ?? _sheet.CreateRow(row);
                return new XLCell(_book, sheetRow.GetCell(col) ?? sheetRow.CreateCell(col));
            }
        }
    }

    public class XLCell
    {
        private readonly C1XLBook _book;
        private readonly ICell _cell;

        internal XLCell(C1XLBook book, ICell cell)
        {
            _book = book;
            _cell = cell;
        }

        private static bool IsNumber(object value)
        {
            var code = Type.GetTypeCode(value.GetType());
            return !value.GetType().IsEnum && code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        /// <summary>Sets the cell's value: null, text, a number, a boolean or a date.</summary>
        public object Value
        {
            set
            {
                if (value == null)
                {
                    _cell.SetCellType(CellType.Blank);
                }
                else if (value is bool)
                {
                    _cell.SetCellValue((bool)value);
                }
                else if (value is DateTime)
                {
                    _cell.SetCellValue((DateTime)value);
                    _cell.CellStyle = _book.DateStyle;
                }
                else if (IsNumber(value))
                {
                    _cell.SetCellValue(Convert.ToDouble(value));
                }
                else
                {
                    _cell.SetCellValue(value.ToString());
                }
            }
        }
    }
}
