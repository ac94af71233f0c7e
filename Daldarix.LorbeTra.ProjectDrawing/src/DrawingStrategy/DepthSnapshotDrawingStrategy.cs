/*
 * Turns the normal snapshot world pass into a depth output. It puts a SpecialOutputMaterial with
 * the DepthRange output type on the pass's drawing state and then runs the inherited world pass.
 * It overrides neither model hook, so the override is not cleared here.
 */
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;


namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public class DepthSnapshotDrawingStrategy : NormalSnapshotDrawingStrategy
    {
        public DepthSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {
           
        }

        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
            SpecialOutputMaterial sm = new SpecialOutputMaterial();
            sm.OutputType = MaterialDescription.SpecialOutputEnum.DepthRange;
            // Set before the base call, so everything the base call adds is built under this
            // override. It stays on the pass state after this method returns.
            pass.DrawingState.MaterialOverride = sm;

            base.BuildWorldPassData(pass, worldPassIndex);
        }
    }
}
