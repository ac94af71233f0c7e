/*
 * Undoable command that inserts a referent into a list-valued property of a referrer at a fixed
 * index, then raises a reference-added change. Undo removes whatever sits at that same index and
 * raises reference-removed. The property is read by reflection and cast to IList, so its getter
 * must return a list that accepts Insert and RemoveAt. Undo assumes the list is back in the state
 * Do left it in.
 */
using System.Collections;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// "Insert Reference"
    /// </summary>
    internal class InsertReferenceCommand : IUndoRedoCommand
    {
        private readonly IChanges changes;
        private readonly IBaseDataModel referrer;
        private readonly PropertyInfo propertyInfo;
        private readonly IBaseDataModel referent;
        private readonly int index;
        private InsertReferenceState state;

        public InsertReferenceCommand(IChanges changes, IBaseDataModel referrer, PropertyInfo propertyInfo, IBaseDataModel referent, int index)
        {
            this.changes = changes;
            this.referrer = referrer;
            this.propertyInfo = propertyInfo;
            this.referent = referent;
            this.index = index;
        }

        public IUndoRedoState State
        {
            get { return state; }
        }

        public void Do()
        {
            ((IList)this.propertyInfo.GetGetMethod().Invoke(this.referrer, new object[0])).Insert(this.index, this.referent);
            // Checked after the insert, so it tells listeners whether the referrer's data
            // references now contain the referent.
            bool referrerIsDocument = this.referrer.DataReferencesContains(this.referent);
            // State is non-null only while the insert is applied; Undo resets it to null.
            this.state = new InsertReferenceState();
            this.changes.RaiseReferenceAdded(this.referrer, this.referent, this.propertyInfo.Name, this.index, referrerIsDocument, ChangeType.Apply);
        }
    
        public void Undo()
        {
            IList list = (IList)this.propertyInfo.GetGetMethod().Invoke(this.referrer, new object[0]);
            IBaseDataModel element = list[this.index] as IBaseDataModel;
            // Read before RemoveAt, since after removal the element may no longer count among the
            // data references. An element that is not an IBaseDataModel gives false.
            bool referrerIsDocument = element != null && referrer.DataReferencesContains(element);
            list.RemoveAt(this.index);
            this.state = null;
            this.changes.RaiseReferenceRemoved(this.referrer, this.referent, this.propertyInfo.Name, this.index, referrerIsDocument, ChangeType.Undo);
        }

        public bool CanCoalesce(IUndoRedoCommand nextCommand)
        {
            // Each insert stays its own undo step and is never merged with the following command.
            return false;
        }

        public void DumpDebugData(string prefix)
        {
        }

        public override string ToString()
        {
            return string.Format("InsertReferenceCommand {0}.{1}+{2} at {3}", this.referrer.GetType().Name, this.propertyInfo.Name, this.referent.GetType().Name, this.index);
        }
    }
}
