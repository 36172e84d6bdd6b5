/*
 * Loads rows from the Collection table and turns each into a static, folder or dynamic subclass
 * chosen by its Type column. Lookups by id or by parent id are built on that one full load.
 * GetFilterSql starts a stack holding the collection's own id and hands it to the subclass
 * override. The nested FilterReader resolves references to other collections through that same
 * stack, so a chain that returns to an id already on it is reported as circular.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    internal abstract class Collection
    {
        #region Constructors

        /// <summary>
        /// Reads id, name and parent id from columns 0 to 2, so any reader passed in must use the
        /// column order of the OpenAll query.
        /// </summary>
        protected Collection(IDataRecord reader)
        {
            Id = Types.MakeInt(reader.GetValue(0));
            Name = Types.MakeString(reader.GetValue(1));
            ParentId = Types.MakeInt(reader.GetValue(2));
        }

        #endregion

        #region Public Properties

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int ParentId { get; private set; }

        #endregion

        #region Public Methods

        public string GetFilterSql()
        {
            var stack = new Stack<int>();
            stack.Push(Id);
            return GetFilterSql(stack);
        }

        /// <summary>
        /// Reloads every collection on each call and returns null when no id matches.
        /// </summary>
        public static Collection Open(int id)
        {
            return OpenAll().FirstOrDefault(item => item.Id == id);
        }

        public static Collection[] OpenAll()
        {
            var items = new List<Collection>();
            using (var cmd = Database.Current.CreateCommand())
            {
                cmd.CommandText =
                    "select CollectionID, Name, ParentID, Type, Filter, Rollup, Invert from Collection";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var type = Types.MakeString(reader.GetValue(3));
                        // Rows whose Type matches none of the three names are skipped.
                        if (type == "Pelrilor.QuabeNix.StaticCollection")
                        {
                            items.Add(new StaticCollection(reader));
                        }
                        if (type == "Pelrilor.QuabeNix.CollectionFolder")
                        {
                            items.Add(new CollectionFolder(reader));
                        }
                        if (type == "Pelrilor.QuabeNix.DynamicCollection")
                        {
                            items.Add(new DynamicCollection(reader));
                        }
                    }
                }
            }
            return items.ToArray();
        }

        public static Collection[] OpenChildren(int id)
        {
            return OpenAll().Where(item => item.ParentId == id).ToArray();
        }

        #endregion

        #region Public Methods

        public abstract string GetFilterSql(Stack<int> collectionStack);

        #endregion

        #region Nested Types

        internal class FilterReader : IFilterCollectionReader
        {
            public string GetCollectionFilter(int id, Stack<int> collectionStack)
            {
                // Example: 5's filter names 7 and 7's filter names 5; the stack holds 5, then 7,
                // and the second lookup of 5 throws.
                if (collectionStack.Contains(id))
                    throw new InvalidOperationException("Circular collection reference");
                collectionStack.Push(id);
                var collection = Open(id);
                var result = collection.GetFilterSql(collectionStack);
                // Popping after the nested filter is built lets the same collection be referenced
                // twice side by side without counting as circular.
                collectionStack.Pop();
                return result;
            }
        }

        #endregion
    }
}
