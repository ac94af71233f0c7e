/*
 * Renders a snapshot of one model component using the current camera, scene and lighting.
 * ModelComponent chooses which component is drawn and has to be set before the world pass is
 * built. The other passes are left to the base snapshot strategy.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public class SinglePartSnapshotDrawingStrategy : ASnapshotProjectDrawingStrategy
    {
        /// <summary>
        /// The only model the world pass sets up; nothing else from the project is added to the
        /// pass.
        /// </summary>
        public IBaseDataModel ModelComponent { get; set; }

        public SinglePartSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser) : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {
        }

        /// <summary>
        /// Camera, scene and lighting are set on the pass first, from the current document state.
        /// ModelVisualization then adds the single component on top of them.
        /// </summary>
        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
            cameraUser.UseCurrentCamera(this, pass);
            SceneUser.UseCurrentScene(this, pass);
            LightUser.UseCurrentLighting(this, pass);
            ModelVisualization.SetupModelComponents(this, pass, ModelComponent);
        }
    }
}
