/*
 * Constant token for an error value. It is stored as the id byte plus one code byte and renders as
 * the message that XLCell.GetErrorValue returns for the code.
 */
using System.IO;
namespace C1.WPF.Excel.Tokens
{
    internal class ErrorToken : ConstantToken
    {
        private short _value;
        public ErrorToken(C1XLBook book) : base(book)
        {
        }
        public ErrorToken(C1XLBook book, short value) : base(book)
        {
            _value = value;
        }

        public short Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// One id byte plus one code byte.
        /// </summary>
        public override int Length
        {
            get
            {
                return 2;
            }
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Err;
            }
        }
        
        public override void Read(BinaryReader br)
        {
            base.Read(br);
            _value = br.ReadByte();
        }

        public override void Write(BinaryWriter bw)
        {
            base.Write(bw);
            // Only the low byte of the short is written, so a value above 255 loses its high bits;
            // for example, 0x107 writes 0x07.
            bw.Write((byte)_value);
        }

        public override string ToString()
        {
            return XLCell.GetErrorValue(_value).Message;
        }
    }
}
