/*
 * Holds a string formula constant and sizes, reads and writes it as a count byte, a flag byte and
 * the characters. It uses one byte per character when all characters are ASCII and UTF-16
 * otherwise. Length and Write apply the same 255-character cut and the same IsUnicode test, so the
 * reported size matches the bytes written.
 */
using System;
using System.IO;
using System.Text;
namespace C1.WPF.Excel.Tokens
{
    internal class StringToken : ConstantToken
    {
        private string _value;
        
        public StringToken(C1XLBook book) : base(book)
        {
        }
        public StringToken(C1XLBook book, string s) : base(book)
        {
            _value = s;
        }

        /// <summary>
        /// A null value is reported as empty, so Length and Write never work on null.
        /// </summary>
        public string Value
        {
            get
            {
                if (_value != null)
                {
                    return _value;
                }
                return string.Empty;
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
                string s = Value;
                s = s.Substring(0, Math.Min(s.Length, 255));
                bool unicode = IsUnicode(s);
                return s.Length * ((unicode ? 2 : 1)) + 3;
            }
        }
        
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Str;
            }
        }

        public override void Read(BinaryReader br)
        {
            base.Read(br);
            int charCount = br.ReadByte();
            // Bit 0 of the flag byte selects UTF-16, at two bytes per character, over Latin-1
            // (code page 28591).
            bool unicode = ((br.ReadByte() & 0x01) != 0);
            byte[] buf = new byte[unicode ? charCount * 2 : charCount];
            br.Read(buf, 0, buf.Length);
            Encoding enc = unicode ? Encoding.Unicode : Encoding.GetEncoding(28591);
            using (MemoryStream ms = new MemoryStream(buf))
            {
                using (StreamReader sr = new StreamReader(ms, enc))
                {
                    _value = sr.ReadToEnd();
                }
            }
        }

        public override void Write(BinaryWriter bw)
        {
            base.Write(bw);
            string s = Value;
            int charCount = s.Length;
            s = s.Substring(0, Math.Min(charCount, 0xff));
            charCount = s.Length;
            bool unicode = IsUnicode(s);
            bw.Write((byte)charCount);
            bw.Write((byte)(unicode ? 0x01 : 0x0));
            // StreamWriter with Encoding.Unicode writes a two-byte byte-order mark first. The
            // buffer therefore holds two extra bytes, and the final write skips them.
            byte[] buf = new byte[unicode ? 2 + charCount * 2 : charCount];
            // For all-ASCII text, UTF-8 gives one byte per character: the same bytes Read decodes
            // as Latin-1.
            Encoding enc = unicode ? Encoding.Unicode : new UTF8Encoding(false);
            using (MemoryStream ms = new MemoryStream(buf))
            {
                using (StreamWriter writer = new StreamWriter(ms, enc))
                {
                    writer.Write(s);
                }
            }
            bw.Write(buf, unicode ? 2 : 0, unicode ? charCount * 2 : charCount);
        }

        public override string ToString()
        {
            // A null _value prints as an empty pair of quotes.
            return '\"' + _value + '\"';
        }

        /// <summary>
        /// Any character above 0x7F, including Latin-1 ones such as é, forces the two-byte form.
        /// </summary>
        private static bool IsUnicode(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] > 0x7f)
                    return true;
            }
            return false;
        }
    }
}
