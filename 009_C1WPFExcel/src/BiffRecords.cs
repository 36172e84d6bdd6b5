/*
 * Holds the BOF and STYLE records. Each is built either from given or default values for writing,
 * or from a BiffReader placed at the record's payload. Save writes it back between the BiffWriter
 * Open and Close calls.
 */
namespace C1.WPF.Excel
{
    //----------------------------------------------------------------------
    /// <summary>
    /// BOF record type.
    /// </summary>
    internal class BiffRecordBOF
    {
        private const short _size = 16;
        private short _version;     // always 0x0600
        private short _dt;          // stream type (substream type)
        private short _rupBuild;    // build id
        private short _rupYear;     // build year
        private uint _bfh;       // file history flags; 0x000040C1
        private uint _sfo;       // lowest BIFF version capable of reading the file; 0x00000106

        /// <summary>
        /// Sets the values used when writing a new file; only the substream type depends on the
        /// argument.
        /// </summary>
        internal BiffRecordBOF(StreamType streamType)
        {
            _version = 0x0600;
            _dt = (short)streamType;
            _rupBuild = 0x0DBB;
            _rupYear = 0x7CC;
            _bfh = 0x000040C1;
            _sfo = 0x00000106;  // Lowest version capable of reading the file. XL2K = 0x6
        } 
        internal BiffRecordBOF(BiffReader br)
        {
            _version = br.ReadInt16();
            _dt = br.ReadInt16();
            // Version and substream type are always read. The remaining fields are read only when
            // the record size allows them and otherwise stay zero.
            if (br._size >= 4)
            {
                _rupBuild = br.ReadInt16();
                _rupYear = br.ReadInt16();
            }
            if (br._size >= 16)
            {
                _bfh = br.ReadUInt32();
                _sfo = br.ReadUInt32();
            }
        }
        /// <summary>
        /// Writes all six fields, 2+2+2+2+4+4 = 16 bytes, whatever size the record had when read.
        /// </summary>
        internal void Save(BiffWriter bw)
        {
            bw.Open(BiffCode.BOF);
            bw.Write(_version);
            bw.Write(_dt);
            bw.Write(_rupBuild);
            bw.Write(_rupYear);
            bw.Write(_bfh);
            bw.Write(_sfo);
            bw.Close();
        }
        internal StreamType StreamType
        {
            get { return (StreamType)_dt; }
        }
        internal bool IsExcel97
        {
            get { return _version == 0x600; }
        }
    }

    //----------------------------------------------------------------------
    internal class BiffRecordStyle
    {
        internal ushort _ixfe;
        internal byte _istyBuiltIn;
        internal byte _iLevel;

        /// <summary>
        /// Reads the 4-byte payload: a two-byte XF index, then the built-in style byte and the
        /// level byte.
        /// </summary>
        internal BiffRecordStyle(BiffReader br)
        {
            _ixfe = br.ReadIXFE();
            _istyBuiltIn = br.ReadByte();
            _iLevel = br.ReadByte();
        }
        internal BiffRecordStyle(uint ixfe, int isstyBuiltIn, int iLevel)
        {
            // Narrowing casts keep only the low bits, so an ixfe of 0x10005 becomes 5.
            _ixfe = (ushort)ixfe;
            _istyBuiltIn = (byte)isstyBuiltIn;
            _iLevel = (byte)iLevel;
        }
        internal void Save(BiffWriter bw)
        {
            // Writes the fields in the same order and widths that the reading constructor
            // consumes.
            bw.Open(BiffCode.STYLE);
            bw.Write(_ixfe);
            bw.Write(_istyBuiltIn);
            bw.Write(_iLevel);
            bw.Close();
        }
    }
}
