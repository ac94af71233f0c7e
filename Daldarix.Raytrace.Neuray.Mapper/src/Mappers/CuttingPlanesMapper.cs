/*
 * Keeps a renderer options record's section planes in step with the cut planes of the current
 * model set. MapCurrentModelSet stores the animation currents and maps their model set.
 * MapModelSet swaps the watched model set and, only while IsMapping is true, hooks each plane's
 * Active/Enabled changes, a PositionWatcher per plane, and the CutPlanes collection. Any of these
 * events rebuilds the section plane list in a fresh transaction and writes it under OptionsName.
 * StartMapping, CeaseMapping and Destroy turn hooking on and off, and a new current model set
 * triggers an unmap and remap.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class CuttingPlanesMapper : ANodeMapper, ICuttingPlanesMapper
    {
        /// <summary>
        /// Set by MapCurrentModelSet; StartMapping and the currents handler read it, so they need
        /// that call to have happened first.
        /// </summary>
        private IAnimationCurrents animationCurrents;

        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IViewportInformation viewportInformation;


        public CuttingPlanesMapper(ITransactor transactor,
            IUniqueNamer uniqueNamer, IDelayedBatchOperator delayedBatchOperator
            , IViewportInformation viewportInformation)
            : base(transactor, uniqueNamer)
        {
            this.viewportInformation = viewportInformation;
            this.delayedBatchOperator = delayedBatchOperator;
        }


        /// <summary>
        /// The neuray options for cutting planes
        /// </summary>
        public string OptionsName { get; private set; }


        /// <summary>
        /// The model set whose cut planes are mapped; null before mapping and after UnMapModelSet.
        /// </summary>
        public IModelSetDataModel CurrentModelSetDataModel { get; private set; }
        /// <summary>
        /// Parallel to hookedCutPlanes, with one watcher per plane in the same order; both lists
        /// are set and cleared together, so a non-null hookedCutPlanes implies this list is
        /// non-null too.
        /// </summary>
        private List<PositionWatcher> hookedCutPlanePositionWatchers;

        /// <summary>
        /// Holds the exact planes that were subscribed, so unsubscribing reaches them even after
        /// the CutPlanes collection has changed; null when nothing is hooked.
        /// </summary>
        private List<ICutPlaneDataModel> hookedCutPlanes;

        /// <summary>
        /// Remembers the currents, listens for a new current model set, then maps the set that is
        /// current right now.
        /// </summary>
        public void MapCurrentModelSet(string optionsName, IAnimationCurrents projectCurrents, ITransactionApi trans)
        {
            Dispatcher?.VerifyAccess();

            this.animationCurrents = projectCurrents;
            this.animationCurrents.CurrentsChanged += ProjectCurrentsCurrentsChanged;
            MapModelSet(optionsName, this.animationCurrents.CurrentModelSet, trans);
        }

        /// <summary>
        /// Detaches from the previous model set before attaching to the new one, so no plane or
        /// collection keeps a handler twice. Options are written even when not mapping or when the
        /// set is null.
        /// </summary>
        public void MapModelSet(string optionsName, IModelSetDataModel currentModelSet, ITransactionApi trans)
        {
            this.OptionsName = optionsName;
            if (CurrentModelSetDataModel != null)
            {
                ((INotifyCollectionChanged)CurrentModelSetDataModel.CutPlanes).CollectionChanged -=
                    this.CutPlanesOnCollectionChanged;
            }
            if (this.hookedCutPlanes != null)
            {
                foreach (var cutPlane in this.hookedCutPlanes)
                {
                    cutPlane.PropertyChanged -= this.CutPlaneDataModelOnPropertyChanged;
                }
                this.hookedCutPlanes = null;
                foreach (var positionWatcher in this.hookedCutPlanePositionWatchers)
                {
                    positionWatcher.PositionChanged -= this.CutPlanePositionWatcherOnPositionChanged;
                }
                this.hookedCutPlanePositionWatchers = null;
            }
            CurrentModelSetDataModel = currentModelSet;


            // Subscriptions are made only while mapping; otherwise the lists stay null and only
            // the one-off options write below happens.
            if (IsMapping == true && CurrentModelSetDataModel != null)
            {
                this.hookedCutPlanes = new List<ICutPlaneDataModel>();
                this.hookedCutPlanePositionWatchers = new List<PositionWatcher>();
                foreach (var cutPlane in CurrentModelSetDataModel.CutPlanes)
                {
                    cutPlane.PropertyChanged += this.CutPlaneDataModelOnPropertyChanged;
                    this.hookedCutPlanes.Add(cutPlane);
                    var positionWatcher = new PositionWatcher(cutPlane);
                    positionWatcher.PositionChanged += this.CutPlanePositionWatcherOnPositionChanged;
                    this.hookedCutPlanePositionWatchers.Add(positionWatcher);

                }

                ((INotifyCollectionChanged) CurrentModelSetDataModel.CutPlanes).CollectionChanged +=
                    this.CutPlanesOnCollectionChanged;
            }
            UpdateCuttingPlanes(trans);
        }

        private void CutPlanePositionWatcherOnPositionChanged(object sender, EventArgs e)
        {
            InvokeUpdateCuttingPlanes();
        }

        /// <summary>
        /// Only the Active and Enabled flags affect the output, so other property changes are
        /// ignored; movement arrives through the position watchers instead.
        /// </summary>
        private void CutPlaneDataModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICutPlaneDataModel.Active) || e.PropertyName == nameof(ICutPlaneDataModel.Enabled))
            {
                InvokeUpdateCuttingPlanes();
            }
        }

        /// <summary>
        /// Drops every subscription and forgets the model set but writes no options, so the
        /// renderer keeps the last section planes until the next update.
        /// </summary>
        public void UnMapModelSet()
        {

            if (CurrentModelSetDataModel != null)
            {
                ((INotifyCollectionChanged) CurrentModelSetDataModel.CutPlanes).CollectionChanged -=
                    this.CutPlanesOnCollectionChanged;
            }
            if (this.hookedCutPlanes != null)
            {
                foreach (var cutPlane in this.hookedCutPlanes)
                {
                    cutPlane.PropertyChanged -= this.CutPlaneDataModelOnPropertyChanged;
                }
                this.hookedCutPlanes = null;
                foreach (var positionWatcher in this.hookedCutPlanePositionWatchers)
                {
                    positionWatcher.PositionChanged -= this.CutPlanePositionWatcherOnPositionChanged;
                }
                this.hookedCutPlanePositionWatchers = null;
            }
            CurrentModelSetDataModel = null;
        }





        #region Event Handlers

        /// <summary>
        /// Schedules a rebuild under a fixed key, then rehooks the planes so added ones get
        /// handlers and removed ones lose theirs.
        /// </summary>
        private void CutPlanesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            this.delayedBatchOperator.Invoke("CuttingPlanesUpdate", InvokeUpdateCuttingPlanes);
            // Rehooking happens only when hooking was active; an empty collection still leaves an
            // empty list, not null, so later changes are still tracked.
            if (this.hookedCutPlanes != null)
            {
                foreach (var cutPlane in this.hookedCutPlanes)
                {
                    cutPlane.PropertyChanged -= this.CutPlaneDataModelOnPropertyChanged;
                }
                this.hookedCutPlanes = null;
                foreach (var positionWatcher in this.hookedCutPlanePositionWatchers)
                {
                    positionWatcher.PositionChanged -= this.CutPlanePositionWatcherOnPositionChanged;
                }
                this.hookedCutPlanePositionWatchers = null;
                if (IsMapping == true && CurrentModelSetDataModel != null)
                {
                    this.hookedCutPlanes = new List<ICutPlaneDataModel>();
                    this.hookedCutPlanePositionWatchers = new List<PositionWatcher>();
                    foreach (var cutPlane in CurrentModelSetDataModel.CutPlanes)
                    {
                        cutPlane.PropertyChanged += this.CutPlaneDataModelOnPropertyChanged;
                        this.hookedCutPlanes.Add(cutPlane);
                        var positionWatcher = new PositionWatcher(cutPlane);
                        positionWatcher.PositionChanged += this.CutPlanePositionWatcherOnPositionChanged;
                        this.hookedCutPlanePositionWatchers.Add(positionWatcher);

                    }

                }
            }
        }


        /// <summary>
        /// Wraps the update in its own transaction, disposed right after, for callers that come
        /// from events and have none.
        /// </summary>
        private void InvokeUpdateCuttingPlanes()
        {
            using (var trans = PushTransaction())
            {
                UpdateCuttingPlanes(trans);
            }
        }

        /// <summary>
        /// Builds a new Options object on each call, so every write sends a complete section plane
        /// list rather than changes to the last one.
        /// </summary>
        private void UpdateCuttingPlanes(ITransactionApi trans)
        {
            var options = new Options();
            options.EstablishSectionPlanes = true;

            // With no model set, the options still go out with EstablishSectionPlanes set but no
            // planes assigned.
            if (CurrentModelSetDataModel != null)
            {
                // Only planes that are both Active and Enabled pass: with three planes, one
                // inactive and one disabled, the array has one entry. The world matrix's c and d
                // members give the normal and origin.
                options.SectionPlanes = (from cp in CurrentModelSetDataModel.CutPlanes
                    where cp.Active && cp.Enabled
                    let matrix = cp.GetWorldMatrix()
                    select new Options.SectionPlane
                    {
                        ClipLight = false,
                        Normal = matrix.c,
                        Origin = matrix.d,
                    }).ToArray();
            }
            // OptionsName comes from the last MapModelSet call; StartMapping passes on the stored
            // name.
            trans.ModifyOptions(OptionsName, options);
        }




        private void ProjectCurrentsCurrentsChanged(object sender, EventArgs e)
        {
            // Currents may change on another thread; when a dispatcher is set, the handler re-posts
            // itself to it and returns, so the work below only runs on the dispatcher thread.
            if (Dispatcher != null && Dispatcher.CheckAccess() == false)
            {
                Dispatcher.BeginInvoke(new EventHandler<EventArgs>(ProjectCurrentsCurrentsChanged), sender, e);
                return;
            }
            Dispatcher?.VerifyAccess();

            // Remaps only when the current model set is a different instance; other currents
            // changes leave the mapping as it is.
            if (CurrentModelSetDataModel != animationCurrents.CurrentModelSet)
            {
                UnMapModelSet();
                using (var trans = PushTransaction())
                {
                    MapModelSet(OptionsName, animationCurrents.CurrentModelSet, trans);
                }
            }
        }


        #endregion




        #region INeurayMapper methods/properties

        /// <summary>
        /// Sets IsMapping before mapping so MapModelSet attaches its handlers, then writes the
        /// options in a new transaction.
        /// </summary>
        public override void StartMapping()
        {
            Dispatcher?.VerifyAccess();


            IsMapping = true;
            using (var trans = PushTransaction())
            {
                MapModelSet(OptionsName, animationCurrents.CurrentModelSet, trans);
            }


        }

        public override void CeaseMapping()
        {
            Dispatcher?.VerifyAccess();

            // The collection handler is attached only while mapping, so it is removed only in that
            // case.
            if (CurrentModelSetDataModel != null && IsMapping)
            {
                ((INotifyCollectionChanged)CurrentModelSetDataModel.CutPlanes).CollectionChanged -= this.CutPlanesOnCollectionChanged;
            }
            if (this.hookedCutPlanes != null)
            {
                foreach (var cutPlane in this.hookedCutPlanes)
                {
                    cutPlane.PropertyChanged -= this.CutPlaneDataModelOnPropertyChanged;
                }
                this.hookedCutPlanes = null;
                foreach (var positionWatcher in this.hookedCutPlanePositionWatchers)
                {
                    positionWatcher.PositionChanged -= this.CutPlanePositionWatcherOnPositionChanged;
                }
                this.hookedCutPlanePositionWatchers = null;
            }
            // The model set reference is kept; a later StartMapping maps whatever set the currents
            // hold at that time.
            IsMapping = false;
        }

        /// <summary>
        /// Stops mapping and stops listening for currents changes; the currents handler is removed
        /// only if MapCurrentModelSet had stored currents.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            Dispatcher?.VerifyAccess();

            this.CeaseMapping();
            if (animationCurrents != null)
            {
                animationCurrents.CurrentsChanged -= ProjectCurrentsCurrentsChanged;
            }
        }




        #endregion
    }
}
