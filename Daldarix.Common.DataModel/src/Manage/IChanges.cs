using System;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Project;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Provides access to events about data model changes.  This is used by the main subsystem
    /// in order to manage the subsystem grid pipelines and for autotracking.
    /// 
    /// These event are NOT for GUI use; use ChangeNotifier for said purpose.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IChanges
    {
        /// <summary>
        /// These events can fire inside composite commands, so handlers should not start undoable
        /// changes themselves.
        /// </summary>
        event EventHandler<ReferenceAddedEventArgs> ReferenceAdded;
        event EventHandler<ReferenceRemovedEventArgs> ReferenceRemoved;
        event EventHandler<DataModelPropertyChangedEventArgs> PropertyChanged;
        event EventHandler<ReferenceMovedEventArgs> ReferenceMoved;
        event EventHandler<ReferenceMovedAcrossEventArgs> ReferenceMovedAcross;

        /// <summary>
        /// changeType defaults to the zero value of ChangeType. isDataRef tells a data reference
        /// apart from an ordinary one.
        /// </summary>
        void RaiseReferenceAdded(IBaseDataModel referrer, IBaseDataModel referent, string propertyName, int index,
            bool isDataRef, ChangeType changeType = default(ChangeType));
        
        void RaiseReferenceRemoved(IBaseDataModel referrer, IBaseDataModel referent, string propertyName, int index,
            bool isDataRef, ChangeType changeType = default(ChangeType));

        /// <summary>
        /// A property change carries only the name, so subscribers must read the new value from the
        /// model itself.
        /// </summary>
        void RaisePropertyChanged(IBaseDataModel dataModel, string propertyName,
            ChangeType changeType = default(ChangeType));

        /// <summary>
        /// Carries everything MoveReference takes, so subscribers can repeat the same reorder.
        /// </summary>
        void RaiseReferenceMoved(IBaseDataModel referrer, IBaseDataModel referent, string propertyName,
            IBaseDataModel dropTarget, bool isDataRef, ReorderType reorderType,
            ChangeType changeType = default(ChangeType));

        /// <summary>
        /// A move across two referrers raises this single event, not a separate remove and add.
        /// </summary>
        void RaiseReferenceMovedAcross(IBaseDataModel destinationReferrer, IBaseDataModel sourceReferrer,
            IBaseDataModel referentToBeMoved, string propertyName, bool isDataRef,
            ChangeType changeType = default(ChangeType));
    }
}
