/*
 * Maps one light data model to the renderer through an ILightMapData object created in Initialize,
 * and keeps it current while mapping. Property changes on the light are sorted by name into four
 * kinds of deferred work: shader update, light rebuild, rebuild plus shader, and active-state
 * update. The delayed batch operator runs each kind, and each pushes its own transaction. The
 * light's aim parent transform is also watched, so a change to its Position rebuilds the light.
 * Initialize must run before StartMapping, and Destroy ceases mapping before destroying the light
 * data.
 */
using System.ComponentModel;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class LightMapUpdater : ANodeMapUpdater, ILightMapUpdater
    {
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IContext context;

        public LightMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IDelayedBatchOperator delayedBatchOperator, IContext context)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.delayedBatchOperator = delayedBatchOperator;
        }

        public IBaseDataModel InstanceContainer { get; private set; }
        public ILightDataModel LightDataModel { get; private set; }
        /// <summary>
        /// Created and filled in Initialize; every deferred Do method and Destroy work through it.
        /// </summary>
        public ILightMapData LightData { get; private set; }

        #region Public interface
        public void Initialize(ILightDataModel light, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            LightDataModel = light;
            InstanceContainer = instanceContainer;

            LightData = context.Get<ILightMapData>();
            LightData.CreateData(light, instanceContainer, transaction);
        }
        #endregion

        #region Private methods

        private void LightNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LightPropertyChanged(sender, e);
        }

        private void LightPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These properties are handled with a shader update alone; the light is not rebuilt
            // for them.
            if (e.PropertyName == "PositionalIntensity" ||
                e.PropertyName == "DirectionalIntensity" ||
                e.PropertyName == "Color" ||
                e.PropertyName == "ColorTemperature" ||
                e.PropertyName == "SpotLightMinAngle" ||
                e.PropertyName == "SpotLightMaxAngle" ||
                e.PropertyName == "AreaLightSize" ||
                e.PropertyName == "AreaLightWidth" ||
                e.PropertyName == "AreaLightLength" ||
                e.PropertyName == "AreaLightLengthCylinder" ||
                e.PropertyName == "AreaLightRadiusCylinder" ||
                e.PropertyName == "Visible" ||
                e.PropertyName == "AssetHandle")
            {
                delayedBatchOperator.Invoke("Update LightShader " + LightDataModel, DoUpdateShader);
            }
            else if (e.PropertyName == "Position" ||
                     e.PropertyName == "Target")
            {
                // Position and Target lead to a light rebuild without a shader update.
                delayedBatchOperator.Invoke("Rebuild Light " + LightDataModel, DoRebuildLight);
            }
            else if (e.PropertyName == "LightType" ||
                     e.PropertyName == "AreaLightShape")
            {
                // LightType and AreaLightShape redo both, with the rebuild before the shader
                // update.
                delayedBatchOperator.Invoke("Rebuild Light and Shader " + LightDataModel, DoRebuildLightAndShader);
            }
            else if (e.PropertyName == "Active")
            {
                delayedBatchOperator.Invoke("Rebuild Light Active " + LightDataModel, DoUpdateActive);
            }
            else if (e.PropertyName == "AimParentTransform")
            {
                // Subscribes to the new aim parent. The old parent is not unsubscribed here; it
                // drops its handler the next time it raises a change, through the check in
                // AimParentTransformPropertyChanged.
                StartMappingAimParentTransform(LightDataModel.AimParentTransform);
                delayedBatchOperator.Invoke("Rebuild Light " + LightDataModel, DoRebuildLight);
            }
        }

        private void AimParentTransformPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Failsafe. If the model has changed its AimParentTransform but we're still mapping against this instance, stop mapping the old stuff
            if (LightDataModel.AimParentTransform != sender)
            {
                StopMappingAimParentTransform(sender as INotifyPropertyChanged);
                return;
            }

            // The parent's Position is the only property that triggers work here, and it uses the
            // same rebuild label as the light's own Position and Target changes.
            if (e.PropertyName == "Position")
            {
                delayedBatchOperator.Invoke("Rebuild Light " + LightDataModel, DoRebuildLight);
            }
        }

        private void DoRebuildLight()
        {
            // Each Do method pushes its own transaction, which is disposed when the work returns.
            using (var transaction = PushTransaction())
            {
                LightData.DoRebuildLight(transaction);
            }
        }

        private void DoRebuildLightAndShader()
        {
            using (var transaction = PushTransaction())
            {
                LightData.DoRebuildLight(transaction);
                LightData.UpdateShader(transaction);
            }
        }

        private void DoUpdateActive()
        {
            using (var transaction = PushTransaction())
            {
                // UpdateActive takes no transaction, but one is still pushed around the call.
                LightData.UpdateActive();
            }
        }

        private void DoUpdateShader()
        {
            using (var transaction = PushTransaction())
            {
                LightData.UpdateShader(transaction);
            }
        }

        private void StartMappingAimParentTransform(INotifyPropertyChanged aimParentTransform)
        {
            // A null aim parent is skipped, so callers can pass AimParentTransform without
            // checking it.
            if (aimParentTransform == null) return;
            aimParentTransform.PropertyChanged += AimParentTransformPropertyChanged;
        }

        private void StopMappingAimParentTransform(INotifyPropertyChanged aimParentTransform)
        {
            if (aimParentTransform == null) return;
            aimParentTransform.PropertyChanged -= AimParentTransformPropertyChanged;
        }
        #endregion

        public override void StartMapping()
        {
            // Returns early when already mapping, so handlers are attached only once.
            if (IsMapping) return;

            IsMapping = true;
            LightDataModel.PropertyChanged += LightNode_PropertyChanged;
            StartMappingAimParentTransform(LightDataModel.AimParentTransform);
        }

        public override void CeaseMapping()
        {
            if (!IsMapping) return;

            IsMapping = false;
            LightDataModel.PropertyChanged -= LightNode_PropertyChanged;
            // Detaches only from the current aim parent; an earlier parent still holding the
            // handler drops it on its next change.
            StopMappingAimParentTransform(LightDataModel.AimParentTransform);
        }

        public override void Destroy(ITransactionApi neuray)
        {
            // Ceases mapping first so change events stop scheduling work, then destroys the light
            // data in the given transaction.
            CeaseMapping();
            LightData.Destroy(neuray);
        }
    }
}
