/*
 * Control token that carries a row and a column, each stored after the id byte as an unsigned
 * 16-bit value. It renders as "Shared" followed by the column text and a one-based row number.
 */
using System.IO;
namespace C1.WPF.Excel.Tokens
{
    internal class ExpressionToken : ControlToken
    {
        private int _row;
        private int _col;
        public ExpressionToken(C1XLBook book) : base(book)
        {
        }

        public int Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
            }
        }

        public int Column
        {
            get
            {
                return _col;
            }
            set
            {
                _col = value;
            }
        }

        /// <summary>
        /// Five bytes: one id byte, two row bytes and two column bytes.
        /// </summary>
        public override int Length
        {
            get
            {
                return 5;
            }
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Exp;
            }
        }

        public override void Read(BinaryReader br)
        {
            base.Read(br);
            _row = br.ReadUInt16();
            _col = br.ReadUInt16();
        }

        public override void Write(BinaryWriter bw)
        {
            base.Write(bw);
            // The casts keep only the low 16 bits, so values outside 0 to 65535 do not survive a
            // write and read.
            bw.Write((ushort)_row);
            bw.Write((ushort)_col);
        }

        public override string ToString()
        {
            // The row is held zero-based and shown one-based, so a row of 4 displays as 5 after
            // the column text.
            return string.Format("Shared {0}{1}", CellReference.ColumnToString(_col), _row + 1);
        }
    }
}
