/*
 * Removes the entry at a fixed index from a list-typed property, reached through its getter by
 * reflection, and puts it back on undo. Do keeps the removed referent in a
 * RemoveReferenceByIndexState, removes it and raises ReferenceRemoved; Undo inserts that referent
 * at the same index and raises ReferenceAdded. Undo reads state, so it needs a prior Do, and it
 * clears state afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manage
{
    class RemoveReferenceByIndexCommand : IUndoRedoCommand
    {
        #region Members
        readonly IChanges changes;
        readonly IBaseDataModel referrer;
        readonly PropertyInfo propertyInfo;
        /// <summary>
        /// Used both to remove and to reinsert: removing index 2 from [a, b, c, d] gives [a, b, d],
        /// and Undo inserts c at 2 to restore [a, b, c, d].
        /// </summary>
        readonly int index;
        RemoveReferenceByIndexState state;
        #endregion

        public RemoveReferenceByIndexCommand(IChanges changes, IBaseDataModel referrer, PropertyInfo propertyInfo, int index)
        {
            this.changes = changes;
            this.referrer = referrer;
            this.propertyInfo = propertyInfo;
            this.index = index;
        }

        #region IUndoRedoCommand Members
        public IUndoRedoState State
        {
            get { return state; }
        }
        public void Do()
        {
            var list = (IList)propertyInfo.GetGetMethod().Invoke(referrer, null);
            // Under the IList contract an index outside 0..Count-1 throws here, before anything is
            // removed or recorded.
            var referent = (IBaseDataModel)list[index];

            // Taken before RemoveAt, in the same order as AddReferenceCommand.Undo.
            bool isDataRef = referrer.DataReferencesContains(referent);

            list.RemoveAt(index);

            state = new RemoveReferenceByIndexState(referent);

            changes.RaiseReferenceRemoved(referrer, referent, propertyInfo.Name, index, isDataRef);
        }

        public void Undo()
        {
            propertyInfo.GetGetMethod().Invoke(referrer, null);
            ((IList)propertyInfo.GetGetMethod().Invoke(referrer, null)).Insert(index, state.Reference);

            // In Undo the flag is taken after the referent has been reinserted.
            bool isDataRef = referrer.DataReferencesContains(state.Reference);

            changes.RaiseReferenceAdded(referrer, state.Reference, propertyInfo.Name, index, isDataRef);

            state = null;
        }

        public bool CanCoalesce(IUndoRedoCommand nextCommand)
        {
            return false;
        }

        public void DumpDebugData(string prefix)
        {
            // nothing to do
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            if (state != null)
                return string.Format("RemoveReferenceByIndexCommand {0}.{1} at {2} [state: {3}]",
                    referrer.GetType().Name, propertyInfo, index, state.Reference);
            return string.Format("RemoveReferenceByIndexCommand {0}.{1} at {2}", referrer.GetType().Name, propertyInfo, index);
        }
        #endregion
    }

    public class RemoveReferenceByIndexState : IUndoRedoState
    {
        public IBaseDataModel Reference { get; private set; }

        public RemoveReferenceByIndexState(IBaseDataModel reference)
        {
            Reference = reference;
        }
    }
}
