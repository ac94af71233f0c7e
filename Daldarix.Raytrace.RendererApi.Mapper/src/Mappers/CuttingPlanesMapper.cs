/*
 * Keeps a renderer options entry's section planes in step with the cut planes of the current model
 * set. MapCurrentModelSet records the animation currents and listens for a change of model set.
 * MapModelSet then removes the hooks on any previous model set and, while mapping is on, hooks the
 * cut-plane collection, each plane's property changes and one position watcher per plane. Every
 * hooked event ends in UpdateCuttingPlanes, which builds an Options object from the active,
 * enabled planes and writes it under OptionsName through a transaction. StartMapping, CeaseMapping
 * and Destroy turn the hooks on and off, checked against the dispatcher thread when one exists.
 */
namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Interfaces;
    using Common.DataModel.DataModels.Interfaces;
    using Common.DataModel.TransformHierarchy;
    using Common.Interfaces.Raytrace;
    using Common.Interfaces.Raytrace.Data;

    public class CuttingPlanesMapper : ANodeMapper, ICuttingPlanesMapper
    {
        /// <summary>
        /// Set only by MapCurrentModelSet. StartMapping and ProjectCurrentsCurrentsChanged read its
        /// CurrentModelSet, so they rely on that call having come first.
        /// </summary>
        private IAnimationCurrents animationCurrents;

        private readonly IDelayedBatchOperator delayedBatchOperator;

        private readonly IViewportInformation viewportInformation;

        /// <summary>
        /// Cut planes whose PropertyChanged is hooked, kept so the same instances can be unhooked
        /// later even after they have left the collection. It is null when nothing is hooked.
        /// </summary>
        private System.Collections.Generic.List<ICutPlaneDataModel> hookedCutPlanes;

        /// <summary>
        /// Holds one PositionWatcher per hooked cut plane. It is set and nulled together with
        /// hookedCutPlanes, and the unhooking code checks only hookedCutPlanes before walking both
        /// lists.
        /// </summary>
        private System.Collections.Generic.List<PositionWatcher> hookedCutPlanePositionWatchers;

        public CuttingPlanesMapper(ITransactor transactor,
                                   IUniqueNamer uniqueNamer,
                                   IDelayedBatchOperator delayedBatchOperator,
                                   IViewportInformation viewportInformation)
            : base(transactor, uniqueNamer)
        {
            this.viewportInformation = viewportInformation;
            this.delayedBatchOperator = delayedBatchOperator;
        }

        public string OptionsName { get; private set; }

        public IModelSetDataModel CurrentModelSetDataModel { get; private set; }

        /// <summary>
        /// Use this when the model set follows the animation currents. Later changes of their
        /// CurrentModelSet arrive through ProjectCurrentsCurrentsChanged.
        /// </summary>
        public void MapCurrentModelSet(string optionsName, IAnimationCurrents projectCurrents, ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.animationCurrents = projectCurrents;

            projectCurrents.CurrentsChanged += this.ProjectCurrentsCurrentsChanged;

            this.MapModelSet(optionsName, projectCurrents.CurrentModelSet, trans);
        }

        /// <summary>
        /// Removes every hook on the old model set before touching the new one. Hooks for the new
        /// set are laid only while IsMapping is true, but the section options are always written,
        /// even when currentModelSet is null.
        /// </summary>
        public void MapModelSet(string optionsName, IModelSetDataModel currentModelSet, ITransactionApi trans)
        {
            this.OptionsName = optionsName;

            if (this.CurrentModelSetDataModel != null)
            {
                CurrentModelSetDataModel.CutPlanes.CollectionChanged -= this.CutPlanesOnCollectionChanged;
            }

            if (hookedCutPlanes != null)
            {
                foreach (ICutPlaneDataModel cutPlaneDataModel in hookedCutPlanes)
                {
                    cutPlaneDataModel.PropertyChanged -= CutPlaneDataModelOnPropertyChanged;
                }

                hookedCutPlanes = null;

                foreach (PositionWatcher positionWatcher in hookedCutPlanePositionWatchers)
                {
                    positionWatcher.PositionChanged -= CutPlanePositionWatcherOnPositionChanged;
                }
                hookedCutPlanePositionWatchers = null;
            }

            this.CurrentModelSetDataModel = currentModelSet;

            // With IsMapping false the options are still written once below, but later edits to
            // the planes go unnoticed.
            if (this.IsMapping && CurrentModelSetDataModel != null)
            {
                hookedCutPlanes = new System.Collections.Generic.List<ICutPlaneDataModel>();
                hookedCutPlanePositionWatchers = new System.Collections.Generic.List<PositionWatcher>();
                foreach (var cutPlane in CurrentModelSetDataModel.CutPlanes)
                {
                    cutPlane.PropertyChanged += CutPlaneDataModelOnPropertyChanged;

                    hookedCutPlanes.Add(cutPlane);

                    // The watcher reports moves of the plane, which the property filter in
                    // CutPlaneDataModelOnPropertyChanged does not pass on.
                    PositionWatcher positionWatcher = new PositionWatcher(cutPlane);
                    positionWatcher.PositionChanged += CutPlanePositionWatcherOnPositionChanged;

                    hookedCutPlanePositionWatchers.Add(positionWatcher);
                }

                CurrentModelSetDataModel.CutPlanes.CollectionChanged += this.CutPlanesOnCollectionChanged;
            }

            this.UpdateCuttingPlanes(trans);
        }

        /// <summary>
        /// Each position change runs a full refresh in its own transaction.
        /// </summary>
        private void CutPlanePositionWatcherOnPositionChanged(object sender, EventArgs e)
        {
            this.InvokeUpdateCuttingPlanes();
        }

        private void CutPlaneDataModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these four properties, together with the world position, feed the options built
            // in UpdateCuttingPlanes. Changes to other properties cause no update.
            if (e.PropertyName == nameof(IBaseDataModel.Active) ||
                e.PropertyName == nameof(IBaseDataModel.Enabled) ||
                e.PropertyName == nameof(ICutPlaneDataModel.CapEnabled) ||
                e.PropertyName == nameof(ICutPlaneDataModel.CapColor))
            {
                this.InvokeUpdateCuttingPlanes();
            }
        }

        /// <summary>
        /// Drops all hooks and the model-set reference without writing options, so the renderer
        /// keeps the last section planes until the next MapModelSet.
        /// </summary>
        public void UnMapModelSet()
        {
            if (this.CurrentModelSetDataModel != null)
            {
                CurrentModelSetDataModel.CutPlanes.CollectionChanged -= this.CutPlanesOnCollectionChanged;
            }

            if (hookedCutPlanes != null)
            {
                foreach (ICutPlaneDataModel cutPlaneDataModel in hookedCutPlanes)
                {
                    cutPlaneDataModel.PropertyChanged -= CutPlaneDataModelOnPropertyChanged;
                }

                hookedCutPlanes = null;

                foreach (PositionWatcher positionWatcher in hookedCutPlanePositionWatchers)
                {
                    positionWatcher.PositionChanged -= CutPlanePositionWatcherOnPositionChanged;
                }

                hookedCutPlanePositionWatchers = null;
            }

            this.CurrentModelSetDataModel = null;
        }

        /// <summary>
        /// On any add, remove or reset, the refresh is queued through the delayed batch operator
        /// under one key. The hooks are then rebuilt from the collection's current contents, so
        /// added planes are watched and removed ones are released.
        /// </summary>
        private void CutPlanesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            delayedBatchOperator.Invoke("CuttingPlanesUpdate", InvokeUpdateCuttingPlanes);

            // Hooks are rebuilt only when hooks already existed, that is, after a MapModelSet made
            // while mapping.
            if (hookedCutPlanes != null)
            {
                foreach (ICutPlaneDataModel cutPlaneDataModel in hookedCutPlanes)
                {
                    cutPlaneDataModel.PropertyChanged -= CutPlaneDataModelOnPropertyChanged;
                }

                hookedCutPlanes = null;

                foreach (PositionWatcher positionWatcher in hookedCutPlanePositionWatchers)
                {
                    positionWatcher.PositionChanged -= CutPlanePositionWatcherOnPositionChanged;
                }

                hookedCutPlanePositionWatchers = null;

                if (this.IsMapping && CurrentModelSetDataModel != null)
                {
                    hookedCutPlanes = new System.Collections.Generic.List<ICutPlaneDataModel>();
                    hookedCutPlanePositionWatchers = new System.Collections.Generic.List<PositionWatcher>();
                    foreach (var cutPlane in CurrentModelSetDataModel.CutPlanes)
                    {
                        cutPlane.PropertyChanged += CutPlaneDataModelOnPropertyChanged;
                        hookedCutPlanes.Add(cutPlane);

                        PositionWatcher positionWatcher = new PositionWatcher(cutPlane);
                        positionWatcher.PositionChanged += CutPlanePositionWatcherOnPositionChanged;

                        hookedCutPlanePositionWatchers.Add(positionWatcher);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes a transaction here and disposes it when done, for event handlers that have no
        /// transaction of their own.
        /// </summary>
        private void InvokeUpdateCuttingPlanes()
        {
            using (var trans = this.PushTransaction())
            {
                this.UpdateCuttingPlanes(trans);
            }
        }

        /// <summary>
        /// For example, with two planes where one is active and enabled and the other is disabled,
        /// a single SectionPlane results. The cap attributes still come from whichever plane is
        /// first in the collection.
        /// </summary>
        private void UpdateCuttingPlanes(ITransactionApi trans)
        {
            // With no model set, the options carry EstablishSectionPlanes but no planes and no cap
            // attributes.
            var options = new Options();

            options.EstablishSectionPlanes = true;

            if (CurrentModelSetDataModel != null)
            {
                options.SectionPlanes = CurrentModelSetDataModel.CutPlanes
                                                                .Where(cp => cp.Active && cp.Enabled)
                                                                .Select(cp =>
                                                                        {
                                                                            // The world matrix's c part is used as the plane
                                                                            // normal and its d part as a point on the plane.
                                                                            // Light is not clipped.
                                                                            var matrix = cp.GetWorldMatrix();

                                                                            return new Options.SectionPlane
                                                                                   {
                                                                                       ClipLight = false,
                                                                                       Normal = matrix.c,
                                                                                       Origin = matrix.d
                                                                                   };
                                                                        })
                                                                .ToArray();

                // Cap settings are read from the first plane, whether or not that plane is active
                // or enabled.
                var firstCutPlane = CurrentModelSetDataModel.CutPlanes.FirstOrDefault();

                options.AssignAttribute("section_caps_enabled", firstCutPlane?.CapEnabled ?? false);
                // When the collection is empty, the cap is off and its colour falls back to mid
                // grey at half alpha.
                options.AssignAttribute("section_caps_color", firstCutPlane?.CapColor.ToColor4F() ?? new Color4F(.5f, .5f, .5f, .5f));
            }

            trans.ModifyOptions(this.OptionsName, options);
        }

        /// <summary>
        /// May be called from any thread. Off the dispatcher thread it re-queues itself with
        /// BeginInvoke and returns, so the remap below runs on the dispatcher thread whenever a
        /// dispatcher exists.
        /// </summary>
        private void ProjectCurrentsCurrentsChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new EventHandler<EventArgs>(ProjectCurrentsCurrentsChanged), sender, e);
                return;
            }

            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // A notification that leaves the model set unchanged causes no remap.
            if (this.CurrentModelSetDataModel == animationCurrents.CurrentModelSet)
            {
                return;
            }

            // Unmapping first clears CurrentModelSetDataModel, so MapModelSet finds nothing old to
            // unhook.
            this.UnMapModelSet();
            using (var trans = this.PushTransaction())
            {
                this.MapModelSet(this.OptionsName, animationCurrents.CurrentModelSet, trans);
            }
        }

        /// <summary>
        /// Sets IsMapping before remapping, because MapModelSet lays hooks only while IsMapping is
        /// true.
        /// </summary>
        public override void StartMapping()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.IsMapping = true;

            // invoke manually to refresh
            using (var trans = this.PushTransaction())
            {
                // Reuses the OptionsName given to the last MapModelSet call.
                this.MapModelSet(this.OptionsName, animationCurrents.CurrentModelSet, trans);
            }
        }

        public override void CeaseMapping()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // The collection handler is removed only while mapping, because it is only added while
            // mapping.
            if (this.CurrentModelSetDataModel != null && this.IsMapping)
            {
                CurrentModelSetDataModel.CutPlanes.CollectionChanged -= this.CutPlanesOnCollectionChanged;
            }

            if (hookedCutPlanes != null)
            {
                foreach (ICutPlaneDataModel cutPlaneDataModel in hookedCutPlanes)
                {
                    cutPlaneDataModel.PropertyChanged -= CutPlaneDataModelOnPropertyChanged;
                }

                hookedCutPlanes = null;

                foreach (PositionWatcher positionWatcher in hookedCutPlanePositionWatchers)
                {
                    positionWatcher.PositionChanged -= CutPlanePositionWatcherOnPositionChanged;
                }

                hookedCutPlanePositionWatchers = null;
            }
            // Options already written to the renderer stay as they are.
            this.IsMapping = false;
        }

        /// <summary>
        /// Stops mapping and then stops listening to the animation currents, so no later change of
        /// model set reaches this mapper.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.CeaseMapping();

            if (this.animationCurrents != null)
            {
                this.animationCurrents.CurrentsChanged -= this.ProjectCurrentsCurrentsChanged;
            }
        }
    }
}
