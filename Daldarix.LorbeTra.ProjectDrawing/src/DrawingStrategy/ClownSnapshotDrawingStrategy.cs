/*
 * Renders a snapshot as the normal snapshot strategy does, but with one material override set on
 * the pass so that every drawing uses the ClownTest special output in place of its own material.
 */
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public class ClownSnapshotDrawingStrategy : NormalSnapshotDrawingStrategy
    {
        public ClownSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser) : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {
        }

        /// <summary>
        /// The override is set on the drawing state before the base call, so it is already in place
        /// while the base class fills in the camera, scene, lights and models for the world pass.
        /// </summary>
        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
            var outputs = new SpecialOutputMaterial();
            outputs.OutputType = MaterialDescription.SpecialOutputEnum.ClownTest;
            pass.DrawingState.MaterialOverride = outputs;

            base.BuildWorldPassData(pass, worldPassIndex);
        }
    }
}
