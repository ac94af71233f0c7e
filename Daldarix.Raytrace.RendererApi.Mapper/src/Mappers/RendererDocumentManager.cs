/*
 * Initialize writes the current model set and scene in one transaction and then follows the
 * currents. Shutdown removes the subscriptions and can also destroy every updater and mapper. The
 * written model set and scene are remembered by reference, and WriteCurrents compares against them
 * to skip work. Collection events of the written model set become deletions of removed items'
 * updaters and writes of added items, each batch in its own transaction.
 */
using System.Collections.Specialized;
using System.Linq;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Keeps the renderer in line with the document: writes the current model set and scene through the
    /// document builder, writes or deletes the models and decals added to or removed from the written model
    /// set, and writes a model set or scene that becomes current. The updaters it starts follow their own
    /// data models.
    /// </summary>
    public class RendererDocumentManager : IRendererDocumentManager
    {
        private readonly ITransactor transactor;
        private readonly DocumentToRenderBuilder builder;
        private readonly IDocumentMapUpdater documentMapUpdater;
        private readonly IDocumentMapper documentMapper;
        private IAnimationCurrents currents;
        /// <summary>
        /// Model set whose Models and Decals collections are subscribed; it is set only through
        /// WatchModelSet, so the subscriptions and this field always agree.
        /// </summary>
        private IModelSetDataModel writtenModelSet;
        /// <summary>
        /// Kept across Shutdown unless updaters are destroyed, so an unchanged scene is not written
        /// again after re-initializing.
        /// </summary>
        private ISceneDataModel writtenScene;
        private bool pauseUpdates;

        public RendererDocumentManager(ITransactor transactor, DocumentToRenderBuilder builder, IDocumentMapUpdater documentMapUpdater, IDocumentMapper documentMapper)
        {
            this.transactor = transactor;
            this.builder = builder;
            this.documentMapUpdater = documentMapUpdater;
            this.documentMapper = documentMapper;
        }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// While set, the updaters cease mapping, so document changes do not reach the renderer.
        /// </summary>
        public bool PauseUpdates
        {
            get => pauseUpdates;
            set
            {
                // Setting the same value again changes nothing, so updaters are not started or
                // stopped twice.
                if (pauseUpdates == value)
                {
                    return;
                }

                pauseUpdates = value;
                if (value)
                {
                    documentMapUpdater.StopAllUpdaters();
                }
                else
                {
                    documentMapUpdater.StartAllUpdaters();
                }
            }
        }

        public void Initialize(IAnimationCurrents currents)
        {
            // A second Initialize is ignored, even with different currents.
            if (IsInitialized)
            {
                return;
            }

            this.currents = currents;
            // The first write runs in its own transaction, disposed before the currents handler is
            // attached.
            using (var transaction = transactor.PushTransaction())
            {
                WriteCurrents(transaction);
            }

            currents.CurrentsChanged += Currents_CurrentsChanged;
            IsInitialized = true;
        }

        public void Shutdown(bool destroyUpdaters = false)
        {
            if (!IsInitialized)
            {
                return;
            }

            // Cleared first, so Initialize can run again afterwards.
            IsInitialized = false;
            currents.CurrentsChanged -= Currents_CurrentsChanged;
            // Unhooks the collection handlers and forgets the written model set, so a later
            // Initialize writes it again.
            WatchModelSet(null);
            // Updaters are always stopped here but destroyed only with destroyUpdaters;
            // pauseUpdates keeps its value.
            documentMapUpdater.StopAllUpdaters();
            if (destroyUpdaters)
            {
                using (var transaction = transactor.PushTransaction())
                {
                    documentMapUpdater.DestroyAll(transaction);
                    documentMapper.DestroyAll(transaction);
                }

                writtenScene = null;
            }
        }

        /// <summary>
        /// Each part takes the camera's toon override material while the camera asks for one, else its own.
        /// </summary>
        public void AssignOrRevertOverrideMaterial(ICameraDataModel cameraDataModel)
        {
            using (var transaction = transactor.PushTransaction())
            {
                // Only multi-layer part updaters are visited. ToList copies them first, so the
                // loop is not affected if the updater collection changes during the calls.
                foreach (var updater in documentMapUpdater.AllUpdaters.OfType<IPartMapMultiLayerUpdater>().ToList())
                {
                    updater.SubstituteMaterialTemporarily(transaction, cameraDataModel);
                }
            }
        }

        /// <summary>
        /// The builder finds the updaters a model already has, so a model set is written again safely; a
        /// scene's lights are not looked up, so a scene is written once.
        /// </summary>
        private void WriteCurrents(ITransactionApi transaction)
        {
            // A null current is skipped and the object written earlier stays; the comparison is by
            // reference.
            if (currents.CurrentModelSet != null && currents.CurrentModelSet != writtenModelSet)
            {
                builder.WriteModelSet(currents.CurrentModelSet, transaction);
                // Watching starts after the write, and WatchModelSet moves the handlers off the
                // previously written set.
                WatchModelSet(currents.CurrentModelSet);
            }

            if (currents.CurrentScene != null && currents.CurrentScene != writtenScene)
            {
                builder.WriteScene(currents.CurrentScene, transaction);
                writtenScene = currents.CurrentScene;
            }
        }

        private void WatchModelSet(IModelSetDataModel modelSet)
        {
            if (writtenModelSet != null)
            {
                writtenModelSet.Models.CollectionChanged -= Models_CollectionChanged;
                writtenModelSet.Decals.CollectionChanged -= Decals_CollectionChanged;
            }

            writtenModelSet = modelSet;
            if (writtenModelSet != null)
            {
                writtenModelSet.Models.CollectionChanged += Models_CollectionChanged;
                writtenModelSet.Decals.CollectionChanged += Decals_CollectionChanged;
            }
        }

        private void Currents_CurrentsChanged(object sender, CurrentsChangedEventArgs e)
        {
            using (var transaction = transactor.PushTransaction())
            {
                WriteCurrents(transaction);
            }
        }

        private void Models_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            using (var transaction = transactor.PushTransaction())
            {
                // OldItems is null for an Add, so the empty fallback makes removal a no-op there;
                // a Replace both deletes and writes.
                foreach (var model in e.OldItems?.OfType<IModelInstanceDataModel>() ?? Enumerable.Empty<IModelInstanceDataModel>())
                {
                    foreach (var part in model.Parts)
                    {
                        // Each part's map updater and transform updater are deleted, then the
                        // model's own transform updater.
                        documentMapUpdater.DeletePartMapUpdater(part, transaction);
                        documentMapUpdater.DeleteTransformMapUpdater(part, transaction);
                    }

                    documentMapUpdater.DeleteTransformMapUpdater(model, transaction);
                }

                // Added models are written into the watched model set after all removals, in the
                // same transaction.
                foreach (var model in e.NewItems?.OfType<IModelInstanceDataModel>() ?? Enumerable.Empty<IModelInstanceDataModel>())
                {
                    builder.WriteModel(model, writtenModelSet, transaction);
                }
            }
        }

        private void Decals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            using (var transaction = transactor.PushTransaction())
            {
                foreach (var decal in e.OldItems?.OfType<IDecalDataModel>() ?? Enumerable.Empty<IDecalDataModel>())
                {
                    documentMapUpdater.DeleteDecalMapUpdater(decal, transaction);
                }

                // Added decals are written only after the updaters of removed decals are deleted,
                // within one transaction.
                foreach (var decal in e.NewItems?.OfType<IDecalDataModel>() ?? Enumerable.Empty<IDecalDataModel>())
                {
                    builder.WriteDecal(decal, writtenModelSet, transaction);
                }
            }
        }
    }
}
