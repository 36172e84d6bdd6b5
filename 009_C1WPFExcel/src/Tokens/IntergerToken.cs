/*
 * Stores an integer formula constant as a fixed three-byte token whose payload is a 16-bit
 * unsigned number.
 */
using System.IO;
namespace C1.WPF.Excel.Tokens
{
    internal class IntergerToken : ConstantToken
    {
        private int _value;
        public IntergerToken(C1XLBook book) : base(book)
        {
        }
        public IntergerToken(C1XLBook book, int value) : base(book)
        {
            _value = value;
        }

        public int Value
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

        public override int Length
        {
            get
            {
                return 3;
            }
        }

        public override TokenType Identifier
        {
            get
            {
                return TokenType.Int;
            }
        }

        public override void Read(BinaryReader br)
        {
            base.Read(br);
            // Read yields 0 to 65535. Write casts to short and keeps only the low 16 bits, so
            // 65535 round-trips as the same bytes and 65536 is written as 0.
            _value = br.ReadUInt16();
        }
        public override void Write(BinaryWriter bw)
        {
            base.Write(bw);
            bw.Write((short)_value);
        }
        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
