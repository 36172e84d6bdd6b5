/*
 * Constant token that holds a Boolean. It is stored as the id byte followed by one value byte and
 * renders as TRUE or FALSE.
 */
using System.IO;
namespace C1.WPF.Excel.Tokens
{
    internal class BooleanToken : ConstantToken
    {
        private bool _value;
        public BooleanToken(C1XLBook book) : base(book)
        {
        }
        public BooleanToken(C1XLBook book, bool value) : base(book)
        {
            _value = value;
        }

        public bool Value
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
        /// One id byte plus the single byte that BinaryWriter uses for a bool.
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
                return TokenType.Bool;
            }
        }

        public override void Read(BinaryReader br)
        {
            base.Read(br);
            // Any nonzero byte reads as true, and Write stores the value back as 1 or 0.
            _value = br.ReadBoolean();
        }
        public override void Write(BinaryWriter bw)
        {
            base.Write(bw);
            bw.Write(_value);
        }
        public override string ToString()
        {
            return _value ? "TRUE" : "FALSE";
        }
    }
}
