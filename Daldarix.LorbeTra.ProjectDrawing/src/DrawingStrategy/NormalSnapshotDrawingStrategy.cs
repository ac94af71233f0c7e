/*
 * Builds the world and planar reflection passes for snapshots. It sets up scene and lighting (and
 * the camera for world passes), then generates props and models between two virtual hooks.
 * Subclasses use the hooks to set a material override or a per-drawable hook on the pass state
 * that covers only the generated objects, and to clear it afterwards. With the empty default
 * hooks, props and models keep their own materials.
 */
using System;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public class NormalSnapshotDrawingStrategy : ASnapshotProjectDrawingStrategy
    {
        public NormalSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {

        }

        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
            cameraUser.UseCurrentCamera(this, pass);
            SceneUser.UseCurrentScene(this, pass);
            LightUser.UseCurrentLighting(this, pass);

            // Runs after camera, scene and lighting are set up, so whatever the hook sets applies
            // only to the props and models generated next.
            PreBuildModelsHook(pass);

            // Props are generated before models; both get the same hook state.
            ModelVisualization.GeneratePropObjects(this, pass, null);
            ModelVisualization.GenerateModelObjects(this, pass, null);

            // Must run after generation even when a subclass sets nothing, so that any state a Pre
            // hook set is removed from the pass.
            PostBuildModelsHook(pass);
        }

        public override void BuildPlanarReflectionPassData(IDrawingPass pass, Guid planarReflectorID)
        {
            // No camera is set here, unlike the world pass, and the scene is requested with false
            // as the third argument.
            SceneUser.UseCurrentScene(this, pass, false);
            LightUser.UseCurrentLighting(this, pass);
            PreBuildModelsHook(pass);

            ModelVisualization.GeneratePropObjects(this, pass, null);
            ModelVisualization.GenerateModelObjects(this, pass, null);

            PostBuildModelsHook(pass);
        }        

        /// <summary>
        /// Empty by default. Overrides set per-pass state for prop and model generation and must
        /// undo it in PostBuildModelsHook.
        /// </summary>
        protected virtual void PreBuildModelsHook(IDrawingPass pass)
        {
        }

        /// <summary>
        /// Empty by default. Overrides reset what PreBuildModelsHook set, usually by assigning null
        /// to the same drawing state member.
        /// </summary>
        protected virtual void PostBuildModelsHook(IDrawingPass pass)
        {
        }
    }
}
