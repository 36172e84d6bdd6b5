using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuabeNix.Foundation.Windows
{
	/// <summary>
	/// These are extension helpers for binding collections, moving items, picking windows and
	/// converting images and visibility.
	/// </summary>
	public static class Types
	{
		/// <summary>
		/// Binds the given target to the given source collection. As items elements are added/removed/replaced from the <paramref name="source"/> collection, they are added to/removed/replaced in the <paramref name="target"/> dictionary.
		/// 
		/// </summary>
		/// <typeparam name="TKey">The dictionary's key type.</typeparam>
		/// <typeparam name="TValue">The dictionary's value type.</typeparam>
		/// <param name="target">The dictionary who's contents will be kept in sync with the given source collection.</param>
		/// <param name="source">The collection to keep in sync with the given collection.</param>
		/// <param name="keySelector">The selector method to select a unique key for items added to the collection.</param>
		public static void BindTo<TKey, TValue>
			(this IDictionary<TKey, TValue> target, IEnumerable<TValue> source, Func<TValue, TKey> keySelector)
		{
			BindTo(target, source, keySelector, item => item);
		}

		/// <summary>
		/// Binds the given target to the given source collection. As items elements are added/removed/replaced from the <paramref name="source"/> collection, they are added to/removed/replaced in the <paramref name="target"/> dictionary.
		/// 
		/// </summary>
		/// <typeparam name="TKey">The dictionary's key type.</typeparam>
		/// <typeparam name="TSource">The type of item in the source collection.</typeparam>
		/// <typeparam name="TTarget">The dictionary's value type.</typeparam>
		/// <param name="target">The dictionary who's contents will be kept in sync with the given source collection.</param>
		/// <param name="source">The collection to keep in sync with the given collection.</param>
		/// <param name="keySelector">The selector method to select a unique key for items added to the collection.</param>
		/// <param name="converter">The converter method to produce <typeparamref name="TTarget"/> instances from <typeparamref name="TSource"/> instances.</param>
		public static void BindTo<TKey, TSource, TTarget>
			(this IDictionary<TKey, TTarget> target, IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TTarget> converter)
		{
			// A null source also fails this cast and gets the ArgumentException. A source without
			// change notifications could never be mirrored.
			var collection = source as INotifyCollectionChanged;
			if (collection == null)
			{
				throw new ArgumentException("INotifyCollectionChanged not implemented by source", "source");
			}

			// Only later changes are mirrored, and items already in the source are not copied
			// here. The handler is never removed, so the source keeps the target and the delegates
			// alive for as long as it lives.
			collection.CollectionChanged += (sender, e) =>
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						foreach (TSource newItem in e.NewItems)
						{
							// The indexer is used, so a duplicate key overwrites the earlier value
							// instead of throwing.
							target[keySelector(newItem)] = converter(newItem);
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						foreach (TSource oldItem in e.OldItems)
						{
							target.Remove(keySelector(oldItem));
						}
						break;
					case NotifyCollectionChangedAction.Replace:
						for (var index = 0; index < e.NewItems.Count; index++)
						{
							// The old key is removed before the new one is set. If both share a
							// key, the entry ends up holding the new value rather than being
							// deleted.
							target.Remove(keySelector((TSource)e.OldItems[index]));
							target[keySelector((TSource)e.NewItems[index])] = converter((TSource)e.NewItems[index]);
						}
						break;
					case NotifyCollectionChangedAction.Move:
						// Move is ignored because a dictionary has no order.
						break;
					case NotifyCollectionChangedAction.Reset:
						target.Clear();
						// Reset carries no items, so the dictionary is rebuilt by re-reading the
						// source.
						foreach (var item in source)
						{
							target[keySelector(item)] = converter(item);
						}
						break;
				}
			};
		}

		/// <summary>
		/// Binds the given IList to the given source collection. As items are added/removed from the source collection, they are also added/removed from the target. 
		/// Replace and move operations, while fully supported in that the items in target will match the items in source, they are not completely mimiced (a remove and insert are performed, it's not a true move).
		/// </summary>
		/// <typeparam name="T">The type of items in the source.</typeparam>
		/// <param name="target">The target IList.</param>
		/// <param name="source">The source IEnumerable.</param>
		/// <remarks>
		/// <para>
		/// While move and replace operations are fully supported in that the items in target will match the items in source, they are not completely mimiced (a remove and insert are performed, it's not a true move).
		/// </para>
		/// </remarks>
		public static void BindTo<T>(this IList<T> target, IEnumerable<T> source)
		{
			BindTo(target, source, item => item);
		}

		/// <summary>
		/// Binds the given IList to the given source collection. As items are added/removed from the source collection, they are also added/removed from the target. 
		/// Replace and move operations, while fully supported in that the items in target will match the items in source, they are not completely mimiced (a remove and insert are performed, it's not a true move).
		/// </summary>
		/// <typeparam name="TTarget">The type of items in the target.</typeparam>
		/// <typeparam name="TSource">The type of items in the source.</typeparam>
		/// <param name="target">The target IList.</param>
		/// <param name="source">The source IEnumerable.</param>
		/// <param name="converter">The converter method to produce <typeparamref name="TTarget"/> instances from <typeparamref name="TSource"/> instances.</param>
		/// <remarks>
		/// <para>
		/// While move and replace operations are fully supported in that the items in target will match the items in source, they are not completely mimiced (a remove and insert are performed, it's not a true move).
		/// </para>
		/// </remarks>
		public static void BindTo<TTarget, TSource>(this IList<TTarget> target, IEnumerable<TSource> source, Func<TSource, TTarget> converter)
		{
			var collection = source as INotifyCollectionChanged;
			if (collection == null)
			{
				throw new ArgumentException("INotifyCollectionChanged not implemented by source", "source");
			}
			collection.CollectionChanged += (sender, e) =>
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						for (var index = 0; index < e.NewItems.Count; index++)
						{
							// This relies on the event carrying a valid NewStartingIndex, with the
							// items inserted one after another from that position.
							target.Insert(e.NewStartingIndex + index, converter((TSource)e.NewItems[index]));
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						for (var index = 0; index < e.OldItems.Count; index++)
						{
							target.RemoveAt(e.OldStartingIndex + index);
						}
						break;
					case NotifyCollectionChangedAction.Replace:
						for (var index = 0; index < e.NewItems.Count; index++)
						{
							// The item is overwritten in place, so the target keeps the same count
							// and order.
							target[e.NewStartingIndex + index] = converter((TSource)e.NewItems[index]);
						}
						break;
					case NotifyCollectionChangedAction.Move:
						// ObservableCollection.Move raises a single Move notification instead of a
						// Remove followed by an Add.
						if (target is ObservableCollection<TTarget>)
						{
							((ObservableCollection<TTarget>)target).Move(e.OldStartingIndex, e.NewStartingIndex);
						}
						else
						{
							// The item is read before RemoveAt. Insert then uses the new index in
							// the list as it stands after the removal.
							var item = target[e.OldStartingIndex];
							target.RemoveAt(e.OldStartingIndex);
							target.Insert(e.NewStartingIndex, item);
						}
						break;
					case NotifyCollectionChangedAction.Reset:
						target.Clear();
						// Reset carries no item list, so the target is rebuilt from the whole
						// source.
						target.AddRange(source.Select(converter));
						break;
				}
			};
		}

		/// <summary>
		/// Binds the given ICollection to the given source collection. As items are added/removed from the source collection, they are also added/removed from the target.
		/// </summary>
		/// <typeparam name="T">The type of items in the source.</typeparam>
		/// <param name="target">The target ICollection.</param>
		/// <param name="source">The source IEnumerable.</param>
		public static void BindTo<T>(this ICollection<T> target, IEnumerable<T> source)
		{
			BindTo(target, source, item => item);
		}

		/// <summary>
		/// Binds the given ICollection to the given source collection. As items are added/removed from the source collection, they are also added/removed from the target.
		/// </summary>
		/// <typeparam name="TTarget">The type of items in the target.</typeparam>
		/// <typeparam name="TSource">The type of items in the source.</typeparam>
		/// <param name="target">The target ICollection.</param>
		/// <param name="source">The source IEnumerable.</param>
		/// <param name="converter">The converter method to produce <typeparamref name="TTarget"/> instances from <typeparamref name="TSource"/> instances.</param>
		public static void BindTo<TTarget, TSource>(this ICollection<TTarget> target, IEnumerable<TSource> source, Func<TSource, TTarget> converter)
		{
			var collection = source as INotifyCollectionChanged;
			if (collection == null)
			{
				throw new ArgumentException("INotifyCollectionChanged not implemented by source", "source");
			}
			// The target items converted from source items, so that a removed source item removes the very item added for it
			var converted = new List<KeyValuePair<TSource, TTarget>>();
			Func<TSource, TTarget> convert = item =>
			{
				var value = converter(item);
				converted.Add(new KeyValuePair<TSource, TTarget>(item, value));
				return value;
			};
			// This finds the first recorded pair for the item and drops that pair. Two equal
			// source items then each give back their own converted value. With no record, it
			// converts afresh, and the Remove succeeds only if the new value equals one in the
			// target.
			Func<TSource, TTarget> stored = item =>
			{
				var index = converted.FindIndex(pair => Equals(pair.Key, item));
				if (index < 0)
				{
					return converter(item);
				}
				var value = converted[index].Value;
				converted.RemoveAt(index);
				return value;
			};
			collection.CollectionChanged += (sender, e) =>
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						target.AddRange(e.NewItems.Cast<TSource>().Select(convert));
						break;
					case NotifyCollectionChangedAction.Remove:
						foreach (var item in e.OldItems)
						{
							target.Remove(stored((TSource)item));
						}
						break;
					case NotifyCollectionChangedAction.Replace:
						for (var index = 0; index < e.NewItems.Count; index++)
						{
							target.Remove(stored((TSource)e.OldItems[index]));
							// The new value is added at the end, because an ICollection has no
							// position to replace at.
							target.Add(convert((TSource)e.NewItems[index]));
						}
						break;
					case NotifyCollectionChangedAction.Move:
						// Move is ignored here because an ICollection keeps no order.
						break;
					case NotifyCollectionChangedAction.Reset:
						target.Clear();
						// Stale pairs are dropped along with the target, so they cannot match
						// items that arrive after the reset.
						converted.Clear();
						target.AddRange(source.Select(convert));
						break;
				}
			};
		}

		private static bool CanMoveItems<T>(this IList<T> collection, IEnumerable<T> itemsToMove, int delta)
		{
			// This uses the same ordering and filtering as MoveItems, so the answer matches what a
			// move would do. Nothing is modified here, so re-running the query inside Contains
			// sees fixed positions.
			var indexes =
				itemsToMove.Select(collection.IndexOf)
					.Where(item => item > -1)
					.Distinct()
					.OrderBy(item => -item * delta);

			foreach (var index in indexes)
			{
				var newIndex = index + delta;

				// It returns true as soon as any one item has an in-range target slot not held by
				// another item being moved. Empty input returns false.
				if (newIndex > -1 && newIndex < collection.Count && !indexes.Contains(newIndex))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true/false indicating whether a collection of items can all be moved down one spot.
		/// </summary>
		/// <typeparam name="T">The type of items in the collection.</typeparam>
		/// <param name="collection">The collection in which the move will take place.</param>
		/// <param name="itemsToMove">The items to be moved.</param>
		/// <returns>True if the items can all be moved down one spot, false otherwise.</returns>
		public static bool CanMoveItemsDown<T>(this ObservableCollection<T> collection, IEnumerable<T> itemsToMove)
		{
			return collection.CanMoveItems(itemsToMove, 1);
		}

		/// <summary>
		/// Returns true/false indicating whether a collection of items can all be moved up one spot.
		/// </summary>
		/// <typeparam name="T">The type of items in the collection.</typeparam>
		/// <param name="collection">The collection in which the move will take place.</param>
		/// <param name="itemsToMove">The items to be moved.</param>
		/// <returns>True if the items can all be moved up one spot, false otherwise.</returns>
		public static bool CanMoveItemsUp<T>(this ObservableCollection<T> collection, IEnumerable<T> itemsToMove)
		{
			return collection.CanMoveItems(itemsToMove, -1);
		}

		/// <summary>
		/// Returns actively focused/visible window.
		/// </summary>
		/// <param name="app">The application to look for the visible window in.</param>
		/// <returns>Null if there was no window that could be returned. The window that has focus/is active if it exists, otherwise the main window.</returns>
		public static Window GetActiveWindow(this Application app)
		{
			// A null application yields null rather than throwing.
			if (app == null)
			{
				return null;
			}
			// This prefers the active window. It falls back to MainWindow, which may itself be
			// null.
			var window = app.Windows.OfType<Window>().FirstOrDefault(item => item.IsActive);
			return window ?? app.MainWindow;
		}

		private static void MoveItems<T>(this ObservableCollection<T> collection, IEnumerable<T> itemsToMove, int delta)
		{
			// Items that are not in the collection are dropped, and equal items collapse to the
			// first matching index. Sorting by -index * delta handles the item nearest the edge it
			// is heading toward first. For a downward move of indexes 1 and 2 in five items, index
			// 2 goes to 3 and then index 1 goes to 2.
			var indexes =
				itemsToMove.Select(collection.IndexOf)
					.Where(item => item > -1)
					.Distinct()
					.OrderBy(item => -item * delta);

			foreach (var index in indexes)
			{
				var newIndex = index + delta;

				// The foreach walks the indexes as they stood when it began, but each Contains
				// call re-runs the query against the current positions. That lets an item step
				// into a slot that a moved item has just left. Materialising the query with ToList
				// would block that step. Each item moves on its own, so one blocked at the edge
				// stays put while the others still move.
				if (newIndex > -1 && newIndex < collection.Count && !indexes.Contains(newIndex))
				{
					collection.Move(index, newIndex);
				}
			}
		}

		/// <summary>
		/// Moves all the given items down one space, as long as they are all able to be moved down then down and are in order from left to right.
		/// </summary>
		/// <typeparam name="T">The type of items in the collection.</typeparam>
		/// <param name="collection">The collection in which the move will take place.</param>
		/// <param name="itemsToMove">The items to be moved down.</param>
		public static void MoveItemsDown<T>(this ObservableCollection<T> collection, IEnumerable<T> itemsToMove)
		{
			collection.MoveItems(itemsToMove, 1);
		}

		/// <summary>
		/// Moves all the given items up one space, as long as they are all able to be moved up then up and are in order from left to right.
		/// </summary>
		/// <typeparam name="T">The type of items in the collection.</typeparam>
		/// <param name="collection">The collection in which the move will take place.</param>
		/// <param name="itemsToMove">The items to be moved up.</param>
		public static void MoveItemsUp<T>(this ObservableCollection<T> collection, IEnumerable<T> itemsToMove)
		{
			collection.MoveItems(itemsToMove, -1);
		}

		/// <summary>
		/// Returns an image control from the given bitmap image which can then be displayed on window where width == height == <paramref name="size"/>.
		/// </summary>
		/// <param name="image">The bitmap image to convert to a image control.</param>
		/// <param name="size">The item to set both width and height on the resulting image control to.</param>
		/// <returns>An image control which represents the given <paramref name="image"/> displayed at the given <paramref name="size"/>.</returns>
		public static System.Windows.Controls.Image ToImage(this System.Windows.Media.Imaging.BitmapImage image, int size)
		{
			return image.ToImage(size, size);
		}

		/// <summary>
		/// Returns an image control from the given bitmap image which can then be displayed on window where width == height.
		/// </summary>
		/// <param name="image">The bitmap image to convert to a image control.</param>
		/// <param name="width">The width of the resulting image.</param>
		/// <param name="height">The height of the resulting image.</param>
		/// <returns>An image control which represents the given <paramref name="image"/> displayed at the given <paramref name="width"/> x <paramref name="height"/>.</returns>
		public static System.Windows.Controls.Image ToImage(this System.Windows.Media.Imaging.BitmapImage image, int width, int height)
		{
			return new System.Windows.Controls.Image()
			{
				Width = width,
				Height = height,
				Source = image
			};
		}

		/// <summary>
		/// Returns an image control from the given icon which can then be displayed on window where width == height.
		/// </summary>
		/// <param name="icon">The Icon object to convert to a image control.</param>
		/// <param name="width">The width of the resulting image.</param>
		/// <param name="height">The height of the resulting image.</param>
		/// <returns>An image control which represents the given <paramref name="icon"/> displayed at the given <paramref name="width"/> x <paramref name="height"/>.</returns>
		public static System.Windows.Controls.Image ToImage(this System.Drawing.Icon icon, int width, int height)
		{
			return new System.Windows.Controls.Image()
			{
				Width = width,
				Height = height,
				Source = icon.ToBitmapImage()
			};
		}

		/// <summary>
		/// Returns a BitmapImage created from the icon.
		/// </summary>
		/// <param name="icon">The icon to convert to a bitmap image.</param>
		/// <returns>The bitmap image created from the icon.</returns>
		public static System.Windows.Media.Imaging.BitmapImage ToBitmapImage(this System.Drawing.Icon icon)
		{
			using (var iconStream = new System.IO.MemoryStream())
			{
				icon.Save(iconStream);
				var returnImage = new System.Windows.Media.Imaging.BitmapImage();
				returnImage.BeginInit();
				// The using disposes iconStream on return, so the image gets its own copy of the
				// bytes. That copy is left open, because with the Default cache option the image
				// may still read from it after EndInit.
				returnImage.StreamSource = new System.IO.MemoryStream(iconStream.ToArray());
				returnImage.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.None;
				returnImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.Default;
				returnImage.EndInit();
				return returnImage;
			}
		}

		/// <summary>
		/// Creates a new instance of ObservableCollection from the given IEnumerable instance.
		/// </summary>
		/// <typeparam name="T">The type of items in <paramref name="source"/>.</typeparam>
		/// <param name="source">The IEnumerable instance to create the ObservableCollection from.</param>
		/// <returns>A new instance of ObservableCollection of <typeparamref name="T"/> with all of the items copied from <paramref name="source"/>.</returns>
		[Obsolete]
		public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
		{
			return new ObservableCollection<T>(source);
		}

		/// <summary>
		/// Creates a new instance of NotifyCollection from the given IEnumerable instance.
		/// </summary>
		/// <typeparam name="T">The type of items in <paramref name="source"/>.</typeparam>
		/// <param name="source">The IEnumerable instance to create the NotifyCollection from.</param>
		/// <returns>A new instance of NotifyCollection of <typeparamref name="T"/> with all of the items copied from <paramref name="source"/>.</returns>
		public static NotifyCollection<T> ToNotifyCollection<T>(this IEnumerable<T> source)
		{
			return new NotifyCollection<T>(source);
		}

		/// <summary>
		/// Returns a value indicating whether the value is visible or collapsed.
		/// </summary>
		/// <param name="value">The value to consider false as Collapsed. True as Visible.</param>
		/// <returns>The appropriate visibility for a computer 0 = false.</returns>
		public static Visibility ToVisibilityCollapsed(this bool value) { return !value ? Visibility.Collapsed : Visibility.Visible; }
		/// <summary>
		/// Returns a value indicating whether the value is visible or collapsed.
		/// </summary>
		/// <param name="value">The value to consider false as Collapsed. True as Visible.</param>
		/// <returns>The appropriate visibility for a computer 0 = false.</returns>
		public static Visibility ToVisibilityCollapsed(this bool? value) { return value.MakeBool().ToVisibilityCollapsed(); }

		/// <summary>
		/// Returns a value indicating whether the value is visible or hidden.
		/// </summary>
		/// <param name="value">The value to consider false as Hidden. True as Visible.</param>
		/// <returns>The appropriate visibility for a computer 0 = false.</returns>
		public static Visibility ToVisibilityHidden(this bool value) { return !value ? Visibility.Hidden : Visibility.Visible; }
		/// <summary>
		/// Returns a value indicating whether the value is visible or hidden.
		/// </summary>
		/// <param name="value">The value to consider false as Hidden. True as Visible.</param>
		/// <returns>The appropriate visibility for a computer 0 = false.</returns>
		public static Visibility ToVisibilityHidden(this bool? value) { return value.MakeBool().ToVisibilityHidden(); }

		/// <summary>
		/// Converts a Bitmap object into an image source to be used in a XAML Image.
		/// </summary>
		/// <param name="image">The image to convert.</param>
		/// <returns>Returns the image source from the image.</returns>
		public static System.Windows.Media.ImageSource ToImageSource(this System.Drawing.Bitmap image)
		{
			// GetHbitmap creates a GDI bitmap that the caller must free.
			// CreateBitmapSourceFromHBitmap copies the pixels, so the handle can be deleted once
			// the call returns.
			var hBitmap = image.GetHbitmap();
			try
			{
				return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, System.IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				// This is done in finally, so the GDI handle is released even when the conversion
				// throws.
				DeleteObject(hBitmap);
			}
		}

		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(System.IntPtr hObject);
	}
}
