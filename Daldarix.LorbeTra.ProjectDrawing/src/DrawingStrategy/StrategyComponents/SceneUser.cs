/*
 * Prepares a drawing pass for a scene. It assigns the pass a lighting scene ID derived from the
 * scene and the current background, and can also add the ground grid, set the clear color and pass
 * the background and plates to BackgroundUser. The overloads end in UseScene or
 * UseSceneLightingOnly, defaulting to the strategy's current scene and to not setting the clear
 * color. The ID comes from the shared SceneIDMapping, where it is looked up first and created only
 * on a miss. As a result, the same scene and background pair keeps one ID across passes.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.LorbeTra.Drawing.Interfaces;
using System;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Pass;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class SceneUser
    {
        private readonly IToolKit toolkit;
        private readonly BackgroundUser backgroundUser;
        
        private readonly SceneIDMapping sceneMapping;
        public SceneUser(IToolKit toolkit, BackgroundUser backgroundUser, SceneIDMapping sceneMapping)
        {
            this.toolkit = toolkit;
            this.sceneMapping = sceneMapping;
            this.backgroundUser = backgroundUser;
        }

        public void UseCurrentScene(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass)
        {
            UseScene(drawingStrategy, pass, drawingStrategy.SimpleCurrents.CurrentScene);
        }

        public void UseCurrentScene(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass, bool setClear)
        {
            UseScene(drawingStrategy, pass, drawingStrategy.SimpleCurrents.CurrentScene, setClear);
        }

        public void UseCurrentSceneLightingOnly(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass)
        {
            UseSceneLightingOnly(drawingStrategy, pass, drawingStrategy.SimpleCurrents.CurrentScene);
        }

        public void UseSceneLightingOnly(IProjectDrawingStrategy strategy, IDrawingPass pass, ISceneDataModel scene)
        {
            // Lighting-only use sets just the scene ID. Without a scene or a current background,
            // the pass's SceneGuid is left as it was.
            if (scene == null)
            {
                return;
            }
            var background = strategy.SimpleCurrents.CurrentBackground;
            if(background == null)
            {
                return;
            }

            var mappingGuid = sceneMapping.FindSceneMappingID(scene, background);
            if(mappingGuid == Guid.Empty)
            {
                mappingGuid = sceneMapping.CreateSceneMappingID(scene, background);
            }
            pass.DrawingLighting.SceneGuid = mappingGuid;
        }

        public void UseScene(IProjectDrawingStrategy strategy, IDrawingPass pass, ISceneDataModel scene)
        {
            UseScene(strategy, pass, scene, false);
        }

        public void UseScene(IProjectDrawingStrategy strategy, IDrawingPass pass, ISceneDataModel scene, bool setClear)
        {
            UseScene(strategy, pass, scene, false, setClear);
        }
        public void UseScene(IProjectDrawingStrategy strategy, IDrawingPass pass, ISceneDataModel scene, bool ignorePlates, bool setClear)
        {
            // With no scene, only a warning is logged and the pass is left unchanged. With a scene
            // but no current background, the method returns before setting the scene ID.
            if (scene != null)
            {
                var backgroundData = strategy.SimpleCurrents.CurrentBackground;
                if (backgroundData == null)
                {
                    return;
                }

                var mappingGuid = sceneMapping.FindSceneMappingID(scene, backgroundData);
                if (mappingGuid == Guid.Empty)
                {
                    mappingGuid = sceneMapping.CreateSceneMappingID(scene, backgroundData);
                }
                pass.DrawingLighting.SceneGuid = mappingGuid;

                // The grid is added only when the background enables it, and BuildSceneGrid
                // further limits it to primary color passes.
                if (backgroundData.EnableGrid)
                {
                    BuildSceneGrid(pass, backgroundData);
                }
                if (setClear)
                {
                    SetClearColorFromScene(pass, backgroundData);
                }
                // Only primary color passes receive the current background and foreground plates;
                // other pass types get the background with null plates.
                if (pass.DrawingPassType == DrawingPassTypes.PrimaryColor)
                {
                    var backgroundPlateDataModel = strategy.SimpleCurrents.CurrentBackgroundPlate;
                    var foregroundPlateDataModel = strategy.SimpleCurrents.CurrentForegroundPlate;
                    backgroundUser.UseBackground(strategy, pass, backgroundData, backgroundPlateDataModel, foregroundPlateDataModel);
                }
                else
                {
                    backgroundUser.UseBackground(strategy, pass, strategy.SimpleCurrents.CurrentBackground, null, null);
                }
            }
            else
            {
                ConsoleOutput.Warning("Drawing: DrawingPassBuilderHelper: No scene!");
            }
        }

        private void BuildSceneGrid(IDrawingPass pass, IBackgroundDataModel backgroundData)
        {
            if (pass.DrawingPassType != DrawingPassTypes.PrimaryColor)
            {
                return;
            }

            var material = new ColorMaterial();
            material.Color = backgroundData.GridColor;
            // The grid mesh is scaled by the background's cell size, so changing the cell size
            // changes the grid spacing in the drawn mesh.
            var matrix = Matrix34.Scale(backgroundData.GridCellSize);
            var groundState = new DrawState();
            // Depth testing is off for the grid. After adding it, the pass's clipping planes are
            // set to include the infinite ground plane.
            groundState.EnableDepthTest = false;

            pass.DrawList.AddDrawable(material, toolkit.GridMesh, matrix, null, null, false, Guid.Empty, Guid.Empty, groundState, DrawableSubListCategories.GroundGrid);
            pass.DrawingState.IncludeInfiniteGroundPlaneInClippingPlanes = true;
        }

        private void SetClearColorFromScene(IDrawingPass drawingPass, IBackgroundDataModel backgroundData)
        {
            // White is used only when backgroundData is null.
            var backgroundColor = Color4F.White;
            if (backgroundData != null)
            {
                backgroundColor = backgroundData.BackgroundColor;
            }

            var ppdata = drawingPass.FrameContext.DrawingStrategy.GetPostProcessingData();
            var linColor = backgroundColor;
            if (ppdata != null)
            {
                var gamma = ppdata.Gamma;
                var brightness = ppdata.Brightness;
                var cameraPost = ppdata.CameraPostData;
                // With post-processing data, the color is raised to the gamma and divided by the
                // brightness. For example, gamma 2.2 and brightness 2 turn a 0.5 channel into
                // about 0.218 / 2 ≈ 0.109. Without post-processing data, the background color is
                // used as it is.
                linColor = backgroundColor.Exponentiate(gamma) * (1 / brightness);
            }
            // Alpha is forced to 0 in every case before the color is stored as the target's clear
            // color.
            linColor.a = 0;
            drawingPass.DrawingTarget.ClearColor = new Color4(linColor);
        }
    }
}
