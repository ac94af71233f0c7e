/*
 * Keeps a separate copy of the project held by the undo/redo data provider, called the animation
 * copy, and keeps it in step with that source. When the builder finishes injection, it subscribes
 * to the document's lifecycle events and the undo/redo change events, then deep-clones the source
 * project and records each document model against its clone in a two-way mapping. Every change
 * handler uses that mapping to find the matching animation object, applies the same change to it
 * through reflection on the property named in the event, and mostly re-announces it through the
 * animation change notifier. Shutting the document down clears the mapping and drops the copy, and
 * the next Initialized event rebuilds both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Project;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// The animation side of the project, fed only by events from the undo/redo layer; changes
    /// never flow back from the copy to the document.
    /// </summary>
    public class AnimationDataProvider :
        IAnimationDataProvider,
        IBuilderAware
    {
        // These local fields are set by the injector.
        // Don't set or change their value in the code here.
        private readonly IProjectDocument projectDocument;
        private readonly IUndoRedoChanges undoRedoChanges;
        private readonly IAnimationChanges animationChanges;
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        /// <summary>
        /// this defines the dynamic data model for the animation
        /// </summary>
        private IProjectDataModel project;
        /// <summary>
        /// Null until Initialize finds a source project, and null again after the document shuts
        /// down.
        /// </summary>
        public IProjectDataModel Project { get { return project; } }

        /// <summary>
        /// Raised at the end of every Initialize, even when there was no source project and Project
        /// is therefore null.
        /// </summary>
        public event EventHandler<EventArgs> ProjectInitialized;
        public event EventHandler<EventArgs> ProjectSaved;
        /// <summary>
        /// Raised before the mapping and Project are cleared, so handlers can still look up
        /// animation objects.
        /// </summary>
        public event EventHandler<EventArgs> ProjectUnloading;

        /// <summary>
        /// Set by Initialize whether or not a project was cloned, and cleared on shutdown.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Keys are document models and values are their animation clones, with ReverseDictionary
        /// giving the other direction. Initialize replaces the whole instance, so code that keeps
        /// the Mapping object should read it again after ProjectInitialized.
        /// </summary>
        IDoubleDictionary<IBaseDataModel, IBaseDataModel> mapping = new DoubleDictionary<IBaseDataModel, IBaseDataModel>();
        public IDoubleDictionary<IBaseDataModel, IBaseDataModel> Mapping { get { return mapping; } }

        public AnimationDataProvider(
            IProjectDocument projectDocument,
            IUndoRedoChanges undoRedoChanges,
            IAnimationChanges animationChanges,
            IUndoRedoDataProvider undoRedoDataProvider)
        {
            this.projectDocument = projectDocument;
            this.undoRedoChanges = undoRedoChanges;
            this.animationChanges = animationChanges;
            this.undoRedoDataProvider = undoRedoDataProvider;

            IsInitialized = false;

            // Initialize clones undoRedoDataProvider.Project, so a provider wired to itself would
            // clone its own copy.
            if (undoRedoDataProvider == this)
            {
                throw new Exception("AnimationDataProvider's undoRedoDataProvider can't be itself");
            }
        }

        /// <summary>
        /// Returns null for null input or when the model has no clone; the cast to T throws if the
        /// mapped clone is not a T.
        /// </summary>
        public T GetMappedDataModelDocumentToAnimation<T>(T documentDataModel)
            where T : class, IBaseDataModel
        {
            if (documentDataModel == null)
            {
                return null;
            }

            IBaseDataModel animationTarget;
            if (mapping.TryGetValue(documentDataModel, out animationTarget))
            {
                return (T)animationTarget;
            }

            return null;
        }

        /// <summary>
        /// Looks up the reverse direction, animation clone to document model, with the same null
        /// rules as the forward lookup.
        /// </summary>
        public T GetMappedDataModelAnimationToDocument<T>(T animationDataModel)
            where T : class, IBaseDataModel
        {
            if (animationDataModel == null)
            {
                return null;
            }

            IBaseDataModel docuTarget;
            if (mapping.ReverseDictionary.TryGetValue(animationDataModel, out docuTarget))
            {
                return (T)docuTarget;
            }

            return null;
        }

        /// <summary>
        /// Called by ObjectBuilder after the injected fields are set; it subscribes before
        /// initializing so that a project already loaded is copied straight away and later reloads
        /// are caught.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            projectDocument.Initialized += new EventHandler<EventArgs>(projectDocument_Initialized);
            projectDocument.ShuttingDown += new EventHandler<EventArgs>(projectDocument_ShuttingDown);

            undoRedoChanges.PropertyChanged += new EventHandler<DataModelPropertyChangedEventArgs>(changes_PropertyChanged);
            undoRedoChanges.ReferenceAdded += new EventHandler<ReferenceAddedEventArgs>(changes_ReferenceAdded);
            undoRedoChanges.ReferenceRemoved += new EventHandler<ReferenceRemovedEventArgs>(changes_ReferenceRemoved);
            undoRedoChanges.ReferenceMoved += new EventHandler<ReferenceMovedEventArgs>(changes_ReferenceMoved);
            undoRedoChanges.ReferenceMovedAcross += new EventHandler<ReferenceMovedAcrossEventArgs>(changes_ReferenceMovedAcross);

            Initialize();
        }

        /// <summary>
        /// Removal with fresh delegates works because delegates compare equal when their target and
        /// method match.
        /// </summary>
        public void OnTearingDown()
        {
            projectDocument.Initialized -= new EventHandler<EventArgs>(projectDocument_Initialized);
            projectDocument.ShuttingDown -= new EventHandler<EventArgs>(projectDocument_ShuttingDown);

            undoRedoChanges.PropertyChanged -= new EventHandler<DataModelPropertyChangedEventArgs>(changes_PropertyChanged);
            undoRedoChanges.ReferenceAdded -= new EventHandler<ReferenceAddedEventArgs>(changes_ReferenceAdded);
            undoRedoChanges.ReferenceRemoved -= new EventHandler<ReferenceRemovedEventArgs>(changes_ReferenceRemoved);
            undoRedoChanges.ReferenceMoved -= new EventHandler<ReferenceMovedEventArgs>(changes_ReferenceMoved);
            undoRedoChanges.ReferenceMovedAcross -= new EventHandler<ReferenceMovedAcrossEventArgs>(changes_ReferenceMovedAcross);
        }

        private void Initialize()
        {
            IsInitialized = true;

            if (undoRedoDataProvider.Project != null)
            {
                // The clone fills newMapping with one document-to-clone pair per cloned model,
                // which then seeds the two-way mapping.
                IDictionary<IBaseDataModel, IBaseDataModel> newMapping = new Dictionary<IBaseDataModel, IBaseDataModel>();
                project = undoRedoDataProvider.Project.DeepClone(false, ref newMapping);
                mapping = new DoubleDictionary<IBaseDataModel, IBaseDataModel>(newMapping);

                // Every model in the new tree is told that this provider owns it.
                foreach (var dataModel in project.Traverse())
                {
                    dataModel.VerifyOwnership(this);
                }
            }
            else
            {
                this.project = null;

            }
            // Project is announced before ProjectInitialized, so listeners to either see the new
            // value.
            PropertyChanged.RaisePropertyChanged(this, "Project");

            if (ProjectInitialized != null)
            {
                ProjectInitialized(this, EventArgs.Empty);
            }
        }

        private void projectDocument_Initialized(object sender, EventArgs e)
        {
            Initialize();
        }

        private void projectDocument_ShuttingDown(object sender, EventArgs e)
        {
            if (ProjectUnloading != null)
            {
                ProjectUnloading(this, EventArgs.Empty);
            }

            mapping.Clear();
            project = null;
            IsInitialized = false;

            PropertyChanged.RaisePropertyChanged(this, "Project");
        }

        /// <summary>
        /// Skips changes on models that have no clone. docuOldValue is read from the animation copy
        /// and docuNewValue from the changed document model, using the same property name, so both
        /// types must expose that property with a public getter.
        /// </summary>
        private void changes_PropertyChanged(object sender, DataModelPropertyChangedEventArgs e)
        {
            if (!mapping.ContainsKey(e.DataModel))
            {
                return;
            }

            IBaseDataModel animationSource = mapping[e.DataModel];
            var animationProp = animationSource.GetType().GetProperty(e.PropertyName);
            var docuOldValue = animationProp.GetGetMethod().Invoke(animationSource, null);
            var docuNewValue = animationProp.GetGetMethod().Invoke(e.DataModel, null);

            // The old value is only unmapped when the animation model holds it as a data
            // reference; it is mapped back to its document model, and that model's data-reference
            // tree is taken out of the mapping.
            if (docuOldValue is IBaseDataModel && animationSource.DataReferencesContains((IBaseDataModel)docuOldValue))
            {
                // remove old references
                // Also remove mapping for new(unused) object because lower section would add it anyway
                IBaseDataModel oldVal = GetMappedDataModelAnimationToDocument((IBaseDataModel)docuOldValue);
                RemoveUnreferencedMappings(oldVal);
            }

            // A model value is swapped for its existing clone, or else cloned now; the clone call
            // gets the mapping by ref so the new pairs are recorded.
            if (docuNewValue is IBaseDataModel)
            {
                // Clone and add new references when necessary
                if (mapping.ContainsKey((IBaseDataModel)docuNewValue))
                {
                    docuNewValue = mapping[(IBaseDataModel)docuNewValue];
                }
                else
                {
                    docuNewValue = ((IBaseDataModel)docuNewValue).DeepClone(false, ref mapping);
                    ((IBaseDataModel)docuNewValue).VerifyOwnership(this);
                    foreach (IBaseDataModel dataModel in ((IBaseDataModel)docuNewValue).Traverse())
                    {
                        dataModel.VerifyOwnership(this);
                    }
                }
            }

            object animationNewValue = docuNewValue;

            // Values that know the data providers translate themselves instead of being used as
            // they are.
            if (docuNewValue is IDataProviderAware)
            {
                animationNewValue = ((IDataProviderAware)docuNewValue).MapDocumentToAnimation(this);
            }

            // Needs a public setter on the animation type; GetSetMethod returns null otherwise.
            animationProp.GetSetMethod().Invoke(animationSource, new[] { animationNewValue });

            // Passes on the original change type, so undo and redo reach animation listeners as
            // such.
            animationChanges.RaisePropertyChanged(animationSource, animationProp.Name, e.ChangeType);
        }

        /// <summary>
        /// Inserts at the document's index, which relies on the animation list matching the
        /// document list position by position. The event is always raised as Apply.
        /// </summary>
        private void changes_ReferenceAdded(object sender, ReferenceAddedEventArgs e)
        {
            IBaseDataModel animationRefer = mapping[e.Referrer];

            IBaseDataModel animationTarget;
            if (mapping.ContainsKey(e.Referent))
            {
                animationTarget = mapping[e.Referent];
            }
            else
            {
                animationTarget = e.Referent.DeepClone(false, ref mapping);
                animationTarget.VerifyOwnership(this);

                foreach (IBaseDataModel dataModel in animationTarget.Traverse())
                {
                    dataModel.VerifyOwnership(this);
                }
            }

            // The referrer's property must be a list that implements IList.
            PropertyInfo listProp = animationRefer.GetType().GetProperty(e.PropertyName);
            var list = (IList)listProp.GetGetMethod().Invoke(animationRefer, null);
            list.Insert(e.Index, animationTarget);

            bool containsDataRef = animationRefer.DataReferencesContains(animationTarget);
            animationChanges.RaiseReferenceAdded(animationRefer, animationTarget, listProp.Name, e.Index, containsDataRef, ChangeType.Apply);
        }

        /// <summary>
        /// The Conditional attribute removes every call to this method from builds without DEBUG
        /// defined. In a synchronized state the two model counts and the mapping count are equal,
        /// and a mismatch is printed.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void PrintMappings()
        {
            Console.WriteLine("mapping has {0} entries:", mapping.Count);
            foreach (var key in mapping.Keys)
            {
                Console.WriteLine("  {0} => {1}", key, mapping[key]);
            }

            int undoRedoDataProviderCount = undoRedoDataProvider.Project.Traverse().Count();
            int animationDataProviderCount = project.Traverse().Count();
            int mappingsCount = mapping.Count;

            if (undoRedoDataProviderCount != animationDataProviderCount
                || undoRedoDataProviderCount != mappingsCount)
            {
                Console.WriteLine("UndoRedoDataProvider's count is {0}.  AnimationDataProvider's count is {1}.  Mappings count is {2}.", undoRedoDataProviderCount, animationDataProviderCount, mappingsCount);
            }
        }

        /// <summary>
        /// Finds the clone by Guid instead of by mapping; for a list holding A, B and C with B
        /// removed, index ends at 1. If no item matches, nothing is removed or raised.
        /// </summary>
        private void changes_ReferenceRemoved(object sender, ReferenceRemovedEventArgs e)
        {
            IBaseDataModel animationReferrer = mapping[e.Referrer];

            PropertyInfo listProp = animationReferrer.GetType().GetProperty(e.PropertyName);
            var list = (IList)listProp.GetGetMethod().Invoke(animationReferrer, null);
            IBaseDataModel animationRemoved = null;
            int index = -1;

            foreach (object item in list)
            {
                index++;

                if (((IBaseDataModel)item).Guid == e.Referent.Guid)
                {
                    animationRemoved = (IBaseDataModel)item;
                    break;
                }
            }

            if (animationRemoved == null)
            {
                return;
            }

            // Checked before removal, while the item is still in the list.
            bool containsDataRef = animationReferrer.DataReferencesContains(animationRemoved);
            list.RemoveAt(index);
            animationChanges.RaiseReferenceRemoved(animationReferrer, animationRemoved, listProp.Name, index, containsDataRef, ChangeType.Apply);

            // Only data references lose their mapping entries; a plain child keeps its entry.
            if (containsDataRef && mapping.ContainsKey(e.Referent))
            {
                RemoveUnreferencedMappings(e.Referent);
            }
        }

        /// <summary>
        /// ToList snapshots the traversal first, because removing mapping entries while it runs
        /// would change what the traversal visits.
        /// </summary>
        private void RemoveUnreferencedMappings(IBaseDataModel deletedDocuDataModel)
        {
            // It it's data reference traversal so recursion only happens if cloneStatuses are Reference.
            // Remove items from mapping that have no more reference to it
            foreach (var dataModel in deletedDocuDataModel.TraverseDataRefs().ToList())
            {
                if (mapping.ContainsKey(dataModel))
                {
                    mapping.Remove(dataModel);
                }
            }
        }

        /// <summary>
        /// Removes the clone from its list, then puts it back either at the end or next to the drop
        /// target. The list must be an IObservableEnumerable of part instances, and the change type
        /// is passed through so the list can tell undo from apply.
        /// </summary>
        private void changes_ReferenceMoved(object sender, ReferenceMovedEventArgs e)
        {
            IBaseDataModel animationNewReferrer = mapping[e.Referrer];
            IBaseDataModel animationReferent = mapping[e.Referent];
            IBaseDataModel animationDropTarget = e.DropTarget == null ? null : mapping[e.DropTarget];
            var animationList = (IObservableEnumerable<IPartInstanceDataModel>)animationNewReferrer.GetType().GetProperty(e.PropertyName)
                .GetGetMethod().Invoke(animationNewReferrer, null);

            // Assumes the referent is present in the list; IndexOf gives -1 otherwise.
            int referentIndex = ((IList)animationList).IndexOf(animationReferent);

            // First, remove it.
            animationList.RemoveAt(referentIndex, e.ChangeType);

            if (animationDropTarget == null)
            {
                // no need to re-insert it at a specific position.
                animationList.Add(animationReferent, e.ChangeType);
                return;
            }

            // make list of model items we need to think about.
            IPositionableDataModel dropParent = ((IPositionableDataModel)animationDropTarget).Parent;
            var animationListItems = animationList.OfType<IPositionableDataModel>().Where(p => p.Parent == dropParent).ToList();

            IBaseDataModel animationBelow = null;
            // Starts from the drop target; a null result means the target is not among those
            // siblings, so the anchor stays null.
            var animationListEnum = animationListItems.OfType<IBaseDataModel>().ToList().GetEnumeratorFrom(animationDropTarget);

            if (animationListEnum != null)
            {
                animationBelow = animationDropTarget;

                // Undoing a Below move anchors on the item after the drop target, or null when the
                // target is the last sibling.
                if (e.ReorderType == ReorderType.Below && e.ChangeType == ChangeType.Undo)
                {
                    animationBelow = animationListEnum.MoveNext() ? animationListEnum.Current : null;
                }
            }

            animationList.Insert(animationBelow, animationReferent, e.ChangeType);
        }

        /// <summary>
        /// Raises nothing through the animation change notifier, unlike the add and remove
        /// handlers.
        /// </summary>
        private void changes_ReferenceMovedAcross(object sender, ReferenceMovedAcrossEventArgs e)
        {
            IBaseDataModel animationNewReferrer = mapping[e.DestinationReferrer];
            IBaseDataModel animationOldReferrer = mapping[e.SourceReferrer];
            IBaseDataModel animationReferent = mapping[e.ReferentToBeMoved];
            PropertyInfo animationNewReferrerProperty = animationNewReferrer.GetType().GetProperty(e.PropertyName);
            PropertyInfo animationOldReferrerProperty = animationOldReferrer.GetType().GetProperty(e.PropertyName);
            var animationNewReferrerList = (IList)animationNewReferrerProperty.GetGetMethod().Invoke(animationNewReferrer, null);
            var animationOldReferrerList = (IList)animationOldReferrerProperty.GetGetMethod().Invoke(animationOldReferrer, null);

            int animationReferentIndex = animationOldReferrerList.IndexOf(animationReferent);
            animationOldReferrerList.RemoveAt(animationReferentIndex);

            // Reads the index from the document's destination list, which already holds the moved
            // model; if it sits second there, docuIndex is 1 and the clone is inserted at 1.
            int docuIndex = ((IList)e.DestinationReferrer.GetType().GetProperty(e.PropertyName).GetGetMethod().Invoke(e.DestinationReferrer, null)).IndexOf(e.ReferentToBeMoved);
            animationNewReferrerList.Insert(docuIndex, animationReferent);
        }


        /// <summary>
        /// In the code shown it is raised only for Project, on initialize and on shutdown.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
