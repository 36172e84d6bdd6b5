/*
 * Merges the items of several observable collections into one read-only view. Each added source
 * contributes its current items and is then watched. Add, remove and replace events are applied
 * item by item. A reset from any source rebuilds the whole view from every registered source, in
 * the order they were added.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace QuabeNix.Foundation {
    /// <summary>
    /// Provides a read-only aggregate collection from multiple collections. Updates when any source collection changes.
    /// </summary>
    public class ObservableAggregateCollection<T> : ReadOnlyObservableCollection<T> {
        public ObservableAggregateCollection() : base(new ObservableCollection<T>()) {
            Sources = new List<IEnumerable>();
        }

        private List<IEnumerable> Sources { get; set; }

        /// <summary>
        /// The source must also be IEnumerable, or the cast throws. Adding the same source twice
        /// lists its items twice and subscribes twice.
        /// </summary>
        public void AddSource(INotifyCollectionChanged source) {
            Sources.Add((IEnumerable)source);
            Items.AddRange(((IEnumerable)source).Cast<T>());

            source.CollectionChanged += source_CollectionChanged;
        }

        /// <summary>
        /// Only registered sources are handled. Their current items are removed, and the handler is
        /// detached.
        /// </summary>
        public void RemoveSource(INotifyCollectionChanged source) {
            if (Sources.Contains((IEnumerable)source)) {
                Sources.Remove((IEnumerable)source);
                Items.RemoveRange(((IEnumerable)source).Cast<T>());

                source.CollectionChanged -= source_CollectionChanged;
            }
        }

        private void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Replace passes both checks, adding the new items at the end before removing the old
            // ones, so the view does not keep the source's positions.
            if (e.NewItems != null && e.Action.IsOneOf(NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace)) {
                Items.AddRange(e.NewItems.Cast<T>());
            }

            if (e.OldItems != null && e.Action.IsOneOf(NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Replace)) {
                Items.RemoveRange(e.OldItems.Cast<T>());
            }

            // A reset carries no old items, so the view clears everything and re-reads all
            // sources.
            if (e.Action == NotifyCollectionChangedAction.Reset) {
                Items.Clear();

                Sources.ForEach(item => Items.AddRange(item.Cast<T>()));
            }
        }
    }
}
