using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.DataModel.Base
{
	/// <summary>
	///     Collection that can be bound to the UI and reports whether a change is due to an apply or an undo.
	/// </summary>
	public interface IObservableEnumerable<T> : ICollection<T>, IList, INotifyCollectionChanged
	{
		/// <summary>
		/// Raised alongside CollectionChanged for the same change, with the ChangeType added.
		/// </summary>
		event EventHandler<NotifyCollectionChangedEventArgsEx> CollectionChangedEx;

		void Add(T item, ChangeType changeType);

		int Add(object value, ChangeType changeType);

		void Insert(int index, object value, ChangeType changeType);

		/// <summary>
		/// Inserts before insertTarget, or appends when insertTarget is not in the collection.
		/// </summary>
		void Insert(object insertTarget, object value, ChangeType changeType);

		void Remove(object value, ChangeType changeType);

		void RemoveAt(int index, ChangeType changeType);

		bool Remove(T item, ChangeType changeType);

		/// <summary>
		/// Redeclared with new so that Count is not ambiguous between ICollection&lt;T&gt; and
		/// IList.
		/// </summary>
		new int Count { get; }

		/// <summary>
		/// Redeclared with new so that Clear is not ambiguous between ICollection&lt;T&gt; and
		/// IList.
		/// </summary>
		new void Clear();
	}
}
