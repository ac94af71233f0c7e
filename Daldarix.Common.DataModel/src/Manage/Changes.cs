/*
 * Holds the change notifications that the undo/redo commands send. Each Raise method builds the
 * matching event-args object from its arguments and fires the matching event synchronously, with
 * this instance as sender. AddReferenceCommand, ChangePropertyCommand and the two remove-reference
 * commands call these methods right after they alter a data model, passing the list index they
 * used and whether the referent is also a data reference. Instances keep no state beyond their
 * subscriber lists, so each one is a separate channel.
 */
using System;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Project;

namespace Daldarix.Common.DataModel.Manage
{
    public class Changes : IChanges
    {
        #region IChange Members

        public event EventHandler<ReferenceAddedEventArgs>   ReferenceAdded;
        public event EventHandler<ReferenceRemovedEventArgs> ReferenceRemoved;
        public event EventHandler<DataModelPropertyChangedEventArgs>   PropertyChanged;
        public event EventHandler<ReferenceMovedEventArgs>   ReferenceMoved;
        public event EventHandler<ReferenceMovedAcrossEventArgs> ReferenceMovedAcross;


        /// <summary>
        /// Defaults to NotApplicable, unlike property changes raised by ChangePropertyCommand, which
        /// default to Apply there.
        /// </summary>
        public void RaiseReferenceAdded(IBaseDataModel referrer, IBaseDataModel referent, string propertyName, int index, bool isDataRef, ChangeType changeType = ChangeType.NotApplicable)
        {
            // With no subscribers nothing happens and no event-args object is built; the same
            // holds for every Raise method below.
            if (ReferenceAdded != null)
                ReferenceAdded(this, new ReferenceAddedEventArgs(referrer, referent, propertyName, index, isDataRef, changeType));
        }

        /// <summary>
        /// Called by the remove-reference commands' Do and by AddReferenceCommand.Undo, with the
        /// index the referent held before it was removed.
        /// </summary>
        public void RaiseReferenceRemoved(IBaseDataModel referrer, IBaseDataModel referent, string propertyName, int index, bool isDataRef, ChangeType changeType = ChangeType.NotApplicable)
        {
            if (ReferenceRemoved != null)
                ReferenceRemoved(this, new ReferenceRemovedEventArgs(referrer, referent, propertyName, index, isDataRef, changeType));
        }

        /// <summary>
        /// ChangePropertyCommand passes Apply, or its override, from Do and Undo from Undo; a
        /// caller that omits changeType reports NotApplicable.
        /// </summary>
        public void RaisePropertyChanged(IBaseDataModel dataModel, string propertyName, ChangeType changeType = ChangeType.NotApplicable)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new DataModelPropertyChangedEventArgs(dataModel, propertyName, changeType));
        }

        /// <summary>
        /// Unlike the add and remove events, a move gives its position as a drop target and a
        /// ReorderType, not a list index.
        /// </summary>
        public void RaiseReferenceMoved(IBaseDataModel referrer, IBaseDataModel referent, string propertyName, IBaseDataModel dropTarget, bool isDataRef, ReorderType reorderType, ChangeType changeType = ChangeType.NotApplicable)
        {
            if (ReferenceMoved != null)
                ReferenceMoved(this, new ReferenceMovedEventArgs(referrer, referent, propertyName, dropTarget, isDataRef, reorderType, changeType));
        }

        /// <summary>
        /// Reports in one event that a referent goes from sourceReferrer to destinationReferrer; no
        /// index is carried.
        /// </summary>
        public void RaiseReferenceMovedAcross(IBaseDataModel destinationReferrer, IBaseDataModel sourceReferrer, IBaseDataModel referentToBeMoved, string propertyName, bool isDataRef, ChangeType changeType = ChangeType.NotApplicable)
        {
            if (ReferenceMovedAcross != null)
                ReferenceMovedAcross(this, new ReferenceMovedAcrossEventArgs(destinationReferrer, sourceReferrer, referentToBeMoved, propertyName, isDataRef, changeType));
        }
        #endregion
    }

    /// <summary>
    /// Adds no members; it differs from Changes only by also implementing IUndoRedoChanges, so it
    /// can be supplied where that interface is required.
    /// </summary>
    public class UndoRedoChanges : Changes, IUndoRedoChanges
    {
    }

    /// <summary>
    /// Likewise adds nothing but the IAnimationChanges interface.
    /// </summary>
    public class AnimationChanges : Changes, IAnimationChanges
    {
    }
}
