using System.Collections;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manage
{
	/// <summary>
	/// Undoable move of one referent in one of two forms: reordered within a list on _referrer next
	/// to a drop target, or moved between lists on two referrers. A non-null _referrer selects the
	/// first form in every method.
	/// </summary>
	internal class MoveReferenceCommand : IUndoRedoCommand
	{
		#region Data

		private readonly IChanges _changes;
		private readonly IBaseDataModel _dropTarget;
		private readonly PropertyInfo _propertyInfo;
		private readonly IBaseDataModel _referent;
		private readonly IBaseDataModel _referrer;
		private readonly ReorderType _reorderType;
		private static readonly ILog Log = LogManager.GetLogger();

		/// <summary>
		/// Holds the item that followed the referent before Do. Undo reads it to put the referent
		/// back in place, then sets it to null.
		/// </summary>
		private IUndoRedoState _state;

		//these are used to move a reference from one collection to another (or in the same collection)
		private readonly IBaseDataModel _destinationReferrer;
		private readonly IBaseDataModel _sourceReferrer;
		private readonly PropertyInfo _destinationPropertyInfo;
		private readonly PropertyInfo _sourcePropertyInfo;

		#endregion Data

		#region Constructors

		public MoveReferenceCommand(IChanges changes, IBaseDataModel referrer, PropertyInfo propertyInfo, IBaseDataModel referent, IBaseDataModel dropTarget, ReorderType reorderType)
		{
			_changes = changes;
			_referrer = referrer;
			_propertyInfo = propertyInfo;
			_referent = referent;
			_dropTarget = dropTarget;
			_reorderType = reorderType;
		}

		/// <summary>
		/// MoveReferenceAcross Constructor
		/// </summary>
		/// <param name="changes"></param>
		/// <param name="destinationReferrer">newParent</param>
		/// <param name="sourceReferrer">oldParent</param>
		/// <param name="destinationPropertyInfo"></param>
		/// <param name="sourcePropertyInfo"></param>
		/// <param name="referentToBeMoved">this the item that will disappaer and then appear</param>
		public MoveReferenceCommand(IChanges changes, IBaseDataModel destinationReferrer, IBaseDataModel sourceReferrer, PropertyInfo destinationPropertyInfo, PropertyInfo sourcePropertyInfo, IBaseDataModel referentToBeMoved)
		{
			_changes = changes;
			_destinationReferrer = destinationReferrer;
			_sourceReferrer = sourceReferrer;
			_referent = referentToBeMoved;
			_destinationPropertyInfo = destinationPropertyInfo;
			_sourcePropertyInfo = sourcePropertyInfo;
		}

		#endregion Constructors

		#region IUndoRedoCommand Members

		public IUndoRedoState State
		{
			get { return _state; }
		}

		public void Do()
		{
			//one flavor of move
			if (_referrer != null)
			{
				// The property getter must return an IList. The list is edited in place, so the
				// referrer sees each change.
				var oldList = (IList) _propertyInfo.GetGetMethod().Invoke(_referrer, new object[] {});
				IPositionableDataModel target = (IPositionableDataModel) _dropTarget;
				IBaseDataModel originalNextItem = null;

				//record the old position
				var enumerator = oldList.OfType<IBaseDataModel>().GetEnumeratorFrom(_referent);
				// GetEnumeratorFrom returns null when the referent is not in the list. After
				// MoveNext, Current is the item after it, or null if the referent was last, which
				// Undo reads as "append".
				if (enumerator != null)
				{
					enumerator.MoveNext();
					originalNextItem = enumerator.Current;
				}

				// The referent is removed before the target's index is taken, so the index is
				// measured without it. For example, in [A,B,C,D], moving A below C removes A to
				// give [B,C,D]; C is at 1, Below makes 2, and the result is [B,C,A,D].
				oldList.Remove(_referent);
				var index = oldList.IndexOf(target);

				if (_reorderType == ReorderType.Below)
					index += 1;

				// If the target is not in the list, IndexOf gives -1, which is clamped to 0.
				if (index < 0) index = 0;
				oldList.Insert(index, _referent);
				_state = new MoveReferenceState(originalNextItem);

				var hadReference = _referrer.DataReferencesContains(_referent);
				Log.Debug(string.Format("Moved Reference {0} to {1} {2}", _referent.Name, _reorderType, target.Name));
				Log.Debug("  " + _referent.Name + " - UndoTarget " + (originalNextItem != null ? originalNextItem.Name : null));
				_changes.RaiseReferenceMoved(_referrer, _referent, _propertyInfo.Name, target, hadReference, _reorderType, ChangeType.Apply);

			}
			//here we simply move it from one collection to another The idexes are arbitrary
			else
			{
				var destination = (IList)_destinationPropertyInfo.GetGetMethod().Invoke(_destinationReferrer, new object[] { });
				var source = (IList)_sourcePropertyInfo.GetGetMethod().Invoke(_sourceReferrer, new object[] { });
				IBaseDataModel originalNextItem = null;

				//find the next item in the soure
				var enumerator = source.OfType<IBaseDataModel>().GetEnumeratorFrom(_referent); //its the next item were looking for hence the ->MoveNext()
				if (enumerator != null)
				{
					enumerator.MoveNext();
					originalNextItem = enumerator.Current;
				}
				// This is read before the remove, so it reports the state before the move.
				bool hadReference = _sourceReferrer.DataReferencesContains(_referent);
				source.Remove(_referent);
				// A move across always appends to the end of the destination list.
				int indexToInsert = destination.Count;
				destination.Insert(indexToInsert, _referent);
				
				_state = new MoveReferenceAcrossState(originalNextItem);
				Log.Debug(string.Format("Moved Reference Across {0} from {1} to {2}", _referent.Name, _sourceReferrer, _destinationReferrer));
				_changes.RaiseReferenceMovedAcross(_destinationReferrer, _sourceReferrer, _referent, _sourcePropertyInfo.Name, hadReference, ChangeType.Apply);
			}
		}

		public void Undo()
		{
			//one flavor of undo
			if (_referrer != null)
			{
				_propertyInfo.GetGetMethod().Invoke(_referrer, new object[] {});
				var list = (IList) _propertyInfo.GetGetMethod().Invoke(_referrer, new object[] {});

				//remove it
				var index = list.IndexOf(_referent);
				list.RemoveAt(index);

				//move it back
				int i = -1;
				// If no item followed the referent, i is set past the end. This makes the branch
				// below append instead of insert.
				if (((MoveReferenceState) _state).DropTarget == null) //was dropped to the end of the list
				{
					i = list.Count + 1;
				}
				else
				{
					// If the saved next item has left the list since Do, IndexOf gives -1, which
					// is clamped to 0 below.
					i = list.IndexOf(((MoveReferenceState) _state).DropTarget);
				}
				Log.Debug("UNDO: " + _referent.Name + " - Target " + ((MoveReferenceState) _state).DropTarget?.Name);

				//if this handles odd situations like when the layer is deleted and we're undo'ing in chain, etc.
                if (i < 0) i = 0;
                // The clamp keeps the index inside 0..Count, so Insert cannot throw when the list
                // changed between Do and Undo.
                if (i > list.Count) list.Add(_referent); else list.Insert(i, _referent);
				
				var hadReference = _referrer.DataReferencesContains(_referent);
				Log.Debug(string.Format("Reversed Move Reference {0} to {1} {2}", _referent.Name, _reorderType, ((MoveReferenceState) _state).DropTarget?.Name));
				_changes.RaiseReferenceMoved(_referrer, _referent, _propertyInfo.Name, ((MoveReferenceState) _state).DropTarget, hadReference, _reorderType, ChangeType.Undo);
				_state = null;
			}
			else
			{
				var destination = (IList)_destinationPropertyInfo.GetGetMethod().Invoke(_destinationReferrer, new object[] { });
				var source = (IList)_sourcePropertyInfo.GetGetMethod().Invoke(_sourceReferrer, new object[] { });

				bool hadReference = _destinationReferrer.DataReferencesContains(_referent);

				//remove it from the new location we're at now
				destination.Remove(_referent);

				//back it goes where it belongs
				int i = 0;
				if (((MoveReferenceAcrossState)_state).DropTarget == null) //was dropped to the end of the list
				{
					i = source.Count;
				}
				else
				{
					// If the saved next item is no longer in source, this gives -1, which is
					// clamped to 0.
					i = source.IndexOf(((MoveReferenceAcrossState)_state).DropTarget);
					if (i < 0) i = 0;
				}
				
				source.Insert(i, _referent);

				Log.Debug(string.Format("Reversed - Moved Reference Across {0} from {1} to {2}", _referent.Name, _sourceReferrer, _destinationReferrer));
				// The referrers are swapped compared with Do, so listeners see a move from
				// destination back to source.
				_changes.RaiseReferenceMovedAcross(_sourceReferrer, _destinationReferrer, _referent, _sourcePropertyInfo.Name, hadReference, ChangeType.Undo);
				_state = null;
			}

		}
		
		#endregion


		#region CanCoalesce

		/// <summary>
		/// Moves never merge, so each move is its own undo step.
		/// </summary>
		public bool CanCoalesce(IUndoRedoCommand nextCommand)
		{
			return false;
		}

		#endregion

		#region DumpDebugData

		public void DumpDebugData(string prefix)
		{
			if (_referrer != null)
				Log.Debug(prefix + " MovRef  " + _referrer.GetType().Name + "." + _propertyInfo.Name + " at " + _referent.GetType().Name);
			else
				Log.Debug(prefix + " MovRefAcrossDataModels Dest: " + _destinationReferrer.GetType().Name + "." + _destinationPropertyInfo.Name + " Source: " + _sourceReferrer.GetType().Name + "." + _sourcePropertyInfo.Name + " at " + _referent.GetType().Name);
		}

		#endregion

		#region ToString
		public override string ToString()
		{
			if (_referrer != null)
			{
				if (_state != null)
					return "MoveReferenceCommand " + _referrer.GetType().Name + "." + _propertyInfo.Name + " at " + _referent.GetType().Name + " [drop target: " + ((MoveReferenceState)_state).DropTarget?.Name + "]";
				else
					return "MoveReferenceCommand " + _referrer.GetType().Name + "." + _propertyInfo.Name + " at " + _referent.GetType().Name;


			}
			else
			{
				return "MoveReferenceAcrossDataModelsCommand Dest: " + _destinationReferrer.GetType().Name + "." + _destinationPropertyInfo.Name + " Source: " + _sourceReferrer.GetType().Name + "." + _sourcePropertyInfo.Name + " at " + _referent.GetType().Name;
			}
		}

		#endregion
	}
}
