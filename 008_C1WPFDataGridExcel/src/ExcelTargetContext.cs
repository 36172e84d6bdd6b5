/*
 * Carries a target XLSheet together with settable horizontal and vertical offsets and a content
 * indent.
 */
using C1.WPF.Excel;

namespace C1.WPF.DataGrid.Excel {
	internal class ExcelTargetContext {
		public int HorzOffset {
			get;
			set;
		}

		public int VertOffset {
			get;
			set;
		}

		public int ContentIndent {
			get;
			set;
		}

		public XLSheet Sheet {
			get;
			set;
		}
	}
}
