/*
 * Bundles the field lookup, collection reader and circular-reference stack that FilterParser.Parse
 * receives.
 */
using System.Collections.Generic;

namespace QuabeNix.BriroTro
{
    internal class FilterParserInfo
    {
        #region Public Properties

        public IFilterCollectionReader CollectionSqlReader;
        public Stack<int> CollectionStack;
        public Dictionary<string, FilterField> Fields;

        #endregion
    }
}
