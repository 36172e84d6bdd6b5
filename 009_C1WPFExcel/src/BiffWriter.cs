/*
 * Builds BIFF records one at a time in memory and writes each to the output stream behind a
 * four-byte header. The header holds the record code and the payload length, each as a low byte
 * followed by a high byte. Open starts a record, the Write methods append to it, and Close emits
 * it, so every Write must fall between an Open and its Close. Strings carry a length prefix, an
 * option byte and optional formatting runs, and long ones spill into CONTINUE records. A static
 * code page 1252 encoding decides whether text can be stored at one byte per character.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace C1.WPF.Excel
{
    //----------------------------------------------------------------------
    // BIFF file writer, usage:
    //
    // open(stream);
    // newRecord(code1, data1)
    // newRecord(code2, data2)
    // newRecord(code3, data3)
    // close(stream);
    //
    internal class BiffWriter
    {
        /// <summary>
        /// _stream receives finished records, while _bw writes into the current record's
        /// MemoryStream and is null between Close and the next Open.
        /// </summary>
        internal Stream _stream;
        internal BinaryWriter _bw;

        /// <summary>
        /// Kept from Open so that Close can put it in the header.
        /// </summary>
        internal ushort _code;

        //** constructor
        internal BiffWriter(Stream stream)
        {
            _stream = stream;
        }
        internal void Open(BiffCode code)
        {
            // open record for writing
            MemoryStream ms = new MemoryStream();
            _bw = new BinaryWriter(ms);
            _code = (ushort)code;
        }
        internal void Close()
        {
            // close record and write it to stream
            MemoryStream ms = _bw.BaseStream as MemoryStream;
            byte[] buffer = ms.ToArray();
            // Only the low 16 bits of the code and of the payload length are written.
            _stream.WriteByte((byte)(_code & 0xff));
            _stream.WriteByte((byte)(_code >> 8));
            _stream.WriteByte((byte)(buffer.Length & 0xff));
            _stream.WriteByte((byte)(buffer.Length >> 8));
            _stream.Write(buffer, 0, buffer.Length);
            _bw = null;
            ms.Close();
        }
        internal void Write(byte value)
        {
            _bw.Write(value);
        }
        internal void Write(byte[] value)
        {
            _bw.Write(value);
        }
        internal void Write(byte[] value, int index, int count)
        {
            _bw.Write(value, index, count);
        }
        internal void Write(short value)
        {
            _bw.Write(value);
        }
        internal void Write(int value)
        {
            _bw.Write(value);
        }
        internal void Write(ushort value)
        {
            _bw.Write(value);
        }
        internal void Write(uint value)
        {
            _bw.Write(value);
        }
        internal void Write(double value)
        {
            _bw.Write(value);
        }
        internal void Write(string value)
        {
            WriteString(null, value, false);
        }
        internal void WriteShortString(string value)
        {
            WriteString(null, value, true);
        }
        internal void Write(C1XLBook book, string value)
        {
            WriteString(book, value, false);
        }
        private void WriteString(C1XLBook book, string value, bool byteLength)
        {
            var runs = new Dictionary<int, int>();
            // RTF is reduced to plain text plus runs only when a book is supplied, otherwise the
            // RTF source is written as ordinary text.
            if (value.StartsWith(@"{\rtf1") && book != null)
            {
                XLRichText richText = new XLRichText(book);
                richText.Rtf = value;
                value = richText.Text;
                runs = richText.Runs;
            }

            // Caps the text at 32767 characters, so a 40000-character string keeps its first
            // 32767.
            if (value.Length > 0x7fff)
                value = value.Substring(0, 0x7fff);

            // decide where text is assumed
            bool ascii = false;
            byte[] buf = GetTextData(value, false, out ascii);

            // This is the data bytes plus the option byte plus a one- or two-byte length, so "abc"
            // in single bytes with a one-byte length needs 3+1+1=5.
            int len = buf.Length + 1 + (byteLength ? 1 : 2);

            // start a CONTINUE record if the string doesn't fit in the current record.
            int space = (int)_bw.BaseStream.Length + len;
            // Starting a CONTINUE here keeps the length prefix, options and first chunk together
            // in one record.
            if (space > 8214)
            {
                Close();
                Open(BiffCode.CONTINUE);
            }

            // Write length
            if (byteLength)
            {
                _bw.Write((byte)(value.Length));
            }
            else
            {
                _bw.Write((short)(value.Length));
            }

            // write text, permit countinue
            int size = 8214;
            int pos = 0;
            // The text goes out in chunks of at most 8214 bytes, and each chunk after the first
            // gets its own CONTINUE record and repeated option byte. For example, 20000 bytes
            // become 8214, 8214 and 3572.
            while (pos == 0 || pos < buf.Length) // an empty string still gets its option flags
            {
                // write CONTINUE
                if (pos > 0)
                {
                    Close();
                    Open(BiffCode.CONTINUE);
                }

                // write text
                int n = Math.Min(size, buf.Length - pos);
                // Bit 0 marks two-byte characters and bit 0x08 marks trailing formatting runs.
                byte options = ascii ? (byte)0 : (byte)1;
                if (runs.Count > 0)
                {
                    options |= 0x08;
                }
                _bw.Write(options);

                if (runs.Count > 0)
                {
                    _bw.Write((ushort)runs.Count);
                }

                _bw.Write(buf, pos, n);
                pos += size;
            }

            // After the text come the runs, each written as two 16-bit values: a key and its
            // dictionary value.
            if (runs.Count > 0)
            {
                foreach (var run in runs.Keys)
                {
                    _bw.Write((ushort)run);
                    _bw.Write((ushort)runs[run]);
                }
            }
        }

        //** private fields
        static Encoding _encoding;
        static BiffWriter()
        {
            try
            {
                // If code page 1252 cannot be obtained, the platform default encoding is used
                // instead.
                _encoding = Encoding.GetEncoding(1252);
            }
            catch
            {
                _encoding = Encoding.Default;
            }
        }

        //** private static helpers

        static byte[] GetTextData(string text, bool unicode, out bool ascii)
        {
            // how to encode data?
            byte[] wc = Encoding.Unicode.GetBytes(text);        // wide char representation
            // Equal lengths mean one code page byte per character, which the loop below then
            // verifies.
            byte[] ansi = _encoding.GetBytes(text);           // ansi byte representation

            // if we're asked for ascii and it can be encoded as such, then return ascii data
            ascii = !unicode && wc.Length == 2 * ansi.Length;

            // check that text can be encoded as ascii
            if (ascii)
            {
                // Single-byte output is kept only if each UTF-16 unit has a zero high byte and a
                // low byte equal to the code page byte. For example, "é" gives E9 00 and E9 and
                // passes, while "€" gives AC 20 and 80 and forces UTF-16.
                for (int i = 0; i < ansi.Length; i++)
                {
                    // compare all wide chars against the ansi bytes
                    if (wc[2 * i] != ansi[i] || wc[2 * i + 1] != 0)
                    {
                        ascii = false;
                        break;
                    }
                }
            }

            // return proper byte representation
            return ascii
                ? ansi
                : wc;
        }
        /// <summary>
        /// Returns true when the text needs two-byte characters.
        /// </summary>
        internal static bool IsUnicode(string text)
        {
            bool ascii;
            GetTextData(text, false, out ascii);
            return !ascii;
        }
        /// <summary>
        /// Writes only the raw character bytes, with no length or option byte. Passing unicode true
        /// forces UTF-16.
        /// </summary>
        internal void WriteText(string text, bool unicode)
        {
            bool ascii;
            byte[] buf = GetTextData(text, unicode, out ascii);
            _bw.Write(buf, 0, buf.Length);
        }
    }
}
