/*
 * Represents a worksheet function call inside a parsed formula, identified by a FuncItemType value
 * held in a single field. The static GetItem table turns that value into a FuncItem descriptor
 * carrying a function name string, an argument count and parameter classes. Instance properties
 * read from it: OperandCount goes through the virtual NumArguments to GetItem. ToFormula joins
 * operand strings that are already rendered into "NAME(a,b,...)" text. LookupIndex goes the other
 * way, scanning two integer ranges for the enum value whose ToString equals a given name, and
 * falls back to UNKNOWN.
 */
using System;
using System.Text;

using C1.WPF.Excel.Formulas;

namespace C1.WPF.Excel.Tokens
{
	/// <summary>
	/// Abstract base for function-call tokens; the only state it adds to OperationToken is the
	/// function identifier, and all metadata is derived from it on demand rather than cached, so
	/// changing Index immediately changes Name, the Is* flags, Item and OperandCount.
	/// </summary>
	internal abstract class FunctionToken : OperationToken
	{
        #region Fields
		/// <summary>
		/// The function identifier every property and ToFormula reads; starts as UNKNOWN and is
		/// replaced only through the Index setter.
		/// </summary>
		private FuncItemType _fi;
        #endregion
        #region Constructor
		/// <summary>
		/// Passes the workbook to OperationToken and leaves the function unidentified until a
		/// caller assigns Index, so a freshly built token reports UNKNOWN from Name and ToString
		/// and FuncItem.Empty from Item.
		/// </summary>
		public FunctionToken(C1XLBook book) : base (book)
		{
			// UNKNOWN is the sentinel that Item checks for and that LookupIndex returns on a miss,
			// so new tokens start in the same state as a failed name lookup.
			_fi = FuncItemType.UNKNOWN;
		}
        #endregion
        #region Public Methods
        #region Properties

        /// <summary>
        /// Read-write access to the function identifier; the setter does no validation, so any cast
        /// integer is accepted, and a value with no case in GetItem yields FuncItem.Empty when its
        /// metadata is requested.
        /// </summary>
        public FuncItemType Index
		{
			get { return _fi; }
			set { _fi = value; }
		}

        /// <summary>
        /// Uses the enum member's own name, not the name string stored in the FuncItem that GetItem
        /// builds, so the two can differ whenever an enum identifier is spelled differently from
        /// its table entry.
        /// </summary>
        public string Name
		{
			get { return _fi.ToString(); }
		}

        /// <summary>
        /// True only for the SPECIAL member; these Is* checks compare the raw identifier and never
        /// consult the GetItem table.
        /// </summary>
        public bool IsSpecial
		{
			get { return _fi == FuncItemType.SPECIAL; }
		}

        public bool IsOffset
		{
			get { return _fi == FuncItemType.OFFSET; }
		}

        public bool IsIndirect
		{
			get { return _fi == FuncItemType.INDIRECT; }
		}

        /// <summary>
        /// ToFormula relies on this flag: an EXTERNAL token takes its printed name from its first
        /// operand instead of from the enum.
        /// </summary>
        public bool IsExternal
		{
			get { return _fi == FuncItemType.EXTERNAL; }
		}

        /// <summary>
        /// Reads ArgumentCount from a newly built descriptor on every access, with no UNKNOWN
        /// guard, unlike Item. The table stores counts from 0 to 4 and also -1, -2 and -3, and they
        /// are returned unchanged. Subclasses can override this to supply a count the table does
        /// not hold.
        /// </summary>
        public virtual int NumArguments
		{
			get { return GetItem(_fi).ArgumentCount; }
		}

		/// <summary>
		/// Descriptor for the current function, or FuncItem.Empty while the identifier is still
		/// UNKNOWN; every call other than for UNKNOWN builds a new FuncItem through GetItem.
		/// </summary>
		internal FuncItem Item
		{
			get
			{
				// Guarding UNKNOWN here means the UNKNOWN member's underlying integer never
				// reaches the switch in GetItem through this property, whatever that integer is.
				if (Index != FuncItemType.UNKNOWN)
				{
					return GetItem(Index);
				}
				// Same object GetItem returns for any value with no case, so callers see one empty
				// result both for UNKNOWN and for unlisted identifiers.
				return FuncItem.Empty;
			}
		}

		/// <summary>
		/// Supplies the operand count the OperationToken base sees, routed through the virtual
		/// NumArguments so a subclass override also changes how many operands this token reports.
		/// </summary>
		public override int OperandCount
		{
			get { return NumArguments; }
		}
        #endregion
        #region Methods

        /// <summary>
        /// Builds the call text from operands that are already formatted, in order, with no spaces.
        /// For example, a token whose ToString is "SUM" with operands {"A1","B2"} gives
        /// "SUM(A1,B2)". An EXTERNAL token with {"MyFunc","1","2"} gives "MyFunc(1,2)". Empty
        /// operands give "SUM()". A null array throws when its Length is read. The operand array's
        /// length, not OperandCount, decides how many arguments are printed.
        /// </summary>
        public override string ToFormula(string[] operands)
		{
			// Index of the first operand printed inside the parentheses; it becomes 1 only when
			// the first operand has been used as the function name.
			int start = 0;
			// Name comes from the enum member through the ToString override, not from the FuncItem
			// name string.
			string name = ToString();
			StringBuilder sb = new StringBuilder();

			// An EXTERNAL token with no operands has nothing to use as a name, so it falls to the
			// else branch and prints the enum name followed by "()".
			if (IsExternal && operands.Length > 0)
			{
				sb.Append(operands[0]);
				// Skipping the name operand keeps it out of the argument list; without this the
				// external name would be printed twice, for example "MyFunc(MyFunc,1,2)".
				start++;
			}
			else
			{
				// Used for every non-external function, and for an external one that has zero
				// operands.
				sb.Append(name);
			}
			sb.Append('(');

			// Starting at start, not 0, is what drops the name operand for EXTERNAL calls; when
			// start is 1 and there is only one operand the loop body never runs, giving
			// "MyFunc()".
			for (int j = start; j < operands.Length; j++)
			{
				// The comma goes before every argument except the first printed one, so there is
				// never a trailing or leading separator; comparing with start rather than 0 keeps
				// this true for the external case.
				if (j > start)
				{
					sb.Append(',');
				}
				sb.Append(operands[j]);
			}
			// The closing parenthesis is always appended, even with no arguments, so output is
			// balanced in every branch.
			sb.Append(')');

			return sb.ToString();
		}

