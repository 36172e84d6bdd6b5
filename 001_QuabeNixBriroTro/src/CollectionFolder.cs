/*
 * Builds the filter for a collection that combines its child collections. The constructor reads a
 * rollup mode from column 5 of the record. GetFilterSql joins the filters of the collections
 * OpenChildren returns for this Id with "and" or "or", or yields a condition that is never true.
 */
using System;
using System.Data;
using System.Linq;
using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    internal class CollectionFolder : Collection
    {
        #region Constructors

        public CollectionFolder(IDataRecord reader) :
            base(reader)
        {
            // Column 5 is lower-cased, and any value other than "all" or "any" becomes "none", so
            // after construction Rollup holds one of those three values.
            Rollup = Types.MakeString(reader.GetValue(5)).ToLower();
            if (Rollup != "all" && Rollup != "any")
            {
                Rollup = "none";
            }
        }

        #endregion

        #region Public Properties

        public string Rollup { get; set; }

        #endregion

        #region Public Methods

        public override string GetFilterSql(System.Collections.Generic.Stack<int> collectionStack)
        {
            // A "none" folder matches nothing, and its children are never opened.
            if (Rollup == "none")
                return "1=0";
            var children = OpenChildren(Id).Select(item => item.GetFilterSql(collectionStack)).ToArray();
            var conjunction = Rollup == "all" ? " and " : " or ";
            // With no children the result is "(1=0)", so an empty "all" or "any" folder matches
            // nothing rather than everything.
            if (children.Length == 0) children = new[] { "1=0" };
            return Formatting.FormatWith("({0})", Types.Join(conjunction, children));
        }

        #endregion
    }
}
