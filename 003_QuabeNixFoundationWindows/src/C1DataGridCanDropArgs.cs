/*
 * Carries the data for a drop check: the target item and the dragged data. CanDrop starts as
 * false, and a handler sets it to allow the drop.
 */
using System;
using System.Windows;
using JetBrains.Annotations;

namespace QuabeNix.Foundation.Windows {
    public class C1DataGridCanDropArgs : EventArgs {
        private bool canDrop;

        public C1DataGridCanDropArgs(object item, IDataObject data) {
            Item = item;
            Data = data;
        }

        public bool CanDrop {
            get { return canDrop; }
            [UsedImplicitly]
            set { canDrop = value; }
        }

        [UsedImplicitly]
        public IDataObject Data { get; private set; }

        public object Item { get; private set; }
    }
}
