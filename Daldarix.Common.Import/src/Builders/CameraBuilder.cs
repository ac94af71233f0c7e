/*
 * Turns imported camera data into a CameraDataModel, optionally paired with its named animations.
 * Both public entry points end in the six-argument BuildCameraWithAnimations. That method names
 * the model and may take the aspect ratio from the environment's first textured background plate.
 * It then registers the camera's animatable properties and, only when a scene node and both
 * settings objects are given, asks the animation builder for property and transform animations
 * keyed by name. BuildCamera passes no node or settings, so it yields only the data model.
 */
namespace Daldarix.Common.Import.Builders
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using LocalizationResources.CommonResources;

    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.Asset.Import;

    using Daldarix.Common.Interfaces.Image;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.Progress;

    using Base.Types;

    using DataModel;
    using DataModel.DataModels;
    using DataModel.ViewModels;
    using IImportSettingsViewModel = Daldarix.Common.DataModel.ViewModels.IImportSettingsViewModel;
    using Float2 = Daldarix.Exchange.Common.Types.Float2;
    using Matrix34 = Daldarix.Common.Base.Types.Matrix34;

    using Exchange.Common.Types;
    using Exchange.Common.Types.Animatable;
    using Exchange.Imaging.Types;
    using Exchange.Scene;
    using Exchange.Scene.Types;

    using PropertyRegistrars;

    [Obfuscation(Exclude = true)]
    public class CameraBuilder
    {
        private readonly AnimationBuilder animationBuilder;
        private readonly IImageManager    imageManager;

        public CameraBuilder(AnimationBuilder animationBuilder, IImageManager imageManager)
        {
            this.animationBuilder = animationBuilder;
            this.imageManager     = imageManager;
        }

        /// <summary>
        /// With every context argument null, no backplate lookup or animation building happens, and
        /// properties are registered with the identity matrix.
        /// </summary>
        public CameraDataModel BuildCamera(CameraData cameraData)
        {
            var dataModelWithAnimations = this.BuildCameraWithAnimations(cameraData, null, null, null, null, null);
            return dataModelWithAnimations?.DataModel;
        }

        public DataModelWithAnimations<CameraDataModel> BuildCameraWithAnimations(SceneNodeData       sceneNodeData,
                                                                                  ImportSettings      importSettings,
                                                                                  IImportSettingsViewModel importSettingsViewModel,
                                                                                  IImportDataSourceInfo importDataSourceInfo,
                                                                                  SceneDataModel      envSceneData)
        {
            // Camera data is read from the node itself, so the node must carry it.
            return this.BuildCameraWithAnimations(sceneNodeData.CameraData, sceneNodeData, importSettings, importSettingsViewModel, importDataSourceInfo, envSceneData);
        }

        public DataModelWithAnimations<CameraDataModel> BuildCameraWithAnimations(CameraData cameraData,
                                                                                  SceneNodeData       sceneNodeData,
                                                                                  ImportSettings      importSettings,
                                                                                  IImportSettingsViewModel importSettingsViewModel,
                                                                                  IImportDataSourceInfo importDataSourceInfo,
                                                                                  SceneDataModel      envSceneData)
        {
            var dataModelWithAnimations = new DataModelWithAnimations<CameraDataModel>();

            var dataModel = new CameraDataModel();
            var sceneNodeId = sceneNodeData?.SceneNodeId;

            dataModelWithAnimations.DataModel = dataModel;
            // Name precedence is the camera's own name if non-empty, then the node's partial name,
            // then the localized default camera name; an empty camera name on a node named "Cam01"
            // gives "Cam01".
            dataModelWithAnimations.DataModel.Name = !string.IsNullOrEmpty(cameraData.Name) ? cameraData.Name : sceneNodeId?.Name.PartialName ?? CommonResource.C_Camera;
 
            // Starts empty so callers without animation context still receive a non-null
            // dictionary.
            dataModelWithAnimations.AnimationSetNameDictionary = new Dictionary<string, IAnimationDataModel>();

            // Fix up AspectRatio after looking at the backplate, if it has been requested and we can.
            if (envSceneData != null && cameraData.SetAspectFromBackplateImage)
            {
                // Only the first plate that has a texture is used; plates without one are skipped.
                var backgroundPlate = envSceneData.BackgroundPlates.FirstOrDefault(bp => bp.Texture != null);
                if (backgroundPlate != null)
                {
                    string filePath = ((UriImageHandle)backgroundPlate.Texture.AssetHandle).Uri.LocalPath;
                    // When the file is absent the camera keeps its existing aspect ratio.
                    if (File.Exists(filePath))
                    {
                        Image image = this.imageManager.LoadImage(filePath, new DummyProgressState());
                        // The loaded pixel size is written back into the caller's cameraData, so
                        // the registrar below and the caller both see it; a 1920 by 1080 plate
                        // gives Float2(1920, 1080).
                        cameraData.AspectRatio = new Float2(image.Width, image.Height);
                    }
                }
            }
            
            var dictionaries = new AnimatablePropertyDictionaries();

            // Fills the dictionaries that the animation set builder reads below; without a data
            // source, coordinates are taken unchanged through the identity matrix.
            CameraDataRegistrar.RegisterProperties(dictionaries, cameraData, importDataSourceInfo?.CoordinateSystemMatrix ?? Matrix34.Identity, dataModel);

            if (sceneNodeData != null && importSettings != null && importSettingsViewModel != null)
            {
                // One shared set name for all of this camera's animations, the model name followed
                // by the localized animation word.
                var animationSetName = $"{dataModelWithAnimations.DataModel.Name} {CommonResource.C_Animation}";
                // Replaces the empty dictionary created above.
                dataModelWithAnimations.AnimationSetNameDictionary =
                    this.animationBuilder.BuildAnimationSetNameDictionary(dictionaries, animationSetName, sceneNodeId, importSettingsViewModel);

                // Transform animations need both local transformation data on the node and
                // animation import switched on in the view model.
                if (sceneNodeData.LocalTransformationData != null && importSettingsViewModel.ImportAnimations)
                {
                    var transformAnimations = animationBuilder.BuildPositionMatrixAnimations(sceneNodeData, animationSetName);
                    foreach (var key in transformAnimations.Keys)
                    {
                        // Indexer assignment means a transform animation overwrites any property
                        // animation already stored under the same key.
                        dataModelWithAnimations.AnimationSetNameDictionary[key] = transformAnimations[key];
                    }
                }
            }

            return dataModelWithAnimations;
        }
    }
}
