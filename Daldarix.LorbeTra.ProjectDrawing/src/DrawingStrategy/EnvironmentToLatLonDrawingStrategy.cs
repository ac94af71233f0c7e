/*
 * Draws an environment map unwrapped to a latitude-longitude layout, using one full-screen quad
 * with a CubeToLatLon post-process filter. BuildWorldPassData picks the source map. If the
 * selection holds a model instance, it uses the model environment map cache keyed by that model's
 * ID for the current scene and background. Otherwise it uses the scene cache keyed by the current
 * scene and background. If no usable AverageColor map is found, the pass gets only its clear
 * color. Selection, picking and post-processing data are all turned off for this strategy.
 */
using System;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public class EnvironmentToLatLonDrawingStrategy : AProjectDrawingStrategy
    {
        /// <summary>
        /// Source of the model and scene environment map cache entries read in BuildWorldPassData.
        /// </summary>
        private readonly EnvironmentMapStorage environmentMapStorage;

        private readonly SceneIDMapping sceneIDMapping;

        /// <summary>
        /// Supplies the screen quad that carries the post-process material.
        /// </summary>
        private readonly IToolKit toolkit;

        public EnvironmentToLatLonDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, SceneUser sceneUser, LightUser lightUser, ModelVisualization modelVisualization, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, EnvironmentMapStorage environmentMapStorage, SceneIDMapping sceneIDMapping, IToolKit toolkit, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {
            this.environmentMapStorage = environmentMapStorage;
            this.toolkit = toolkit;
            this.sceneIDMapping = sceneIDMapping;
        }

        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
            // Set before any early return, so the target has this clear color even when nothing is
            // drawn.
            pass.DrawingTarget.ClearColor = new Color4((byte)0x80, (byte)0xFF, (byte)0x00, (byte)0xFF);

            IEnvironmentMapSet envMapSet = null;
            // Only the first model instance in the selection counts; with none, the scene's maps
            // are used instead.
            IModelInstanceDataModel model = FindFirstSelectedModel();
            if (model != null)
            {
                // The lookup combines the model with the current scene and background, so the same
                // model can map to different IDs under different scenes.
                Guid modelSceneGuid = ModelSceneIDMapping.FindModelSceneMappingID(model, SimpleCurrents.CurrentScene, SimpleCurrents.CurrentBackground);

                ModelEnvironmentMapBasisNodes basisNodes = new ModelEnvironmentMapBasisNodes { ModelGuid = modelSceneGuid };

                ModelEnvironmentMapCacheEntry modelEnvMapCache = environmentMapStorage.GetModelEnvironmentMapCache(basisNodes);

                envMapSet = modelEnvMapCache.EnvironmentMaps;
            }
            else
            {
                Guid sceneGuid = sceneIDMapping.FindSceneMappingID(SimpleCurrents.CurrentScene, SimpleCurrents.CurrentBackground);

                SceneEnvironmentMapBasisNodes basisNodes = new SceneEnvironmentMapBasisNodes { SceneGuid = sceneGuid };

                SceneEnvironmentMapCacheEntry sceneEnvMapCache = environmentMapStorage.GetSceneEnvironmentMapCache(basisNodes);

                envMapSet = sceneEnvMapCache.EnvironmentMaps;
            }

            // The checks run in order (set missing, AverageColor entry missing, texture not
            // usable), and short-circuiting keeps a null set or entry from being indexed or
            // called.
            if (envMapSet == null || envMapSet[EnvironmentMapTypes.AverageColor] == null || !envMapSet[EnvironmentMapTypes.AverageColor].IsUsableTexture())
            {
                return;
            }

            PostProcessMaterial postProcessMaterial = new PostProcessMaterial();
            postProcessMaterial.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CubeToLatLon;
            // Only the AverageColor map of the set is converted; the other map types are not
            // drawn.
            postProcessMaterial.PostProcessMap = envMapSet[EnvironmentMapTypes.AverageColor];

            // The identity transform leaves the screen quad as the toolkit provides it.
            pass.DrawList.AddDrawable(postProcessMaterial, toolkit.ScreenQuad, Matrix34.Identity);
        }


        /// <summary>
        /// Returns the first IModelInstanceDataModel in the selection's enumeration order. Other
        /// data model types are skipped. The result is null when the selection is null or holds no
        /// model instance.
        /// </summary>
        private IModelInstanceDataModel FindFirstSelectedModel()
        {
            if (Selection == null)
            {
                return null;
            }

            foreach (IBaseDataModel dm in Selection)
            {
                if (dm is IModelInstanceDataModel)
                {
                    // The preceding type test guarantees this cast yields a non-null value.
                    return dm as IModelInstanceDataModel;
                }
            }

            return null;
        }
        #region ISnapshotProjectDrawingStrategy Members

        /// <summary>
        /// Always false, matching the empty BuildSelectionPassData below.
        /// </summary>
        public override bool IsSelectionPassRequired()
        {
            return false;
        }

        public override void BuildSelectionPassData(IDrawingPass pass)
        {

        }

        #endregion

        #region IPostEffectsProjectDrawingStrategy Members

        /// <summary>
        /// Null means this strategy supplies no post-processing data.
        /// </summary>
        public override PostProcessingData GetPostProcessingData()
        {
            return null;
        }

        #endregion

        #region IModelPickingProjectDrawingStrategy Members

        public override void BuildPickingPassData(IDrawingPass pass)
        {

        }


        #endregion

        #region IFacePickingProjectDrawingStrategy Members

        /// <summary>
        /// Ignores the part argument and adds nothing to the pass.
        /// </summary>
        public override void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part)
        {

        }

        #endregion
    }
}
