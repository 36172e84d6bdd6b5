/*
 * Pairs an editable observable collection with a read-only wrapper over it, so changes made
 * through Source show in ReadOnly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace QuabeNix.Foundation {
    [Obsolete]
    public class ReadOnlyObservableCollectionSource<T> {
        public ReadOnlyObservableCollectionSource() {
            Source = new ObservableCollection<T>();
            ReadOnly = new ReadOnlyObservableCollection<T>(Source);
        }

        /// <summary>
        /// The items are copied into a new collection, so later changes to the passed collection do
        /// not appear.
        /// </summary>
        public ReadOnlyObservableCollectionSource(IEnumerable<T> collection) {
            Source = new ObservableCollection<T>(collection);
            ReadOnly = new ReadOnlyObservableCollection<T>(Source);
        }

        public ReadOnlyObservableCollection<T> ReadOnly { get; private set; }

        public ObservableCollection<T> Source { get; private set; }
    }
}
