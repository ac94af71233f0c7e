using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Adds the referent DataModel to the referrer container DataModel.  This is used
    /// to make a parent/child relationship between two DataModels.
    /// </summary>
    class AddReferenceCommand : IUndoRedoCommand
    {
        #region Members
        /// <summary>
        /// Receives the add and remove notifications that the interface listens to.
        /// </summary>
        private readonly IChanges changes;
        private readonly IBaseDataModel referrer;
        private readonly PropertyInfo propertyInfo;
        private readonly IBaseDataModel referent;
        /// <summary>
        /// Null until Do runs and again after Undo. While set, it holds the position the referent
        /// was appended at.
        /// </summary>
        private AddReferenceState state;
        #endregion

        #region Ctor

        public AddReferenceCommand(IChanges changes, IBaseDataModel referrer, PropertyInfo propertyInfo, IBaseDataModel referent)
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

        /// <summary>
        /// Appends the referent to the end of the list property on the referrer. The property must
        /// return an IList.
        /// </summary>
        public void Do()
        {
            var list = (IList)propertyInfo.GetGetMethod().Invoke(referrer, null);
            list.Add(referent);

            // The index is recorded because Undo removes by position, not by value. If the list is
            // reordered between Do and Undo, a different item is removed.
            state = new AddReferenceState(list.Count - 1);

            // Determine if it is a data reference even though it is a normal
            // parent/child reference.  The UI can use this boolean to determine
            // if it should use a different appearance since the parent/child
            // is already showing up in the UI tree.
            bool isDataRef = referrer.DataReferencesContains(referent);

            // The index reported is the position just appended, so a list that held 3 items
            // reports index 3.
            changes.RaiseReferenceAdded(referrer, referent, propertyInfo.Name, list.Count - 1, isDataRef);
        }

        public void Undo()
        {
            var list = (IList)propertyInfo.GetGetMethod().Invoke(referrer, null);

            // This is read before removal, so the flag describes the reference as it was when it
            // still existed.
            bool isDataRef = referrer.DataReferencesContains(referent);

            list.RemoveAt(state.Index);

            changes.RaiseReferenceRemoved(referrer, referent, propertyInfo.Name, state.Index, isDataRef);

            state = null;
        }

        /// <summary>
        /// Structural changes are never merged, so every add is undone on its own.
        /// </summary>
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
                return string.Format("AddReferenceCommand {0}.{1}+{2} [state: {3}]",
                    referrer.GetType().Name, propertyInfo.Name, referent.GetType().Name, state.Index);
            return string.Format("AddReferenceCommand {0}.{1}+{2}", referrer.GetType().Name, propertyInfo.Name, referent.GetType().Name);
        }
        #endregion
    }

    public class AddReferenceState : IUndoRedoState
    {
        public int Index { get; private set; }

        public AddReferenceState(int index)
        {
            Index = index;
        }
    }
}
