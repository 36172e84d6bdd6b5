/*
 * Reads BIFF records and decodes their payloads into numbers and strings. Records come either from
 * a main stream, where each starts with a two-byte code and a two-byte length, or from an opaque
 * record list. Read loads the next record into _buf and exposes it through _stream, while _code
 * and _size describe it. The typed readers all go through ReadBytes, which loads the following
 * record when a value runs past the end of the current one, so values and strings may span record
 * boundaries. PeekCode looks ahead without consuming a record.
 */
using System;
using System.IO;
using System.Text;

namespace C1.WPF.Excel
{
    //----------------------------------------------------------------------
    // BIFF file reader
    //
    internal class BiffReader
    {
        // ** fields (public for convenience)
        internal Stream _mainStream;
        /// <summary>
        /// Payload of the current record; Position and every read go through it.
        /// </summary>
        internal Stream _stream;
        internal ushort _code;
        /// <summary>
        /// Payload length of the current record; ReadBytes compares it with Position to tell how
        /// much is left.
        /// </summary>
        internal short _size;       // should be 'readonly', but... well... it's internal.
        /// <summary>
        /// In main-stream mode this is reused across records when it is large enough, so it may be
        /// longer than _size and its contents change on the next Read; use CopyBuffer to keep a
        /// payload.
        /// </summary>
        internal byte[] _buf;
        internal OpaqueRecordList _opaqueTable;

        //** constructor
        internal BiffReader(Stream stream)
        {
            _mainStream = _stream = stream;
        }
        /// <summary>
        /// Wraps a stream that holds a single record payload, with its code given, so the fields
        /// can be read without a record header.
        /// </summary>
        internal BiffReader(Stream stream, BiffCode code)
        {
            _stream = stream;
            _code = (ushort)code;
            _size = (short)stream.Length;
        }
        internal BiffReader(Stream stream, OpaqueRecordList opaqueTable)
        {
            // Records come from the list; the current record's code and this stream's length
            // describe the first payload.
            _stream = stream;
            _opaqueTable = opaqueTable;
            _code = (ushort)opaqueTable.CurrentRecord.Code;
            _size = (short)stream.Length;
        }

        //** private fields
        static Encoding _encoding;
        /// <summary>
        /// Uses code page 1252 for 8-bit text, falling back to the platform default when that code
        /// page can't be loaded.
        /// </summary>
        static BiffReader()
        {
            try
            {
                _encoding = Encoding.GetEncoding(1252);
            }
            catch
            {
                _encoding = Encoding.Default;
            }
        }

