/*
 * Declares a collection contract that joins the generic and non-generic list interfaces with
 * standard change notification and a second, extended change event, and gives each mutation an
 * overload taking a ChangeType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Daldarix.Common.Base;

namespace Daldarix.Common.DataModel.Base
{
    /// <summary>
    /// An interface for an observable collection which supports CollectionChangedEx
    /// </summary>
    public interface IObservableEnumerable<T> : ICollection<T>, IList, INotifyCollectionChanged
    {
        event EventHandler<NotifyCollectionChangedEventArgsEx> CollectionChangedEx;

        void Add(T item, ChangeType changeType);
        new int Add(object value, ChangeType changeType);

        void Insert(int index, object value, ChangeType changeType);
        void Insert(object insertTarget, object value, ChangeType changeType);

        new void Remove(object value, ChangeType changeType);
        void RemoveAt(int index, ChangeType changeType);
        bool Remove(T item, ChangeType changeType);

        /// <summary>
        /// Count and Clear are inherited from both ICollection&lt;T&gt; and the non-generic side,
        /// so redeclaring them gives callers one unambiguous member.
        /// </summary>
        new int Count { get; }

        new void Clear();
    }
}
