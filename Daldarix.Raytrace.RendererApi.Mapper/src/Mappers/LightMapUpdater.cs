/*
 * Keeps a renderer light in step with a light data model. Initialize gets the light map data from
 * the context and has it create the render data. StartMapping then listens to the model, to its
 * aim parent transform and to a position watcher. Each relevant property change becomes a named
 * deferred call on the delayed batch operator. That call opens a transaction and asks the light
 * map data to rebuild the instance, update the shader or update the active state. CeaseMapping
 * removes the subscriptions, and Destroy ceases mapping before destroying the render data.
 * Initialize must run before StartMapping or Destroy, since both use what it stores.
 */
using System;
using System.ComponentModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// This maps an ILightNode to a light on the render as well.
    /// </summary>
    public class LightMapUpdater : ANodeMapUpdater, ILightMapUpdater, IDisposable
    {
        readonly IDelayedBatchOperator delayedBatchOperator;
        readonly IContext context;

        // helper object, positionally linked to the LightData
        PositionWatcher _positionWatcher;

        public LightMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IDelayedBatchOperator delayedBatchOperator, IContext context)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.delayedBatchOperator = delayedBatchOperator;
        }

        /// <summary>
        /// The container the light instance lives in.
        /// </summary>
        public IBaseDataModel InstanceContainer { get; private set; }

        #region ILightMapping Members

        /// <summary>
        /// The light data model.
        /// </summary>
        public ILightDataModel LightDataModel { get; private set; }

        /// <summary>
        /// The light data associated with this node
        /// </summary>
        public ILightMapData LightData { get;private set; }
        
        #endregion

        #region IInitializeable Members

        /// <summary>
        /// Stores the models and builds the render data inside the caller's transaction. Nothing is
        /// subscribed until StartMapping is called.
        /// </summary>
        public void Initialize(ILightDataModel light, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            LightDataModel = light;
            InstanceContainer =  instanceContainer;
            LightData = context.Get<ILightMapData>();
            LightData.CreateData(light, instanceContainer, transaction);
        }


        #endregion

        #region ILayeredNodeMapUpdater Members

        /// <summary>
        /// Begins the mapping.
        /// </summary>
        public override void StartMapping()
        {
            // The IsMapping guard makes repeated calls harmless. Without it, each call would add
            // the handlers again, and one change would queue its work once per subscription.
            if (IsMapping) return;

            IsMapping = true;

            LightDataModel.PropertyChanged += LightNode_PropertyChanged;
            // Subscribes to the aim parent transform as it is now. A null parent subscribes
            // nothing, and later reassignments are picked up in LightPropertyChanged.
            StartMappingAimParentTransform(LightDataModel.AimParentTransform);
                        
            // A new watcher is created on every start, and CeaseMapping disposes and clears it.
            _positionWatcher = new PositionWatcher(LightDataModel);
            _positionWatcher.PositionChanged += PositionWatcherPositionChanged;
        }

        /// <summary>
        /// Ends the mapping.
        /// </summary>
        public override void CeaseMapping()
        {
            // Unsubscribes the exact handlers StartMapping added. The watcher is disposed and
            // dropped here; StartMapping creates a new one.
            if (!IsMapping) return;

            IsMapping = false;

            LightDataModel.PropertyChanged -= LightNode_PropertyChanged;
            // Only the current aim parent is unsubscribed here. A parent that was replaced earlier
            // is dropped the next time it raises an event, in AimParentTransformPropertyChanged.
            StopMappingAimParentTransform(LightDataModel.AimParentTransform);

            if (null != _positionWatcher)
            {
                _positionWatcher.PositionChanged -= PositionWatcherPositionChanged;
                _positionWatcher.Dispose();
                _positionWatcher = null;
            }
        }

        /// <summary>
        /// Deletes all the rendering resources.
        /// </summary>
        /// <param name="trans"></param>
        public override void Destroy(ITransactionApi trans)
        {
            // Ceasing first stops change events from queuing new work against light data that is
            // being destroyed.
            CeaseMapping();
            LightData.Destroy(trans);
        }
        #endregion

        #region ISettingToRenderMapping Members

        private void LightNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LightPropertyChanged(sender, e);
        }
        #endregion
        
        #region Utils

        /// <summary>
        /// Does the work required to react to light property changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LightPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These properties only change how the light looks, so a shader update is queued. This
            // check is separate from the else-if chain below, but no name appears in both, so each
            // change queues at most one operation.
            if (e.PropertyName == "PositionalIntensity" || e.PropertyName == "DirectionalIntensity" || e.PropertyName == "Color" ||
               e.PropertyName == "ColorTemperature" || e.PropertyName == "SpotLightMinAngle" || e.PropertyName == "SpotLightMaxAngle" ||
               e.PropertyName == "AreaLightSize" || e.PropertyName == "AreaLightWidth" || e.PropertyName == "AreaLightLength" ||
               e.PropertyName == "AreaLightLengthCylinder" || e.PropertyName == "AreaLightRadiusCylinder" || e.PropertyName == "Visible" ||
               e.PropertyName == "AssetHandle")
            {
                delayedBatchOperator.Invoke("Update LightShader " + LightDataModel, DoUpdateShader);
            }

            if (e.PropertyName == "Position" || e.PropertyName == "Target")
            {
                // Position and Target only move the light, so the instance is rebuilt without
                // touching the shader.
                delayedBatchOperator.Invoke("Rebuild Light " + LightDataModel, DoRebuildLight);
            }
            else if (e.PropertyName == "LightType" || e.PropertyName == "AreaLightShape")
            {
                // LightType and AreaLightShape affect both the instance and the shader, so both
                // are redone in one transaction.
                delayedBatchOperator.Invoke("Rebuild Light and Shader " + LightDataModel, DoRebuildLightAndShader);
            }
            else if (e.PropertyName == "Active")
            {
                delayedBatchOperator.Invoke("Rebuild Light Active " + LightDataModel, DoUpdateActive);
            }
            else if (e.PropertyName == "AimParentTransform")
            {
                // The new aim parent is subscribed here. The old one is not unsubscribed now; it
                // removes itself on its next event.
                StartMappingAimParentTransform(LightDataModel.AimParentTransform);
                delayedBatchOperator.Invoke("Rebuild Light " + LightDataModel, DoRebuildLight);
            }
        }

        /// <summary>
        /// Handles events from every aim parent still subscribed, including ones the light no
        /// longer uses. Only a Position change on the current parent rebuilds the light.
        /// </summary>
        void AimParentTransformPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // this came in a late update -- we no longer know what our object is named.
            if (LightDataModel.AimParentTransform != sender)
            {
                // An event from a stale parent unsubscribes that parent and is otherwise ignored.
                StopMappingAimParentTransform(sender as INotifyPropertyChanged);
                return;
            }

            if (e.PropertyName == "Position")
            {
                delayedBatchOperator.Invoke("Rebuild Light " + LightDataModel, DoRebuildLight);
            }
        }



        void PositionWatcherPositionChanged(object sender, EventArgs e)
        {
            // The watcher may raise its event on another thread. The call is reposted
            // asynchronously to the dispatcher's thread with the same arguments. Unlike property
            // changes, this path rebuilds directly instead of going through the batch operator.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((EventHandler)PositionWatcherPositionChanged, sender, e);
                return;
            }

            DoRebuildLight();
        }

        /// <summary>
        /// Light has been shifted, instance is recreated and
        /// all its properties are recreated (and not the geometries).
        /// </summary>
        private void DoRebuildLight()
        {
            // The transaction exists only for this rebuild, and the using block disposes it even
            // if the rebuild throws.
            using (var transaction = this.PushTransaction())
            {
                LightData.DoRebuildLight(transaction);
            }
        }

        /// <summary>
        /// Instance AND shader are recreated.
        /// </summary>
        private void DoRebuildLightAndShader()
        {
            using (var transaction = this.PushTransaction())
            {
                // The instance is rebuilt before the shader update, and both run in the same
                // transaction.
                LightData.DoRebuildLight(transaction);
                LightData.UpdateShader(transaction);
            }
        }

        private void DoUpdateActive()
        {
            // UpdateActive takes no transaction argument, but a transaction is still pushed for
            // the length of the call.
            using (this.PushTransaction())
            {
                LightData.UpdateActive();
            }
        }

        private void DoUpdateShader()
        {
            using (var transaction = this.PushTransaction())
            {
                LightData.UpdateShader(transaction);
            }
        }

        /// <summary>
        /// A null object is ignored, so a light with no aim parent needs no special case.
        /// </summary>
        private void StartMappingAimParentTransform(INotifyPropertyChanged obj)
        {
            if (null != obj)
            {
                obj.PropertyChanged += AimParentTransformPropertyChanged;
            }
        }

        private void StopMappingAimParentTransform(INotifyPropertyChanged obj)
        {
            if (null != obj)
            {
                obj.PropertyChanged -= AimParentTransformPropertyChanged;
            }
        }
        #endregion
        #region IDisposable Support

        private bool _disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the position watcher is disposed here. Event subscriptions and render data are left
        /// to CeaseMapping and Destroy. The flag makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _positionWatcher?.Dispose();
                }

                _disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
