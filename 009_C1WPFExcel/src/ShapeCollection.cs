/*
 * Holds the ordered shapes of one sheet and identifies them by Id rather than by reference. Every
 * insertion goes through Insert, which drops empty shapes, rejects an Id already present, and
 * binds the shape to this collection's sheet. Lookup, Contains and Remove all rest on the linear
 * Id scan in IndexOf.
 */
namespace C1.WPF.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class ShapeCollection : IEnumerable
    {
        private XLSheet _sheet;
        private System.Collections.Generic.List<XLShape> _list;

        internal ShapeCollection(XLSheet sheet)
        {
            this._list = new System.Collections.Generic.List<XLShape>();
            this._sheet = sheet;
        }

        public XLShape Add(XLShape shape)
        {
            return this.Insert(this._list.Count, shape);
        }

        public bool Contains(XLShape shape)
        {
            return this.Contains(shape.Id);
        }

        public bool Contains(int id)
        {
            return (this.IndexOf(id) != -1);
        }

        public int IndexOf(XLShape shape)
        {
            return this.IndexOf(shape.Id);
        }

        /// <summary>
        /// Returns the first position whose shape has this Id, or -1. If several shapes share an
        /// Id, only the earliest is ever found.
        /// </summary>
        public int IndexOf(int id)
        {
            for (int i = 0; i < this._list.Count; i++)
            {
                if (this[i].Id == id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Valid indexes run from 0 to Count inclusive, as with List.Insert, and Add passes Count
        /// to append.
        /// </summary>
        public virtual XLShape Insert(int index, XLShape shape)
        {
            // Empty shapes are not stored and the caller gets null, so Add and Clone skip them
            // without error.
            if (shape.IsEmpty)
            {
                return null;
            }
            // The duplicate-Id check runs only when the shape already reports a sheet.
            if ((shape.Sheet != null) && this.Contains(shape))
            {
                string s = "Graphic canvas shape is already a member of this sheet.";
                s = C1XLBook.GetString(s);
                throw new ArgumentException(s);
            }
            shape._sheet = this._sheet;
            this._list.Insert(index, shape);
            return shape;
        }

        public bool Remove(XLShape shape)
        {
            return ((shape != null) && this.Remove(shape.Id));
        }

        /// <summary>
        /// Removes only the first shape with this Id, and returns false when none matches.
        /// </summary>
        public bool Remove(int id)
        {
            int index = this.IndexOf(id);
            if (index < 0)
            {
                return false;
            }
            this._list.RemoveAt(index);
            return true;
        }

        internal void RemoveAt(int index)
        {
            this._list.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._list.GetEnumerator();
        }

        /// <summary>
        /// Each copy goes through Add, so it is bound to the new sheet and an empty copy is left
        /// out.
        /// </summary>
        internal ShapeCollection Clone(XLSheet sheet)
        {
            ShapeCollection shapes = new ShapeCollection(sheet);
            foreach (XLShape shape in this)
            {
                shapes.Add(shape.Clone());
            }
            return shapes;
        }

        public int Count
        {
            get
            {
                return this._list.Count;
            }
        }

        public XLShape this[int index]
        {
            get
            {
                return this._list[index];
            }
        }

        public XLSheet Sheet
        {
            get
            {
                return this._sheet;
            }
        }
    }
}
