/*
 * Keeps a shape's drawing properties as a raw table keyed by ushort, so they can be read in and
 * written back without interpreting the values. ParseProperties replaces the table with the
 * incoming entries, and CreateProperties copies them out again. The shape counts as empty until
 * that table holds at least one entry, so ShapeCollection.Insert drops it until then. Its shape
 * type is set separately through SetShapeType and starts as None.
 */
namespace C1.WPF.Excel
{
    using System.Collections;

    public class XLOpaqueShape : XLShape
    {
        private Hashtable _properties;
        private ShapeType _type;
        private Hashtable _subTypes;
        private byte[] _data;

        internal XLOpaqueShape() : this(null)
        {
        }

        internal XLOpaqueShape(XLSheet sheet) : base(sheet)
        {
            this._properties = new Hashtable();
            this._subTypes = new Hashtable();
            this._type = ShapeType.None;
        }

        /// <summary>
        /// Every key must unbox to ushort, or the foreach throws InvalidCastException.
        /// </summary>
        protected internal override void CreateProperties(IDictionary properties)
        {
            foreach (ushort num in this._properties.Keys)
            {
                properties.Add(num, this._properties[num]);
            }
        }

        /// <summary>
        /// Clearing first means a second parse replaces the table rather than merging into it, and
        /// the returned table is always empty.
        /// </summary>
        protected internal override IDictionary ParseProperties(IDictionary properties)
        {
            Hashtable hashtable = new Hashtable();
            this._properties.Clear();
            foreach (ushort num in properties.Keys)
            {
                this._properties.Add(num, properties[num]);
            }
            return hashtable;
        }

        internal void SetShapeType(ShapeType type)
        {
            this._type = type;
        }

        public override bool IsEmpty
        {
            get
            {
                return (this._properties.Count == 0);
            }
        }

        internal byte[] UDefPropData
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
            }
        }

        internal override bool IsClientTextbox
        {
            get
            {
                // Only Rectangle, RoundRectangle and TextBox count as client text boxes, so the
                // default None does not.
                ShapeType shapeType = this.ShapeType;
                if (((shapeType != ShapeType.Rectangle) && (shapeType != ShapeType.RoundRectangle)) && (shapeType != ShapeType.TextBox))
                {
                    return false;
                }
                return true;
            }
        }

        internal override ShapeType ShapeType
        {
            get
            {
                return this._type;
            }
        }

        internal Hashtable Properties
        {
            get
            {
                return this._properties;
            }
        }

        internal Hashtable SubTypes
        {
            get
            {
                return this._subTypes;
            }
        }
    }
}
