/*
 * Reads the active configuration's scene and the sun light settings from a SolidWorks model and
 * turns them into a Visualize background and an optional background plate. Environment and
 * sunlight properties, plus a texture accessor for the model, feed
 * EnvironmentUtils.CreateEnvironmentData, whose texture descriptions become texture data models.
 * The background is built only when the environment texture resolves, and the plate only when
 * plate texture data exists and resolves. When an undo/redo data provider is present, each created
 * texture is registered in the project inventory and passed for asset acquisition.
 */
using System;
using System.Globalization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Import.Builders;
using Daldarix.Common.Project.Nodes;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.SolidWorksUtils;
using SolidWorks.Interop.sldworks;
using SolidWorks.Visualize.Implementation.Utils;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class BuildScene
    {
        private readonly IUndoRedoManager _undoRedoDataManager;
        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        private readonly IProjectAssetAcquisitionManager _projectAssetAcquisitionManager;
        private readonly MaterialBuilder _swMaterialBuilder;
        private readonly EnvironmentBuilder _swEnvironmentBuilder;
        private readonly BuildBackgroundPlate _backgroundPlateBuilder;

        public BuildScene(IUndoRedoManager undoRedoDataManager, IUndoRedoDataProvider undoRedoDataProvider, IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            MaterialBuilder swMaterialBuilder, EnvironmentBuilder swEnvironmentBuilder, BuildBackgroundPlate backgroundPlateBuilder)
        {
            _undoRedoDataManager = undoRedoDataManager;
            _undoRedoDataProvider = undoRedoDataProvider;
            _projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            _swMaterialBuilder = swMaterialBuilder;
            _swEnvironmentBuilder = swEnvironmentBuilder;
            _backgroundPlateBuilder = backgroundPlateBuilder;
        }

        /// <summary>
        /// Either element of the returned pair may be null; BuildManager treats a null background
        /// and a null plate differently.
        /// </summary>
        public (IBackgroundDataModel, IBackgroundPlateDataModel) Build(ModelDoc2 swModel)
        {
            // Holds only the textures that were actually created, so each one is registered and
            // acquired exactly once below.
            var textures = new ObservableList<IInventoryTextureDataModel>();

            var envProps = GetEnvPropsFromSWScene(swModel);
            var sunlightProps = GetSunlightPropsFromSWScene(swModel);
            var textureImageAccessor = new VizAPIUserTextureImageAccessor(swModel);
            EnvironmentData environmentData = EnvironmentUtils.CreateEnvironmentData(envProps, sunlightProps, textureImageAccessor);

            var environmentTexture = _swMaterialBuilder.RetrieveOrCreateTextureDataModel(new DataModelSet(), environmentData.EnvironmentTextureData, default(TextureUsage));

            BackgroundDataModel backgroundDm = null;
            // A null environment texture skips the background entirely, even though environment
            // data was computed.
            if (environmentTexture != null)
            {
                backgroundDm = _swEnvironmentBuilder.BuildEnvironment(environmentData);
                // Uses the X, Y and Z of the background color's default value as red, green and
                // blue, with alpha always 1.
                backgroundDm.BackgroundColor = new Color4F(environmentData.BackgroundColor.DefaultValue.X, environmentData.BackgroundColor.DefaultValue.Y, environmentData.BackgroundColor.DefaultValue.Z, 1f);
                backgroundDm.Texture = environmentTexture;
                textures.Add(environmentTexture);
            }

            BackgroundPlateDataModel backgroundPlateDm = null;
            if (environmentData.BackgroundPlateTextureData != null)
            {
                var backgroundPlateTexture = _swMaterialBuilder.RetrieveOrCreateTextureDataModel(new DataModelSet(), environmentData.BackgroundPlateTextureData, default(TextureUsage));
                if (backgroundPlateTexture != null)
                {
                    textures.Add(backgroundPlateTexture);
                    backgroundPlateDm = _backgroundPlateBuilder.Build(environmentData, backgroundPlateTexture);
                }
            }

            // With no provider the textures are still attached to the returned models but are
            // neither added to the inventory nor acquired.
            if (_undoRedoDataProvider != null)
            {
                foreach (var texture in textures)
                {
                    _undoRedoDataManager.AddReference(_undoRedoDataProvider.Project.Inventory, "Textures", texture);
                }
                _projectAssetAcquisitionManager.AcquireAssets(textures);
            }

            return (backgroundDm, backgroundPlateDm);
        }

        /// <summary>
        /// Reads from the active configuration's scene; FitToSWWindow is always true, and the
        /// background type is a direct cast of the scene's integer value.
        /// </summary>
        private EnvironmentProps GetEnvPropsFromSWScene(ModelDoc2 swModel)
        {
            Configuration activeConfiguration = swModel.GetActiveConfiguration();
            SWScene swScene = activeConfiguration.GetScene();

            return new EnvironmentProps
            {
                BackgroundEnvImage = swScene.BackgroundEnvImage,
                BackgroundImage = swScene.BackgroundImage,
                FileName = swModel.GetPathName(),
                BackgroundColor1 = BuilderHelpers.ConvertColor(swScene.BackgroundTopGradientColor),
                BackgroundColor2 = BuilderHelpers.ConvertColor(swScene.BackgroundBottomGradientColor),
                backgroundType = (BackgroundType)swScene.BackgroundType,
                SWInstallDir = SwHelpers.GetSwInstallDir(),
                FitToSWWindow = true,
                FloorShadows = swScene.FloorShadows,
                FloorReflections = swScene.FloorReflections,
                FlattenFloor = swScene.FlattenFloor,
                EnvironmentRotation = (float)swScene.EnvironmentRotation,
                EnvironmentSize = (float)swScene.EnvironmentSize
            };
        }

        /// <summary>
        /// Returns null when the sun light values cannot be read, and that null is passed on to
        /// CreateEnvironmentData.
        /// </summary>
        private SunlightProps GetSunlightPropsFromSWScene(ModelDoc2 SwModel)
        {
            ModelDocExtension extension = SwModel.Extension;

            MathVector sunDirection;
            double northLatitude, eastLongitude, timeZoneUtcOffset;
            string dateTimeText;
            if (extension.GetSunLightSourcePropertyValues(out sunDirection, out northLatitude, out eastLongitude, out timeZoneUtcOffset, out dateTimeText))
            {
                var sunlightProps = new SunlightProps();
                // Only the X and Z components of the sun direction (array indices 0 and 2) feed
                // the rotation; the vertical component is ignored.
                sunlightProps.Rotation = EnvironmentUtils.GetSunlightRotation((float)sunDirection.ArrayData[0], (float)sunDirection.ArrayData[2]);
                sunlightProps.TimeZoneUtcOffset = timeZoneUtcOffset;
                sunlightProps.NorthLatitude = northLatitude;
                sunlightProps.EastLongitude = eastLongitude;
                // The text must match month/day/four-digit-year with 12-hour time and an AM/PM
                // designator under the invariant culture, otherwise ParseExact throws a
                // FormatException and the whole build stops.
                sunlightProps.dateTime = DateTime.ParseExact(dateTimeText, "M/d/yyyy h:m:s tt", CultureInfo.InvariantCulture);

                double haze, sunDiameter;
                int groundColor;
                double skyGamma;
                // The advanced values are optional; if this call fails, haze, sun diameter, sky
                // gamma and ground color keep their SunlightProps defaults.
                if (extension.GetSunLightAdvancedPropertyValues(out haze, out sunDiameter, out groundColor, out skyGamma))
                {
                    sunlightProps.Haze = haze;
                    sunlightProps.SkyGamma = skyGamma;
                    sunlightProps.SunDia = sunDiameter;
                    // The ground color packs red in the lowest byte, then green, then blue; for
                    // example 0x00FF8040 gives R = 64, G = 128, B = 255.
                    sunlightProps.GroundColorR = (byte)(groundColor & 255);
                    sunlightProps.GroundColorG = (byte)(groundColor >> 8 & 255);
                    sunlightProps.GroundColorB = (byte)(groundColor >> 16 & 255);
                }

                // The intensity is fixed and is not read from the SolidWorks model.
                sunlightProps.SunIntensity = 50f;
                return sunlightProps;
            }

            return null;
        }
    }
}