		/// <summary>
		/// Returns the enum member name, which Name, ToFormula and LookupIndex all depend on; for
		/// an integer with no named member, Enum.ToString yields its decimal digits instead.
		/// </summary>
		public override string ToString()
		{
			return _fi.ToString();
		}

        #endregion
        #endregion
        #region Internal Methods
        /// <summary>
        /// Maps an identifier to its descriptor by switching on the enum's integer value. Cases 0
        /// to 367 follow one numbering and 9001 to 9005 hold the later additions. Every hit builds
        /// a new FuncItem, except case 1, which returns the shared FuncItem.Special. Each entry
        /// passes the identifier, a name string, an optional boolean flag, a ParamClassType, an
        /// argument count, and either one ParamClassType or an array of them. Values with no case,
        /// including the ones marked obsolete, reach FuncItem.Empty at the end.
        /// </summary>
        internal static FuncItem GetItem(FuncItemType fi)
        {
            // Switching on the plain integer lets case labels match the numeric layout directly,
            // so a new entry needs an enum member with the same underlying value as its case
            // label.
            int i = (int)fi;
            // The case label, not the position of the enum member, ties an entry to its
            // identifier; reordering the cases changes nothing, but changing a label moves the
            // metadata to a different enum value.
            switch (i)
            {
                // Common functions as FuncItem
                case 0: return new FuncItem(fi, "COUNT", ParamClassType.Value, -1, ParamClassType.Ref);
                // The one shared descriptor in the table besides Empty; every other hit allocates
                // a new FuncItem, so callers should not compare descriptors by reference.
                case 1: return FuncItem.Special;
                case 2: return new FuncItem(fi, "ISNA", ParamClassType.Value, 1, ParamClassType.Value);
                case 3: return new FuncItem(fi, "ISERROR", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 4: return new FuncItem(fi, "SUM", ParamClassType.Value, -1, ParamClassType.Ref);
                case 5: return new FuncItem(fi, "AVERAGE", ParamClassType.Value, -1, ParamClassType.Ref);
                case 6: return new FuncItem(fi, "MIN", ParamClassType.Value, -1, ParamClassType.Ref);
                case 7: return new FuncItem(fi, "MAX", ParamClassType.Value, -1, ParamClassType.Ref);
                case 8: return new FuncItem(fi, "ROW", ParamClassType.Value, -1, ParamClassType.Ref);
                case 9: return new FuncItem(fi, "COLUMN", ParamClassType.Value, -1, ParamClassType.Ref);
                // Zero-argument entries such as this pass ParamClassType.None as the final class,
                // since there are no parameters to classify.
                case 10: return new FuncItem(fi, "NA", true, ParamClassType.Value, 0, ParamClassType.None);
                case 11: return new FuncItem(fi, "NPV", ParamClassType.Value, -1, ParamClassType.Ref);
                case 12: return new FuncItem(fi, "STDEV", ParamClassType.Value, -1, ParamClassType.Ref);
                case 13: return new FuncItem(fi, "DOLLAR", ParamClassType.Value, -1, ParamClassType.Value);
                case 14: return new FuncItem(fi, "FIXED", true, ParamClassType.Value, -1, ParamClassType.Value);
                case 15: return new FuncItem(fi, "SIN", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 16: return new FuncItem(fi, "COS", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 17: return new FuncItem(fi, "TAN", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 18: return new FuncItem(fi, "ATAN", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 19: return new FuncItem(fi, "PI", true, ParamClassType.Value, 0, ParamClassType.None);
                case 20: return new FuncItem(fi, "SQRT", ParamClassType.Value, 1, ParamClassType.Value);
                case 21: return new FuncItem(fi, "EXP", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 22: return new FuncItem(fi, "LN", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 23: return new FuncItem(fi, "LOG10", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 24: return new FuncItem(fi, "ABS", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 25: return new FuncItem(fi, "INT", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 26: return new FuncItem(fi, "SIGN", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 27: return new FuncItem(fi, "ROUND", ParamClassType.Value, 2, ParamClassType.Value);
                case 28: return new FuncItem(fi, "LOOKUP", ParamClassType.Value, -1, ParamClassType.Ref);
                // One of three entries (with OFFSET and CELL) that pass an array of parameter
                // classes instead of a single one; how the array is matched to argument positions
                // is decided inside FuncItem.
                case 29: return new FuncItem(fi, "INDEX", ParamClassType.Value, -1, new ParamClassType[] { ParamClassType.Ref, ParamClassType.Value });
                case 30: return new FuncItem(fi, "REPT", ParamClassType.Value, 2, ParamClassType.Value);
                case 31: return new FuncItem(fi, "MID", true, ParamClassType.Value, 3, ParamClassType.Value);
                case 32: return new FuncItem(fi, "LEN", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 33: return new FuncItem(fi, "VALUE", ParamClassType.Value, 1, ParamClassType.Value);
                case 34: return new FuncItem(fi, "TRUE", ParamClassType.Value, 0, ParamClassType.None);
                case 35: return new FuncItem(fi, "FALSE", ParamClassType.Value, 0, ParamClassType.None);
                case 36: return new FuncItem(fi, "AND", ParamClassType.Value, -1, ParamClassType.Ref);
                case 37: return new FuncItem(fi, "OR", ParamClassType.Value, -1, ParamClassType.Ref);
                case 38: return new FuncItem(fi, "NOT", ParamClassType.Value, 1, ParamClassType.Value);
                case 39: return new FuncItem(fi, "MOD", ParamClassType.Value, 2, ParamClassType.Value);
                case 40: return new FuncItem(fi, "DCOUNT", ParamClassType.Value, 3, ParamClassType.Ref);
                case 41: return new FuncItem(fi, "DSUM", ParamClassType.Value, 3, ParamClassType.Ref);
                case 42: return new FuncItem(fi, "DAVERAGE", ParamClassType.Value, 3, ParamClassType.Ref);
                case 43: return new FuncItem(fi, "DMIN", ParamClassType.Value, 3, ParamClassType.Ref);
                case 44: return new FuncItem(fi, "DMAX", ParamClassType.Value, 3, ParamClassType.Ref);
                case 45: return new FuncItem(fi, "DSTDEV", ParamClassType.Value, 3, ParamClassType.Ref);
                case 46: return new FuncItem(fi, "VAR", ParamClassType.Value, -1, ParamClassType.Ref);
                case 47: return new FuncItem(fi, "DVAR", ParamClassType.Value, 3, ParamClassType.Ref);
                case 48: return new FuncItem(fi, "TEXT", ParamClassType.Value, 2, ParamClassType.Value);
                case 49: return new FuncItem(fi, "LINEST", ParamClassType.Value, -1, ParamClassType.Ref);
                case 50: return new FuncItem(fi, "TREND", ParamClassType.Value, -1, ParamClassType.Ref);
                case 51: return new FuncItem(fi, "LOGEST", ParamClassType.Value, -1, ParamClassType.Ref);
                case 52: return new FuncItem(fi, "GROWTH", ParamClassType.Value, -1, ParamClassType.Ref);
                case 53: return new FuncItem(fi, "GOTO", ParamClassType.None, 0, ParamClassType.None);
                case 54: return new FuncItem(fi, "HALT", ParamClassType.None, 0, ParamClassType.None);
                case 56: return new FuncItem(fi, "PV", ParamClassType.Value, -1, ParamClassType.Value);
                case 57: return new FuncItem(fi, "FV", ParamClassType.Value, -1, ParamClassType.Value);
                case 58: return new FuncItem(fi, "NPER", ParamClassType.Value, -1, ParamClassType.Value);
                case 59: return new FuncItem(fi, "PMT", ParamClassType.Value, -1, ParamClassType.Value);
                case 60: return new FuncItem(fi, "RATE", ParamClassType.Value, -1, ParamClassType.Value);
                case 61: return new FuncItem(fi, "MIRR", ParamClassType.Value, 3, ParamClassType.Value);
                case 62: return new FuncItem(fi, "IRR", ParamClassType.Value, -1, ParamClassType.Ref);
                case 63: return new FuncItem(fi, "RAND", ParamClassType.Value, 0, ParamClassType.None);
                case 64: return new FuncItem(fi, "MATCH", ParamClassType.Value, -1, ParamClassType.Ref);
                case 65: return new FuncItem(fi, "DATE", ParamClassType.Value, 3, ParamClassType.Value);
                case 66: return new FuncItem(fi, "TIME", ParamClassType.Value, 3, ParamClassType.Value);
                case 67: return new FuncItem(fi, "DAY", ParamClassType.Value, 1, ParamClassType.Value);
                case 68: return new FuncItem(fi, "MONTH", ParamClassType.Value, 1, ParamClassType.Value);
                case 69: return new FuncItem(fi, "YEAR", ParamClassType.Value, 1, ParamClassType.Value);
                case 70: return new FuncItem(fi, "WEEKDAY", ParamClassType.Value, -1, ParamClassType.Value);
                case 71: return new FuncItem(fi, "HOUR", ParamClassType.Value, 1, ParamClassType.Value);
                case 72: return new FuncItem(fi, "MINUTE", ParamClassType.Value, 1, ParamClassType.Value);
                case 73: return new FuncItem(fi, "SECOND", ParamClassType.Value, 1, ParamClassType.Value);
                case 74: return new FuncItem(fi, "NOW", ParamClassType.Value, 0, ParamClassType.None);  // volatile
                case 75: return new FuncItem(fi, "AREAS", ParamClassType.Value, 1, ParamClassType.Ref);
                case 76: return new FuncItem(fi, "ROWS", ParamClassType.Value, 1, ParamClassType.Ref);
                case 77: return new FuncItem(fi, "COLUMNS", ParamClassType.Value, 1, ParamClassType.Ref);
                // The only array entry whose first ParamClassType is Ref, and its array has three
                // classes; IsOffset lets callers single this function out without reading the
                // table.
                case 78: return new FuncItem(fi, "OFFSET", ParamClassType.Ref, -1, new ParamClassType[] { ParamClassType.Ref, ParamClassType.Value, ParamClassType.Ref });
                case 79: return new FuncItem(fi, "ABSREF", ParamClassType.Ref, 0, ParamClassType.None);
                case 80: return new FuncItem(fi, "RELREF", ParamClassType.Ref, 0, ParamClassType.None);
                case 81: return new FuncItem(fi, "ARGUMENT", true, ParamClassType.Value, 0, ParamClassType.None);
                case 82: return new FuncItem(fi, "SEARCH", ParamClassType.Value, -1, ParamClassType.Value);
                case 83: return new FuncItem(fi, "TRANSPOSE", ParamClassType.Value, 1, ParamClassType.Value);
                case 84: return new FuncItem(fi, "ERROR", ParamClassType.None, 0, ParamClassType.None);
                case 85: return new FuncItem(fi, "STEP", ParamClassType.None, 0, ParamClassType.None);
                case 86: return new FuncItem(fi, "TYPE", ParamClassType.Value, 1, ParamClassType.Value);
                case 87: return new FuncItem(fi, "ECHO", ParamClassType.Value, 1, ParamClassType.Value);
                case 88: return new FuncItem(fi, "SETNAME", ParamClassType.Value, 1, ParamClassType.Value);
                case 89: return new FuncItem(fi, "CALLER", true, ParamClassType.Value, 0, ParamClassType.None);
                case 90: return new FuncItem(fi, "DEREF", true, ParamClassType.Value, 0, ParamClassType.None);
                case 91: return new FuncItem(fi, "WINDOWS", ParamClassType.Ref, 0, ParamClassType.None);
                case 92: return new FuncItem(fi, "SERIES", ParamClassType.Ref, 0, ParamClassType.None);
                case 93: return new FuncItem(fi, "DOCUMENTS", ParamClassType.Ref, 0, ParamClassType.None);
                case 94: return new FuncItem(fi, "ACTIVECELL", ParamClassType.Ref, 0, ParamClassType.None);
                case 95: return new FuncItem(fi, "SELECTION", ParamClassType.Ref, 0, ParamClassType.None);
                case 96: return new FuncItem(fi, "RESULT", ParamClassType.Ref, 0, ParamClassType.None);
                case 97: return new FuncItem(fi, "ATAN2", ParamClassType.Value, 2, ParamClassType.Value);
                case 98: return new FuncItem(fi, "ASIN", ParamClassType.Value, 1, ParamClassType.Value);
                case 99: return new FuncItem(fi, "ACOS", ParamClassType.Value, 1, ParamClassType.Value);
                case 100: return new FuncItem(fi, "CHOOSE", ParamClassType.Ref, -1, ParamClassType.None);
                case 101: return new FuncItem(fi, "HLOOKUP", ParamClassType.Value, -1, ParamClassType.Ref);
                case 102: return new FuncItem(fi, "VLOOKUP", ParamClassType.Value, -1, ParamClassType.Ref);
                case 103: return new FuncItem(fi, "LINKS", ParamClassType.Ref, 0, ParamClassType.None);
                case 104: return new FuncItem(fi, "INPUT", ParamClassType.Ref, 0, ParamClassType.None);
                case 105: return new FuncItem(fi, "ISREF", ParamClassType.Value, 1, ParamClassType.Ref);
                case 106: return new FuncItem(fi, "GETFORMULA", ParamClassType.Ref, 0, ParamClassType.None);
                case 107: return new FuncItem(fi, "GETNAME", ParamClassType.Ref, 0, ParamClassType.None);
                case 108: return new FuncItem(fi, "SETVALUE", ParamClassType.Value, 1, ParamClassType.Value);
                case 109: return new FuncItem(fi, "LOG", ParamClassType.Value, -1, ParamClassType.Value);
                case 110: return new FuncItem(fi, "EXEC", ParamClassType.Value, -1, ParamClassType.Value);  // macro function
                case 111: return new FuncItem(fi, "CHAR", ParamClassType.Value, 1, ParamClassType.Value);
                case 112: return new FuncItem(fi, "LOWER", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 113: return new FuncItem(fi, "UPPER", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 114: return new FuncItem(fi, "PROPER", ParamClassType.Value, 1, ParamClassType.Value);
                case 115: return new FuncItem(fi, "LEFT", ParamClassType.Value, -1, ParamClassType.Value);
                case 116: return new FuncItem(fi, "RIGHT", ParamClassType.Value, -1, ParamClassType.Value);
                case 117: return new FuncItem(fi, "EXACT", ParamClassType.Value, 2, ParamClassType.Value);
                case 118: return new FuncItem(fi, "TRIM", true, ParamClassType.Value, 1, ParamClassType.Value);
                case 119: return new FuncItem(fi, "REPLACE", ParamClassType.Value, 4, ParamClassType.Value);
                case 120: return new FuncItem(fi, "SUBSTITUTE", ParamClassType.Value, -1, ParamClassType.Value);
                case 121: return new FuncItem(fi, "CODE", ParamClassType.Value, 1, ParamClassType.Value);
                case 122: return new FuncItem(fi, "NAMES", ParamClassType.Ref, 0, ParamClassType.None);
                case 123: return new FuncItem(fi, "DIRECTORY", true, ParamClassType.Value, 0, ParamClassType.None); // macro function
                case 124: return new FuncItem(fi, "FIND", ParamClassType.Value, -1, ParamClassType.Value);
                // Class array here is {Value, Ref}, the reverse of INDEX's {Ref, Value}, so
                // entries cannot be copied between functions without checking the order.
                case 125: return new FuncItem(fi, "CELL", ParamClassType.Value, -1, new ParamClassType[] { ParamClassType.Value, ParamClassType.Ref });
                case 126: return new FuncItem(fi, "ISERR", ParamClassType.Value, 1, ParamClassType.Value);
                case 127: return new FuncItem(fi, "ISTEXT", ParamClassType.Value, 1, ParamClassType.Value);
                case 128: return new FuncItem(fi, "ISNUMBER", ParamClassType.Value, 1, ParamClassType.Value);
                case 129: return new FuncItem(fi, "ISBLANK", ParamClassType.Value, 1, ParamClassType.Value);
                case 130: return new FuncItem(fi, "T", ParamClassType.Value, 1, ParamClassType.Ref);
                case 131: return new FuncItem(fi, "N", ParamClassType.Value, 1, ParamClassType.Ref);
                case 132: return new FuncItem(fi, "FOPEN", ParamClassType.Value, -1, ParamClassType.Value); // macro function
                case 133: return new FuncItem(fi, "FCLOSE", ParamClassType.None, 1, ParamClassType.Value);
                case 134: return new FuncItem(fi, "FSIZE", ParamClassType.Value, 1, ParamClassType.Value);
                case 135: return new FuncItem(fi, "FREADLN", ParamClassType.Value, 1, ParamClassType.Value);
                case 136: return new FuncItem(fi, "FREAD", ParamClassType.Value, 1, ParamClassType.Value);
                case 137: return new FuncItem(fi, "FWRITELN", ParamClassType.Value, -1, ParamClassType.Value);
                case 138: return new FuncItem(fi, "FWRITE", ParamClassType.Value, -1, ParamClassType.Value);
                case 139: return new FuncItem(fi, "FPOS", ParamClassType.Value, -1, ParamClassType.Value);
                case 140: return new FuncItem(fi, "DATEVALUE", ParamClassType.Value, 1, ParamClassType.Value);
                case 141: return new FuncItem(fi, "TIMEVALUE", ParamClassType.Value, 1, ParamClassType.Value);
                case 142: return new FuncItem(fi, "SLN", ParamClassType.Value, 3, ParamClassType.Value);
                case 143: return new FuncItem(fi, "SYD", ParamClassType.Value, 4, ParamClassType.Value);
                case 144: return new FuncItem(fi, "DDB", ParamClassType.Value, -1, ParamClassType.Value);
                case 145: return new FuncItem(fi, "GETDEF", ParamClassType.Value, 1, ParamClassType.Value); // macro function
                case 146: return new FuncItem(fi, "REFTEXT", ParamClassType.Value, 1, ParamClassType.Value);
                case 147: return new FuncItem(fi, "TEXTREF", ParamClassType.Value, 1, ParamClassType.Value);
                // INDIRECT also has Ref as its first ParamClassType; IsIndirect tests the
                // identifier for this function directly rather than reading that class from the
                // descriptor.
                case 148: return new FuncItem(fi, "INDIRECT", ParamClassType.Ref, -1, ParamClassType.Value);
                case 149: return new FuncItem(fi, "REGISTER", ParamClassType.Value, 1, ParamClassType.Value); // macro function
                case 150: return new FuncItem(fi, "CALL", ParamClassType.Value, -1, ParamClassType.Value); // macro function
                case 151: return new FuncItem(fi, "ADDBAR", ParamClassType.Value, 1, ParamClassType.Value);
                case 152: return new FuncItem(fi, "ADDMENU", ParamClassType.Value, 1, ParamClassType.Value);
                case 153: return new FuncItem(fi, "ADDCOMMAND", ParamClassType.Value, 1, ParamClassType.Value);
                case 154: return new FuncItem(fi, "ENABLECOMMAND", ParamClassType.Value, 1, ParamClassType.Value);
                case 155: return new FuncItem(fi, "CHECKCOMMAND", ParamClassType.Value, 1, ParamClassType.Value);
                case 156: return new FuncItem(fi, "RENAMECOMMAND", ParamClassType.Value, 1, ParamClassType.Value);
                case 157: return new FuncItem(fi, "SHOWBAR", ParamClassType.Value, 1, ParamClassType.Value);
                case 158: return new FuncItem(fi, "DELETEMENU", ParamClassType.Value, 1, ParamClassType.Value);
                case 159: return new FuncItem(fi, "DELETECOMMAND", ParamClassType.Value, 1, ParamClassType.Value);
                case 160: return new FuncItem(fi, "GETCHARTITEM", ParamClassType.Value, 1, ParamClassType.Value);
                case 161: return new FuncItem(fi, "DIALOGBOX", ParamClassType.Value, 1, ParamClassType.Value);
                case 162: return new FuncItem(fi, "CLEAN", ParamClassType.Value, 1, ParamClassType.Value);
                // The matrix functions here and from SUMXMY2 onward use ParamClassType.Array as
                // the final class, unlike the Ref or Value used elsewhere.
                case 163: return new FuncItem(fi, "MDETERM", ParamClassType.Value, 1, ParamClassType.Array);
                case 164: return new FuncItem(fi, "MINVERSE", ParamClassType.Value, 1, ParamClassType.Array);
                case 165: return new FuncItem(fi, "MMULT", ParamClassType.Value, 2, ParamClassType.Array);
                case 166: return new FuncItem(fi, "FILES", ParamClassType.Value, -1, ParamClassType.Value); // macro function
                case 167: return new FuncItem(fi, "IPMT", ParamClassType.Value, -1, ParamClassType.Value);
                case 168: return new FuncItem(fi, "PPMT", ParamClassType.Value, -1, ParamClassType.Ref);
                case 169: return new FuncItem(fi, "COUNTA", ParamClassType.Value, -1, ParamClassType.Ref);
                // From here, many of the entries marked as macro functions store an argument count
                // of -2, which NumArguments passes on unchanged.
                case 170: return new FuncItem(fi, "CANCELKEY", ParamClassType.Value, -2, ParamClassType.Value);	// macro function
                    // functions from 171 to 174 are obsolete.
                case 175: return new FuncItem(fi, "INITIATE", ParamClassType.Value, -2, ParamClassType.Value);	// macro function
                case 176: return new FuncItem(fi, "REQUEST", ParamClassType.Value, -2, ParamClassType.Value);    // macro function
                case 177: return new FuncItem(fi, "POKE", ParamClassType.Value, -2, ParamClassType.Value);	    // macro function
                case 178: return new FuncItem(fi, "EXECUTE", ParamClassType.Value, -2, ParamClassType.Value);    // macro function
                case 179: return new FuncItem(fi, "TERMINATE", ParamClassType.Value, -2, ParamClassType.Value);  // macro function
                case 180: return new FuncItem(fi, "RESTART", ParamClassType.Value, -2, ParamClassType.Value);    // macro function
                case 181: return new FuncItem(fi, "HELP", ParamClassType.Value, -2, ParamClassType.Value);	    // macro function
                case 182: return new FuncItem(fi, "GETBAR", ParamClassType.Value, -2, ParamClassType.Value);	    // macro function
                case 183: return new FuncItem(fi, "PRODUCT", ParamClassType.Value, -1, ParamClassType.Ref);
                case 184: return new FuncItem(fi, "FACT", ParamClassType.Value, 1, ParamClassType.Value);
                case 185: return new FuncItem(fi, "GETCELL", ParamClassType.Ref, -2, ParamClassType.Value);  // macro function
                case 186: return new FuncItem(fi, "GETWORKSPACE", ParamClassType.Ref, -2, ParamClassType.Value); // macro function
                case 187: return new FuncItem(fi, "GETWINDOW", ParamClassType.Ref, -2, ParamClassType.Value);	 // macro function
                case 188: return new FuncItem(fi, "GETDOCUMENT", ParamClassType.Ref, -2, ParamClassType.Value); // macro function
                case 189: return new FuncItem(fi, "DPRODUCT", ParamClassType.Value, 3, ParamClassType.Ref);
                case 190: return new FuncItem(fi, "ISNONTEXT", ParamClassType.Value, 1, ParamClassType.Value);
                case 191: return new FuncItem(fi, "GETNOTE", ParamClassType.Value, -2, ParamClassType.Value);	// macro function
                case 192: return new FuncItem(fi, "NOTE", ParamClassType.Value, -2, ParamClassType.Value);	// macro function
                case 193: return new FuncItem(fi, "STDEVP", ParamClassType.Value, -1, ParamClassType.Ref);
                case 194: return new FuncItem(fi, "VARP", ParamClassType.Value, -1, ParamClassType.Ref);
                case 195: return new FuncItem(fi, "DSTDEVP", ParamClassType.Value, 3, ParamClassType.Ref);
                case 196: return new FuncItem(fi, "DVARP", ParamClassType.Value, 3, ParamClassType.Ref);
                case 197: return new FuncItem(fi, "TRUNC", ParamClassType.Value, -1, ParamClassType.Value);
                case 198: return new FuncItem(fi, "ISLOGICAL", ParamClassType.Value, 1, ParamClassType.Value);
                case 199: return new FuncItem(fi, "DCOUNTA", ParamClassType.Value, 3, ParamClassType.Ref);
                case 200: return new FuncItem(fi, "DELETEBAR", ParamClassType.Value, -2, ParamClassType.Value);  // macro function
                case 201: return new FuncItem(fi, "UNREGISTER", ParamClassType.Value, -2, ParamClassType.Value);  // macro function
                    // functions from 202 to 203 are obsolete.
                case 204: return new FuncItem(fi, "USDOLLAR", ParamClassType.Value, -1, ParamClassType.Value);
                case 205: return new FuncItem(fi, "FINDB", ParamClassType.Value, -1, ParamClassType.Value);
                case 206: return new FuncItem(fi, "SEARCHB", ParamClassType.Value, -1, ParamClassType.Value);
                case 207: return new FuncItem(fi, "REPLACEB", ParamClassType.Value, 4, ParamClassType.Value);
                case 208: return new FuncItem(fi, "LEFTB", ParamClassType.Value, -1, ParamClassType.Value);
                case 209: return new FuncItem(fi, "RIGHTB", ParamClassType.Value, -1, ParamClassType.Value);
                case 210: return new FuncItem(fi, "MIDB", ParamClassType.Value, 3, ParamClassType.Value);
                case 211: return new FuncItem(fi, "LENB", ParamClassType.Value, 1, ParamClassType.Value);
                case 212: return new FuncItem(fi, "ROUNDUP", ParamClassType.Value, 2, ParamClassType.Value);
                case 213: return new FuncItem(fi, "ROUNDDOWN", ParamClassType.Value, 2, ParamClassType.Value);
                case 214: return new FuncItem(fi, "ASC", ParamClassType.Value, 1, ParamClassType.Value);
                case 215: return new FuncItem(fi, "DBCS", ParamClassType.Value, 1, ParamClassType.Value);
                case 216: return new FuncItem(fi, "RANK", ParamClassType.Value, -2, ParamClassType.Value);
                    // functions from 217 to 218 are obsolete.
                case 219: return new FuncItem(fi, "ADDRESS", ParamClassType.Value, -1, ParamClassType.Value);
                case 220: return new FuncItem(fi, "DAYS360", ParamClassType.Value, -2, ParamClassType.Value);
                case 221: return new FuncItem(fi, "TODAY", ParamClassType.Value, 0, ParamClassType.None);	// volatile
                case 222: return new FuncItem(fi, "VDB", ParamClassType.Value, -1, ParamClassType.Value);
                    // functions from 223 to 226 are obsolete.
                case 227: return new FuncItem(fi, "MEDIAN", ParamClassType.Value, -1, ParamClassType.Ref);
                // SUMPRODUCT combines a count of -1 with the Array class, unlike the fixed-count
                // Array entries elsewhere in the table.
                case 228: return new FuncItem(fi, "SUMPRODUCT", ParamClassType.Value, -1, ParamClassType.Array);
                case 229: return new FuncItem(fi, "SINH", ParamClassType.Value, 1, ParamClassType.Value);
                case 230: return new FuncItem(fi, "COSH", ParamClassType.Value, 1, ParamClassType.Value);
                case 231: return new FuncItem(fi, "TANH", ParamClassType.Value, 1, ParamClassType.Value);
                case 232: return new FuncItem(fi, "ASINH", ParamClassType.Value, 1, ParamClassType.Value);
                case 233: return new FuncItem(fi, "ACOSH", ParamClassType.Value, 1, ParamClassType.Value);
                case 234: return new FuncItem(fi, "ATANH", ParamClassType.Value, 1, ParamClassType.Value);
                case 235: return new FuncItem(fi, "DGET", ParamClassType.Value, 3, ParamClassType.Ref);
                case 236: return new FuncItem(fi, "CREATEOBJECT", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 237: return new FuncItem(fi, "VOLATILE", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 238: return new FuncItem(fi, "LASTERROR", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 239: return new FuncItem(fi, "CUSTOMUNDO", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 240: return new FuncItem(fi, "CUSTOMREPEAT", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 241: return new FuncItem(fi, "FORMULACONVERT", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 242: return new FuncItem(fi, "GETLINKINFO", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 243: return new FuncItem(fi, "TEXTBOX", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 244: return new FuncItem(fi, "INFO", ParamClassType.Value, 1, ParamClassType.Value);
                case 245: return new FuncItem(fi, "GROUP", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 246: return new FuncItem(fi, "GETOBJECT", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 247: return new FuncItem(fi, "DB", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 248: return new FuncItem(fi, "PAUSE", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                    // functions from 249 is obsolete.
                case 250: return new FuncItem(fi, "RESUME", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 251: return new FuncItem(fi, "REQUENCY", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 252: return new FuncItem(fi, "FREQUENCY", ParamClassType.Value, 2, ParamClassType.Ref);
                case 253: return new FuncItem(fi, "ADDTOOLBAR", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 254: return new FuncItem(fi, "DELETETOOLBAR", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 255: return new FuncItem(fi, "EXTERNAL", ParamClassType.Value, -1, ParamClassType.Value); // More complex procedure needed to import.
                // Its Name will not be IMPORT_7_0_EXTERNAL, but the name of the external function.
                case 256: return new FuncItem(fi, "RESETTOOLBAR", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 257: return new FuncItem(fi, "EVALUATE", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 258: return new FuncItem(fi, "GETTOOLBAR", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 259: return new FuncItem(fi, "GETTOOL", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 260: return new FuncItem(fi, "SPELLINGCHECK", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 261: return new FuncItem(fi, "ERRORTYPE", ParamClassType.Value, 1, ParamClassType.Value);
                case 262: return new FuncItem(fi, "APPTITLE", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 263: return new FuncItem(fi, "WINDOWTITLE", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 264: return new FuncItem(fi, "SAVETOOLBAR", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 265: return new FuncItem(fi, "ENABLETOOL", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 266: return new FuncItem(fi, "PRESSTOOL", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 267: return new FuncItem(fi, "REGISTERID", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 268: return new FuncItem(fi, "GETWORKBOOK", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 269: return new FuncItem(fi, "AVEDEV", ParamClassType.Value, -1, ParamClassType.Ref);
                case 270: return new FuncItem(fi, "BETADIST", ParamClassType.Value, -1, ParamClassType.Value);
                case 271: return new FuncItem(fi, "GAMMALN", ParamClassType.Value, 1, ParamClassType.Value);
                case 272: return new FuncItem(fi, "BETAINV", ParamClassType.Value, -1, ParamClassType.Value);
                case 273: return new FuncItem(fi, "BINOMDIST", ParamClassType.Value, 4, ParamClassType.Value);
                case 274: return new FuncItem(fi, "CHIDIST", ParamClassType.Value, 2, ParamClassType.Value);
                case 275: return new FuncItem(fi, "CHIINV", ParamClassType.Value, 2, ParamClassType.Value);
                case 276: return new FuncItem(fi, "COMBIN", ParamClassType.Value, 2, ParamClassType.Value);
                case 277: return new FuncItem(fi, "CONFIDENCE", ParamClassType.Value, 3, ParamClassType.Value);
                case 278: return new FuncItem(fi, "CRITBINOM", ParamClassType.Value, 3, ParamClassType.Value);
                case 279: return new FuncItem(fi, "EVEN", ParamClassType.Value, 1, ParamClassType.Value);
                case 280: return new FuncItem(fi, "EXPONDIST", ParamClassType.Value, 3, ParamClassType.Value);
                case 281: return new FuncItem(fi, "FDIST", ParamClassType.Value, 3, ParamClassType.Value);
                case 282: return new FuncItem(fi, "FINV", ParamClassType.Value, 3, ParamClassType.Value);
                case 283: return new FuncItem(fi, "FISHER", ParamClassType.Value, 1, ParamClassType.Value);
                case 284: return new FuncItem(fi, "FISHERINV", ParamClassType.Value, 1, ParamClassType.Value);
                case 285: return new FuncItem(fi, "FLOOR", ParamClassType.Value, 2, ParamClassType.Value);
                case 286: return new FuncItem(fi, "GAMMADIST", ParamClassType.Value, 4, ParamClassType.Value);
                case 287: return new FuncItem(fi, "GAMMAINV", ParamClassType.Value, 3, ParamClassType.Value);
                case 288: return new FuncItem(fi, "CEILING", ParamClassType.Value, 2, ParamClassType.Value);
                case 289: return new FuncItem(fi, "HYPGEOMDIST", ParamClassType.Value, 4, ParamClassType.Value);
                case 290: return new FuncItem(fi, "LOGNORMDIST", ParamClassType.Value, 3, ParamClassType.Value);
                case 291: return new FuncItem(fi, "LOGINV", ParamClassType.Value, 3, ParamClassType.Value);
                case 292: return new FuncItem(fi, "NEGBINOMDIST", ParamClassType.Value, 3, ParamClassType.Value);
                case 293: return new FuncItem(fi, "NORMDIST", ParamClassType.Value, 4, ParamClassType.Value);
                case 294: return new FuncItem(fi, "NORMSDIST", ParamClassType.Value, 1, ParamClassType.Value);
                case 295: return new FuncItem(fi, "NORMINV", ParamClassType.Value, 3, ParamClassType.Value);
                case 296: return new FuncItem(fi, "NORMSINV", ParamClassType.Value, 1, ParamClassType.Value);
                case 297: return new FuncItem(fi, "STANDARDIZE", ParamClassType.Value, 3, ParamClassType.Value);
                case 298: return new FuncItem(fi, "ODD", ParamClassType.Value, 1, ParamClassType.Value);
                case 299: return new FuncItem(fi, "PERMUT", ParamClassType.Value, 2, ParamClassType.Value);
                case 300: return new FuncItem(fi, "POISSON", ParamClassType.Value, 3, ParamClassType.Value);
                case 301: return new FuncItem(fi, "TDIST", ParamClassType.Value, 3, ParamClassType.Value);
                case 302: return new FuncItem(fi, "WEIBULL", ParamClassType.Value, 4, ParamClassType.Value);
                case 303: return new FuncItem(fi, "SUMXMY2", ParamClassType.Value, 2, ParamClassType.Array);
                case 304: return new FuncItem(fi, "SUMX2MY2", ParamClassType.Value, 2, ParamClassType.Array);
                case 305: return new FuncItem(fi, "SUMX2PY2", ParamClassType.Value, 2, ParamClassType.Array);
                case 306: return new FuncItem(fi, "CHITEST", ParamClassType.Value, 2, ParamClassType.Array);
                case 307: return new FuncItem(fi, "CORREL", ParamClassType.Value, 2, ParamClassType.Array);
                case 308: return new FuncItem(fi, "COVAR", ParamClassType.Value, 2, ParamClassType.Array);
                case 309: return new FuncItem(fi, "FORECAST", ParamClassType.Value, 3, ParamClassType.Array);
                case 310: return new FuncItem(fi, "FTEST", ParamClassType.Value, 2, ParamClassType.Array);
                case 311: return new FuncItem(fi, "INTERCEPT", ParamClassType.Value, 2, ParamClassType.Array);
                case 312: return new FuncItem(fi, "PEARSON", ParamClassType.Value, 2, ParamClassType.Array);
                case 313: return new FuncItem(fi, "RSQ", ParamClassType.Value, 2, ParamClassType.Array);
                case 314: return new FuncItem(fi, "STEYX", ParamClassType.Value, 2, ParamClassType.Array);
                case 315: return new FuncItem(fi, "SLOPE", ParamClassType.Value, 2, ParamClassType.Array);
                case 316: return new FuncItem(fi, "TTEST", ParamClassType.Value, 4, ParamClassType.Value);
                case 317: return new FuncItem(fi, "PROB", ParamClassType.Value, -1, ParamClassType.Value);
                case 318: return new FuncItem(fi, "DEVSQ", ParamClassType.Value, -1, ParamClassType.Ref);
                case 319: return new FuncItem(fi, "GEOMEAN", ParamClassType.Value, -1, ParamClassType.Ref);
                case 320: return new FuncItem(fi, "HARMEAN", ParamClassType.Value, -1, ParamClassType.Ref);
                case 321: return new FuncItem(fi, "SUMSQ", ParamClassType.Value, -1, ParamClassType.Ref);
                case 322: return new FuncItem(fi, "KURT", ParamClassType.Value, -1, ParamClassType.Ref);
                case 323: return new FuncItem(fi, "SKEW", ParamClassType.Value, -1, ParamClassType.Ref);
                case 324: return new FuncItem(fi, "ZTEST", ParamClassType.Value, -1, ParamClassType.Value);
                case 325: return new FuncItem(fi, "LARGE", ParamClassType.Value, 2, ParamClassType.Value);
                case 326: return new FuncItem(fi, "SMALL", true, ParamClassType.Value, 2, ParamClassType.Value);
                case 327: return new FuncItem(fi, "QUARTILE", ParamClassType.Value, 2, ParamClassType.Value);
                case 328: return new FuncItem(fi, "PERCENTILE", ParamClassType.Value, 2, ParamClassType.Value);
                case 329: return new FuncItem(fi, "PERCENTRANK", ParamClassType.Value, -1, ParamClassType.Value);
                case 330: return new FuncItem(fi, "MODE", ParamClassType.Value, -1, ParamClassType.Array);
                case 331: return new FuncItem(fi, "TRIMMEAN", ParamClassType.Value, 2, ParamClassType.Value);
                case 332: return new FuncItem(fi, "TINV", ParamClassType.Value, 2, ParamClassType.Value);
                    // Function 333 is obsolete.
                case 334: return new FuncItem(fi, "MOVIECOMMAND", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 335: return new FuncItem(fi, "GETMOVIE", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 336: return new FuncItem(fi, "CONCATENATE", ParamClassType.Value, -1, ParamClassType.Value);
                case 337: return new FuncItem(fi, "POWER", ParamClassType.Value, 2, ParamClassType.Value);
                case 338: return new FuncItem(fi, "PIVOTADDDATA", ParamClassType.Value, -2, ParamClassType.Value); // analysis functions - old addins.
                case 339: return new FuncItem(fi, "GETPIVOTTABLE", ParamClassType.Value, -2, ParamClassType.Value); // analysis functions - old addins.
                case 340: return new FuncItem(fi, "GETPIVOTFIELD", ParamClassType.Value, -2, ParamClassType.Value); // analysis functions - old addins.
                case 341: return new FuncItem(fi, "GETPIVOTITEM", ParamClassType.Value, -2, ParamClassType.Value); // analysis functions - old addins.
                case 342: return new FuncItem(fi, "RADIANS", ParamClassType.Value, 1, ParamClassType.Value);
                case 343: return new FuncItem(fi, "DEGREES", ParamClassType.Value, 1, ParamClassType.Value);
                case 344: return new FuncItem(fi, "SUBTOTAL", ParamClassType.Value, -1, ParamClassType.Ref);
                // The only entry that passes false explicitly for the boolean flag; all other
                // flagged entries pass true, and the rest use the overload without it.
                case 345: return new FuncItem(fi, "SUMIF", false, ParamClassType.Value, -1, ParamClassType.Value);
                case 346: return new FuncItem(fi, "COUNTIF", true, ParamClassType.Value, 2, ParamClassType.Value);
                case 347: return new FuncItem(fi, "COUNTBLANK", ParamClassType.Value, 1, ParamClassType.Ref);
                case 348: return new FuncItem(fi, "SCENARIOGET", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 349: return new FuncItem(fi, "OPTIONSLISTSGET", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 350: return new FuncItem(fi, "ISPMT", ParamClassType.Value, 4, ParamClassType.Value);
                case 351: return new FuncItem(fi, "DATEDIF", ParamClassType.Value, 3, ParamClassType.Value);
                case 352: return new FuncItem(fi, "DATESTRING", ParamClassType.Value, 1, ParamClassType.Value);
                case 353: return new FuncItem(fi, "NUMBERSTRING", ParamClassType.Value, 2, ParamClassType.Value);
                case 354: return new FuncItem(fi, "ROMAN", ParamClassType.Value, -1, ParamClassType.Value);
                case 355: return new FuncItem(fi, "OPENDIALOG", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 356: return new FuncItem(fi, "SAVEDIALOG", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 357: return new FuncItem(fi, "VIEWGET", ParamClassType.Value, -2, ParamClassType.Value); // macro function
                case 358: return new FuncItem(fi, "GETPIVOTDATA", ParamClassType.Value, -1, ParamClassType.Value);
                case 359: return new FuncItem(fi, "HYPERLINK", ParamClassType.Value, -1, ParamClassType.Value);
                case 360: return new FuncItem(fi, "PHONETIC", ParamClassType.Value, 1, ParamClassType.Ref);
                case 361: return new FuncItem(fi, "AVERAGEA", ParamClassType.Value, -1, ParamClassType.Ref);
                case 362: return new FuncItem(fi, "MAXA", ParamClassType.Value, -1, ParamClassType.Ref);
                case 363: return new FuncItem(fi, "MINA", ParamClassType.Value, -1, ParamClassType.Ref);
                case 364: return new FuncItem(fi, "STDEVPA", ParamClassType.Value, -1, ParamClassType.Ref);
                case 365: return new FuncItem(fi, "VARPA", ParamClassType.Value, -1, ParamClassType.Ref);
                case 366: return new FuncItem(fi, "STDEVA", ParamClassType.Value, -1, ParamClassType.Ref);
                case 367: return new FuncItem(fi, "VARA", ParamClassType.Value, -1, ParamClassType.Ref);

                // Additional Functions 
                case 9001: return new FuncItem(fi, "IFERROR", true, ParamClassType.Value, -1, ParamClassType.Value);
                // The two AVERAGEIF entries are the only ones with a count of -3; like every other
                // count it reaches callers unchanged through NumArguments.
                case 9002: return new FuncItem(fi, "AVERAGEIF", true, ParamClassType.Value, -3, ParamClassType.Value);
                case 9003: return new FuncItem(fi, "AVERAGEIFS", true, ParamClassType.Value, -3, ParamClassType.Value);
                case 9004: return new FuncItem(fi, "SUMIFS", true, ParamClassType.Value, -1, ParamClassType.Value);
                case 9005: return new FuncItem(fi, "COUNTIFS", true, ParamClassType.Value, -1, ParamClassType.Value);
            }
            // Shared fallback for every value without a case, so an unlisted identifier never
            // throws here; callers must recognise FuncItem.Empty themselves.
            return FuncItem.Empty;
        }

		/// <summary>
		/// Reverse lookup from a name to an identifier, comparing against enum member names (the
		/// same text ToString returns), not against the FuncItem name strings in GetItem. The ==
		/// comparison is ordinal and case-sensitive, so "sum" does not match "SUM". It tries every
		/// integer in two ranges in turn, up to 469 ToString calls before giving up with UNKNOWN.
		/// </summary>
		internal static FuncItemType LookupIndex(string name)
		{
			// 0-367
			for (int i = 0; i <= 367; i++)
			{
				// Casting every integer, whether or not it is a declared member, means the range
				// bounds decide what can be found, so a member whose value lies outside both
				// ranges is never returned.
				FuncItemType fi = (FuncItemType)i;
				// Because Enum.ToString gives decimal digits for unnamed values, a numeric string
				// can match here; for example, if 400 had no enum member, which is beyond this
				// first range, it would not be reached, but an unnamed value inside the range
				// would match its own digits.
				if (name == fi.ToString())
				{
					return fi;
				}
			}

			// 9000-9100
			for (int i = 9000; i <= 9100; i++)
			{
				// This second range covers 9000 to 9100 and so includes the 9001 to 9005 entries
				// in GetItem; the first match wins, so the first range is searched before this
				// one.
				FuncItemType fi = (FuncItemType)i;
				if (name == fi.ToString())
				{
					return fi;
				}
			}
			// Returned when neither range matches, the same value a new token starts with, so a
			// failed lookup leaves the token reporting FuncItem.Empty from Item.
			return FuncItemType.UNKNOWN;
		}
        #endregion
    }
}