        //** methods
        internal void Read()
        {
            if (_opaqueTable != null)
            {
                // opaque section
                OpaqueRecord record = _opaqueTable.NextRecord();
                _code = (ushort)record.Code;
                // remove record header from buffer
                if (_code == 0x0866)
                {
                    // Records with code 0x0866 carry 14 leading header bytes that are dropped, so
                    // a 20-byte buffer gives a 6-byte payload. Shorter buffers, and payloads too
                    // long for a short, are rejected.
                    if (record.Buffer.Length < 14 || record.Buffer.Length - 14 > short.MaxValue)
                        throw new InvalidDataException("Invalid BIFF record size.");
                    _size = (short)(record.Buffer.Length - 14);
                    _buf = new byte[_size];
                    Array.Copy(record.Buffer, 14, _buf, 0, _size);
                }
                else
                {
                    _buf = record.Buffer;
                    if (_buf.Length > short.MaxValue)
                        throw new InvalidDataException("Invalid BIFF record size.");
                    _size = (short)_buf.Length;
                }
                _stream = new MemoryStream(_buf, 0, _size);
            }
            else
            {
                // internal biff data
                _code = (ushort)(_mainStream.ReadByte() + (_mainStream.ReadByte() << 8));
                int lo = _mainStream.ReadByte();
                int hi = _mainStream.ReadByte();
                // A length byte past the end of the stream gives size 0 rather than a negative
                // length.
                int size = (lo < 0 || hi < 0) ? 0 : lo + (hi << 8);
                if (size > short.MaxValue)
                    throw new InvalidDataException("Invalid BIFF record size.");
                _size = (short)size;
                // An empty record leaves _buf and _stream as they were; with _size at 0, nothing
                // is counted as left to read.
                if (_size > 0)
                {
                    if (_buf == null || _buf.Length < _size)
                        _buf = new byte[_size];
                    _mainStream.Read(_buf, 0, _size);
                    _stream = new MemoryStream(_buf, 0, _size);
                }
            }
        }
        /// <summary>
        /// Returns a copy of only the first _size bytes, which stays valid after the reused _buf
        /// changes.
        /// </summary>
        internal byte[] CopyBuffer()
        {
            byte[] rv = new byte[_size];
            Array.Copy(_buf, rv, rv.Length);
            return rv;
        }
        /// <summary>
        /// Returns the next record's code without consuming it. The list index is saved and
        /// restored, or the main stream is rewound by the two code bytes, which needs a seekable
        /// stream. The end of the opaque list is reported as BOF.
        /// </summary>
        internal BiffCode PeekCode()
        {
            if (_opaqueTable != null)
            {
                int idx = _opaqueTable._currentIndex;
                OpaqueRecord record = _opaqueTable.NextRecord();
                _opaqueTable._currentIndex = idx;
                return record == null ? BiffCode.BOF : record.Code;
            }
            else
            {
                BiffCode code = (BiffCode)(ushort)(_mainStream.ReadByte() + (_mainStream.ReadByte() << 8));
                _mainStream.Position -= 2;
                return code;
            }
        }
        internal BiffCode Code
        {
            get { return (BiffCode)_code; }
        }
        internal short Size
        {
            get { return _size; }
        }
        /// <summary>
        /// Offset within the current record's payload, not within the main stream.
        /// </summary>
        internal long Position
        {
            get { return _stream.Position; }
            set
            {
                _stream.Position = value;
            }
        }
        internal byte ReadByte()
        {
            // When the current record is used up, the next record is loaded first, so the byte
            // comes from it.
            if (Size - Position < 1)
                Read();
            return (byte)_stream.ReadByte();
        }
        internal byte[] ReadBytes(int count)
        {
            return ReadBytes(count, true);
        }
        /// <summary>
        /// Collects count bytes in chunks of at most 8224, taking from the current record what is
        /// left (_size minus Position). If the record runs out first, the next record is loaded
        /// when readContinue is true; otherwise fewer bytes are returned. Example: count 10 with 4
        /// left reads 4, loads the next record, then reads 6.
        /// </summary>
        internal byte[] ReadBytes(int count, bool readContinue)
        {
            using (MemoryStream ms = new MemoryStream(count))
            {
                byte[] buf = new byte[Math.Min(count, 8224)];
                while (true)
                {
                    int avail = Math.Max(0, _size - (int)Position);
                    int n = Math.Min(Math.Min(count, avail), buf.Length);
                    n = _stream.Read(buf, 0, n);
                    ms.Write(buf, 0, n);
                    count -= n;
                    if (count <= 0)
                        break;
                    // Data remains in this record, so keep reading from it.
                    if (n > 0 && n < avail)
                        continue;
                    if (!readContinue)
                        break;
                    ReadContinue();
                }
                return ms.ToArray();
            }
        }
        private void ReadContinue()
        {
            // In main-stream mode, reaching the end of the stream throws instead of parsing a
            // header from missing bytes.
            if (_opaqueTable == null && _mainStream.Position >= _mainStream.Length)
                throw new EndOfStreamException();
            Read();
        }
        /// <summary>
        /// The integer and double readers decode little-endian values from ReadBytes, so a value
        /// split across two records is still joined correctly.
        /// </summary>
        internal short ReadInt16()
        {
            using (MemoryStream ms = new MemoryStream(ReadBytes(2)))
            using (BinaryReader br = new BinaryReader(ms))
                return br.ReadInt16();
        }
        internal int ReadInt32()
        {
            using (MemoryStream ms = new MemoryStream(ReadBytes(4)))
            using (BinaryReader br = new BinaryReader(ms))
                return br.ReadInt32();
        }
        internal ushort ReadUInt16()
        {
            using (MemoryStream ms = new MemoryStream(ReadBytes(2)))
            using (BinaryReader br = new BinaryReader(ms))
                return br.ReadUInt16();
        }
        internal uint ReadUInt32()
        {
            using (MemoryStream ms = new MemoryStream(ReadBytes(4)))
            using (BinaryReader br = new BinaryReader(ms))
                return br.ReadUInt32();
        }
        internal double ReadDouble()
        {
            using (MemoryStream ms = new MemoryStream(ReadBytes(8)))
            using (BinaryReader br = new BinaryReader(ms))
                return br.ReadDouble();
        }
        internal double ReadRK()
        {
            return ToRK(ReadInt32());
        }
        internal string ReadString()
        {
            return ReadString(null, false, -1);
        }
        internal string ReadString(bool byteLength)
        {
            return ReadString(null, true, -1);
        }
        internal string ReadString(int len)
        {
            return ReadString(null, false, len);
        }
        internal string ReadString(C1XLBook book)
        {
            return ReadString(book, false, -1);
        }

