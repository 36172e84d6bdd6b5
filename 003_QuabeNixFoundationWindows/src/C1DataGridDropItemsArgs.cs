/*
 * Two event-argument types for grid drag and drop: one carries the item a drop landed on together
 * with the dropped data, the other carries the rows being dragged and a new, empty DataObject
 * created for them.
 */
namespace QuabeNix.Foundation.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using JetBrains.Annotations;

    public class C1DataGridDropItemsArgs : EventArgs
    {
        public C1DataGridDropItemsArgs(object item, IDataObject data)
        {
            Item = item;
            Data = data;
        }

        public object Item { get; private set; }
        
        [UsedImplicitly]
        public IDataObject Data { get; private set; }
    }


    public class C1DataGridStartDragRowsEventArgs : EventArgs
    {
        public C1DataGridStartDragRowsEventArgs(IEnumerable<object> items)
        {
            // Created here rather than passed in, so each drag start gets its own DataObject.
            Data = new DataObject();
            Items = items;
        }

        public DataObject Data { get; private set; }

        [PublicAPI]
        public IEnumerable<object> Items { get; private set; }
    }
}
