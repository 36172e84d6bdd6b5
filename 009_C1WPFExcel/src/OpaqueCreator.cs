/*
 * Builds the binary drawing records (MSODRAWINGGROUP, MSODRAWING, OBJ, TXO, CONTINUE, NOTE and
 * HFPICTURE) that hold shapes, comments, pictures and header/footer pictures, and appends them to
 * an OpaqueRecordList. When the owner is a book, Create writes one drawing-group stream: id
 * clusters per sheet, a de-duplicated picture store, and default properties. As a side effect it
 * stores the picture lists in Book._images and Book._hfImages. When the owner is a sheet, Create
 * writes one MSODRAWING per shape through XLSheetEscher, plus its OBJ and any text records. It
 * then back-patches container sizes with SetPositions. Size fields are written first as
 * placeholders, and their stream offsets are collected so they can be overwritten once all lengths
 * are known. ObjectWrite looks up picture indices in Book._images, so the book-level pass has to
 * run before sheet-level ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Used by constructing it over a record table and an owner, then calling Create once; the
	/// other members act on the shared _shape field that Create sets.
	/// </summary>
	internal class OpaqueCreator
	{
		#region ** fields
		/// <summary>
		/// Destination list; every record built here is appended to it, and SetPositions rewrites
		/// buffers already added to it.
		/// </summary>
		private OpaqueRecordList _opaqueTable;
		/// <summary>
		/// Either a C1XLBook or an XLSheet; Create picks its book-level or sheet-level branch from
		/// this runtime type, and does nothing for any other type.
		/// </summary>
		private object _owner;
		/// <summary>
		/// The shape currently being written; XLSheetEscher and ObjectWrite read it instead of
		/// taking it as a parameter, so Create must set it before each call.
		/// </summary>
		private XLShape _shape;
		/// <summary>
		/// Highest shape id seen. It is raised only inside CreateDrawingGroup, so on a sheet-level
		/// instance it starts at zero, and shapes with id -1 are numbered 1, 2, 3 and so on.
		/// </summary>
		private int _maxShapeId;
		#endregion

		#region ** ctrs
		internal OpaqueCreator(OpaqueRecordList opaqueTable, object owner)
		{
			_opaqueTable = opaqueTable;
			_owner = owner;
		}
		#endregion

		#region ** properties
		/// <summary>
		/// Resolves the workbook from either kind of owner; it returns null when the owner is
		/// neither, and callers such as Create(XLComment) dereference it without a check.
		/// </summary>
		internal C1XLBook Book
		{
			get
			{
				if (_owner is C1XLBook)
					return (C1XLBook)_owner;
				if (_owner is XLSheet)
					return ((XLSheet)_owner).Book;
				return null;
			}
		}
		internal XLSheet Sheet
		{
			get
			{
				if (_owner is XLSheet)
					return (XLSheet)_owner;
				return null;
			}
		}
		internal XLShape Shape
		{
			get { return _shape; }
		}
		#endregion

		#region ** methods
		/// <summary>
		/// Returns at once when there is no table to append to; every later step adds records to
		/// _opaqueTable.
		/// </summary>
		internal void Create()
		{
			if (_opaqueTable == null)
				return;

			// Book branch: decides whether the drawing group must be rebuilt and whether a
			// header/footer picture group is needed.
			if (_owner is C1XLBook)
			{
				// check existence of objects
				int objCount = 0, drawCount = 0;
				bool ext = false;
				// Counts MSODRAWING records already present in each sheet's table together with
				// live comments and shapes. A workbook with only imported drawings still has
				// drawCount above zero.
				foreach (XLSheet sheet in ((C1XLBook)_owner).Sheets)
				{
					if (sheet._opaqueTable != null)
					{
						foreach (OpaqueRecord opq in sheet._opaqueTable)
							if (opq.Code == BiffCode.MSODRAWING)
								drawCount++;
					}
					if (sheet.HasDrawingEx)
						ext = true;
					objCount += sheet.Comments.Count;
					objCount += sheet.Shapes.Count;
				}
				// no objects: keep an existing MSODRAWINGGROUP as it is
				if (objCount == 0 && drawCount > 0)
				{
					// With no live objects, an existing MSODRAWINGGROUP is kept by zeroing
					// drawCount. If none exists, drawCount stays positive and a new group is built
					// for the imported drawings.
					foreach (OpaqueRecord opq in _opaqueTable)
					{
						if (opq.Code == BiffCode.MSODRAWINGGROUP)
							drawCount = 0;
					}
				}
				// Only the first MSODRAWINGGROUP found is removed; the loop breaks straight away
				// because removing an item inside foreach would otherwise invalidate the
				// enumerator.
				if (objCount > 0 || drawCount > 0)
				{
					foreach (OpaqueRecord opq in _opaqueTable)
					{
						if (opq.Code == BiffCode.MSODRAWINGGROUP)
						{
							_opaqueTable.Remove(opq);
							break;
						}
					}
					// CreateDrawingGroup also sets Book._images, which the sheet-level ObjectWrite
					// later uses for picture indices.
					using (MemoryStream s = new MemoryStream())
					using (BinaryWriter w = new BinaryWriter(s))
					{
						CreateDrawingGroup(w, false);
						_opaqueTable.Add(BiffCode.MSODRAWINGGROUP, s.ToArray(), null);
					}
				}

				if (ext)
				{
					using (MemoryStream s = new MemoryStream())
					using (BinaryWriter w = new BinaryWriter(s))
					{
						// HFPICTURE prefix of 14 bytes: record code, two zero ints, a zero ushort
						// and the value 2, followed by the extended drawing group.
						w.Write((ushort)BiffCode.HFPICTURE);
						w.Write(0);
						w.Write(0);
						w.Write((ushort)0);
						w.Write((ushort)2);
						CreateDrawingGroup(w, true);
						_opaqueTable.Add(BiffCode.HFPICTURE, s.ToArray(), BiffCode.MSODRAWINGGROUP);
					}
				}
				return;
			}

			if (_owner is XLSheet)
			{
				// Comment ids are assigned first, from 1 upward. Given ids 0, 5, 0, the loop
				// yields 1, 5, 6: a missing id takes the counter, an explicit id pushes the
				// counter up, and both TextBox._id and ObjectId receive the result.
				int shapeID = 1;
				XLSheet sheet = (XLSheet)_owner;

				List<XLShape> shapes = new List<XLShape>();

				// comments
				if (sheet.Comments.Count > 0)
				{
					// Comments go into the shapes list before ordinary shapes, so shape index i
					// below i < Comments.Count is comment i's text box.
					for (int i = 0; i < sheet.Comments.Count; i++)
					{
						XLComment c = sheet.Comments[i];
						if (c.TextBox._id <= 0)
							c.TextBox._id = shapeID;
						shapeID = Math.Max(shapeID, c.TextBox._id);
						c.TextBox._id = c.ObjectId = shapeID;
						shapeID++;
						shapes.Add(c.TextBox);
					}
				}
				// shapes
				for (int i = 0; i < sheet.Shapes.Count; i++)
					shapes.Add(sheet.Shapes[i]);

				// Header/footer pictures are written into one HFPICTURE record with ids shapeID +
				// i, continuing after the comment ids.
				if (sheet.HasDrawingEx)
				{
					// MSODRAWING for header/footer
					int drawingLength = 0;
					SortedList recordPositions = new SortedList();
					ArrayList pictures = new ArrayList();
					XLPrintSettings ps = sheet.PrintSettings;

					if (ps != null)
					{
						if (ps.HeaderPictureLeft is XLPictureShape && ((XLPictureShape)ps.HeaderPictureLeft).Image != null)
							pictures.Add(ps.HeaderPictureLeft);
						if (ps.HeaderPictureCenter is XLPictureShape && ((XLPictureShape)ps.HeaderPictureCenter).Image != null)
							pictures.Add(ps.HeaderPictureCenter);
						if (ps.HeaderPictureRight is XLPictureShape && ((XLPictureShape)ps.HeaderPictureRight).Image != null)
							pictures.Add(ps.HeaderPictureRight);
						if (ps.FooterPictureLeft is XLPictureShape && ((XLPictureShape)ps.FooterPictureLeft).Image != null)
							pictures.Add(ps.FooterPictureLeft);
						if (ps.FooterPictureCenter is XLPictureShape && ((XLPictureShape)ps.FooterPictureCenter).Image != null)
							pictures.Add(ps.FooterPictureCenter);
						if (ps.FooterPictureRight is XLPictureShape && ((XLPictureShape)ps.FooterPictureRight).Image != null)
							pictures.Add(ps.FooterPictureRight);
					}
					// Same 14-byte HFPICTURE prefix as the book branch, but its last field is 1
					// here rather than 2.
					using (MemoryStream s = new MemoryStream())
					using (BinaryWriter w = new BinaryWriter(s))
					{
						w.Write((ushort)BiffCode.HFPICTURE);
						w.Write(0);
						w.Write(0);
						w.Write((ushort)0);
						w.Write((ushort)1);

						ArrayList positions = new ArrayList();
						for (int i = 0; i < pictures.Count; i++)
						{
							// Only the first picture gets first = true, so the DgContainer, Fdg
							// and group shape are written once, ahead of the first picture.
							_shape = (XLShape)pictures[i];
							_shape._id = shapeID + i;
							XLSheetEscher(w, positions, i == 0, true);
						}
						// GetNextIndex is read before Add so the key is the index the record will
						// occupy; SetPositions later fetches it by that index.
						recordPositions.Add(_opaqueTable.GetNextIndex(null), positions);
						drawingLength += (int)s.Length;
						_opaqueTable.Add(BiffCode.HFPICTURE, s.ToArray(), null);
					}
					SetPositions(recordPositions, drawingLength);
				}
				if (shapes.Count > 0)
				{
					// MSODRAWING objects
					int drawingLength = 0;
					SortedList recordPositions = new SortedList();
					List<XLComment> comments = new List<XLComment>();
					for (int i = 0; i < shapes.Count; i++)
					{
						_shape = shapes[i];
						// Shapes without an id (-1) are numbered from _maxShapeId upward.
						if (_shape.Id == -1)
						{
							_maxShapeId++;
							_shape._id = _maxShapeId;
						}
						// create MSODRAWING
						using (MemoryStream s = new MemoryStream())
						using (BinaryWriter w = new BinaryWriter(s))
						{
							// Each shape gets its own MSODRAWING; the first also carries the
							// DgContainer and group headers. Its placeholder offsets are kept
							// under the record's table index.
							ArrayList positions = new ArrayList();
							XLSheetEscher(w, positions, i == 0, false);
							recordPositions.Add(_opaqueTable.GetNextIndex(_shape.LinkRecord), positions);
							drawingLength += (int)s.Length;
							_opaqueTable.Add(BiffCode.MSODRAWING, s.ToArray(), _shape.LinkRecord);
						}
						// create OBJ
						using (MemoryStream s = new MemoryStream())
						using (BinaryWriter w = new BinaryWriter(s))
						{
							ObjectWrite(w);
							_opaqueTable.Add(BiffCode.OBJ, s.ToArray(), _shape.LinkRecord);
						}
						// For text boxes, an 8-byte MSODRAWING holding only an empty
						// client-textbox header (0xF00D) follows the OBJ. Its 8 bytes are added to
						// drawingLength, and the -2 placeholder in the shape's SpContainer
						// accounts for them.
						if (_shape.IsClientTextbox)
						{
							// create TXO
							using (MemoryStream s = new MemoryStream())
							using (BinaryWriter w = new BinaryWriter(s))
							{
								w.Write((ushort)0);
								w.Write((ushort)0xF00D); // client textbox
								w.Write(0);
								drawingLength += (int)s.Length;
								_opaqueTable.Add(BiffCode.MSODRAWING, s.ToArray(), _shape.LinkRecord);
							}
							// Relies on comments being first in the shapes list; the TXO and
							// CONTINUE records come right after this shape's records.
							if (i < sheet.Comments.Count)
							{
								XLComment c = sheet.Comments[i];
								comments.Add(c);
								Create(c);
							}
						}
					}
					// NOTE records are appended after all drawing records, one per comment that
					// had a text box.
					foreach (XLComment c in comments)
					{
						using (MemoryStream s = new MemoryStream())
						{
							// BiffWriter emits a 4-byte record header; it is cut off below because
							// Add takes the code separately and expects only the body.
							BiffWriter w = new BiffWriter(s);
							w.Open(BiffCode.NOTE);
							w.Write((ushort)c.RowIndex);
							w.Write((ushort)c.ColumnIndex);
							w.Write((ushort)(c.IsShow ? 1 : 0));
							w.Write((ushort)c.ObjectId);
							w.Write(c.Author);
							w.Write((byte)0);
							w.Close();

							byte[] buf = s.ToArray();
							byte[] xbuf = new byte[buf.Length - 4];
							Array.Copy(buf, 4, xbuf, 0, xbuf.Length);
							_opaqueTable.Add(BiffCode.NOTE, xbuf, null);
						}
					}
					// Now that every shape record exists, the size placeholders are patched using
					// the total drawing byte count.
					SetPositions(recordPositions, drawingLength);
				}
				return;
			}
		}

		/// <summary>
		/// Writes a comment's text as a TXO record plus two CONTINUE records (text, then formatting
		/// runs), all attached to the text box's LinkRecord.
		/// </summary>
		private void Create(XLComment comment)
		{
			OpaqueRecord recOBJ = comment.TextBox.LinkRecord;
			// compose TXO
			XLRichText rich = new XLRichText(Book);
			// Text that begins with an RTF header is parsed as RTF; anything else is taken as
			// plain text.
			string text = comment.TextBox.Text;
			if (text.StartsWith(@"{\rtf1"))
				rich.Rtf = text;
			else
				rich.Text = text;
			// Guarantees at least one formatting run, so the run data below is never empty.
			if (rich.Runs.Count == 0)
				rich.Runs.Add(0, 0);

			// Packs horizontal alignment at bit 1, vertical alignment at bit 4, and 0x200 for
			// locked. For example, HorizAlign 1, VertAlign 1 and locked gives 0x2 | 0x10 | 0x200 =
			// 0x212.
			int options = 0;
			options |= (short)comment.TextBox.HorizAlign << 1;
			options |= (short)comment.TextBox.VertAlign << 4;
			options |= (comment.TextBox.Locked ? 0x200 : 0);

			using (MemoryStream s = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(s))
			{
				w.Write((ushort)options);
				w.Write((ushort)(short)comment.TextBox.Orientation);
				w.Write((ushort)0);
				w.Write((ushort)0);
				w.Write((ushort)0);
				w.Write((ushort)rich.Text.Length);
				// Eight bytes per run, plus one terminating run.
				w.Write((ushort)((rich.Runs.Count + 1) * 8)); // fmt run size
				w.Write(0);
				_opaqueTable.Add(BiffCode.TXO, s.ToArray(), recOBJ);
			}

			// CONTINUE
			using (MemoryStream s = new MemoryStream())
			{
				// The first six bytes BiffWriter produces are dropped, that is, its 4-byte record
				// header and the two bytes after it; only the remaining string bytes are stored.
				BiffWriter w = new BiffWriter(s);
				w.Open(BiffCode.CONTINUE);
				w.Write(Book, rich.Text);
				w.Close();
				byte[] buf = s.ToArray();
				byte[] xbuf = new byte[buf.Length - 6];
				Array.Copy(buf, 6, xbuf, 0, xbuf.Length);
				_opaqueTable.Add(BiffCode.CONTINUE, xbuf, recOBJ);
			}

			using (MemoryStream s = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(s))
			{
				// Each run is 8 bytes: start position, font value, then a zero int. Runs.Keys is
				// iterated in sorted key order.
				foreach (int item in rich.Runs.Keys)
				{
					// If the first run does not start at 0, an 8-byte all-zero run is written
					// first so that position 0 has formatting.
					if (s.Length == 0 && item != 0)
					{
						w.Write(0);
						w.Write(0); // default FONT formatting
					}
					w.Write((short)item);
					w.Write((short)rich.Runs[item]);
					w.Write(0);
				}
				// ending formatting
				w.Write((short)rich.Text.Length);
				// Terminating run placed at the text length.
				w.Write((short)0x7FFF);
				w.Write(0);
				_opaqueTable.Add(BiffCode.CONTINUE, s.ToArray(), recOBJ);
			}
		}

		/// <summary>
		/// Overwrites the placeholder size fields in each recorded drawing record, in ascending
		/// record-index order. The order matters because length is reduced by each record's size as
		/// it goes.
		/// </summary>
		private void SetPositions(SortedList recordPositions, int length)
		{
			foreach (int key in recordPositions.Keys)
			{
				ArrayList positions = (ArrayList)recordPositions[key];
				// The MemoryStream wraps rec.Buffer directly, so the writes change the stored
				// record in place.
				OpaqueRecord rec = _opaqueTable[key];
				// update data raw
				using (MemoryStream s = new MemoryStream(rec.Buffer))
				using (BinaryReader r = new BinaryReader(s))
				using (BinaryWriter w = new BinaryWriter(s))
				{
					foreach (int pos in positions)
					{
						// Placeholder values decide what is written. -1 becomes the bytes left in
						// this record after the field. -2 becomes that amount plus 8, covering the
						// separate client-textbox record. Anything else becomes the bytes left
						// across all remaining drawing records, plus the placeholder itself. For
						// example, with length 160 and a 0 placeholder at offset 4, the value is
						// 160 - 4 - 4 = 152.
						r.BaseStream.Position = pos;
						int temp = r.ReadInt32();
						w.BaseStream.Position = pos;
						if (temp == -1)
							w.Write((int)s.Length - pos - 4);
						else if (temp == -2)
							w.Write((int)s.Length - pos + 4);
						else
							w.Write(length - pos - 4 + temp);
					}
					// length is reduced by this record's size, so the next record's cross-record
					// sizes count only bytes from that record onward.
					length -= (int)s.Length;
				}
			}
		}

		/// <summary>
		/// Writes the OBJ body for _shape: a common-object subrecord, type-specific subrecords, and
		/// a closing zero int.
		/// </summary>
		internal void ObjectWrite(BinaryWriter bw)
		{
			// Common object subrecord with an 18-byte body: object type, id, option flags, and 12
			// bytes of extended flags.
			bw.Write((ushort)0x15); // common object data
			bw.Write((ushort)0x12);
			// The object type is chosen from ShapeType. Rectangles and text boxes anchored as
			// comments become notes; unlisted shape types fall to 0x1E.
			switch (_shape.ShapeType)
			{
				case ShapeType.PictureFrame:
					bw.Write((ushort)0x08); // picture
					break;
				case ShapeType.Rectangle:
				case ShapeType.RoundRectangle:
				case ShapeType.TextBox:
					if (_shape.AnchorType == AnchorType.Comment)
						bw.Write((ushort)0x19); // note
					else
						bw.Write((ushort)0x06);
					break;
				default:
					bw.Write((ushort)0x1E);
					break;
			}
			bw.Write((ushort)_shape.Id);
			bw.Write((ushort)(short)_shape.ObjectOptionFlags);
			// locked & default & published & print
			long flags = _shape.ObjectOptionExFlags;
			bw.Write((int)(flags >> 32));
			bw.Write((int)(flags & 0xFFFFFFFF));
			bw.Write(0);
			if (_shape is XLPictureShape)
			{
				// picture
				bw.Write((ushort)0x07);
				// Picture subrecords. The index written is 1-based, taken from Book._images; an
				// image not in that list yields -1 + 1 = 0.
				bw.Write((ushort)2);
				bw.Write((ushort)0xFFFF);
				bw.Write((ushort)0x08);
				bw.Write((ushort)2);
				bw.Write((ushort)(1 + Book._images.IndexOf(((XLPictureShape)_shape).Image)));
			}
			else if (_shape is XLCommentShape)
			{
				// note
				bw.Write((ushort)0x0D);
				// Note subrecord with a 22-byte body: 16 fixed bytes, a zero ushort and an int.
				bw.Write((ushort)22);
				bw.Write(3994718396u);
				bw.Write(1143117574);
				bw.Write(1399022503);
				bw.Write(2401036528u);
				bw.Write((ushort)0);
				bw.Write(0x10);
			}
			else if (_shape is XLOpaqueShape)
			{
				// Opaque shapes write back their stored subrecords as they are, each as type,
				// length and bytes, in the order of the SubTypes keys.
				var subs = ((XLOpaqueShape)_shape).SubTypes;
				foreach (ObjectSubType key in subs.Keys)
				{
					byte[] buf = (byte[])subs[key];
					bw.Write((ushort)key);
					bw.Write((ushort)buf.Length);
					bw.Write(buf);
				}
			}
			// Four zero bytes close the OBJ subrecord list.
			bw.Write(0);
		}
		#endregion

		#region ** implementation
		/// <summary>
		/// Writes the drawing-group stream into bw. When extended is true it uses header/footer
		/// pictures; otherwise it uses sheet shapes, comments and existing drawings. It ends by
		/// patching its own size fields. Placeholders written as non-negative numbers are measured
		/// from the end of the buffer; negative ones are relative to their blip entry.
		/// </summary>
		private void CreateDrawingGroup(BinaryWriter bw, bool extended)
		{
			int maxid = extended ? 1 : 0;
			int cluster = 0;
			ArrayList positions = new ArrayList();
			Hashtable countByType = new Hashtable();
			Hashtable imageRefCounts = new Hashtable();
			List<WriteableBitmap> blipImages = new List<WriteableBitmap>();
            // A cluster index advances only for sheets that contributed something.
            // countByType[cluster] is reset at the start of each sheet, so an empty sheet's zero
            // entry is overwritten. For example, sheets with 2, 0 and 3 objects give {0:2, 1:3}
            // and cluster = 2.
            foreach (XLSheet sheet in Book.Sheets)
			{
				countByType[cluster] = 0;
				if (!extended)
				{
					// count shape by ids
					foreach (XLShape shape in sheet.Shapes)
					{
						// Pictures are de-duplicated by Hashtable key equality. Each distinct
						// image is added once to blipImages, and imageRefCounts counts how many
						// shapes use it.
						this._maxShapeId = Math.Max(shape.Id, this._maxShapeId);
						if (shape is XLPictureShape)
						{
							XLPictureShape pic = (XLPictureShape)shape;
							if (pic.Image != null)
							{
								if (imageRefCounts.ContainsKey(pic.Image))
								{
									imageRefCounts[pic.Image] = 1 + (int)imageRefCounts[pic.Image];
								}
								else
								{
									blipImages.Add(pic.Image);
									imageRefCounts.Add(pic.Image, 1);
								}
							}
						}
						countByType[cluster] = 1 + (int)countByType[cluster];
						maxid++;
					}
					// count comments by ids
					foreach (XLComment c in sheet.Comments)
					{
						this._maxShapeId = Math.Max(c.TextBox.Id, this._maxShapeId);
						countByType[cluster] = 1 + (int)countByType[cluster];
						maxid++;
					}

					// count existing drawing records
					if (sheet._opaqueTable != null)
					{
						// Existing MSODRAWING records from loaded files count as shapes too, so
						// the id totals cover them.
						for (int j = 0; j < sheet._opaqueTable.Count; j++)
						{
							OpaqueRecord rec = sheet._opaqueTable[j];
							if (rec.Code == BiffCode.MSODRAWING)
							{
								countByType[cluster] = 1 + (int)countByType[cluster];
								maxid++;
							}
						}
					}
				}
				else
				{
					XLPrintSettings ps = sheet.PrintSettings;
					if (ps != null)
					{
						// pictures of headers and footers
						List<WriteableBitmap> pictures = new List<WriteableBitmap>();

						if (ps.HeaderPictureLeft is XLPictureShape && ((XLPictureShape)ps.HeaderPictureLeft).Image != null)
						{
							pictures.Add(((XLPictureShape)ps.HeaderPictureLeft).Image);
							// For header/footer pictures, _maxShapeId also reaches at least the
							// number of pictures collected so far.
							this._maxShapeId = Math.Max(Math.Max(((XLPictureShape)ps.HeaderPictureLeft).Id, pictures.Count), this._maxShapeId);
						}
						if (ps.HeaderPictureCenter is XLPictureShape && ((XLPictureShape)ps.HeaderPictureCenter).Image != null)
						{
							pictures.Add(((XLPictureShape)ps.HeaderPictureCenter).Image);
							this._maxShapeId = Math.Max(Math.Max(((XLPictureShape)ps.HeaderPictureCenter).Id, pictures.Count), this._maxShapeId);
						}
						if (ps.HeaderPictureRight is XLPictureShape && ((XLPictureShape)ps.HeaderPictureRight).Image != null)
						{
							pictures.Add(((XLPictureShape)ps.HeaderPictureRight).Image);
							this._maxShapeId = Math.Max(Math.Max(((XLPictureShape)ps.HeaderPictureRight).Id, pictures.Count), this._maxShapeId);
						}
						if (ps.FooterPictureLeft is XLPictureShape && ((XLPictureShape)ps.FooterPictureLeft).Image != null)
						{
							pictures.Add(((XLPictureShape)ps.FooterPictureLeft).Image);
							this._maxShapeId = Math.Max(Math.Max(((XLPictureShape)ps.FooterPictureLeft).Id, pictures.Count), this._maxShapeId);
						}
						if (ps.FooterPictureCenter is XLPictureShape && ((XLPictureShape)ps.FooterPictureCenter).Image != null)
						{
							pictures.Add(((XLPictureShape)ps.FooterPictureCenter).Image);
							this._maxShapeId = Math.Max(Math.Max(((XLPictureShape)ps.FooterPictureCenter).Id, pictures.Count), this._maxShapeId);
						}
						if (ps.FooterPictureRight is XLPictureShape && ((XLPictureShape)ps.FooterPictureRight).Image != null)
						{
							pictures.Add(((XLPictureShape)ps.FooterPictureRight).Image);
							this._maxShapeId = Math.Max(Math.Max(((XLPictureShape)ps.FooterPictureRight).Id, pictures.Count), this._maxShapeId);
						}

						foreach (WriteableBitmap img in pictures)
						{
							if (imageRefCounts.ContainsKey(img))
							{
								imageRefCounts[img] = 1 + (int)imageRefCounts[img];
							}
							else
							{
								blipImages.Add(img);
								imageRefCounts.Add(img, 1);
							}
							countByType[cluster] = 1 + (int)countByType[cluster];
						}
					}
				}
				// A sheet with any content consumes a cluster; the next sheet then fills the
				// following slot.
				if ((int)countByType[cluster] > 0)
					cluster++;
			}

			// drawing group container
			bw.Write((ushort)0x000F);
			// DggContainer. Its length is written as 50 and patched at the end to bufSize - 4 - 54
			// + 50 = bufSize - 8, the whole stream after its 8-byte header.
			bw.Write((ushort)0xF000);
			positions.Add((int)bw.BaseStream.Position);
			bw.Write(50);

			// drawing group record
			bw.Write((ushort)0x0000);
			bw.Write((ushort)0xF006);
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(ms))
			{
				// FDGG body of 16 + 8 * cluster bytes. With maxid 5 and counts {0:2, 1:3}, it
				// writes spid max(_maxShapeId, 5), 3, 7 and 2, then the pairs (1,3) and (2,4).
				w.Write((UInt32)Math.Max(_maxShapeId, maxid));	// Largest SPID
				w.Write(1 + cluster);			// Number of id clusters + 1
				w.Write(maxid + cluster);      // Number of shapes saved
				w.Write(cluster);			// Number of drawings saved
				// repeat for each cluster
				for (int i = 0; i < cluster; i++)
				{
					w.Write(1 + i);
					w.Write(1 + (int)countByType[i]);
				}
				bw.Write((int)ms.Length);
				bw.Write(ms.ToArray());
			}

			// Blip store. Its instance field is the number of distinct images, and its header
			// version is 0xF.
			if (blipImages.Count > 0)
			{
				// BLIP's
				bw.Write((ushort)((blipImages.Count << 4) | 0xF)); // blip store container
				bw.Write((ushort)0xF001);
				// Patched to bufSize - offset - 54 + temp. The 54 covers this 4-byte length field,
				// the 26-byte default-properties record and the 24-byte split-menu-colors record.
				// The extended variant has no default-properties record, so its placeholder of 26
				// adds those bytes back.
				positions.Add((int)bw.BaseStream.Position);
				bw.Write(extended ? 26 : 0);

				foreach (WriteableBitmap img in blipImages)
				{
                    // Offset where this blip store entry begins; the negative placeholders below
                    // encode their offsets relative to it.
                    int startload = (int)bw.BaseStream.Position;
                    ImageFormat imgf = OpenXmlWriter.GetBaseImageFormat(img);
                    // GetBlipType declares BMP and GIF pictures as PNG
                    byte[] buf = ImageToBuffer(img, imgf == ImageFormat.Bmp || imgf == ImageFormat.Gif ? ImageFormat.Png : imgf);

                    // For metafiles, deflateLength is raised by 33. The metafile blip record is 58
                    // + buf bytes, against 25 + buf for PNG, and the offset arithmetic below
                    // assumes the PNG layout.
                    int deflateLength = buf.Length;
                    int rawLength = buf.Length;
                    if (imgf == ImageFormat.Emf || imgf == ImageFormat.Wmf)
                    {
                        using (MemoryStream f = new MemoryStream())
                        using (C1.C1Zip.C1ZStreamWriter z = new C1.C1Zip.C1ZStreamWriter(f))
                        {
                            deflateLength = buf.Length + 33;
                        }
                    }

                    // The entry length field sits at startload + 4. It is patched to -temp -
                    // offset + 65 = deflateLength + 61, that is, 36 fixed entry bytes plus a 25 +
                    // buf blip record for PNG.
                    bw.Write((ushort)((GetBlipType(imgf) << 4) | 2)); // blip store entry
                    bw.Write((ushort)0xF007);
                    positions.Add((int)bw.BaseStream.Position);
                    bw.Write(-deflateLength - startload); // as an offset of start to the first BLIP

                    bw.Write((byte)GetBlipType(imgf));
                    bw.Write((byte)GetBlipType(imgf));
                    Guid imgcrc = Guid.NewGuid();
                    bw.Write(imgcrc.ToByteArray());

                    bw.Write((ushort)0xFF);
                    // The blip-size field sits at startload + 28. It is patched to deflateLength -
                    // 12 - 28 + 65 = deflateLength + 25, the size of the blip record that follows.
                    positions.Add((int)bw.BaseStream.Position);
                    bw.Write(-deflateLength - startload + 12); // as an offset of start to the first FDG container

                    // Entry reference count, taken from how many shapes share this image.
                    bw.Write((int)imageRefCounts[img]);
                    bw.Write(0); // RefCount
                    bw.Write((byte)0);
                    bw.Write((byte)0);

                    // 0x02 is set for every format except EMF and WMF, and 0x04 is added for
                    // images used more than once.
                    byte eopt = 0;
                    switch (imgf)
                    {
                        case ImageFormat.Emf:
                        case ImageFormat.Wmf:
                            break;
                        default:
                            eopt |= 0x02;
                            break;
                    }
                    if ((int)imageRefCounts[img] > 1)
                        eopt |= 0x04;
                    bw.Write(eopt);
                    bw.Write((byte)0x00);

                    // This word and the next form the blip record's header: the ver/instance word
                    // from GetBlipCode, then record type 0xF018 plus the blip type.
                    bw.Write((UInt16)GetBlipCode(GetBlipType(imgf)));

                    bw.Write((ushort)(0xF018 | GetBlipType(imgf)));
					// The metafile body is 50 + buf bytes: id (16), raw size (4), bounds (16),
					// size (8), saved size (4), and two option bytes.
					if (imgf == ImageFormat.Emf || imgf == ImageFormat.Wmf)
					{
						// WMF/EMF
						bw.Write(buf.Length + 50);
						bw.Write(imgcrc.ToByteArray());
						bw.Write(rawLength);
						bw.Write(0); // x1
						bw.Write(0); // y1
						bw.Write(240); // x2
						bw.Write(180); // y2
						bw.Write(2784240); // cx
						bw.Write(2109240); // cy
						bw.Write(buf.Length);

                        // rawLength always equals buf.Length here, so the first option byte is
                        // 0xFE.
                        if (rawLength == buf.Length)
                            bw.Write((byte)0xFE); // not compress
                        else
                            bw.Write((byte)0x00);

                        bw.Write((byte)0xFE);
                        bw.Write(buf);
					}
					else
					{
						// PNG
						bw.Write(buf.Length + 17);
						// PNG body: 16-byte id and a 0xFF tag byte, then the encoded image, making
						// 17 + buf bytes.
						bw.Write(imgcrc.ToByteArray());
						bw.Write((byte)0xFF);
						bw.Write(buf);
					}
				}
			}
			if (!extended)
			{
				// default shape properties
				bw.Write((ushort)0x33);
				// Default properties record: version 3, instance 3, with three 6-byte properties
				// totalling 18 bytes.
				bw.Write((ushort)0xF00B);
				bw.Write(18);
				bw.Write((ushort)0xBF);
				bw.Write(0x00080008);
				bw.Write((ushort)0x181);
				bw.Write(0x08000041);
				bw.Write((ushort)0x1C0);
				bw.Write(0x08000040);
			}
			// split menu colors
			bw.Write((ushort)64);				// Header
			// Header 64 gives instance 4, so four 4-byte colors follow in 16 bytes.
			bw.Write((ushort)0xF11E);		// Header
			bw.Write(16);
			if (extended)
			{
				bw.Write((UInt32)65535);
				bw.Write((UInt32)0);
				bw.Write((UInt32)8421504);
			}
			else
			{
				bw.Write((UInt32)0x0800000D);
				bw.Write((UInt32)0x0800000C);
				bw.Write((UInt32)0x08000017);
			}
			bw.Write((UInt32)0x100000F7);

			// Picture lists used later: ObjectWrite indexes Book._images, and XLSheetEscher swaps
			// in _hfImages for the header/footer pass.
			if (extended)
				this.Book._hfImages = blipImages;
			else
				this.Book._images = blipImages;

			// bufSize covers only what this call wrote if bw started empty, which holds for both
			// callers in Create.
			int bufSize = (int)bw.BaseStream.Length;
			// fix all positions
			foreach (int offset in positions)
			{
				BinaryReader r = new BinaryReader(bw.BaseStream);
				r.BaseStream.Position = offset;
				int temp = r.ReadInt32();
				bw.BaseStream.Position = offset;
				// Negative placeholders are turned into entry-relative sizes; non-negative ones
				// into sizes measured from the buffer's end minus 54 trailing bytes.
				bw.Write((temp < 0) ? (-temp - offset + 65) : (bufSize - offset - 54 + temp));
			}
		}

		/// <summary>
		/// Writes one shape's Escher data into an MSODRAWING or HFPICTURE body. When first is true
		/// it prepends the drawing, group and patriarch headers. Size placeholders go into
		/// positions for SetPositions, except for extended shapes, whose sizes are computed
		/// directly.
		/// </summary>
		private void XLSheetEscher(BinaryWriter bw, ArrayList positions, bool first, bool extended)
		{
			// MSODRAWING record
			XLSheet sheet = (XLSheet)_owner;
			// mroff is the last shape id in this drawing. For 3 sheets, sheet index 0 and 2
			// shapes, it is 1024 * 3 + 2 = 3074. Extended drawings use 1024 + sheet count.
			int shapecount = extended ? sheet.DrawingExCount : sheet.Shapes.Count + sheet.Comments.Count;
			int clustercount = Book.Sheets.Count;
			int clusterposition = Book.Sheets.IndexOf(sheet);
			int mroff = extended ? 1024 + clustercount : 1024 * (clustercount - clusterposition) + shapecount;
			int strsize = 0; // for calculating of SB tree and options
			byte[] linkbuf = null;

			// Property table keyed by property id. SortedList keeps the ids ascending, and the
			// complex data written later must follow that same order.
			SortedList opt = new SortedList();
			if (_shape != null)
			{
				if (extended)
				{
					// Book._images is swapped for the header/footer list only during
					// CreateProperties, so any lookup it makes in Book._images sees header/footer
					// images; the original list is restored right after.
					List<WriteableBitmap> imgs = Book._images;
					Book._images = Book._hfImages;
					_shape.CreateProperties(opt);
					Book._images = imgs;
					if (!opt.ContainsKey((ushort)0x7F))
						opt.Add((ushort)0x7F, 0x01000100);
				}
				else
				{
					_shape.CreateProperties(opt);
				}
				if (_shape.LineWidth > 0f && !(_shape is XLOpaqueShape))
					opt.Add((ushort)0x1FF, _shape.LineWidth > 0f ? 0x00180018 : 0x00180010);
				if (_shape is XLPictureShape)
				{
					// Complex string properties record their byte size, UTF-16 plus a 2-byte
					// terminator, so "Pic 1" takes 12. strsize sums these sizes so the FOPT
					// property count can be derived later.
					int size = 2 * (1 + ((XLPictureShape)_shape).FileName.Length);
					opt.Add((ushort)0x105, size); // file name
					strsize += size;
				}
				if (_shape.Name != string.Empty)
				{
					int size = 2 * (1 + _shape.Name.Length);
					opt.Add((ushort)0x380, size); // shape name
					strsize += size;
				}
				if (!extended && _shape.Description != string.Empty)
				{
					int size = 2 * (1 + _shape.Description.Length);
					// wzDescription is stored in UTF-16 with a null character
					opt.Add((ushort)0x381, size);
					strsize += size;
				}
				// A hyperlink adds a complex property holding the link buffer bytes, and adds
				// property 0x3BF when it is not already set.
				if (_shape.Hyperlink != string.Empty)
				{
					linkbuf = XLHyperlink.GetLinkBuffer(_shape.Hyperlink);
					strsize += linkbuf.Length;
					ushort itemOpt = 0x382;
					opt.Add(itemOpt, linkbuf.Length);
					if (!opt.ContainsKey((ushort)0x3BF))
						opt.Add((ushort)0x3BF, 0x00080008);
				}
			}

			if (first)
			{
				// DgContainer
				bw.Write((ushort)0x000F);
				// DgContainer size placeholder of 0; SetPositions turns it into the bytes
				// remaining in all drawing records after this field.
				bw.Write((ushort)0xF002);
				positions.Add((int)bw.BaseStream.Position);
				bw.Write(0);		// size
				// Fdg header. The instance is the drawing id: 1 for extended drawings and for the
				// last sheet, otherwise 2 + sheet index. With 3 sheets, sheet 0 gets 2 and sheet 2
				// gets 1.
				bw.Write((ushort)((extended ? 1 : (clustercount > clusterposition + 1 ? (2 + clusterposition) : 1)) * 0x10));

				//    Fdg
				bw.Write((ushort)0xF008);
				bw.Write(8);
				// Shape count including the group shape, then the last shape id.
				bw.Write(1 + shapecount);
				bw.Write(mroff);

				// SpgrContainer
				bw.Write((ushort)0x000F);
				// SpgrContainer size is also a 0 placeholder, patched across records.
				bw.Write((ushort)0xF003);
				positions.Add((int)bw.BaseStream.Position);
				bw.Write(0);   // size in bytes of remaining records in Microsoft Drawing Group record altogether
			}

			// SpContainer
			bw.Write((ushort)0x000F);
			// On the first record this is the group shape's own container of 40 bytes: FSPGR 24
			// plus FSP 16. It is computed from the stream position, 36 + 4 in a plain MSODRAWING,
			// or 50 - 10 after the 14-byte HFPICTURE prefix.
			bw.Write((ushort)0xF004);
			if (first)
			{
				if (extended)
					bw.Write((int)((ulong)bw.BaseStream.Position - 10));
				else
					bw.Write(((int)bw.BaseStream.Position) + 4);
			}
			else
			{
				if (extended)
				{
					// Extended shapes: 40 = FSP 16 + FOPT header 8 + anchor header 8 + anchor body
					// 8; the property table and its strings are added to that.
					bw.Write(40 + strsize + opt.Count * 6); // size of a shape
				}
				else
				{
					// Non-extended shapes leave -2 for client text boxes and -1 otherwise;
					// SetPositions resolves both.
					positions.Add((int)bw.BaseStream.Position);
					bw.Write(_shape != null && _shape.IsClientTextbox ? -2 : -1);
				}
			}

			if (first)
			{
				// FSPGR
				bw.Write((ushort)0x0001);
				// 16 zero bytes of group coordinates.
				bw.Write((ushort)0xF009);
				bw.Write(16);
				for (int i = 0; i < 16; i++)
					bw.Write((byte)0x00);
				// FSP
				bw.Write((ushort)0x0002);
				bw.Write((ushort)0xF00A);
				bw.Write(0x8);
				// Group FSP. The split writes give spid 0x400 and flags 0x00000005.
				bw.Write((ushort)0x400);
				bw.Write((UInt32)0x00050000);
				bw.Write((ushort)0x00);

				if (_shape != null)
				{
					// SpContainer
					bw.Write((ushort)0x000F);
					bw.Write((ushort)0xF004);
					if (extended)
						bw.Write(40 + strsize + opt.Count * 6); // size of a shape
					else
					{
						positions.Add((int)bw.BaseStream.Position);
						bw.Write(_shape.IsClientTextbox ? -2 : -1);
					}
				}
			}

			if (_shape == null)
				return;

			// FSP
			// shape type in the instance field
			bw.Write((ushort)(((ushort)_shape.ShapeType << 4) | 2));
			// The shape type goes in the instance field. The split ushort/uint/ushort writes give
			// spid 0x400 | Id and flags 0x00000A00.
			bw.Write((ushort)0xF00A);
			bw.Write(8);
			bw.Write((ushort)(0x400 | _shape.Id));
			uint fspflags = 0x0A000000;
			bw.Write(fspflags);
			bw.Write((ushort)0x00);

			// FOPT
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(ms))
			{
				// Property ids 0x104 get 0x4000 set; 0x105 and 0x380 to 0x382 get 0xC000, marking
				// them as complex, with their data appended after the table.
				foreach (ushort key in opt.Keys)
				{
					switch(key)
					{
						case 0x104:
							w.Write((ushort)(key | 0x4000));
							break;
						case 0x105:
						case 0x380:
						case 0x381:
						case 0x382:
							w.Write((ushort)(key | 0xC000));
							break;
						default:
							w.Write(key);
							break;
					}
					w.Write((int)opt[key]);
				}
				// Complex data is written in ascending property-id order (file name, name,
				// description, link), matching the table order above.
				if (_shape is XLPictureShape)
				{
					w.Write(Encoding.Unicode.GetBytes(((XLPictureShape)_shape).FileName)); // FileName
					w.Write((ushort)0);
				}
				if (_shape.Name != string.Empty)
				{
					w.Write(Encoding.Unicode.GetBytes(_shape.Name)); // Shape Name
					w.Write((ushort)0);
				}
				if (!extended && _shape.Description != string.Empty)
				{
					w.Write(Encoding.Unicode.GetBytes(_shape.Description)); // wzDescription
					w.Write((ushort)0);
				}
				if (linkbuf != null && linkbuf.Length > 0)
					w.Write(linkbuf);

				int fopt_length = (int)ms.Length; // is size of HyperLink options too
				// The instance is the property count. For example, 3 properties plus a 12-byte
				// name gives (30 - 12) / 6 = 3, so the header word is 0x33.
				bw.Write((ushort)(((fopt_length - strsize) / 6) << 4 | 0x3));
				bw.Write((ushort)0xF00B);
				bw.Write(fopt_length);
				bw.Write(ms.ToArray());
			}
			// ClientAnchor
			bw.Write((ushort)0);
			bw.Write((ushort)0xF010);

			// Header/footer anchors hold only width and height, each converted by
			// C1XLBook.TwipsToPixels from the shape rectangle.
			if (extended)
			{
				Rect r = _shape.Rectangle;
				bw.Write(8);
				bw.Write(C1XLBook.TwipsToPixels(r.Width));
				bw.Write(C1XLBook.TwipsToPixels(r.Height));
				return;
			}

			// Row and column indices are clamped to the book's limits, or to 32767 when the sheet
			// has no book.
			int maxrow = sheet.Book != null ? sheet.Book.MaxRows - 1 : 32767;
			int maxcol = sheet.Book != null ? sheet.Book.MaxColumns - 1 : 32767;
			// The start and end cells are found from the shape's start and end points. col2 and
			// row2 are searched from col1 and row1 after subtracting their sizes, and the xoff and
			// yoff values come from the leftover widths and heights.
			int width = sheet.GetColumnWidth(_shape.Column);
			int height = sheet.GetRowHeight(_shape.Row);
			Point e = _shape.EndPoint;
			int right = (int)(e.X + width);
			e = _shape.EndPoint;
			int bottom = (int)(e.Y + height);
			ushort col1 = (ushort)Math.Min(sheet.GetColumnForWidth(0, (int)(_shape.StartPoint.X + width), out width), maxcol);
			ushort row1 = (ushort)Math.Min(sheet.GetRowForHeight(0, (int)(_shape.StartPoint.Y + height), out height), maxrow);
			ushort xoff1 = sheet.GetToDeltaX(col1, width);
			ushort yoff1 = sheet.GetToDeltaY(row1, height);
			right -= sheet.GetColumnWidth(col1);
			bottom -= sheet.GetRowHeight(row1);
			ushort col2 = (ushort)Math.Min(sheet.GetColumnForWidth(col1, right, out width), maxcol);
			ushort row2 = (ushort)Math.Min(sheet.GetRowForHeight(row1, bottom, out height), maxrow);
			ushort xoff2 = sheet.GetToDeltaX(col2, width);
			ushort yoff2 = sheet.GetToDeltaY(row2, height);
			// 18-byte anchor: the anchor type, then column, offset, row and offset for the start
			// and again for the end.
			bw.Write(18);
			bw.Write((short)(ushort)_shape.AnchorType);
			bw.Write(col1);
			bw.Write(xoff1);
			bw.Write(row1);
			bw.Write(yoff1);
			bw.Write(col2);
			bw.Write(xoff2);
			bw.Write(row2);
			bw.Write(yoff2);
			// ClientData
			if (!extended)
			{
				// Empty client-data record with a zero length.
				bw.Write((ushort)0);
				bw.Write((ushort)0xF011);
				bw.Write(0);
			}
		}

		#region ** public utility methods
		/// <summary>
		/// Maps a blip type to its ver/instance word; unlisted types such as 0x01 throw
		/// ArgumentException.
		/// </summary>
		internal static ushort GetBlipCode(byte blipType)
		{
			switch(blipType)
			{
				case 0x00:	// error
					return 0x0000;
				case 0x02:
					return 0x3D40;
				case 0x03:
					return 0x2160;
				case 0x04:
					return 0x5420;
				case 0x05:
					return 0x46A0;
				case 0x06:
					return 0x6E00;
				case 0x07:
					return 0x7A80;
				default:
					throw new ArgumentException();
			}
		}
		/// <summary>
		/// Returns only 0x02, 0x05 or 0x06, all of which GetBlipCode accepts. Formats other than
		/// EMF, WMF and JPEG are stored as PNG.
		/// </summary>
		internal static byte GetBlipType(ImageFormat format)
		{
			if (format == ImageFormat.Emf)
				return 0x02; // EMF
			if (format == ImageFormat.Wmf)
				return 0x02; // WMF
			if (format == ImageFormat.Jpeg)
				return 0x05; // JPEG
			if (format == ImageFormat.Png)
				return 0x06;

			return 0x06; // default is PNG
		}
		/// <summary>
		/// Encodes using the format detected for the image.
		/// </summary>
		internal static byte[] ImageToBuffer(WriteableBitmap img)
		{
			return ImageToBuffer(img, OpenXmlWriter.GetBaseImageFormat(img));
		}
		internal static byte[] ImageToBuffer(WriteableBitmap img, ImageFormat imgf)
		{
			BitmapEncoder encoder = null;
            // BMP, GIF and JPEG use their own encoders; every other format, EMF and WMF included,
            // is encoded as PNG.
            if (imgf == ImageFormat.Bmp)
                encoder = new BmpBitmapEncoder();
            else if (imgf == ImageFormat.Gif)
                encoder = new GifBitmapEncoder();
            else if (imgf == ImageFormat.Jpeg)
                encoder = new JpegBitmapEncoder();
            else
                encoder = new PngBitmapEncoder();

            using (MemoryStream s = new MemoryStream())
            {
                // A single frame is encoded, and the whole encoded stream is returned as a byte
                // array.
                encoder.Frames.Add(BitmapFrame.Create(img));
                encoder.Save(s);
                return s.ToArray();
            }
		}
		#endregion
		#endregion
	}
}
