/*
 * Builds a dynamic collection from a stored filter string, parses it against the field table, and
 * turns it into SQL that can optionally be negated.
 */
using System.Data.SqlServerCe;
using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    internal class DynamicCollection : Collection
    {
        #region Constructors

        public DynamicCollection(SqlCeDataReader reader)
            : base(reader)
        {
            // Column 4 holds the filter text and column 6 the invert flag, matching the OpenAll
            // query order.
            Filter = Types.MakeString(reader.GetValue(4));
            Invert = Types.MakeBool(reader.GetValue(6));
        }

        #endregion

        #region Private Properties

        private string Filter { get; set; }

        #endregion

        #region Public Properties

        public FilterGroup Filters
        {
            get
            {
                // Starts a fresh stack, so circular checks made here do not include this
                // collection's own id.
                var info = new FilterParserInfo
                               {
                                   Fields = FilterField.GetAllFromDatabase(),
                                   CollectionSqlReader = new FilterReader(),
                                   CollectionStack = new System.Collections.Generic.Stack<int>()
                               };
                return FilterParser.Parse(Filter, info);
            }
        }

        public bool Invert { get; set; }

        #endregion

        #region Public Methods

        public override string GetFilterSql(System.Collections.Generic.Stack<int> collectionStack)
        {
            // An empty filter yields a condition that matches no rows, and Invert is not applied
            // in that case.
            if (Filter == "")
                return "(1=0)";
            var info = new FilterParserInfo
            {
                Fields = FilterField.GetAllFromDatabase(),
                CollectionSqlReader = new FilterReader(),
                CollectionStack = collectionStack
            };
            var result = FilterParser.Parse(Filter, info).ComputerSql;
            if (Invert)
                result = "not " + result;
            return result;
        }

        #endregion
    }
}
