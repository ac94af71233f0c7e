/*
 * Keeps the project selection and currents consistent when data references change. After OnBuiltUp
 * subscribes to the IChanges events, each added or removed data reference whose referent is not an
 * inventory material, part or texture goes through UpdateReachability on the dispatcher thread.
 * UpdateReachability deselects every selected item found by traversing the referent's data
 * references, then asks the currents to guarantee reachability. OnTearingDown detaches the
 * handlers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Selection;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.Common.DataModel.DataProvider;

namespace Daldarix.Common.DataModel.Project
{
    [Obfuscation(Exclude = true)]
    public class DeletionWatcher : DispatcherObject, IDeletionWatcher, IBuilderAware
    {
        /// <summary>
        /// Selection that UpdateReachability prunes, one component at a time.
        /// </summary>
        private readonly IProjectSelection selections;
        private readonly IProjectCurrents projectCurrents;
        private readonly IChanges changes;
        private readonly IDataProvider dataProvider;

        public DeletionWatcher(IProjectSelection selections,
            IProjectCurrents projectCurrents, IChanges changes, IDataProvider dataProvider)
        {
            this.selections = selections;
            this.projectCurrents = projectCurrents;
            this.changes = changes;
            this.dataProvider = dataProvider;
        }

        private void changes_ReferenceRemoved(object sender, ReferenceRemovedEventArgs eventArgs)
        {
            // Only data references affect reachability; other reference kinds are ignored.
            if (!eventArgs.IsDataReference)
                return;

            // Inventory material, part and texture referents are skipped entirely and never touch
            // selection or currents.
            if (eventArgs.Referent is IInventoryMaterialDataModel || eventArgs.Referent is IInventoryPartDataModel ||
                eventArgs.Referent is IInventoryTextureDataModel)
                return;

            // Selection and currents belong to the UI thread; events raised on another thread are
            // marshalled synchronously, so the handler returns only after reachability is updated.
            // Without a dispatcher (Mono has none) the update runs on the calling thread.
            if (Dispatcher == null || Dispatcher.CheckAccess())
            {
                UpdateReachability(eventArgs.Referent);
            }
            else
            {
                Dispatcher.Invoke(new UpdateReachabilityDelegate(UpdateReachability), eventArgs.Referent);
            }
        }

        /// <summary>
        /// Uses the same filtering and thread marshalling as the removal handler, so an added
        /// reference also deselects whatever its referent's traversal reaches.
        /// </summary>
        private void changes_ReferenceAdded(object sender, ReferenceAddedEventArgs eventArgs)
        {
            if (!eventArgs.IsDataReference)
                return;

            if (eventArgs.Referent is IInventoryMaterialDataModel || eventArgs.Referent is IInventoryPartDataModel ||
                eventArgs.Referent is IInventoryTextureDataModel)
                return;

            if (Dispatcher == null || Dispatcher.CheckAccess())
            {
                UpdateReachability(eventArgs.Referent);
            }
            else
                Dispatcher.Invoke(new UpdateReachabilityDelegate(UpdateReachability), eventArgs.Referent);
        }

        private void UpdateReachability(IBaseDataModel changed)
        {
            // Repeats the handlers' filter, so this method never processes inventory models.
            if (changed is IInventoryMaterialDataModel || changed is IInventoryPartDataModel ||
                changed is IInventoryTextureDataModel)
                return;

            // The traversal is materialised once, so each Contains check below scans a fixed list.
            var unreachableReferents = changed.TraverseDataRefs().ToList();

            // deselect things that are deleted
            foreach (var c in selections.Selection.ToList())
            {
                if (unreachableReferents.Contains(c))
                    selections.SetSelectedComponents(new[] {c}, SelectTypes.Remove);
            }

            // Runs after deselection, so the currents are re-checked against the already-pruned
            // selection.
            projectCurrents.GuaranteeReachability();
        }

        private void changes_PropertyChanged(object sender, DataModelPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gives UpdateReachability a concrete delegate type for Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateReachabilityDelegate(IBaseDataModel changed);

        /// <summary>
        /// Subscriptions made here keep the watcher attached to the changes source until
        /// OnTearingDown removes them.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            changes.ReferenceRemoved += changes_ReferenceRemoved;
            changes.ReferenceAdded += changes_ReferenceAdded;
            changes.PropertyChanged += changes_PropertyChanged;
        }

        public void OnTearingDown()
        {
            // Unsubscribes the same three handlers, in the same order, that OnBuiltUp attached.
            changes.ReferenceRemoved -= changes_ReferenceRemoved;
            changes.ReferenceAdded -= changes_ReferenceAdded;
            changes.PropertyChanged -= changes_PropertyChanged;
        }
    }
}
