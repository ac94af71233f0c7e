/*
 * Inserts a view model into a list property of another view model, read by reflection, and undoes
 * this by removing the entry at the same position. The same index is passed to the reference-added
 * and reference-removed change events, so listeners see matching positions for Do and Undo. Calls
 * are expected in Do-then-Undo order, with nothing else changing the list between them.
 */
using System.Collections;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// "Insert Reference"
    /// </summary>
    internal class InsertNodeReferenceCommand : IUndoRedoCommand
    {
        /// <summary>
        /// Same as InsertReferenceCommand, but the list belongs to a view model. Change events are
        /// raised only when both data models are given; otherwise only the view-model list changes.
        /// </summary>
        readonly IChanges _changes;
        /// <summary>
        /// Used both to insert and to remove. At Do time it must be between 0 and the list count,
        /// or IList.Insert throws.
        /// </summary>
        readonly int _index;
        readonly IBaseDataModel _referrerDataModel;
        readonly IBaseDataModel _referenceDataModel;
        readonly PropertyInfo _propertyInfo;
        readonly IBaseDataModelViewModel _referent;
        readonly IBaseDataModelViewModel _referrer;
        /// <summary>
        /// Stays null until Do raises events, and returns to null on Undo. It is never set when
        /// either data model is null.
        /// </summary>
        InsertReferenceState _state;

        public InsertNodeReferenceCommand(IChanges changes, 
                                            IBaseDataModelViewModel referrer, 
                                            PropertyInfo propertyInfo, 
                                            IBaseDataModelViewModel referent, 
                                            int index, 
                                            IBaseDataModel referrerDataModel,
                                            IBaseDataModel referenceDataModel)
        {
            _changes = changes;
            _referrer = referrer;
            _propertyInfo = propertyInfo;
            _referent = referent;
            _index = index;
            _referrerDataModel = referrerDataModel;
            _referenceDataModel = referenceDataModel;
        }

        public IUndoRedoState State
        {
            // Null before Do, after Undo, or when no data models were given, because Do only
            // creates the state when it raises an event.
            get { return _state; }
        }

        /// <summary>
        /// The property getter is called with no arguments, so the property must be a non-indexed
        /// one that returns an IList.
        /// </summary>
        public void Do()
        {
            ((IList)_propertyInfo.GetGetMethod().Invoke(_referrer, new object[0])).Insert(_index, _referent);

            if (_referrerDataModel != null && _referenceDataModel != null)
            {
                // Checked on the data models, not the view-model list, so the view-model insert
                // just made does not affect the result.
                bool referrerIsDocument = _referrerDataModel.DataReferencesContains(_referenceDataModel);
                _state = new InsertReferenceState();
                _changes.RaiseReferenceAdded(_referrerDataModel, _referenceDataModel, _propertyInfo.Name, _index,
                    referrerIsDocument, ChangeType.Apply);
            }
        }

        public void Undo()
        {
            IList list = (IList)_propertyInfo.GetGetMethod().Invoke(_referrer, new object[0]);
            // Removes by position, so the list must still have the inserted view model at _index.
            list.RemoveAt(_index);

            if (_referrerDataModel != null && _referenceDataModel != null)
            {
                // Uses the same inputs as Do, so the flag matches the added event unless the data
                // references changed in between.
                bool referrerIsDocument = _referrerDataModel.DataReferencesContains(_referenceDataModel);

                _changes.RaiseReferenceRemoved(_referrerDataModel, _referenceDataModel, _propertyInfo.Name, _index,
                    referrerIsDocument, ChangeType.Undo);
                // State is cleared only when events were raised, which matches Do setting it only
                // in that case.
                _state = null;
            }
        }

        public bool CanCoalesce(IUndoRedoCommand nextCommand)
        {
            // Never merged with the next command, so each insert stays its own undo step.
            return false;
        }

        public void DumpDebugData(string prefix)
        {
        }

        public override string ToString()
        {
            // For a referrer of type A with property Items, a referent of type B and index 2, this
            // gives "InsertNodeReferenceCommand A.Items+B at 2".
            return string.Format("InsertNodeReferenceCommand {0}.{1}+{2} at {3}", _referrer.GetType().Name, _propertyInfo.Name, _referent.GetType().Name, _index);
        }
    }
}
