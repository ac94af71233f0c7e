/*
 * Removes a given referent from a list-typed property, reached through its getter by reflection,
 * and restores it on undo. Do finds the referent's current position, stores it in a
 * RemoveReferenceByReferentState, removes the entry and raises ReferenceRemoved with that index;
 * Undo reinserts the same referent at the stored index and raises ReferenceAdded. Unlike
 * RemoveReferenceByIndexCommand, the position is found when Do runs, not fixed at construction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manage
{
    class RemoveReferenceByReferentCommand : IUndoRedoCommand
    {
        #region Members
        readonly IChanges changes;
        readonly IBaseDataModel referrer;
        readonly PropertyInfo propertyInfo;
        readonly IBaseDataModel referent;
        RemoveReferenceByReferentState state;
        #endregion

        #region Ctor

        public RemoveReferenceByReferentCommand(IChanges changes, IBaseDataModel referrer, PropertyInfo propertyInfo, IBaseDataModel referent)
        {
            this.changes = changes;
            this.referrer = referrer;
            this.propertyInfo = propertyInfo;
            this.referent = referent;
        }
        #endregion

        #region IUndoRedoCommand Members
        public IUndoRedoState State
        {
            get { return state; }
        }

        public void Do()
        {
            var list = (IList)propertyInfo.GetGetMethod().Invoke(referrer, null);
            // IndexOf returns the first match, so if the referent appears twice only the first is
            // removed. If it is absent the result is -1 and RemoveAt throws, before any state is
            // set or event raised.
            int index = list.IndexOf(referent);

            bool isDataRef = referrer.DataReferencesContains(referent);

            list.RemoveAt(index);

            // Only the index is stored because the referent is already held in a field; removing c
            // from [a, b, c] stores 2, and Undo inserts c back at 2.
            state = new RemoveReferenceByReferentState(index);

            changes.RaiseReferenceRemoved(referrer, referent, propertyInfo.Name, index, isDataRef);
        }

        public void Undo()
        {
            propertyInfo.GetGetMethod().Invoke(referrer, null);
            ((IList)propertyInfo.GetGetMethod().Invoke(referrer, null)).Insert(state.Index, referent);

            // Taken after reinsertion here, whereas Do takes it before removing.
            bool isDataRef = referrer.DataReferencesContains(referent);

            changes.RaiseReferenceAdded(referrer, referent, propertyInfo.Name, state.Index, isDataRef);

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
                return string.Format("RemoveReferenceByReferentCommand {0}.{1} at {2} [state: {3}]",
                    referrer.GetType().Name, propertyInfo.Name, referent.GetType().Name, state.Index);
            return string.Format("RemoveReferenceByReferentCommand {0}.{1} at {2}", referrer.GetType().Name, propertyInfo.Name, referent.GetType().Name);
        }
        #endregion
    }

    public class RemoveReferenceByReferentState : IUndoRedoState
    {
        public int Index { get; private set; }

        public RemoveReferenceByReferentState(int index)
        {
            Index = index;
        }
    }
}
