/*
 * Keeps one poser per animation, keyed by the animation's Guid, and hands them to playback on
 * request. BuildPoser chooses a poser by animation type, and posers are rebuilt or dropped as
 * undo/redo events report added, removed or edited animations and keyframes. Rebuilding an
 * existing entry raises PoserChanged so that playback re-poses. Project initialization fills the
 * cache from every world's animation sets, and shutdown aborts video posers' background work and
 * empties the cache.
 */
namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Daldarix;
    using Daldarix.Common;
    using Daldarix.Common.Animation.AnimationCore.Posers;

    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Project;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.Contexts;
    using Daldarix.Common.Interfaces.DataStore;
    using Daldarix.Exchange.FFmpeg;

    using Microsoft.Practices.ObjectBuilder;

    /// <summary>
    /// Poser cache built through ObjectBuilder; the IBuilderAware callbacks attach and detach its
    /// document event handlers.
    /// </summary>
    public class AnimationPoserManager : IAnimationPoserManager, IBuilderAware

    {
        #region Member Variables

        private readonly IDocumentBaseContext _documentContext;
        private readonly IProjectDocument projectDocument;
        private readonly IDataProvider documentDataProvider;
        private readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;
        private readonly IProjectDocumentHelpers projectDocumentHelper;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        private readonly IUndoRedoChanges undoRedoChanges;
        private readonly IMiscPluginManager<IFFmpegDecoder> _ffmpegDecoderManager;
        private readonly VideoTextureRefManager videoTextureRefManager;

        /// <summary>
        /// Keyed by animation Guid; a value can be null for a group or for a baked animation whose
        /// asset is not in the store.
        /// </summary>
        private readonly Dictionary<Guid, IPoser> posers = new Dictionary<Guid, IPoser>();

        #endregion

        #region Construction

        public AnimationPoserManager(IDocumentBaseContext documentContext, IProjectDocument projectDocument, IDataProvider documentDataProvider,
          IProjectPackageDataStoreProvider projectPackageDataStoreProvider, IProjectDocumentHelpers projectDocumentHelper, IAnimationDataProvider animationDataProvider,
          IUndoRedoDataProvider undoRedoDataProvider, IUndoRedoChanges undoRedoChanges, IMiscPluginManager<IFFmpegDecoder> ffmpegDecoderManager, VideoTextureRefManager videoTextureRefManager)
        {
            this._documentContext = documentContext;
            this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
            this.documentDataProvider = documentDataProvider;
            this.projectDocument = projectDocument;
            this.projectDocumentHelper = projectDocumentHelper;
            this.animationDataProvider = animationDataProvider;

            this.undoRedoDataProvider = undoRedoDataProvider;
            this.undoRedoChanges = undoRedoChanges;
            this._ffmpegDecoderManager = ffmpegDecoderManager;
            this.videoTextureRefManager = videoTextureRefManager;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised only when an existing entry is replaced, not when a poser is first added.
        /// </summary>
        public event EventHandler<IAnimationDataModel> PoserChanged;

        #endregion

        #region Invoking Events

        public void InvokePoserChanged(IAnimationDataModel animation)
        {
            if (this.PoserChanged != null)
                this.PoserChanged(this, animation);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing for an animation with no entry. A video poser's background work is aborted
        /// before its entry is removed, and for a group every descendant entry is removed too.
        /// </summary>
        public void RemovePoserFor(IAnimationDataModel animation)
        {
            if (this.posers.ContainsKey(animation.Guid))
            {
                if (this.posers[animation.Guid] is VideoAnimationPoser)
                {
                    ((VideoAnimationPoser)this.posers[animation.Guid]).AbortBackThred();
                }
                this.posers.Remove(animation.Guid);

                IGroupedAnimationDm groupedAnimation = animation as IGroupedAnimationDm;
                if (groupedAnimation != null)
                {
                    foreach (IAnimationDataModel childAnimation in groupedAnimation.Animations)
                        this.RemoveRecursively(childAnimation);
                }
            }
        }

        /// <summary>
        /// Needs no presence check, since Dictionary.Remove simply returns false for a missing key.
        /// </summary>
        private void RemoveRecursively(IAnimationDataModel animation)
        {
            this.posers.Remove(animation.Guid);

            IGroupedAnimationDm groupedAnimation = animation as IGroupedAnimationDm;
            if (groupedAnimation != null)
            {
                foreach (IAnimationDataModel childAnimation in groupedAnimation.Animations)
                    this.RemoveRecursively(childAnimation);
            }
        }

        /// <summary>
        /// Replacing an entry aborts the old video poser's background work, stores the new poser
        /// and raises PoserChanged; a first entry is stored without the event. A group builds its
        /// children during BuildPoser, so their events can fire before the group's own entry is
        /// stored.
        /// </summary>
        public void UpdatePoserFor(IAnimationDataModel animation)
        {
            if (this.posers.ContainsKey(animation.Guid))
            {
                if (this.posers[animation.Guid] is VideoAnimationPoser)
                {
                    ((VideoAnimationPoser)this.posers[animation.Guid]).AbortBackThred();
                }
                IPoser poser = this.BuildPoser(animation);
                this.posers[animation.Guid] = poser;
                this.InvokePoserChanged(animation);
            }
            else
            {
                IPoser poser = this.BuildPoser(animation);
                this.posers[animation.Guid] = poser;
            }
        }

        /// <summary>
        /// The first matching interface wins, so the order of checks decides the poser for a model
        /// that implements several of them. An unsupported type throws NotSupportedException
        /// through UpdatePoserFor and whichever handler called it.
        /// </summary>
        private IPoser BuildPoser(IAnimationDataModel animationDataModel)
        {
            if (animationDataModel is IVideoTextureAnimationDataModel)
            {
                return new VideoAnimationPoser((IVideoTextureAnimationDataModel)animationDataModel, this.projectDocumentHelper,
                    this.animationDataProvider, this.documentDataProvider, this.videoTextureRefManager, this.undoRedoDataProvider, this._ffmpegDecoderManager);
            }
            else if (animationDataModel is IRotationAnimationDataModel)
            {
                return new RotationAnimationPoser((IRotationAnimationDataModel)animationDataModel);
            }
            else if (animationDataModel is IKeyframedAnimationDataModel)
            {
                return new KeyframedAnimationPoser((IKeyframedAnimationDataModel)animationDataModel);
            }
            else if (animationDataModel is IMaterialSequenceAnimationDataModel)
            {
                return new MaterialSequenceAnimationPoser((IMaterialSequenceAnimationDataModel)animationDataModel);
            }
            else if (animationDataModel is ICameraSequenceAnimationDataModel)
            {
                return new CameraSequenceAnimationPoser((ICameraSequenceAnimationDataModel)animationDataModel, this.animationDataProvider, this._documentContext);
            }
            else if(animationDataModel is IBakedAnimationDataModel)
            {
                // A baked animation needs its clip from the project asset store; with no asset
                // under its handle, it gets a null poser.
                var bakedAnimation = (IBakedAnimationDataModel)animationDataModel;
                if (this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.ContainsKey(bakedAnimation.AssetHandle))
                {
                    var clip = (IBakedAnimationData)this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.GetValue(bakedAnimation.AssetHandle);
                    return new BakedAnimationPoser(bakedAnimation, clip);
                }
                return null;
            }
            else if (animationDataModel is IGroupedAnimationDm)
            {
                // A group has no poser of its own: each child is built or rebuilt through
                // UpdatePoserFor, recursing into subgroups, and the group's entry holds null.
                IGroupedAnimationDm groupedDm = animationDataModel as IGroupedAnimationDm;
                foreach (IAnimationDataModel animation in groupedDm.Animations)
                {
                    this.UpdatePoserFor(animation);
                }
                return null;
            }
            else
                throw new NotSupportedException("Unsupported animation type.");
        }

        /// <summary>
        /// Walks only the top-level animations of each world's sets; nested animations are reached
        /// through the group branch of BuildPoser.
        /// </summary>
        private void projectDocument_Initialized(object sender, EventArgs e)
        {
            foreach (IAnimationDataModel animation in documentDataProvider.Project.Worlds.SelectMany(world=> world.AnimationSets, (world, animSet) => new { world, animSet })
            .SelectMany(a=>a.animSet.Animations, (a, anim)=>anim))
                UpdatePoserFor(animation);
        }

        /// <summary>
        /// Returns null for a null model, for an animation never built, and for an entry stored as
        /// null.
        /// </summary>
        public IPoser GetPoserForAnimation(IAnimationDataModel animationDataModel)
        {
            if (animationDataModel == null)
                return null;

            IPoser poser;

            if (this.posers.TryGetValue(animationDataModel.Guid, out poser))
                return poser;
            else
                return null;
        }

        /// <summary>
        /// Every video poser's background work is aborted before the cache is cleared.
        /// </summary>
        private void projectDocument_ShuttingDown(object sender, EventArgs e)
        {
            foreach (VideoAnimationPoser videoPoser in this.posers.Values.OfType<VideoAnimationPoser>())
            {
                videoPoser.AbortBackThred();
            }
            this.posers.Clear();
        }

        /// <summary>
        /// An animation added to the document gets its poser; a keyframe added to an animation
        /// renews the animation's poser.
        /// </summary>
        private void undoRedoChanges_ReferenceAdded(object sender, ReferenceAddedEventArgs e)
        {
            // The ?? prefers the referent, so adding an animation under another animation rebuilds
            // the child's poser, not the parent's.
            IAnimationDataModel animation = e.Referent as IAnimationDataModel ?? e.Referrer as IAnimationDataModel;
            if (animation != null)
                this.UpdatePoserFor(animation);
        }

        private void undoRedoChanges_ReferenceRemoved(object sender, ReferenceRemovedEventArgs e)
        {
            // Removing an animation drops its poser and its descendants' posers; removing
            // something else from an animation, such as a keyframe, rebuilds that animation's
            // poser.
            if (e.Referent is IAnimationDataModel)
                this.RemovePoserFor((IAnimationDataModel)e.Referent);
            else if (e.Referrer is IAnimationDataModel)
                this.UpdatePoserFor((IAnimationDataModel)e.Referrer);
        }

        /// <summary>
        /// An edited animation, or the animation of an edited keyframe, gets its poser built again.
        /// </summary>
        private void undoRedoChanges_PropertyChanged(object sender, DataModelPropertyChangedEventArgs e)
        {
            // A keyframe does not name its animation, so the project is searched for every
            // keyframed animation containing it; the matches are collected into a list before any
            // rebuild starts.
            if (e.DataModel is IAnimationDataModel)
                this.UpdatePoserFor((IAnimationDataModel)e.DataModel);
            else if (e.DataModel is IAnimationKeyframeDataModel keyframe)
                foreach (IKeyframedAnimationDataModel animation in this.documentDataProvider.Project.Traverse().OfType<IKeyframedAnimationDataModel>().Where(a => a.AnimationKeyframes.Contains(keyframe)).ToList())
                    this.UpdatePoserFor(animation);
        }

        /// <summary>
        /// Handlers are attached here, after the builder has constructed the object, and detached
        /// in OnTearingDown.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            this.projectDocument.Initialized += this.projectDocument_Initialized;
            this.projectDocument.ShuttingDown += this.projectDocument_ShuttingDown;
            this.undoRedoChanges.ReferenceAdded += this.undoRedoChanges_ReferenceAdded;
            this.undoRedoChanges.ReferenceRemoved += this.undoRedoChanges_ReferenceRemoved;
            this.undoRedoChanges.PropertyChanged += this.undoRedoChanges_PropertyChanged;
        }

        public void OnTearingDown()
        {
            this.projectDocument.Initialized -= this.projectDocument_Initialized;
            this.projectDocument.ShuttingDown -= this.projectDocument_ShuttingDown;
            this.undoRedoChanges.ReferenceAdded -= this.undoRedoChanges_ReferenceAdded;
            this.undoRedoChanges.ReferenceRemoved -= this.undoRedoChanges_ReferenceRemoved;
            this.undoRedoChanges.PropertyChanged -= this.undoRedoChanges_PropertyChanged;
        }

        #endregion
    }
}
