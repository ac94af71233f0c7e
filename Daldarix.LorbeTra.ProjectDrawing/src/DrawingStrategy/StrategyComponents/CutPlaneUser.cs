/*
 * Turns the cut planes of a model set into clipping planes on a drawing pass.
 * SetupCutPlanesInModelSet walks the set's cut planes, skips any listed in the exclusions, and
 * hands each remaining plane to SetupCutPlaneNode. That method builds a plane from the cut plane's
 * world transform at the strategy's motion-blur sample time and adds it to the pass's drawing
 * state. The toolkit and device context are only stored by the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;


namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class CutPlaneUser
    {
        #region Fields

        private readonly IToolKit toolkit;
        private readonly IDeviceAdapterContext deviceAdapterContext;

        #endregion

        public CutPlaneUser(IToolKit toolkit, IDeviceAdapterContext deviceAdapterContext)
        {
            this.toolkit = toolkit;
            this.deviceAdapterContext = deviceAdapterContext;
        }

        #region Public Methods

        public void SetupCutPlanesInModelSet(IProjectDrawingStrategy strategy, IDrawingPass drawingPass, IModelSetDataModel modelSet,
            IList<IBaseDataModel> exclusions)

        {
            // A missing model set adds no clipping planes and does not raise an error.
            if (modelSet == null) return;

            // ToList copies the cut planes into a separate list before the loop walks it.
            var cutPlanesToUse = modelSet.CutPlanes.ToList();

            foreach (ICutPlaneDataModel cutPlaneDataModel in cutPlanesToUse)
            {
                // The exclusions list may be null, which means no cut plane is excluded.
                if (exclusions != null && exclusions.Contains(cutPlaneDataModel)) continue;
                SetupCutPlaneNode(strategy, drawingPass, cutPlaneDataModel, exclusions);
            }
        }

        public void SetupCutPlaneNode(IProjectDrawingStrategy strategy, IDrawingPass drawingPass, ICutPlaneDataModel cutPlaneDataModel,
            IList<IBaseDataModel> exclusions)
        {
            // A cut plane must be both active and enabled to clip anything.
            if (!cutPlaneDataModel.Active || !cutPlaneDataModel.Enabled ) return;

            // Taking the transform at the motion-blur sample time lets the clipping follow a
            // moving cut plane through each blur sample.
            var sampleWorldMatrix = cutPlaneDataModel.GetWorldMatrixWithMotionOffset(strategy.MotionBlurSampleTime);
            // The matrix's c vector is the plane normal and its d vector, the position, is the
            // point on the plane.
            var plane = Common.Base.GeometryMath.Plane.FromNormalAndPoint(sampleWorldMatrix.c, sampleWorldMatrix.d);
            drawingPass.DrawingState.AddClippingPlane(plane, false);
        }
        #endregion
    }
}
