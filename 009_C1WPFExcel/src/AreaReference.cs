/*
 * Represents a cell or a range as an array of cell references, parsed from text split on colons.
 * It answers whether a row and column fall inside the area and writes the area back as
 * colon-joined text. Containment uses only the first one or two entries, and treats the first as
 * the top-left corner and the second as the bottom-right.
 */
using System;
using System.Text;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Internal area reference
	/// </summary>
	internal class AreaReference
	{
		private CellReference[] _cells;

		public AreaReference(string areaRef)
		{
			string[] cellRefs = Seperate(areaRef);
			int dim = cellRefs.Length;
			_cells = new CellReference[dim];
			for (int i = 0; i < dim; i++)
				_cells[i] = new CellReference(cellRefs[i]);
		}

		public AreaReference(CellReference[] cells)
		{
			_cells = cells;
		}

		public int Dimension
		{
			get { return _cells.Length; }
		}

		public CellReference[] CellReferences
		{
			get { return _cells; }
			set { _cells = value; }
		}

		public bool Contains(int row, int col)
		{
			int delta;
			return Contains(row, col, out delta);
		}

		public bool Contains(int row, int col, out int delta)
		{
			delta = int.MaxValue;
			if (_cells.Length == 1)
			{
				CellReference cell = _cells[0];
				if (row == cell.Row && col == cell.Column)
				{
					delta = 0;
					return true;
				}
			}
			else if (_cells.Length > 1)
			{
				CellReference firstCell = _cells[0];
				CellReference lastCell = _cells[1];
				if (row >= firstCell.Row && row <= lastCell.Row && col >= firstCell.Column && col <= lastCell.Column)
				{
					// Delta is the offset from the top-left corner, summed over rows and columns:
					// with the first cell at row 2, column 3, a query at row 4, column 5 gives 2 +
					// 2 = 4.
					delta = row - firstCell.Row + col - firstCell.Column;
					return true;
				}
			}
			return false;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < Dimension; i++)
			{
				if (i > 0)
					sb.Append(':');
				sb.Append(_cells[i].ToString());
			}
			return sb.ToString();
		}

		#region R1 format to A1 format
		private static string[] Seperate(string areaRef)
		{
			string[] refs = areaRef.Split(':');
			return refs;
		}
		#endregion
	}
}
