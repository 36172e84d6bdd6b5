/*
 * Ordered list of raw BIFF records kept for writing back, with a cursor (_currentIndex) that
 * OpaqueParser moves and deletes at. Read collects a record and its CONTINUE records, and Add
 * inserts new records before a link point, splitting large buffers. Save writes every record and
 * then drops those marked Internal. Both DeleteRecord overloads remove neighbouring CONTINUE
 * records along with the target, so no continuation piece is left without its head.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace C1.WPF.Excel
{
	class OpaqueRecordList : System.Collections.ObjectModel.Collection<OpaqueRecord>
	{
		/// <summary>
		/// Link records already handed out as insertion points by GetNextIndex.
		/// </summary>
		List<OpaqueRecord> _used;
		internal int _currentIndex;
		internal OpaqueRecordList()
		{
			_used = new List<OpaqueRecord>();
		}

		new public OpaqueRecord this[int index] 
		{
			get { return base[index]; }
			set { base[index] = value; }
		}

		internal void Read(BiffReader br)
		{
			Add(new OpaqueRecord(br));
			// When a BOF follows, removes the record just added together with the one before it,
			// then reads records until EOF without storing them.
			if (br.PeekCode() == BiffCode.BOF)
			{
				int idx = Math.Max(0, Count - 2);
				RemoveAt(idx);
				RemoveAt(idx);
				while (br.Code != BiffCode.EOF)
					br.Read();
				return;
			}
			while (br.PeekCode() == BiffCode.CONTINUE)
			{
				br.Read();
				Add(new OpaqueRecord(br));
			}
		}

		/// <summary>
		/// Internal records are removed only after writing, so this save still emits them.
		/// </summary>
		internal void Save(BiffWriter bw)
		{
			foreach (OpaqueRecord or in this)
			{
				bw.Open(or.Code);
				bw.Write(or.Buffer);
				bw.Close();
			}
			// Remove internaly doing records
			for (int i = 0; i < Count; )
			{
				OpaqueRecord or = this[i];
				if (or.Internal)
					RemoveAt(i);
				else
					++i;
			}
		}

		internal OpaqueRecord CurrentRecord
		{
			get
			{
				if (_currentIndex < 0 || _currentIndex >= this.Count)
					return null;
				return this[_currentIndex];
			}
		}

		internal OpaqueRecord PeekNextRecord
		{
			get
			{
				if ((_currentIndex + 1) >= this.Count)
					return null;
				return this[_currentIndex + 1];
			}
		}

		internal OpaqueRecord NextRecord()
		{
			_currentIndex++;
			return CurrentRecord;
		}

		/// <summary>
		/// Removes the record and any CONTINUE records after it; the cursor is only clamped to the
		/// last index, never moved back.
		/// </summary>
		internal void DeleteRecord(int index)
		{
			this.RemoveAt(index);
			while (index < Count)
			{
				if (this[index].Code != BiffCode.CONTINUE)
					break;
				this.RemoveAt(index);
			}
			if (_currentIndex >= Count)
				_currentIndex = this.Count - 1;
		}

		/// <summary>
		/// Walks back from the cursor, deleting CONTINUE records, until it reaches a non-CONTINUE
		/// record, two adjacent group or extended drawing records, a CONTINUE whose header matches
		/// a following OBJ or TXO, or index 0. It then removes the record at that stop index and
		/// leaves the cursor there.
		/// </summary>
		internal OpaqueRecord DeleteRecord()
		{
			int idx = _currentIndex;
			for (; idx > 0; --idx)
			{
				if (idx > 0 && this[idx].Code == BiffCode.MSODRAWINGGROUP && this[idx - 1].Code == BiffCode.MSODRAWINGGROUP)
					break;
				if (idx > 0 && this[idx].Code == BiffCode.MSODRAWINGEX && this[idx - 1].Code == BiffCode.MSODRAWINGEX)
					break;
				if (this[idx].Code == BiffCode.CONTINUE && idx + 1 < Count)
				{
					byte[] buf = this[idx].Buffer;
					uint id = ((uint)buf[3] << 24)
						+ ((uint)buf[2] << 16)
						+ ((uint)buf[1] << 8)
						+ (uint)buf[0];
					if (this[idx + 1].Code == BiffCode.OBJ
						&& id == 0xF004000F)
						break;
					if (this[idx + 1].Code == BiffCode.TXO
						&& id == 0xF00D0000)
						break;
				}
				else if (this[idx].Code != BiffCode.CONTINUE)
					break;
				this.RemoveAt(idx);
			}
			_currentIndex = idx;
			RemoveAt(_currentIndex);
			return CurrentRecord;
		}

		/// <summary>
		/// Returns the index of linkRecord and marks it used; returns Count, meaning append, when
		/// linkRecord is null or not found.
		/// </summary>
		internal int GetNextIndex(OpaqueRecord linkRecord)
		{
			int nextIndex = this.Count;
			if (linkRecord == null)
				return nextIndex;
			for (int i = 0; i < Count; i++)
			{
				OpaqueRecord or = this[i];
				if (linkRecord != null)
				{
					if (or != linkRecord)
						continue;
					if (!_used.Contains(or))
						_used.Add(or);
					nextIndex = i;
					break;
				}
				if (or.Code == BiffCode.BOOKEXT) { nextIndex = i; break; }
				if (or.Code == BiffCode.TXO && !_used.Contains(or)) { nextIndex = i; break; }
				if (or.Code == BiffCode.NOTE) { nextIndex = i; break; }
			}
			return nextIndex;
		}

		internal void Add(BiffCode code, byte[] buffer, BiffCode nextCode)
		{
			// Inserts before the first record with code nextCode, or appends when none exists.
			var nextRecord = (OpaqueRecord)null;
			for (int i = 0; i < Count; i++)
			{
				OpaqueRecord or = this[i];
				if (or.Code == nextCode)
				{
					nextRecord = or;
					break;
				}
			}
			Add(code, buffer, nextRecord);
		}

		internal void Add(BiffCode code, byte[] buffer, OpaqueRecord linkRecord)
		{
			int nextIndex = GetNextIndex(linkRecord);
			OpaqueRecord record;
			// Larger buffers are split into 8224-byte pieces, and later pieces become CONTINUE
			// records. MSODRAWINGGROUP keeps its code for the second piece as well. MSODRAWINGEX
			// keeps its code on every piece, and each piece after the first starts with a 14-byte
			// header, leaving 8210 data bytes. For example, 20000 plain bytes give pieces of 8224,
			// 8224 and 3552.
			if (buffer.Length <= 8224)
			{
				record = new OpaqueRecord(code, buffer);
				Insert(nextIndex, record);
				return;
			}
			int size = buffer.Length;
			while (size > 0)
			{
				using (var stream = new MemoryStream())
				{
					using (var writer = new BinaryWriter(stream))
					{
						int chunkSize = Math.Min(8224, size);
						if (size != buffer.Length)
						{
							if (code == BiffCode.MSODRAWINGEX)
							{
								writer.Write((ushort)0x0866);
								writer.Write(0);
								writer.Write(0);
								writer.Write((ushort)0);
								writer.Write((ushort)6);
								chunkSize = Math.Min(8224 - 14, size);
							}
						}
						byte[] buf = new byte[chunkSize];
						System.Array.Copy(buffer, buffer.Length - size, buf, 0, buf.Length);
						writer.Write(buf);
						record = new OpaqueRecord(code, stream.ToArray());
						Insert(nextIndex, record);
						nextIndex++;
						if ((buffer.Length - size) > 0 || code != BiffCode.MSODRAWINGGROUP)
							code = code != BiffCode.MSODRAWINGEX ? BiffCode.CONTINUE : code;
						size -= chunkSize;
					}
				}
			}
		}

		public object Clone()
		{
			// Shallow copy: the clone shares the same item storage and _used list.
			return this.MemberwiseClone();
		}

		public byte[] GetBuffer(int index)
		{
			// Returns the record at index concatenated with the CONTINUE records directly after
			// it.
			using (MemoryStream ms = new MemoryStream())
			{
				do 
				{
					byte[] buf = this[index].Buffer;
					ms.Write(buf, 0, buf.Length);
					++index;
				} while (index < Count && this[index].Code == BiffCode.CONTINUE);
				return ms.ToArray();
			}
		}

	}
}
