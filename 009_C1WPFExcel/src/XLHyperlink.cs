/*
 * Reads and writes a hyperlink as a cell range followed by a binary link block. Load reads four
 * 16-bit bounds and then hands the stream to GetLoadedLink. Save writes the same bounds followed
 * by the bytes from GetLinkBuffer. Inside the block, an options bit set from GetOptions decides
 * which optional parts follow: description, target frame, then a UNC path or a URL or file entry,
 * then a text mark. Reader and writer must keep that order, because fields are consumed by
 * position.
 */
using System;
using System.Text;
using C1.WPF.Excel;

namespace C1.WPF.Excel
{
	#region XLHyperlink
	internal class XLHyperlink
	{
		#region ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="XLHyperlink"/> class.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="col">The col.</param>
		/// <param name="link">The link.</param>
		internal XLHyperlink(int row, int col, string link)
		{
			// A single cell, so the first and last bounds coincide.
			_rowFirst = _rowLast = row;
			_colFirst = _colLast = col;
			_link = link;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="XLHyperlink"/> class.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="col">The col.</param>
		/// <param name="rows">The rows.</param>
		/// <param name="cols">The cols.</param>
		/// <param name="link">The link.</param>
		internal XLHyperlink(int row, int col, int rows, int cols, string link)
		{
			_rowFirst = row;
			// Counts below 1 are treated as 1, so the range always covers at least one row; row 5
			// with rows 3 gives last row 7, and rows 0 gives last row 5. Columns work the same
			// way.
			_rowLast = row + Math.Max(1, rows) - 1;
			_colFirst = col;
			_colLast = col + Math.Max(1, cols) - 1;
			_link = link;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="XLHyperlink"/> class.
		/// </summary>
		/// <param name="br">The br.</param>
		internal XLHyperlink(BiffReader br)
		{
			Load(br);
		}
        #endregion

        #region auxiliary functionality
        /// <summary>
        /// Gets the link.
        /// </summary>
        public string Link 
        { 
            get 
            {
                return _link;
            } 
        }
        #endregion

		#region implementation
		/// <summary>
		/// Fixed 16-byte markers that are written and compared byte for byte.
		/// </summary>
		static byte[] _guidLinkRecord = 
			new byte[] { 0xd0, 0xc9, 0xea, 0x79, 0xf9, 0xba, 0xce, 0x11, 0x8c, 0x82, 0x00, 0xaa, 0x00, 0x4b, 0xa9, 0x0b };
		static byte[] _guidLinkUrl =
			new byte[] { 0xe0, 0xc9, 0xea, 0x79, 0xf9, 0xba, 0xce, 0x11, 0x8c, 0x82, 0x00, 0xaa, 0x00, 0x4b, 0xa9, 0x0b };
		static byte[] _guidLinkFile =
			new byte[] { 0x03, 0x03, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xc0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 };

		internal int _rowFirst;
		internal int _colFirst;
		internal int _rowLast;
		internal int _colLast;
		internal string _link;
		internal string _description;
		internal string _targetFrame;

		[Flags]
		enum Options
		{
			Link = 0x00000001,
			Absolute = 0x00000002,
			/// <summary>
			/// Description has two bits, and both must be set: the reader tests for both and
			/// GetOptions sets both.
			/// </summary>
			Description = 0x00000004 | 0x00000010,
			TextMark = 0x00000008,
			TargetFrame = 0x00000080,
			UncPath = 0x00000100,
		}

		internal void Load(BiffReader br)
		{
			_rowFirst = br.ReadUInt16();
			_rowLast = br.ReadUInt16();
			_colFirst = br.ReadUInt16();
			_colLast = br.ReadUInt16();

			// The description and target frame are kept so that Save can write them back.
			_link = GetLoadedLink(br, out _description, out _targetFrame);
		}

		/// <summary>
		/// Overload for callers that need only the link text; the description and frame are
		/// discarded.
		/// </summary>
		internal static string GetLoadedLink(BiffReader br)
		{
			string description, targetFrame;
			return GetLoadedLink(br, out description, out targetFrame);
		}

		static string GetLoadedLink(BiffReader br, out string description, out string targetFrame)
		{
			string res = string.Empty;
			description = targetFrame = null;

			// The leading marker is read but not checked, and the 32-bit value after it is
			// skipped.
			byte[] guid = br.ReadBytes(_guidLinkRecord.Length);
			br.ReadInt32();
			Options options = (Options)br.ReadInt32();
			if ((options & Options.Description) == Options.Description)
			{
				int cnt = br.ReadInt32();
				description = ReadText(br, cnt, true);
			}
			if ((options & Options.TargetFrame) == Options.TargetFrame)
			{
				int cnt = br.ReadInt32();
				targetFrame = ReadText(br, cnt, true);
			}
			// A UNC path replaces the moniker; otherwise the Link bit decides whether a moniker
			// marker follows.
			if ((options & Options.UncPath) == Options.UncPath)
			{
				int cnt = br.ReadInt32();
				res = ReadText(br, cnt, true);
			}
			else if ((options & Options.Link) == Options.Link)
			{
				guid = br.ReadBytes(16);
				if (IsEqualGuid(guid, _guidLinkFile))
				{
					int uplevels = br.ReadInt16();
					string prefix = uplevels > 0 ? new StringBuilder().Insert(0, "..\\", uplevels).ToString() : "file:///";
					int proplen = br.ReadInt32();
					byte[] buffPropName = br.ReadBytes(proplen);
					br.ReadBytes(24);
					// When the extended count is positive, the wide file name is used (byteLength
					// / 2 chars, no terminator); otherwise the ANSI bytes read earlier are decoded
					// as ASCII.
					int cntText = br.ReadInt32();
					if (cntText > 0)
					{
						int byteLength = br.ReadInt32();
						br.ReadInt16();
						string file = ReadText(br, byteLength / 2, false);
						res = prefix + file;
					}
					else
						res = prefix + System.Text.Encoding.ASCII.GetString(buffPropName);

				}
				else if (IsEqualGuid(guid, _guidLinkUrl))
				{
					int cnt = br.ReadInt32();
					// The count is in bytes, so it is halved, and anything after the first NUL is
					// dropped.
					res = ReadText(br, cnt / 2, true);
					string[] parts = res.Split(new char[] { '\0' });
					res = parts[0];
				}
			}
			// The mark is appended after "#", so a link and its anchor round-trip as one string.
			if ((options & Options.TextMark) == Options.TextMark)
			{
				int cnt = br.ReadInt32();
				res += "#" + ReadText(br, cnt, true);
			}

			return res;
		}

		internal void Save(BiffWriter bw)
		{
			bw.Write((ushort)_rowFirst);
			bw.Write((ushort)_rowLast);
			bw.Write((ushort)_colFirst);
			bw.Write((ushort)_colLast);

			bw.Write(GetLinkBuffer(_link, _description, _targetFrame));
		}

		internal static byte[] GetLinkBuffer(string link)
		{
			return GetLinkBuffer(link, null, null);
		}

		internal static byte[] GetLinkBuffer(string link, string description, string targetFrame)
		{
			BiffWriter bw = new BiffWriter(null);
			bw.Open(BiffCode.BLANK);

			// guid NLMONIKER
			bw.Write(XLHyperlink._guidLinkRecord);
			// stream version
			bw.Write(0x00000002);

			Options options = GetOptions(link, description, targetFrame);
			bw.Write((int)options);

			if ((options & Options.Description) == Options.Description)
			{
				// Lengths count characters including the terminator that WriteText appends.
				bw.Write(description.Length + 1);
				WriteText(bw, description, true);
			}
			if ((options & Options.TargetFrame) == Options.TargetFrame)
			{
				bw.Write(targetFrame.Length + 1);
				WriteText(bw, targetFrame, true);
			}

			string linkStart = (link != null) ? link : string.Empty;
			string textMark = string.Empty;
			// The last '#' splits the link: "doc.xls#Sheet1!A1" gives linkStart "doc.xls" and
			// textMark "Sheet1!A1". GetOptions sets TextMark whenever a '#' is present, so the
			// split and the flag agree.
			int indexMark = linkStart.LastIndexOf('#');
			if (indexMark > -1)
			{
				textMark = linkStart.Substring(indexMark + 1);
				linkStart = linkStart.Substring(0, indexMark);
			}
			if ((options & Options.UncPath) == Options.UncPath)
			{
				bw.Write(linkStart.Length + 1);
				WriteText(bw, linkStart, true);
			}
			else if ((options & Options.Link) == Options.Link)
			{
				if (XLHyperlink.IsUrl(linkStart))
				{
					// URL Moniker
					bw.Write(XLHyperlink._guidLinkUrl);
					bw.Write(2 * (linkStart.Length + 1));
					WriteText(bw, linkStart, true);
				}
				else if (linkStart.Length > 0)
				{
					// File Moniker
					bw.Write(XLHyperlink._guidLinkFile);
					// Slashes become backslashes, then each leading "..\" is stripped and counted;
					// "../../x.xls" gives uplevels 2 and path "x.xls".
					linkStart = linkStart.Replace('/', '\\');
					int uplevels = 0;
					string filePath = linkStart;
					while (filePath.StartsWith("..\\"))
					{
						filePath = filePath.Substring(3);
						uplevels++;
					}
					bw.Write((short)uplevels);
					// The ANSI path is followed by one zero byte, matching the length
					// ansiPath.Length + 1 written before it.
					byte[] ansiPath = System.Text.Encoding.Default.GetBytes(filePath);
					bw.Write(ansiPath.Length + 1);
					bw.Write(ansiPath);
					bw.Write((byte)0);
					bw.Write(new byte[] { 0xff, 0xff, 0xad, 0xde });
					for (int i = 0; i < 20; i++)
						bw.Write((byte)0);
					// The first count covers the next 4-byte length, the 2-byte value and the
					// UTF-16 path; "x.xls" writes 16, then 10.
					bw.Write(6 + 2 * filePath.Length);
					bw.Write(2 * filePath.Length);
					bw.Write((short)0x0003);
					WriteText(bw, filePath, false);
				}
			}
			if ((options & Options.TextMark) == Options.TextMark)
			{
				bw.Write(textMark.Length + 1);
				WriteText(bw, textMark, true);
			}

			// The assembled bytes are copied out of the writer's underlying memory stream before
			// it is closed.
			System.IO.MemoryStream s = (bw._bw.BaseStream as System.IO.MemoryStream);
			byte[] res = s.ToArray();
			s.Close();

			return res;
		}

		static bool IsEqualGuid(byte[] g1, byte[] g2)
		{
			// Arrays that are not 16 bytes long always compare unequal.
			if (g1.Length != 16 || g2.Length != 16)
				return false;
			for (int i = 0; i < 16; i++)
				if (g1[i] != g2[i])
					return false;
			return true;
		}
		static string ReadText(BiffReader br, int count, bool zeroTerminated)
		{
			char[] res = new char[count];
			for (int i = 0; i < res.Length; i++)
				res[i] = (char)br.ReadUInt16();
			// When zeroTerminated is set, count includes the terminator, so the last unit read is
			// dropped from the string.
			return new string(res, 0, res.Length - (zeroTerminated ? 1 : 0));
		}
		static void WriteText(BiffWriter bw, string text, bool zeroTerminated)
		{
			char[] res = text.ToCharArray();
			for (int i = 0; i < res.Length; i++)
				bw.Write((ushort)res[i]);
			if (zeroTerminated)
				bw.Write((ushort)0);
		}
		static bool IsUrl(string link)
		{
			if (link == null || link.Length == 0)
				return false;
			string linkLow = link.ToLower();
			if (linkLow.StartsWith("http:") ||
				linkLow.StartsWith("https:") ||
				linkLow.StartsWith("mailto:") ||
				linkLow.StartsWith("ftp:") ||
				linkLow.StartsWith("file:"))
				return true;
			if (linkLow.EndsWith("/") ||
			   linkLow.EndsWith(".htm") ||
			   linkLow.EndsWith(".html") ||
			   linkLow.EndsWith(".asp") ||
			   linkLow.EndsWith(".aspx"))
				return true;
			return false;
		}
		/// <summary>
		/// Link is set unless the text starts with "#". "\\srv\share" adds Absolute and UncPath;
		/// "C:\a.xls", "C:/a.xls" and "..\a" add Absolute; "#Sheet1!A1" gets only TextMark.
		/// Description and TargetFrame are set only for non-empty strings, so GetLinkBuffer reads
		/// their lengths only when they exist.
		/// </summary>
		static Options GetOptions(string link, string description, string targetFrame)
		{
			if (link == null)
				link = string.Empty;
			Options res = (Options)0;
			if (!link.StartsWith("#"))
				res |= Options.Link;
			if (link.StartsWith(@"\\"))
				res |= Options.Absolute | Options.UncPath;
			if (link != null && link.IndexOf("#") > -1)
				res |= Options.TextMark;
			if (IsUrl(link))
				res |= Options.Absolute;
			if (link.Length >= 3 && link[1] == ':')
				if (link[2] == '\\' || link[2] == '/')
					res |= Options.Absolute;
			if (link.Length >= 3 && link[0] == '.' && link[1] == '.')
				if (link[2] == '\\' || link[2] == '/')
					res |= Options.Absolute;

			if (!string.IsNullOrEmpty(description))
				res |= Options.Description;
			if (!string.IsNullOrEmpty(targetFrame))
				res |= Options.TargetFrame;

			return res;
		}
		#endregion
	}
	#endregion
}
