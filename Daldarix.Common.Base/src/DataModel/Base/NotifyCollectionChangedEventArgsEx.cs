/*
 * Extends the framework's collection-change arguments with a ChangeType, which tells listeners
 * whether a change came from an apply, an undo or neither. It also adds an optional InsertTarget.
 * Each constructor passes its arguments to the base constructor of the same shape and then stores
 * the change type, so the base class's rules on which action fits which constructor still apply.
 */
using System.Collections;
using System.Collections.Specialized;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.DataModel.Base
{
	public class NotifyCollectionChangedEventArgsEx : NotifyCollectionChangedEventArgs
	{
		/// <summary>
		/// Set only in the constructors, so one instance never changes its change type.
		/// </summary>
		public ChangeType ChangeType { get; }

		/// <summary>
		/// Settable after construction; ObservableList sets it only for inserts positioned relative
		/// to another item, otherwise it stays null.
		/// </summary>
		public object InsertTarget { get; set; }

		/// <summary>
		/// The framework's action-only base constructor accepts only Reset, as ObservableList.Clear
		/// uses it.
		/// </summary>
		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, ChangeType changeType) : base(action)
		{
			ChangeType = changeType;
		}

		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, object changedItem, ChangeType changeType) : base(action, changedItem)
		{
			ChangeType = changeType;
		}

		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, object changedItem, int index, ChangeType changeType) : base(action, changedItem, index)
		{
			ChangeType = changeType;
		}

		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, IList changedItems, ChangeType changeType) : base(action, changedItems)
		{
			ChangeType = changeType;
		}

		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, IList changedItems, int startingIndex, ChangeType changeType) : base(action, changedItems, startingIndex)
		{
			ChangeType = changeType;
		}

		/// <summary>
		/// Replace-shaped overloads like this one require the Replace action on the base, as in
		/// ObservableList's indexer setter.
		/// </summary>
		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, object newItem, object oldItem, ChangeType changeType) : base(action, newItem, oldItem)
		{
			ChangeType = changeType;
		}

		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, object newItem, object oldItem, int index, ChangeType changeType) : base(action, newItem, oldItem, index)
		{
			ChangeType = changeType;
		}

		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, IList newItems, IList oldItems, ChangeType changeType) : base(action, newItems, oldItems)
		{
			ChangeType = changeType;
		}

		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, IList newItems, IList oldItems, int startingIndex, ChangeType changeType) : base(action, newItems, oldItems, startingIndex)
		{
			ChangeType = changeType;
		}

		/// <summary>
		/// Move-shaped overloads taking index and oldIndex require the Move action.
		/// </summary>
		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, object changedItem, int index, int oldIndex, ChangeType changeType) : base(action, changedItem, index, oldIndex)
		{
			ChangeType = changeType;
		}

		public NotifyCollectionChangedEventArgsEx(NotifyCollectionChangedAction action, IList changedItems, int index, int oldIndex, ChangeType changeType) : base(action, changedItems, index, oldIndex)
		{
			ChangeType = changeType;
		}
	}
}
