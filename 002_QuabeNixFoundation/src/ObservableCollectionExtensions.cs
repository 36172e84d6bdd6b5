/*
 * Keeps handlers and target collections in step with observable collections by subscribing to
 * CollectionChanged. BindPropertyChanged attaches a PropertyChanged handler to every current and
 * future item, DoOnAdd and DoOnRemove run an action per added or removed item, and FilterBindTo
 * mirrors the items that match a predicate into another collection. Typed overloads cast to
 * INotifyCollectionChanged and forward to the shared logic. Subscriptions are never detached, and
 * because Reset events carry no item lists, the closures keep snapshots of the source or rebuild
 * from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;

namespace QuabeNix.Foundation {
    /// <summary>
    /// Provides extension methods for observable collections.
    /// </summary>
    public static class ObservableCollectionExtensions {
        public static void BindPropertyChanged<T>(this ObservableCollection<T> collection, PropertyChangedEventHandler handler) where T : INotifyPropertyChanged {
            // bound records the items the handler is attached to, since a Reset event lists no old
            // items to detach from.
            var bound = collection.Cast<INotifyPropertyChanged>().ToList();
            foreach (var item in collection.Cast<INotifyPropertyChanged>())
                item.PropertyChanged += handler;

            collection.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e) {
                // On Reset the handler is removed from every item in the previous snapshot and
                // added to whatever the collection holds now.
                if (e.Action == NotifyCollectionChangedAction.Reset) {
                    bound.ForEach(item => item.PropertyChanged -= handler);
                    collection.Cast<INotifyPropertyChanged>().ForEach(item => item.PropertyChanged += handler);
                }

                // A Move lists the same item in NewItems and OldItems, so the add here and the
                // remove below cancel and the item keeps one subscription.
                if (e.NewItems != null) {
                    e.NewItems.Cast<INotifyPropertyChanged>().ForEach(item => {
                        item.PropertyChanged += handler;
                    });
                }

                if (e.OldItems != null) {
                    e.OldItems.Cast<INotifyPropertyChanged>().ForEach(item => {
                        item.PropertyChanged -= handler;
                    });
                }

                // The snapshot is refreshed after every event so the next Reset detaches from the
                // right items.
                bound = collection.Cast<INotifyPropertyChanged>().ToList();
            };
        }

        public static void BindPropertyChanged<T>(this ReadOnlyObservableCollection<T> collection, PropertyChangedEventHandler handler) where T : INotifyPropertyChanged {
            var bound = collection.Cast<INotifyPropertyChanged>().ToList();
            foreach (var item in collection.Cast<INotifyPropertyChanged>())
                item.PropertyChanged += handler;

            ((INotifyCollectionChanged)collection).CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e) {
                if (e.Action == NotifyCollectionChangedAction.Reset) {
                    bound.ForEach(item => item.PropertyChanged -= handler);
                    collection.Cast<INotifyPropertyChanged>().ForEach(item => item.PropertyChanged += handler);
                }

                if (e.NewItems != null) {
                    e.NewItems.Cast<INotifyPropertyChanged>().ForEach(item => {
                        item.PropertyChanged += handler;
                    });
                }

                if (e.OldItems != null) {
                    e.OldItems.Cast<INotifyPropertyChanged>().ForEach(item => {
                        item.PropertyChanged -= handler;
                    });
                }

                bound = collection.Cast<INotifyPropertyChanged>().ToList();
            };
        }

        public static void DoOnAdd<T>(this ReadOnlyObservableCollection<T> source, Action<T> action) {
            // Each typed overload only casts to INotifyCollectionChanged and forwards to the
            // shared implementation.
            DoOnAdd((INotifyCollectionChanged)source, action);
        }

        public static void DoOnRemove<T>(this ReadOnlyObservableCollection<T> source, Action<T> action) {
            DoOnRemove((INotifyCollectionChanged)source, action);
        }

        public static void DoOnAdd<T>(this NotifyCollection<T> source, Action<T> action) {
            DoOnAdd((INotifyCollectionChanged)source, action);
        }

        public static void DoOnRemove<T>(this NotifyCollection<T> source, Action<T> action) {
            DoOnRemove((INotifyCollectionChanged)source, action);
        }

        public static void DoOnAdd<T>(this ObservableCollection<T> source, Action<T> action) {
            DoOnAdd((INotifyCollectionChanged)source, action);
        }

        public static void DoOnRemove<T>(this ObservableCollection<T> source, Action<T> action) {
            DoOnRemove((INotifyCollectionChanged)source, action);
        }

        public static void DoOnAdd<T>(this INotifyCollectionChanged source, Action<T> action) {
            source.CollectionChanged += (sender, e) => {
                // Only items listed in NewItems trigger the action, so a Reset that refills the
                // collection triggers nothing.
                if (e.NewItems != null) {
                    e.NewItems.Cast<T>().ForEach(action);
                }
            };
        }

        public static void DoOnRemove<T>(this INotifyCollectionChanged source, Action<T> action) {
            // This snapshot lets a Reset, which has no OldItems, still report which items
            // disappeared.
            var items = ((IEnumerable)source).Cast<T>().ToList();
            source.CollectionChanged += (sender, e) => {
                if (e.OldItems != null) {
                    e.OldItems.Cast<T>().ForEach(action);
                }

                if (e.Action == NotifyCollectionChangedAction.Reset) {
                    var kept = ((IEnumerable)source).Cast<T>().ToList();
                    // Each surviving item removes one matching entry from kept, so duplicates are
                    // counted: previous [a, a, b] and now [a] runs the action for the second a and
                    // for b.
                    items.Where(item => !kept.Remove(item)).ToList().ForEach(action);
                }

                // Refreshed after each event so the next Reset compares against the current
                // contents.
                items = ((IEnumerable)source).Cast<T>().ToList();
            };
        }

        public static void FilterBindTo<T>([NotNull] this ICollection<T> target, [NotNull] ObservableCollection<T> source, [NotNull] Predicate<T> predicate) {
            // target first receives the matching items already in source, then follows later
            // changes.
            target.AddRange(source.Where(item => predicate(item)));
            source.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e) {
                if (e.Action == NotifyCollectionChangedAction.Reset) {
                    // Reset rebuilds target from the source's currently matching items.
                    target.ResetWith(source.Where(item => predicate(item)));
                    return;
                }

                // Removed items are removed from target whether or not they match; one never added
                // is simply not found.
                if (e.OldItems != null) { foreach (var item in e.OldItems.Cast<T>()) target.Remove(item); }
                // The predicate is checked only when an item is added, so later property changes
                // on an item do not move it in or out of target.
                if (e.NewItems != null) { foreach (var item in e.NewItems.Cast<T>()) if (predicate(item)) target.Add(item); }
            };
        }

        /// <summary>
        /// Same behaviour as the ObservableCollection overload, using the range helpers for removal
        /// and addition.
        /// </summary>
        public static void FilterBindTo<T>(this ICollection<T> target, ReadOnlyObservableCollection<T> source, Predicate<T> predicate) {
            target.AddRange(source.Where(item => predicate(item)));
            ((INotifyCollectionChanged)source).CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e) {
                if (e.Action == NotifyCollectionChangedAction.Reset) {
                    target.ResetWith(source.Where(item => predicate(item)));
                    return;
                }

                if (e.OldItems != null) { target.RemoveRange(e.OldItems.Cast<T>()); }
                if (e.NewItems != null) { target.AddRange(e.NewItems.Cast<T>().Where(item => predicate(item))); }
            };
        }
    }
}
