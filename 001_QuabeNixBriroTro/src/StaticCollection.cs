/*
 * Builds a collection from a SqlCeDataReader and filters computers by stored membership, keeping
 * only rows whose Computer.ComputerID appears among the collectioncomputer entries for this
 * collection's Id.
 */
using System.Collections.Generic;
using System.Linq;

using System.Data.SqlServerCe;
using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    class StaticCollection : Collection
    {
        public StaticCollection(SqlCeDataReader reader)
            : base(reader)
        { }

        public override string GetFilterSql(Stack<int> collectionStack)
        {
            return "Computer.ComputerID in (select computerid from collectioncomputer where collectionid = {0})".FormatWith(Id);
        }
    }
}
