/*
 * Wraps an ObservableCollection and exposes it as both a generic and a non-generic list. It
 * re-raises the inner collection's CollectionChanged and PropertyChanged events with this wrapper
 * as the sender. Every list operation passes through to the inner collection, which raises the
 * events; the handlers here forward them but drop Reset notifications, which is why Clear removes
 * items one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace QuabeNix.Foundation
{
	public class NotifyCollection<T> : INotifyCollectionChanged, INotifyPropertyChanged, IList<T>, IList
	{
		/// <summary>
		/// The single store for all items; the ReadOnly view and every list member work on this
		/// instance.
		/// </summary>
		private readonly ObservableCollection<T> _collection;

		private ReadOnlyObservableCollection<T> _readOnly;

		public NotifyCollection()
			: this( new T[0] )
		{
		}

		public NotifyCollection( IEnumerable<T> source )
		{
			// The ObservableCollection constructor copies the items from source, so later changes
			// to source are not seen here.
			_collection = new ObservableCollection<T>( source );
			// Both subscriptions are made once here and never removed, so events are forwarded for
			// the wrapper's whole lifetime.
			_collection.CollectionChanged += _collection_CollectionChanged;
			( (INotifyPropertyChanged)_collection ).PropertyChanged += NotifyCollection_PropertyChanged;
		}

		public ReadOnlyObservableCollection<T> ReadOnly
		{
			get
			{
				if ( _readOnly == null )
				{
					// Created once and cached; it wraps the live inner collection, so it shows
					// later changes without being rebuilt.
					_readOnly = new ReadOnlyObservableCollection<T>( _collection );
				}
				return _readOnly;
			}
		}

		#region IList<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return _collection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add( T item )
		{
			_collection.Add( item );
		}

		int IList.Add( object value )
		{
			return ( (IList)_collection ).Add( value );
		}

		bool IList.Contains( object value )
		{
			return ( (IList)_collection ).Contains( value );
		}

		public void Clear()
		{
			// Removing from index 0 until the collection is empty raises one Remove notification
			// per item (three items give three events). ObservableCollection.Clear would raise a
			// single Reset instead, which the handler below does not forward.
			while ( _collection.Count > 0 )
			{
				_collection.RemoveAt( 0 );
			}
		}

		int IList.IndexOf( object value )
		{
			return ( (IList)_collection ).IndexOf( value );
		}

		/// <summary>
		/// The non-generic members go through the inner collection's IList implementation, which
		/// rejects values that are not of type T.
		/// </summary>
		void IList.Insert( int index, object value )
		{
			( (IList)_collection ).Insert( index, value );
		}

		void IList.Remove( object value )
		{
			( (IList)_collection ).Remove( value );
		}

		public bool Contains( T item )
		{
			return _collection.Contains( item );
		}

		public void CopyTo( T[] array, int arrayIndex )
		{
			_collection.CopyTo( array, arrayIndex );
		}

		public bool Remove( T item )
		{
			return _collection.Remove( item );
		}

		void ICollection.CopyTo( Array array, int index )
		{
			( (ICollection)_collection ).CopyTo( array, index );
		}

		public int Count
		{
			get { return _collection.Count; }
		}

		object ICollection.SyncRoot
		{
			get { return ( (ICollection)_collection ).SyncRoot; }
		}

		bool ICollection.IsSynchronized
		{
			get { return ( (ICollection)_collection ).IsSynchronized; }
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return ( (ICollection<T>)_collection ).IsReadOnly; }
		}

		bool IList.IsFixedSize
		{
			get { return ( (IList)_collection ).IsFixedSize; }
		}

		public int IndexOf( T item )
		{
			return _collection.IndexOf( item );
		}

		public void Insert( int index, T item )
		{
			_collection.Insert( index, item );
		}

		public void RemoveAt( int index )
		{
			_collection.RemoveAt( index );
		}

		object IList.this[int index]
		{
			get { return _collection[index]; }
			set { ( (IList)_collection )[index] = value; }
		}

		bool IList.IsReadOnly
		{
			get { return ( (IList)_collection ).IsReadOnly; }
		}

		public T this[int index]
		{
			get { return _collection[index]; }
			set { _collection[index] = value; }
		}

		#endregion

		#region INotifyCollectionChanged Members

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public void Move( int fromIndex, int toIndex )
		{
			_collection.Move( fromIndex, toIndex );
		}

		private void NotifyCollection_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Forwards property notifications from the inner collection, such as Count changes,
			// with this wrapper as the sender.
			if ( PropertyChanged != null )
			{
				PropertyChanged( this, e );
			}
		}

		private void _collection_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			// Reset events are dropped; every other action is forwarded unchanged except for the
			// sender.
			if ( e.Action != NotifyCollectionChangedAction.Reset && CollectionChanged != null )
			{
				CollectionChanged( this, e );
			}
		}
	}
}
