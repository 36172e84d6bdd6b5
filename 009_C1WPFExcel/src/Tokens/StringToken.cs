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
                bool u = IsUnicode(s);
                return s.Length * ((u ? 2 : 1)) + 3;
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
            int nc = br.ReadByte();
            bool u = ((br.ReadByte() & 0x01) != 0);
            byte[] x = new byte[u ? nc * 2 : nc];
            br.Read(x, 0, x.Length);
            Encoding enc = u ? Encoding.Unicode : Encoding.GetEncoding(28591);
            using (MemoryStream ms = new MemoryStream(x))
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
            int nc = s.Length;
            s = s.Substring(0, Math.Min(nc, 0xff));
            nc = s.Length;
            bool u = IsUnicode(s);
            bw.Write((byte)nc);
            bw.Write((byte)(u ? 0x01 : 0x0));
            byte[] x = new byte[u ? 2 + nc * 2 : nc];
            Encoding enc = u ? Encoding.Unicode : new UTF8Encoding(false);
            using (MemoryStream ms = new MemoryStream(x))
            {
                using (StreamWriter sr = new StreamWriter(ms, enc))
                {
                    sr.Write(s);
                }
            }
            bw.Write(x, u ? 2 : 0, u ? nc * 2 : nc);
        }

        public override string ToString()
        {
            return '\"' + _value + '\"';
        }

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
