/*
 * Turns the raw BIFF records held in an OpaqueRecordList into shapes, pictures, comments and
 * decoded images on the owning book or sheet. Parse moves the list's shared cursor and dispatches
 * on each record's code. A record it consumes is deleted from the list; any other record is
 * stepped past and stays for saving. EscherRead walks the nested drawing records: it creates the
 * current shape in _shape, decodes embedded images into Book._images or Book._hfImages, and
 * applies anchors and properties. A following OBJ record then feeds ObjectRead, which fills ids
 * and flags on that same shape. Comment shapes found in drawings wait in _comments until a NOTE
 * record with a matching object id attaches them to a sheet comment.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Media.Imaging;

namespace C1.WPF.Excel
{
	class OpaqueParser
	{
		/// <summary>
		/// Comment text boxes built by EscherRead that are still waiting for the NOTE record
		/// carrying their object id; a matched entry is removed.
		/// </summary>
		List<XLCommentShape> _comments;
		/// <summary>
		/// List being parsed; its _currentIndex is the cursor that Parse advances, and EscherRead
		/// scans and deletes records ahead of it.
		/// </summary>
		OpaqueRecordList _opaqueTable;
		/// <summary>
		/// Raw OBJ sub-records gathered by ObjectRead, keyed by sub-record type; copied onto an
		/// opaque shape and then cleared.
		/// </summary>
		Hashtable _subTypes;
		object _owner;
		/// <summary>
		/// Shape most recently created by EscherRead or ObjectRead; later OBJ, IMDATA and anchor
		/// records fill in this same object, so record order decides which shape receives their
		/// data.
		/// </summary>
		XLShape _shape;
		internal OpaqueParser(OpaqueRecordList opaqueTable, object owner)
		{
			_comments = new List<XLCommentShape>();
			_opaqueTable = opaqueTable;
			_subTypes = new Hashtable();
			_owner = owner;
		}

		/// <summary>
		/// Resolves to the owner itself or to the sheet's book, and to null for any other owner;
		/// Parse reads Book._images as soon as the list is non-empty, so parsing requires a book or
		/// sheet owner.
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
		/// <summary>
		/// Null when the owner is a book; the NOTE, picture and shape paths call Sheet members and
		/// so need a sheet owner.
		/// </summary>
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

		/// <summary>
		/// The loop ends only because every branch either deletes the current record or advances
		/// past it. drawingExists starts true when the book already holds images and turns true
		/// once any drawing record parses. notExtended becomes false after the first parsed
		/// drawing, and from then on any unhandled record code switches drawingExists off again.
		/// </summary>
		internal void Parse()
		{
			if (_opaqueTable == null || _opaqueTable.Count == 0)
				return;

			bool drawingExists = Book._images.Count > 0;
			bool notExtended = true;
			while (_opaqueTable.CurrentRecord != null)
			{
				OpaqueRecord opaque = _opaqueTable.CurrentRecord;
				using (MemoryStream ms = new MemoryStream(opaque.Buffer))
				{
					BiffReader br = new BiffReader(ms, _opaqueTable);

					switch (br.Code)
					{
						case BiffCode.OBJ:
							// An OBJ record is consumed only when drawings are present and
							// ObjectRead reports that it filled a shape; otherwise it is kept.
							if (drawingExists == true && ObjectRead(br) == true)
								_opaqueTable.DeleteRecord();
							else
								_opaqueTable.NextRecord();
							break;
						case BiffCode.MSODRAWINGSELECTION:
							{
								_opaqueTable.DeleteRecord();
								break;
							}
						case BiffCode.MSODRAWINGGROUP:
						case BiffCode.MSODRAWING:
						case BiffCode.MSODRAWINGEX:
						case BiffCode.CONTINUE:
							{
								// A CONTINUE reaching this case is treated as drawing data only
								// when drawings exist. If another record follows, the CONTINUE's
								// first four bytes must also form one of two headers paired with a
								// following OBJ or TXO record.
								if (br.Code == BiffCode.CONTINUE)
								{
									if (!drawingExists)
									{
										_opaqueTable.NextRecord();
										break;
									}
									if (_opaqueTable.PeekNextRecord != null && opaque.Buffer.Length >= 4)
									{
										byte[] buffer = opaque.Buffer;
										OpaqueRecord peek = _opaqueTable.PeekNextRecord;
										// Little-endian 32-bit value from the first four bytes;
										// for example, bytes 0F 00 04 F0 give 0xF004000F.
										uint fbt = ((uint)buffer[3] << 24) + ((uint)buffer[2] << 16) + ((uint)buffer[1] << 8) + (uint)buffer[0];
										if (!((peek.Code == BiffCode.OBJ && fbt == 0xF004000F)
											|| (peek.Code == BiffCode.TXO && fbt == 0xF00D0000)))
										{
											_opaqueTable.NextRecord();
											break;
										}
									}
								}
								// MSODRAWINGEX data is parsed as extended, which routes its images
								// into the header/footer image list.
								if (EscherRead(br, br.Code == BiffCode.MSODRAWINGEX))
								{
									_opaqueTable.DeleteRecord();
									notExtended = false;
									drawingExists = true;
								}
								else
								{
									// On failure the record is deleted if drawings exist and
									// skipped otherwise. An OBJ directly after it is deleted or
									// skipped the same way instead of going through the OBJ case.
									if (drawingExists)
										_opaqueTable.DeleteRecord();
									else
										_opaqueTable.NextRecord();
									
									opaque = _opaqueTable.CurrentRecord;
									if (opaque != null && opaque.Code == BiffCode.OBJ)
									{
										if (drawingExists )
											_opaqueTable.DeleteRecord();
										else
											_opaqueTable.NextRecord();
									}
								}
								break;
							}
						case BiffCode.NOTE:
							{
								// Pairs the note with the first waiting comment shape whose Id
								// equals the note's ObjectId. The loop breaks right after removing
								// the shape, so the enumerator is never advanced over the modified
								// list.
								bool parsed = false;
								XLComment comment = new XLComment(br);
								foreach (XLCommentShape shape in _comments)
								{
									if (shape.Id == comment.ObjectId)
									{
										comment.TextBox = shape;
										Sheet.Comments.Add(comment);
										_comments.Remove(shape);
										parsed = true;
										break;
									}
								}
								if (parsed)
									_opaqueTable.DeleteRecord();
								else
									_opaqueTable.NextRecord();
								break;
							}
						case BiffCode.IMDATA:
							{
								// IMDATA layout: format, a skipped 16-bit field, then a 32-bit
								// length followed by that many bytes of image data.
								short cf = br.ReadInt16(); // format: 0x9 bitmap (BITMAPCOREINFO), 0x2 metafile, 0xE native
								br.ReadInt16();
								int length = br.ReadInt32();
								WriteableBitmap img = null;
								byte[] buffer = br.ReadBytes(length);
								if (cf == 0x9) // there is no decoder here for the other formats
								using (MemoryStream mstream = new MemoryStream())
								{
									// BMP file header ahead of the BITMAPCOREINFO, whose palette has 3-byte entries up to 8 bits per pixel
									int bits = buffer[10] + (buffer[11] << 8);
									BinaryWriter bw = new BinaryWriter(mstream);
									bw.Write((ushort)0x4D42); // "BM"
									// File size field: the 14-byte file header plus the image data
									// length.
									bw.Write(14 + length);
									bw.Write(0);
									// Pixel data offset is the file header (14) plus the core
									// header (12) plus a palette of 3 << bits bytes at 8 bits or
									// fewer. For example, 8 bits gives 14+12+768=794, and 24 bits
									// gives 26. bits is read from bytes 10-11 of the core header.
									bw.Write(14 + 12 + (bits <= 8 ? 3 << bits : 0));
									bw.Write(buffer);
									mstream.Position = 0;
									BmpBitmapDecoder decoder = new BmpBitmapDecoder(mstream,BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
									img = new WriteableBitmap(decoder.Frames[0]);
								}
								// Formats other than 0x9 leave img null, so nothing is added; the
								// IMDATA record itself is always kept.
								if (img != null)
								{
									Book._images.Add(img);
									if (_shape is XLPictureShape)
									{
										((XLPictureShape)_shape)._img = img;
										if (!this.Sheet.Shapes.Contains(_shape))
											this.Sheet.Shapes.Add(_shape);
									}
								}
								_opaqueTable.NextRecord();
								break;
							}
						case BiffCode.TXO:
							{
								// Deleting by index also removes trailing CONTINUE records and
								// only clamps the cursor, so the next iteration reads whatever
								// record slid into this slot.
								if (drawingExists == true)
									_opaqueTable.DeleteRecord(_opaqueTable._currentIndex);
								else
									_opaqueTable.NextRecord();
								break;
							}
						default:
							{
								if (drawingExists == true && (br.Code == BiffCode.TXO))
									_opaqueTable.DeleteRecord(_opaqueTable._currentIndex);
								else
								{
									// Any record code not handled above is kept. Once a drawing
									// has parsed, such a record switches drawingExists off, so
									// later OBJ, TXO and CONTINUE records are kept untouched until
									// another drawing parses.
									_opaqueTable.NextRecord();
									if (!notExtended)
										drawingExists = false;
								}
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Reads OBJ sub-records (type, size, body) until End. Returns true when common object data
		/// was applied to the current shape or a picture was built from a zero-size Button
		/// sub-record, and false on ListBoxData. The finally block runs on every exit path,
		/// including exceptions.
		/// </summary>
		internal bool ObjectRead(BiffReader br)
		{
			bool retVal = false;
			_subTypes.Clear();
			try
			{
				while (true)
				{
					ObjectSubType subType = (ObjectSubType)br.ReadInt16();
					int subTypeSize = br.ReadInt16();
					// Position after the 4-byte sub-record header; the jump to position +
					// subTypeSize skips any unread body bytes, however much a case consumed.
					long position = br.Position;
					switch (subType)
					{
						case ObjectSubType.End:
							return retVal;
						case ObjectSubType.CommonObjectData:
							{
								br.ReadInt16();
								if (_shape != null)
								{
									_shape._id = br.ReadInt16();
									_shape.ObjectOptionFlags = (ObjectOptionFlags)br.ReadInt16();
									// The first 32-bit read becomes the high half of the 64-bit
									// extended flags.
									_shape.ObjectOptionExFlags = ((long)(br.ReadInt32()) << 32) + (long)br.ReadInt32();
									retVal = true;
								}
								break;
							}
						case ObjectSubType.Button:
							{
								// A zero-size Button sub-record is read as an inline block of
								// object type, anchor cells, offsets and line formatting. This
								// path returns true at once, without reaching End.
								if (subTypeSize == 0)
								{
									XLPictureShape shape = null;
									ObjectType objectType = (ObjectType)(byte)br.ReadInt16();
									br.ReadInt16(); // Object ID
									br.ReadInt16(); // Option flags
									short fromCol = br.ReadInt16(); // From Col
									short fromX = br.ReadInt16();   // From X
									short fromRow = br.ReadInt16(); // From Row
									short fromY = br.ReadInt16();   // From Y;
									short toCol = br.ReadInt16(); // To Col
									short toX = br.ReadInt16(); // To X
									short toRow = br.ReadInt16(); // To Row
									short toY = br.ReadInt16(); // To Y;
									br.ReadInt16();	// Reserved
									if (objectType == ObjectType.Picture)
									{
										XLSheet sheet = _owner as XLSheet;
										// The picture takes the most recently added book image,
										// which may be null when no image has loaded yet.
										int imageCount = Book._images.Count;
										WriteableBitmap img = null;
										if (imageCount > 0)
											img = Book._images[imageCount - 1];
										shape = new XLPictureShape(this.Sheet, img);
										_shape = shape;

										// Id is one more than the sheet's shape count before this
										// shape is added.
										shape._id = 1 + this.Sheet.Shapes.Count;
										this.Sheet.Shapes.Add(shape);
										shape._col = fromCol;
										shape._row = fromRow;
										shape.StartPoint = new Point(fromX, fromY);
										// End point is relative to the start cell; for example, if
										// GetColumnWidth(toCol)=300, GetColumnWidth(fromCol)=100
										// and toX=20, xEnd=220.
										int xEnd = sheet.GetColumnWidth(toCol) - sheet.GetColumnWidth(fromCol);
										int yEnd = sheet.GetRowHeight(toRow) - sheet.GetRowHeight(fromRow);
										xEnd += toX;
										yEnd += toY;
										shape.EndPoint = new Point(xEnd, yEnd);
										br.Position += 6; // Reserved
										// Fore and back colours and both patterns are read and
										// discarded; only line colour, dash style and width are
										// kept.
										XLStyle.ColorFromIndex(br.ReadByte()); // Fore color
										XLStyle.ColorFromIndex(br.ReadByte()); // Back color
										br.ReadByte(); // Fore/back pattern
										br.ReadByte(); // Line pattern
										shape.LineColor = XLStyle.ColorFromIndex(br.ReadByte()); // Line color
										shape.DashedLineStyle = (XLShapeDashedLineStyleEnum)br.ReadByte(); // Dashed line;
										shape.LineWidth = (int)br.ReadByte(); // Line width;
										br.ReadByte(); // Reserved
										br.ReadInt16(); // Shadow
										br.ReadInt16(); // Shadow
									}
									return true;
								}
								else
									_subTypes.Add(subType, br.ReadBytes(subTypeSize));
								break;
							}
						case ObjectSubType.Macro:
						case ObjectSubType.CheckBox:
						case ObjectSubType.RadioButton:
						case ObjectSubType.ScrollBar:
						case ObjectSubType.Note:
						case ObjectSubType.ScrollBarFormula:
						case ObjectSubType.GroupBoxData:
						case ObjectSubType.RadioButtonData:
						case ObjectSubType.CheckBoxData:
						case ObjectSubType.CheckBoxFormula:
						case ObjectSubType.EditControlData:
						case ObjectSubType.GroupMarker:
							{
								_subTypes.Add(subType, br.ReadBytes(subTypeSize));
								break;
							}
						// List-box data stops parsing with false, so Parse keeps the OBJ record.
						case ObjectSubType.ListBoxData:
							return false;
					}
					br.Position = position + subTypeSize;
				}
			}
			finally
			{
				// Copies only onto an opaque shape whose SubTypes is still empty, so a shape keeps
				// the sub-records of the first OBJ that reached it.
				if (_subTypes.Count > 0 && _shape is XLOpaqueShape && ((XLOpaqueShape)_shape).SubTypes.Count == 0)
				{
					foreach(object key in _subTypes.Keys)
						((XLOpaqueShape)_shape).SubTypes.Add(key, _subTypes[key]);
					_subTypes.Clear();
				}
			}
		}

		/// <summary>
		/// Each drawing record starts with an 8-byte header: instance word, type, 32-bit length.
		/// shapesSize counts bytes not yet accounted for, and each branch subtracts what it reads.
		/// At the bottom, the remaining body of a record is skipped unless the low four instance
		/// bits are 0xF, in which case the next header is read from inside it. _shape is reset on
		/// entry.
		/// </summary>
		private bool EscherRead(BiffReader br, bool extended)
		{
			if (br.Size < 8)
				return false;

			int shapesSize = br.Size;
			bool retVal = false;
			_shape = null;
			// Stays PNG until a Bstore record supplies a format, and then persists for later image
			// records in the same buffer.
			ImageFormat dataFormat = ImageFormat.Png;	// Set default as PNG
			while ((shapesSize > 0) && (br.Position < br.Size))
			{
				ushort recInstance = br.ReadUInt16();
				ushort recType = br.ReadUInt16();
				int recLength = br.ReadInt32();
				shapesSize -= 8;
				// After the 16-byte id, metafiles carry a 34-byte header (eight ints and two
				// bytes), while other formats carry a one-byte tag; imgSize is what remains.
				if (recType >= 0xF018 /* Bstore container */ && recType <= 0xF117)
				{
					br.ReadBytes(16); // GUID
					int imgSize = recLength - 16;
					OpaqueRecord or = _opaqueTable.CurrentRecord;
					if (dataFormat == ImageFormat.Emf || dataFormat == ImageFormat.Wmf)
					{
						br.ReadInt32(); // Left
						br.ReadInt32(); // Top
						br.ReadInt32(); // Right
						br.ReadInt32(); // Bottom
						br.ReadInt32(); //width;
						br.ReadInt32(); //height;
						br.ReadInt32(); // Len for decompressed data;
						br.ReadInt32(); // Len for compressed data;
						byte compress = br.ReadByte();	//compress;
						br.ReadByte(); //filter;
                        imgSize -= 34;
					}
					else
					{
						br.ReadByte();			// Tag
                        imgSize--;
					}

					MemoryStream stream = new MemoryStream();
					byte[] buf = br.ReadBytes(imgSize);
					// Prepends a 14-byte BMP file header. Its size field is imgSize+14 and its
					// data offset is bi_size + 4*biClrUsed + 14; for example, a 40-byte info
					// header with 256 colours gives 1078.
					if (dataFormat == ImageFormat.Bmp)
					{
						stream.WriteByte((byte)'B');
						stream.WriteByte((byte)'M');

                        uint headerValue = (uint)imgSize + 14;

						stream.WriteByte((byte)(headerValue & 255));
						stream.WriteByte((byte)((headerValue >> 8) & 255));
						stream.WriteByte((byte)((headerValue >> 16) & 255));
						stream.WriteByte((byte)((headerValue >> 24) & 255));
						stream.WriteByte(0);
						stream.WriteByte(0);
						stream.WriteByte(0);
						stream.WriteByte(0);
						int bi_size = buf[0] + (buf[1] << 8) + (buf[2] << 16) + (buf[3] << 24);
						int biClrUsed = buf[32] + (buf[33] << 8) + (buf[34] << 16) + (buf[35] << 24);
						headerValue = (uint)(bi_size + 4 * biClrUsed + 14);

						stream.WriteByte((byte)(headerValue & 255));
						stream.WriteByte((byte)((headerValue >> 8) & 255));
						stream.WriteByte((byte)((headerValue >> 16) & 255));
						stream.WriteByte((byte)((headerValue >> 24) & 255));
					}
					stream.Write(buf, 0, buf.Length);
					stream.Position = 0;
					WriteableBitmap img = null;
					// Metafiles leave img null, yet retVal is still set to true.
					if (dataFormat != ImageFormat.Emf && dataFormat != ImageFormat.Wmf) // there is no metafile decoder here
					{
						BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
						img = new WriteableBitmap(decoder.Frames[0]);
					}
					retVal = true;
					// If we met XL not generated the Drawing record then the Shape can be empty.
					if (img != null)
					{
						if (extended)
						{
							// Extended images fill the last header/footer slot if it is a null
							// placeholder; otherwise they are appended.
							int count = Book._hfImages.Count;
							if (count > 0 && Book._hfImages[count - 1] == null)
								Book._hfImages[count - 1] = img;
							else
								Book._hfImages.Add(img);
						}
						else
						{
							// Fills trailing null placeholders from the end backwards until a
							// non-null entry; for example, [a, null, null] becomes [a, img, img].
							// With no trailing null the image is appended.
							int count = 0;
							for (int idx = Book._images.Count; idx > 0; idx--)
							{
								if (Book._images[idx - 1] != null)
									break;
								Book._images[idx - 1] = img;
								count++;
							}
							if (count == 0)
								Book._images.Add(img);
							if (_shape is XLPictureShape && ((XLPictureShape)_shape).Image == null)
							{
								((XLPictureShape)_shape)._img = img;
							}
						}
					}
				}
				else if (recType == 0xF007 /* Bstore record */ 
					&& (36 <= shapesSize && 36 <= recLength))
				{
					long startPos = br.Position;
					// Bstore entry: sets dataFormat for the image record that follows and adds a
					// null placeholder for it to fill. recLength is zeroed so the generic skip
					// does not jump past that nested record.
					ImageFormat format = GetImageFormat(br.ReadByte());
					ImageFormat compressedFormat = GetImageFormat(br.ReadByte());
					dataFormat = format;
					br.ReadBytes(16);   // GUID
					br.ReadInt16();	// Reference count
					br.ReadInt32();	// OFFset
					br.ReadInt32();	// Size
					br.ReadInt32();	// Reference count
					br.ReadByte();		// Tag
					br.ReadByte();		// Reserved
					br.ReadByte();		// Storage
					br.ReadByte();		// Reserved
					if (extended)
						Book._hfImages.Add(null);
					else
						Book._images.Add(null);

					shapesSize -= (int)(br.Position - startPos);
					recLength = 0;
				}
				else if (recType == 0xF010U	/* Client anchor */
					&& (shapesSize >= recLength && 18 <= recLength))
				{
					// Client anchor of at least 18 bytes: the low three flag bits give the anchor
					// type. The start point comes from cell offsets converted by GetFromDeltaX/Y,
					// and the end point is measured relative to the start cell.
					long startPos = br.Position;
					XLSheet sheet = _owner as XLSheet;
					short flags = br.ReadInt16(); // Flags
					_shape.AnchorType = (AnchorType)(ushort)(flags & 7);
					short col = br.ReadInt16();			// Column of the upper-left corner of the sheet area used by the object.
					short x1 = br.ReadInt16();			// X offset within the upper-left cell of the object.
					short row = br.ReadInt16();           // Row of the upper-left corner of the sheet area used by the object.
					short y1 = br.ReadInt16();		 // Y offset within the upper-left cell of the object.
					short col2 = br.ReadInt16();			// Column of the lower-right corner of the sheet area used by the object.
					short x2 = br.ReadInt16();			// X offset within the lower-right cell of the object.
					short row2 = br.ReadInt16();		// Row of the lower-right corner of the sheet area used by the object.
					short y2 = br.ReadInt16();			// Y offset within the lower-right cell of the object.
					if (_shape != null)
					{
						_shape._col = col;
						_shape._row = row;
						var x = sheet.GetFromDeltaX(col, x1);
						var y = sheet.GetFromDeltaY(row, y1);
						_shape.StartPoint = new Point(x, y);
						x = sheet.GetColumnWidth(col2) - sheet.GetColumnWidth(col);
						y = sheet.GetRowHeight(row2) - sheet.GetRowHeight(row);
						x += sheet.GetFromDeltaX(col2, x2);
						y += sheet.GetFromDeltaY(row2, y2);
						_shape.EndPoint = new Point(x, y);
					}
					long parsed = br.Position - startPos;
					shapesSize -= (int)parsed;
					recLength -= (int)parsed;
				}
				else if (recType == 0xF010
					&& (shapesSize >= recLength && 8 == recLength))
				{
					// An 8-byte anchor holds a pixel width and height; the shape spans from the
					// origin to those sizes converted to twips.
					long startPos = br.Position;
					int width = br.ReadInt32();
					int height = br.ReadInt32();
					_shape.StartPoint = new Point(0, 0);
					_shape.EndPoint = new Point(C1XLBook.PixelsToTwips(width), C1XLBook.PixelsToTwips(height));
					long parsed = br.Position - startPos;
					shapesSize -= (int)parsed;
					recLength -= (int)parsed;
				}
				else if (recType == 0xF00F	/* Child anchor */
					&& (shapesSize >= 24 && 16 <= recLength))
				{
					// A child anchor removes the current shape from the sheet and stops parsing
					// with false.
					Sheet.Shapes.Remove(_shape);
					return false;
				}
				else if (recType == 0xF00BU || recType == 0xF122U)
				{
					// Each property takes 6 bytes: a 2-byte id and a 4-byte value. When the id's
					// top bit is set, the value is the size of data stored after the table. Sizes
					// for ids 0x105, 0x380 and 0x381 add to complexOffset, which is read later as
					// text, and the size for 0x382 becomes hyperlinkSize. The loop stops when
					// fewer than 6 bytes plus the pending complex data remain.
					int complexOffset = 0;
					int complexDataSize = 0;
					int hyperlinkSize = 0;
					Hashtable ht = new Hashtable();
					while (recLength >= 6 + complexDataSize && shapesSize >= 6 + complexDataSize)
					{
						ushort propfopid = br.ReadUInt16();
						recLength -= 6;
						shapesSize -= 6;
						if ((propfopid & 0x8000) == 0)
							ht.Add(propfopid, br.ReadInt32());
						else
						{
							int complexSize = br.ReadInt32();
							if ((propfopid & 0x0fff) == 0x105 || (propfopid & 0x0fff) == 0x380 || (propfopid & 0x0fff) == 0x381)
								complexOffset += complexSize;
							else if ((propfopid & 0x0fff) == 0x382)
								hyperlinkSize = complexSize;

							complexDataSize += complexSize;
						}
					}

					if (_shape != null && recType == 0xF00BU)
					{
						// Extended shapes parse against the header/footer images by swapping
						// Book._images for the call and restoring it afterwards.
						if (extended)
						{
							List<WriteableBitmap> images = Book._images;
							Book._images = Book._hfImages;
							_shape.ParseProperties(ht);
							Book._images = images;
						}
						else
							_shape.ParseProperties(ht);
						retVal = true;
					}

					// Consumes complex data in chunks capped by shapesSize; position is fixed
					// before the reads, so the stream always advances exactly itemsize.
					while (complexDataSize > 0 && shapesSize > 0)
					{
						int itemsize = (complexDataSize > shapesSize) ? shapesSize : complexDataSize;
						long position = br.Position + itemsize;
						if (itemsize % 2 == 0)
						{
							if (complexOffset > 0)
							{
								// Reads complexOffset/2 characters and splits them on '\0'. For
								// pictures the parts are file name, name and description; for
								// other shapes, name then description.
								string prop = br.ReadText(true, complexOffset / 2);
								string[] names = prop.Split('\0');
								if (_shape is XLPictureShape)
								{
									((XLPictureShape)_shape).FileName = names[0];
									_shape.Name = (names.Length >= 2) ? names[1] : string.Empty;
									_shape.Description = (names.Length >= 3) ? names[2] : string.Empty;
								}
								else if (_shape != null)
								{
									_shape.Description = (names.Length >= 2) ? names[1] : string.Empty;
									_shape.Name = (names.Length >= 1) ? names[0] : string.Empty;
								}
							}
							if (_shape != null && hyperlinkSize > 0)
								_shape.Hyperlink = XLHyperlink.GetLoadedLink(br);
						}
						if (_shape is XLOpaqueShape)
						{
							if (   recType == 0xF122U)
								((XLOpaqueShape)_shape).UDefPropData = br.ReadBytes(itemsize);
						}
						br.Position = position; 
						complexDataSize -= itemsize;
						recLength -= itemsize;
						shapesSize -= itemsize;
					}

					// Extended shapes go to print settings, passed as a picture shape or as null
					// otherwise. Any other shape except a comment is added to the sheet once.
					if (_shape != null && extended == true)
					{
						Sheet.PrintSettings.SetPicture(_shape as XLPictureShape);
					}
					else if (!(_shape is XLCommentShape) && _shape != null && !Sheet.Shapes.Contains(_shape))
						Sheet.Shapes.Add(_shape);
				}
				else if (recType == 0xF00A)
				{
					// 2.4.215
					ShapeType shape = (ShapeType)(ushort)(recInstance >> 4);
					switch (shape)
					{
						case ShapeType.None:
							_shape = null;
							break;
						case ShapeType.PictureFrame:
							_shape = new XLPictureShape(this.Sheet, null);
							break;
						case ShapeType.HostControl:
							return false;
						default:
							int recordCount = 0;
							_shape = new XLOpaqueShape(this.Sheet);
							((XLOpaqueShape)_shape).SetShapeType(shape);
							// Scans up to five later non-CONTINUE records. If the third is a TXO,
							// the shape becomes a comment shape loaded from that TXO with its
							// CONTINUE data merged, and it is queued in _comments. The scan stops
							// early at an OBJ outside slot 1 or an MSODRAWING outside slot 2.
							if (_shape.IsClientTextbox)
							{
								//		0: 0x201, 0x9, 0, 0xFFFFFFFF
								//		1: 0x201, 0x9, 0x14, 0xFFFFFFFF - Bitmap for all size
								//		2: 0xA, 0x10 - TextBox For scaling
								//		3: TXO - text
								//		3: 0xA, 0x10, 0 - text mode
								//		4: OBJ
								//		5` Data - 0xD, 0x11, 0
								for (int i = _opaqueTable._currentIndex + 1; i < _opaqueTable.Count; i++)
								{
									OpaqueRecord record = _opaqueTable[i];
									if (record.Code != BiffCode.CONTINUE)
									{
										recordCount++;
										if (recordCount > 5)
											break;
										if (recordCount == 3 && record.Code == BiffCode.TXO)
										{
											_shape = new XLCommentShape(this.Sheet, null);
											using (MemoryStream mstream = new MemoryStream(_opaqueTable.GetBuffer(i)))
											{
												BiffReader brx = new BiffReader(mstream, record.Code);
												((XLCommentShape)_shape).TxoLoad(brx);
											}
											this._comments.Add((XLCommentShape)_shape);
											// Deletes backwards from the TXO to just after the
											// cursor; each call also drops CONTINUE records
											// following that index. i ends equal to _currentIndex,
											// so LinkRecord becomes the first record left after
											// the current one.
											for (; i > _opaqueTable._currentIndex; i--)
												_opaqueTable.DeleteRecord(i);
											if (i + 1 < _opaqueTable.Count)
												this._shape.LinkRecord = _opaqueTable[i + 1];
											break;
										}
										if (recordCount != 1 && _opaqueTable[i].Code == BiffCode.OBJ || recordCount != 2 && _opaqueTable[i].Code == BiffCode.MSODRAWING)
										{
											break;
										}
									}
								}
							}
							break;
					}
					ushort shapeId = br.ReadUInt16();

					if (_shape != null)
					{
						// Keeps the low 10 bits of the stored id; for example, 0x0401 gives 1.
						int uniqueShapeId = 0x3FF & shapeId;
						if (uniqueShapeId == Sheet.Shapes.Count + 1)
							_shape._id = 1 + Sheet.Shapes.Count;
						else
							_shape._id = uniqueShapeId;
					}
					br.ReadInt32();	// Attributes
					br.ReadUInt16();	// Not used
					// Accounts for the 8 bytes read (id, attributes, unused word) so the generic
					// skip covers only the rest.
					recLength -= 8;
					shapesSize -= 8;
				}
				else if (recType == 0xF00DU)
				{
					int shapesCount = Sheet.Shapes.Count;
					// True when the sheet's last shape is a text box.
					if (shapesCount > 0 &&
						Sheet.Shapes[shapesCount - 1].ShapeType == ShapeType.TextBox)
						retVal = true;
				}
				else if (recType == 0xF012)
				{
					recLength -= 24;
					shapesSize -= 24;
				}
				else if (recType == 0xF002U && recLength > 0 && shapesSize == recLength)
					continue;

				if ((recInstance & 0xF) != 0xF && shapesSize >= 0)
				{
					// Skips at most the bytes still counted in shapesSize.
					int len = recLength > shapesSize ? shapesSize : recLength;
					if (len > 0)
					{
						br.Position += len;
						shapesSize -= len;
					}
				}
			}
			return retVal;
		}

		// 2.3.8
		internal static ImageFormat GetImageFormat(byte type)
		{
			switch (type)
			{
				case 2:
					return ImageFormat.Emf;
				case 3:
					return ImageFormat.Wmf;
				case 5:
					return ImageFormat.Jpeg;
				case 6:
					return ImageFormat.Png;
				case 7:
					return ImageFormat.Bmp;
				default:
					return ImageFormat.Gif;
			}
		}
	}
}
