namespace C1.WPF.Excel
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	// This class keeps collection of SharedArrayFormulas and TableFormulas
	// for each sheet of XLBook. Sheet property allows to know to what sheet
	// SharedFormula or TableFormula belongs.
	internal class SharedFormulaCollection : Collection<BiffFormula>
	{
		internal XLSheet _sheet;

		#region ** object model

		// Initialize collection, set Sheet property.
		internal SharedFormulaCollection(XLSheet sheet)
		{
			_sheet = sheet;
		}
		public XLSheet Sheet
		{
			get { return _sheet; }
		}		
		public C1XLBook Book
		{
			get { return (_sheet == null) ? null : _sheet.Book; }
		}

		#endregion

		#region ** implementation

		public int IndexOf(int row, int col)
		{
			Dictionary<int, int> d = new Dictionary<int, int>();
			for (int i = 0; i < Count; i++)
			{
				AreaReference area = this[i].SharedArea;
				int name;
				if (area.Contains(row, col, out name))
				{
					d.Add(name, i); // index from 0, not from 1
				}
			}
			int firstInserted = int.MaxValue;
			foreach (int n in d.Keys) // find formula entered firstly
				firstInserted = System.Math.Min(firstInserted, n);
			return (firstInserted != int.MaxValue)
				? d[firstInserted] // index from 0, not from 1
				: -1;
		}

		#endregion
	}
}