        internal ushort ReadIXFE()
        {
            return ReadUInt16();
        }

        //** private methods
        private string ReadString(C1XLBook book, bool bytesNeeded, int len)
        {
            // EMPTY STRING
            if (_size == 0)
                return string.Empty;

            // LENGTH
            if (len < 0)
                len = bytesNeeded ? ReadByte() : ReadUInt16();

            // OPTION FLAGS
            byte options = ReadByte();
            // Bit 0x01 selects two bytes per character, 0x08 adds a two-byte run count, and 0x04
            // adds a four-byte count of extra data that is skipped later.
            bool unicode = (options & 0x01) != 0;
            bool hasRichText = (options & 0x08) != 0;
            bool hasAsianText = (options & 0x04) != 0;

            // Rich-Text
            int runLengths = hasRichText ? ReadInt16() : 0;

            // Asian Text
            int cbExtRst = hasAsianText ? ReadInt32() : 0;

            // Text
            string text = ReadText(unicode, len);
            // Text shorter than len means the characters continue in the next record. That record
            // starts with its own option byte, so the recursive call reads new flags and may
            // switch between 8-bit and Unicode. For len 10 with 6 characters read, it asks for 4.
            if (text.Length < len)
            {
                ReadContinue();
                text += ReadString(book, bytesNeeded, len - text.Length);
            }

            // Rich-Text run lengths
            if (runLengths > 0 && book != null)
            {
                // Each run is a pair of 16-bit values. When a book is given, the runs and text are
                // combined, and the string is returned as RTF instead of plain text.
                XLRichText richText = new XLRichText(book);
                for (int i = 0; i < runLengths; i++)
                {
                    richText.Runs.Add(ReadUInt16(), ReadUInt16());
                }
                richText.Text = text;
                text = richText.Rtf;
            }

            // Asian Text   (ignored)
            if (cbExtRst > 0)
            {
                ReadBytes(cbExtRst);
            }

            // all done
            return text;
        }
        /// <summary>
        /// Reads len characters (2*len bytes when unicode) without crossing into the next record,
        /// so the result can be shorter than len at a record boundary.
        /// </summary>
        internal string ReadText(bool unicode, int len)
        {
            // byte or wide char array
            byte[] buf = ReadBytes(unicode ? 2 * len : len, false);

            // convert to string
            return !unicode
                ? _encoding.GetString(buf)
                : Encoding.Unicode.GetString(buf);
        }
        /// <summary>
        /// Bit 1 marks a signed integer held in the upper 30 bits. Otherwise those 30 bits become
        /// the high 32 bits of a double whose low bits are zero. Bit 0 then divides by 100.
        /// Example: 403 is an integer, 403 &gt;&gt; 2 = 100, and bit 0 gives 1.0.
        /// </summary>
        internal static double ToRK(int rk)
        {
            double d = 0.0;

            // Integer ? 
            if ((rk & 0x02) != 0)
            {
                // The arithmetic shift keeps the sign of negative integers.
                d = rk >> 2;
            }

            // Float?
            else
            {
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                // BinaryWriter is little-endian, so the zero fills the low four bytes and the
                // masked value fills the high four.
                bw.Write(0);
                bw.Write(unchecked((int)rk & (int)~0x03));
                ms.Position = 0;
                BinaryReader br = new BinaryReader(ms);
                d = br.ReadDouble();
            }

            // Convert?
            if ((rk & 0x01) != 0)
            {
                d /= 100.0;
            }

            // Done
            return d;
        }
    }
}
