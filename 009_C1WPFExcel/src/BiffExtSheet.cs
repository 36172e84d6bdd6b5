/*
 * Stores one entry of the workbook's external sheet table as three 16-bit indexes laid out in
 * sequence, and provides lookups into book._extSheets. Add reuses an identical entry if one exists
 * and appends otherwise, so each distinct triple appears once and its index stays stable.
 */
using System.Runtime.InteropServices;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Internal ext sheet reference
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct BiffExtSheet
	{
		public short SubBookIndex;
		public short FirstIndex;
		public short LastIndex;

		public BiffExtSheet(int subBook, int firstSheet, int lastSheet)
		{
			SubBookIndex = (short)subBook;
			FirstIndex = (short)firstSheet;
			LastIndex = (short)lastSheet;
		}

		public static short Add(C1XLBook book, int firstSheet)
		{
			return Add(book, 0, firstSheet, firstSheet);
		}

		public static short Add(C1XLBook book, int firstSheet, int lastSheet)
		{
			return Add(book, 0, firstSheet, lastSheet);
		}

		public static short Add(C1XLBook book, int subBook, int firstSheet, int lastSheet)
		{
			// This is a linear search: with (0,2,2) at index 0, Add(book, 2) returns 0, while
			// Add(book, 3) appends (0,3,3) and returns 1.
			for (int i = 0; i < book._extSheets.Count; i++)
			{
				BiffExtSheet extSheet = book._extSheets[i];
				if (extSheet.SubBookIndex == subBook && extSheet.FirstIndex == firstSheet && extSheet.LastIndex == lastSheet)
				{
					return (short)i;
				}
			}
			int index = book._extSheets.Count;
			book._extSheets.Add(new BiffExtSheet(subBook, firstSheet, lastSheet));
			return (short)index;
		}

		public static BiffExtSheet GetExtSheet(C1XLBook book, int extSheetIdx)
		{
			if (book == null || extSheetIdx < 0 || extSheetIdx >= book._extSheets.Count)
				return new BiffExtSheet(0, extSheetIdx, extSheetIdx);// treat as current sheet
			else
				return book._extSheets[extSheetIdx];
		}
	}
}
