/*
 * Constant token that holds a double. It is stored as the id byte followed by the eight-byte value
 * and renders with invariant formatting.
 */
using System.IO;
using System.Globalization;

namespace C1.WPF.Excel.Tokens
{
    internal class NumberToken : ConstantToken
    {
        private double _value;

        public NumberToken(C1XLBook book) : base(book)
        {
        }

        public NumberToken(C1XLBook book, double value) : base(book)
        {
            _value = value;
        }

        public double Value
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
        /// One id byte plus the eight bytes of the double.
        /// </summary>
        public override int Length
        {
            get
            {
                return 9;
            }
        }

        public override TokenType Identifier
        {
            get
            {
                return TokenType.Num;
            }
        }

        public override void Read(BinaryReader br)
        {
            base.Read(br);
            _value = br.ReadDouble();
        }

        public override void Write(BinaryWriter bw)
        {
            base.Write(bw);
            bw.Write(_value);
        }

        public override string ToString()
        {
            // The invariant culture keeps "." as the decimal separator whatever the thread culture
            // is, so 2.5 renders as "2.5" and not "2,5".
            return _value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
