/*
 * A drawing strategy that renders only manipulators. The manipulator manager is fetched from the
 * document context when the document is initialized, so DocumentInitialized must run before any
 * world or picking pass, or those calls reach a null field. World and picking passes apply the
 * current camera and then ask the manager to draw. Every other pass adds nothing, no selection
 * pass is requested and no post-processing data is supplied.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using System;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    public class ManipulatorDrawingStrategy : AProjectDrawingStrategy
    {
        /// <summary>
        /// Not readonly because it is assigned in DocumentInitialized rather than in the
        /// constructor.
        /// </summary>
        private IManipulatorManager manipulatorManager;
        private readonly CameraUser cameraUser;

        /// <summary>
        /// Only cameraUser is kept here; the other strategy components go to the base class.
        /// </summary>
        public ManipulatorDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, SceneUser sceneUser, 
            LightUser lightUser, ModelVisualization modelVisualization,
            CameraUser cameraUser,  ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {
            this.cameraUser = cameraUser;
        }

        protected override void DocumentInitialized()
        {
            manipulatorManager = DocumentContext.Get<IManipulatorManager>();
        }

        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
            // The camera is applied first so the manager draws with the current camera already set
            // on the pass.
            cameraUser.UseCurrentCamera(this, pass);
            manipulatorManager.OnDraw(this, pass, pass.FrameContext.DeviceAdapterContext);
        }

        /// <summary>
        /// No selection pass is requested, so BuildSelectionPassData below has nothing to add.
        /// </summary>
        public override bool IsSelectionPassRequired()
        {
            return false;
        }

        public override void BuildSelectionPassData(IDrawingPass pass)
        {
        }

        /// <summary>
        /// Supplies no post-processing data for this strategy.
        /// </summary>
        public override PostProcessingData GetPostProcessingData()
        {
            return null;
        }

        public override void BuildEnvironmentPassData(IDrawingPass pass, Guid environmentID)
        {
        }

        public override void BuildLocalLightingEnvironmentPassData(IDrawingPass pass, Guid environmentID)
        {
        }

        public override void BuildShadowPassData(IDrawingPass pass, Guid lightID)
        {
        }

        public override void BuildPlanarReflectionPassData(IDrawingPass pass, Guid planarReflectorID)
        {
        }

        public override void BuildPickingPassData(IDrawingPass pass)
        {
            // Picking repeats the world pass's camera-then-draw sequence, so manipulators are
            // pickable exactly as they are drawn.
            cameraUser.UseCurrentCamera(this, pass);
            manipulatorManager.OnDraw(this, pass, pass.FrameContext.DeviceAdapterContext);
        }

        public override void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part)
        {
        }
    }
}
