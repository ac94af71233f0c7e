using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.DataModel.Base
{
	/// <summary>
	///     Ordered collection of items that can be manipulated, bound to the UI and emits events when changes are made to the
	///     collection.
	/// </summary>
	[Serializable]
	public class ObservableList<T> : IObservableEnumerable<T>, ICloneable
	{
		/// <summary>
		///     Raised after all changes to the collection have been made.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		///     Raised after all changes to the collection have been made.
		///     Adds additional argument of type ChangeType to identify whether the change is due to an upon a change made
		///     through the UI or through an undo request.
		/// </summary>
		public event EventHandler<NotifyCollectionChangedEventArgsEx> CollectionChangedEx;

		/// <summary>
		/// Copies the delegate to a local first so a handler removed on another thread between the
		/// check and the call cannot cause a null call.
		/// </summary>
		private void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
		{
			var handler = CollectionChanged;
			if (handler != null) handler(this, eventArgs);
		}

		private void OnCollectionChangedEx(NotifyCollectionChangedEventArgsEx eventArgs)
		{
			var handler = CollectionChangedEx;
			if (handler != null) handler(this, eventArgs);
		}

		#region Standard IEnumerable<T>

		/// <summary>
		///     Returns an enumerator that iterates through the collection.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region Standard ICollection<T>

		/// <summary>
		///     Adds an item to the collection.
		/// </summary>
		/// <param name="item">The object to add to the collection.</param>
		public void Add(T item)
		{
			Add(item, ChangeType.NotApplicable);
		}

		/// <summary>
		/// Raises CollectionChanged before CollectionChangedEx; listeners on both see the list
		/// already updated.
		/// </summary>
		public void Add(T item, ChangeType changeType)
		{
			list.Add(item);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
			OnCollectionChangedEx(new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Add, item, changeType));
		}

		/// <summary>
		///     Clears the entire collection.
		/// </summary>
		public void Clear()
		{
			// Clear reports a Reset and always tags it NotApplicable, so an undo that clears
			// cannot be told apart from an edit.
			list.Clear();

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			OnCollectionChangedEx(new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Reset, ChangeType.NotApplicable));
		}

		/// <summary>
		///     Determines whether the collection contains a specific item.
		/// </summary>
		/// <param name="item">The object to locate in the collection.</param>
		public bool Contains(T item)
		{
			return list.Contains(item);
		}

		/// <summary>
		///     Copies all the elements of a collection to a one-dimensional array, starting at the specified index.
		/// </summary>
		/// <param name="array">The destination array.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			list.CopyTo(array, arrayIndex);
		}

		/// <summary>
		///     Retrieves the number of items in the list.
		/// </summary>
		public int Count => list.Count;

		/// <summary>
		///     Gets a value indicating whether the collection is read-only.
		/// </summary>
		public bool IsReadOnly => false;


		/// <summary>
		///     Removes the specified item from a collection.
		/// </summary>
		/// <param name="item">The object to remove from the collection.</param>
		public bool Remove(T item)
		{
			return Remove(item, ChangeType.NotApplicable);
		}

		public bool Remove(T item, ChangeType changeType)
		{
			// Both events are raised only when the item was found and removed.
			var result = list.Remove(item);

			if (result)
			{
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
				OnCollectionChangedEx(new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Remove, item, changeType));
			}

			return result;
		}

		#endregion

		#region Standard ICollection Members

		public void CopyTo(Array array, int index)
		{
			((ICollection)list).CopyTo(array, index);
		}


		/// <summary>
		///     Retrieves an object that can be used to synchronize access to the collection.
		/// </summary>
		public object SyncRoot => syncRoot;

		/// <summary>
		///     Retrieves a bool value indicating whether access to the collection is thread safe.
		/// </summary>
		public bool IsSynchronized => false;

		#endregion

		#region Standard IList Members

		/// <summary>
		///     Adds an item to the collection.
		/// </summary>
		/// <param name="value">The object to add to the collection.</param>
		public int Add(object value)
		{
			return Add(value, ChangeType.NotApplicable);
		}

		public int Add(object value, ChangeType changeType)
		{
			var result = ((IList)list).Add(value);

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value));
			OnCollectionChangedEx(new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Add, value, changeType));

			return result;
		}

		/// <summary>
		///     Determines whether the list contains a specific value.
		/// </summary>
		/// <param name="value">The object to locate in the list.</param>
		public bool Contains(object value)
		{
			// A value of type T uses the generic Contains; anything else goes through IList, which
			// may throw for a value of the wrong type.
			return (value is T)
				? list.Contains((T)value)
				: ((IList)list).Contains(value);
		}

		/// <summary>
		///     Determines the index of the item.
		/// </summary>
		public int IndexOf(object value)
		{
			return ((IList)list).IndexOf(value);
		}

		/// <summary>
		///     Inserts an item to the list at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted. </param>
		/// <param name="value">The object to insert into the list.</param>
		public void Insert(int index, object value)
		{
			Insert(index, value, ChangeType.NotApplicable);
		}

		public void Insert(int index, object value, ChangeType changeType)
		{
			((IList)list).Insert(index, value);

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, index));
			OnCollectionChangedEx(new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Add, value, index, changeType));
		}

		public void Insert(object insertTarget, object value, ChangeType changeType)
		{
			// A negative index means insertTarget was not found; the value is then appended, yet
			// the events still carry index -1.
			int index = IndexOf(insertTarget);
			if (index < 0)
			{
				((IList)list).Add(value);
			}
			else
			{
				((IList)list).Insert(index, value);
			}

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, index));
			NotifyCollectionChangedEventArgsEx added = new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Add, value, index, changeType);
			// Listeners can use InsertTarget to repeat or reverse the insert relative to the same
			// neighbour rather than by position.
			added.InsertTarget = insertTarget;
			OnCollectionChangedEx(added);
		}

		/// <summary>
		///     Removes the first occurrence of a specific object from the list.
		/// </summary>
		/// <param name="value">Item to remove.</param>
		public void Remove(object value)
		{
			Remove(value, ChangeType.NotApplicable);
		}

		/// <summary>
		/// As with Remove(T), both events fire only when a matching value existed.
		/// </summary>
		public void Remove(object value, ChangeType changeType)
		{
			if (!((IList)list).Contains(value))
			{
				return;
			}

			((IList)list).Remove(value);

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, value));
			OnCollectionChangedEx(new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Remove, value, changeType));
		}

		/// <summary>
		///     Removes the item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt(int index)
		{
			RemoveAt(index, ChangeType.NotApplicable);
		}

		public void RemoveAt(int index, ChangeType changeType)
		{
			// The item is read before removal so the Remove event can report which item left.
			var oldValue = this[index];
			((IList)list).RemoveAt(index);

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldValue, index));
			OnCollectionChangedEx(new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Remove, oldValue, index, changeType));
		}

		/// <summary>
		///     Gets or sets the item at the specified index.
		/// </summary>
		public object this[int index]
		{
			get { return list[index]; }
			set
			{
				// Read before assigning so the Replace event can report the old item; replacements
				// are always tagged NotApplicable.
				object existingItem = list[index];

				((IList)list)[index] = value;

				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, existingItem));
				OnCollectionChangedEx(new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Replace, value, existingItem, ChangeType.NotApplicable));
			}
		}

		/// <summary>
		///     Gets a value indicating whether the collection has a fixed size.
		/// </summary>
		public bool IsFixedSize => false;

		/// <summary>
		/// Shallow copy: the new list holds the same item references, and event subscribers are not
		/// carried over.
		/// </summary>
		public object Clone()
		{
			return new ObservableList<T>(list);
		}

		#endregion


		/// <summary>
		///     Initializes a new instance of the <see cref="ObservableList{T}" /> class that is empty.
		/// </summary>
		public ObservableList()
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="ObservableList{T}" /> class that contains elements copied from the
		///     specified collection and has sufficient capacity to accommodate the number of elements copied.
		/// </summary>
		/// <param name="collection">The collection whose elements are copied.</param>
		public ObservableList(IEnumerable<T> collection)
		{
			// No handler can be attached yet inside the constructor, so the two events raised here
			// reach nobody.
			list = new List<T>(collection);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, collection));
			OnCollectionChangedEx(new NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction.Add, collection, ChangeType.NotApplicable));
		}

		private readonly List<T> list = new List<T>();
		private readonly object syncRoot = new object();
	}
}
