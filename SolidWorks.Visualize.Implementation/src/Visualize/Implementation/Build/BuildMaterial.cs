/*
 * Converts a SOLIDWORKS render material on a model document into an inventory material data model
 * and its intermediate MaterialData, then registers the result with the current project. Build
 * collects colors, optional DSPBR parameters and texture placement from the render material and
 * resolves a shader class. It then passes these to AppearanceUtils, TextureUtils and the injected
 * MaterialBuilder. SetUVTransScale turns size, offset and direction values into texture
 * translation, scale and axes. Initialize only clears caches on the shared TextureBuilder, so
 * callers decide when that reset happens.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Visualize.Implementation.Utils;
using SolidWorks.Visualize.Implementation.Wrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Daldarix.Common.Base.Maths;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.SolidWorksUtils;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Import.Builders;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class BuildMaterial
    {
        /// <summary>
        /// Used here only to add material and texture references to the project inventory.
        /// </summary>
        private readonly IUndoRedoManager _undoRedoDataManager;
        /// <summary>
        /// Supplies the current project; when its Project is null, Build skips all inventory
        /// bookkeeping.
        /// </summary>
        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        /// <summary>
        /// Receives each texture newly added to the inventory so its sources can be acquired.
        /// </summary>
        private readonly IProjectAssetAcquisitionManager _projectAssetAcquisitionManager;
        private readonly MaterialBuilder _swMaterialBuilder;
        /// <summary>
        /// Build never calls this builder; it is held so Initialize can clear its caches.
        /// </summary>
        private readonly TextureBuilder _swTextureBuilder;
       
        public BuildMaterial(IUndoRedoManager undoRedoDataManager, IUndoRedoDataProvider undoRedoDataProvider,
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager, MaterialBuilder swMaterialBuilder, TextureBuilder swTextureBuilder)
        {
            _swMaterialBuilder = swMaterialBuilder;
            _undoRedoDataManager = undoRedoDataManager;
            _undoRedoDataProvider = undoRedoDataProvider;
            _projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            _swTextureBuilder = swTextureBuilder;
        }

        /// <summary>
        /// Empties the texture builder's bump-map and texture-source caches, discarding whatever
        /// earlier builds left there.
        /// </summary>
        public void Initialize()
        {
            //initialize the shared cache from sw material builder
            _swTextureBuilder.BumpMapsConverted.Clear();
            _swTextureBuilder.TextureSourceCache.Clear();
        }

        /// <summary>
        /// Returns (null, null) when either argument is null. The textures map is keyed by material
        /// id; a missing entry for this material is allowed and makes SetUVTransScale fall back to
        /// the render material's own size and position. Inventory changes happen only when a
        /// project exists and the builder returns a model.
        /// </summary>
        public (IInventoryMaterialDataModel, MaterialData) Build(IModelDoc2 modelDoc, SwRenderMaterial swRenderMaterial, Dictionary<uint,Texture> textures)
        {
            if ((swRenderMaterial == null) || (modelDoc == null))
            {
                return (null, null);
            }

            var swInstallDir = SwHelpers.GetSwInstallDir();
            var materialName = swRenderMaterial.FileName;

            var dataDir = Path.Combine(swInstallDir, "data");
            // A file under the install's data folder becomes relative to it. For example,
            // "<install>\data\graphics\m.p2m" becomes "\graphics\m.p2m", keeping the leading
            // separator. The match ignores case, and files elsewhere keep their full path.
            if (!String.IsNullOrEmpty(swInstallDir) && !String.IsNullOrEmpty(materialName) && materialName.StartsWith(dataDir, StringComparison.CurrentCultureIgnoreCase))
            {
                materialName = materialName.Substring(dataDir.Length);
            }

            var materialModelName = Path.GetFileNameWithoutExtension(materialName);
            var modelFilePath = modelDoc.GetPathName();

            string materialClass = string.Empty;
            // The known-path mapping is tried first with the possibly shortened name. On a miss,
            // the shader name is read from the full, unshortened file path. An empty name leaves
            // the class as an empty string.
            if (!string.IsNullOrEmpty(materialName) && !AppearanceUtils.SwMaterialPathToRvShaderNameMapping.TryGetValue(materialName, out materialClass))
            {
                materialClass = AppearanceUtils.ReadShaderNameFromP2mFile(swRenderMaterial.FileName);
            }

            AppearanceProps appProps;
            // DSPBR data is copied into a DspbrAppearanceProps, which replaces the plain
            // AppearanceProps, so the common settings below land on whichever object was chosen.
            if (swRenderMaterial.HasDSPBRProperties)
            {
                var dspbr = swRenderMaterial.DSPBR;
                var dspbrProperties = new DspbrAppearanceProps();
                dspbrProperties.Albedo = dspbr.Albedo.ConvertColor();
                dspbrProperties.Metallic = dspbr.Metallic;
                dspbrProperties.DspbrRoughness = dspbr.Roughness;
                dspbrProperties.Anisotropy = dspbr.Anisotropy;
                dspbrProperties.AnisotropyRotation = dspbr.AnisotropyRotation;
                dspbrProperties.Transparency = dspbr.Transparency;
                dspbrProperties.CutoutOpacity = dspbr.CutoutOpacity;
                dspbrProperties.FlipFlop = dspbr.FlipFlop;
                dspbrProperties.Ior = dspbr.IndexOfRefraction;
                dspbrProperties.Specular = dspbr.Specular;
                dspbrProperties.SpecularTint = dspbr.SpecularTintColor.ConvertColor();
                dspbrProperties.SheenRoughness = dspbr.SheenRoughness;
                dspbrProperties.SheenColor = dspbr.SheenColor.ConvertColor();
                dspbrProperties.SubsurfaceAnisotropy = dspbr.SubsurfaceAnisotropy;
                dspbrProperties.EmissionColor = dspbr.EmissionColor.ConvertColor();
                dspbrProperties.EmissionValue = dspbr.EmissionValue;
                dspbrProperties.EmissionEnergyNormalization = dspbr.EmissionEnergyNormalization;
                dspbrProperties.EmissionMode = dspbr.EmissionMode;
                dspbrProperties.Clearcoat = dspbr.Clearcoat;
                dspbrProperties.ClearcoatRoughness = dspbr.ClearcoatRoughness;
                dspbrProperties.FlipFlopColor = dspbr.FlipFlopColor.ConvertColor();
                dspbrProperties.ThinWalled = dspbr.ThinWalled;
                dspbrProperties.AttenuationDistance = dspbr.AttenuationDistance;
                dspbrProperties.AttenuationColor = dspbr.AttenuationColor.ConvertColor();
                dspbrProperties.SubsurfaceColor = dspbr.SubsurfaceColor.ConvertColor();
                dspbrProperties.Translucency = dspbr.Translucency;
                dspbrProperties.TranslucencyColor = dspbr.TranslucencyColor.ConvertColor();
                dspbrProperties.AbbeNumber = dspbr.AbbeNumber;
                dspbrProperties.MaterialSubType = dspbr.SubType;
                dspbrProperties.Rv2DspbrTextureScale = dspbr.RealViewToDSPBRTextureScale;
                dspbrProperties.FlakeColor = dspbr.FlakeColor.ConvertColor();
                dspbrProperties.FlakeCoverage = dspbr.FlakeCoverage;
                dspbrProperties.FlakeRoughness = dspbr.FlakeRoughness;
                dspbrProperties.FlakeSize = dspbr.FlakeSize;
                dspbrProperties.ThinFilm = dspbr.ThinFilm;
                dspbrProperties.ThinFilmThickness = dspbr.ThinFilmThickness;
                dspbrProperties.ThinFilmIor = dspbr.ThinFilmIOR;

                dspbrProperties.AlbedoTexture = dspbr.AlbedoTexture;
                dspbrProperties.NormalTexture = dspbr.NormalTexture;
                dspbrProperties.RoughnessTexture = dspbr.RoughnessTexture;
                dspbrProperties.CutoutOpacityTexture = dspbr.CutoutOpacityTexture;
                dspbrProperties.ClearcoatNormalTexture = dspbr.ClearcoatNormalTexture;
                dspbrProperties.FlakeTexture = dspbr.FlakeTexture;
                dspbrProperties.DisplacementTexture = dspbr.DisplacementTexture;
                dspbrProperties.ThinFilmThicknessTexture = dspbr.ThinFilmThicknessTexture;

                appProps = dspbrProperties;
            }
            else
            {
                appProps = new AppearanceProps();
            }
            // These properties are set in both branches. The double-valued ones are narrowed to
            // float.
            appProps.MaterialColor = swRenderMaterial.PrimaryColor.ConvertColor();
            appProps.VisualPropsColor = swRenderMaterial.SecondaryColor.ConvertColor();
            appProps.SpecularColor = swRenderMaterial != null ? swRenderMaterial.SpecularColor.ConvertColor() : new Float3(1, 1, 1);
            appProps.BlurryReflection = swRenderMaterial == null || swRenderMaterial.BlurryReflection;
            appProps.Roughness = (float)swRenderMaterial.SpecularSpread;
            appProps.Reflectivity = (float)swRenderMaterial.Reflectivity;
            appProps.IndexOfRefraction = (float)swRenderMaterial.IndexOfRefraction;
            appProps.LuminousIntensity = (float)swRenderMaterial.Emission;
            
            appProps.MaterialId = (ulong)swRenderMaterial.MaterialId;

            // add basic material above
            var materialData = AppearanceUtils.ConvertAppearance(materialModelName, materialClass, materialName, appProps);

            // The angle is converted from radians to degrees and reversed against a full turn. For
            // example, a rotation of π/2 gives 90°, which is stored as 270.
            var textureProps = new TextureProps
            {
                UsesTextures = swRenderMaterial.UsesTextures,
                Filename = swRenderMaterial.TextureFilename,
                Angle = (float)(360 - swRenderMaterial.RotationAngle.RadiansToDegrees()),
                MirrorVertical = swRenderMaterial.HeightMirror,
                MirrorHorizontal = swRenderMaterial.WidthMirror,
                FaceWidth = swRenderMaterial.FaceWidth,
                SurfaceFinish = (SurfaceFinishShaderType) swRenderMaterial.SurfaceFinishShaderType,
                Center = swRenderMaterial.Center,

                BumpFilename = swRenderMaterial.BumpTextureFilename,
                BumpStrength = swRenderMaterial.BumpStrength,

                KnurlFileNumber = BuilderHelpers.ConvertKnurlSizeToNumber(swRenderMaterial.KnurlHeightCap),
                DimpleFileNumber =
                    BuilderHelpers.ConvertDimpleSizeToDimpleNumber(swRenderMaterial.DimpleSize),

                OffsetLatitude = swRenderMaterial.OffsetLatitude,
                OffsetLongitude = swRenderMaterial.OffsetLongitude,

                AboutAxis = swRenderMaterial.AboutAxis,
                AlongAxis = swRenderMaterial.AlongAxis,

            };

            // load texture props
            _ = textures.TryGetValue(swRenderMaterial.MaterialId, out var texture);
            // This must follow the initializer, because SetUVTransScale reads textureProps.Angle
            // for non-UV mappings.
            SetUVTransScale(swRenderMaterial, texture, textureProps, swRenderMaterial.MappingType);

            // The active configuration's scene floor width is passed to TextureUtils as a float.
            var scene = ((Configuration)modelDoc.GetActiveConfiguration()).GetScene();
            var imageAccessor = new VizAPIUserTextureImageAccessor(modelDoc);

            TextureUtils.AddTexturesToAppearance(materialData, materialClass, materialName, modelFilePath, swInstallDir,
                textureProps, imageAccessor, appProps, (float)scene.FloorWidth);

            // get the material object
            var inventoryMaterialDataModel = _swMaterialBuilder.BuildMaterial(materialData, new DataModelSet(), false);

            //if there is a owner project, then do some house keeping for the material/textures
            if (_undoRedoDataProvider.Project != null && inventoryMaterialDataModel != null)
            {
                // The material is added to the inventory's "Materials" list through the undo/redo
                // manager.
                _undoRedoDataManager.AddReference(_undoRedoDataProvider.Project.Inventory,
                    "Materials", inventoryMaterialDataModel);

                //add any new textures to the project and acquire any sources for those textures
                foreach (var t in inventoryMaterialDataModel.Textures)
                {
                    // The membership check uses ==, so a texture is added, and its assets
                    // acquired, only if that same entry is not already in the inventory. Each new
                    // texture is acquired on its own.
                    if (!_undoRedoDataProvider.Project.Inventory.Textures.Any(x => x == t))
                    {
                        _undoRedoDataManager.AddReference(_undoRedoDataProvider.Project.Inventory,
                            "Textures", t);

                        _projectAssetAcquisitionManager.AcquireAssets(new[] { t });
                    }
                }
            }

            return (inventoryMaterialDataModel, materialData);
        }

        #region private functions

        private void SetUVTransScale(SwRenderMaterial swRenderMaterial, ITexture swTexture, TextureProps textureProps,
            int mappingMode)
        {
            // The default scale is the reciprocal of the texture size. A width of 0.2 gives scaleU
            // 5, and a zero size yields an infinite scale.
            var scaleU = 1.0f / swRenderMaterial.Width;
            var scaleV = 1.0f / swRenderMaterial.Height;
            var translationU = swRenderMaterial.XPosition;
            var translationV = swRenderMaterial.YPosition;

            // To use primary rv texture and not secondary texture
            if (swTexture != null)
            {
                // A matching RealView texture replaces all four values with its own scale and
                // translation.
                scaleU = (float) swTexture.ScaleFactor;
                scaleV = (float) swTexture.VScale;
                translationU = (float) swTexture.TransX;
                translationV = (float) swTexture.TransY;
            }

            textureProps.Trans = new Float2(translationU, translationV);
            textureProps.Scale = new Float2(scaleU, scaleV);
            textureProps.UDir = swRenderMaterial.UDirection;
            textureProps.VDir = swRenderMaterial.VDirection;
            textureProps.MappingMode = mappingMode.ConvertMapping();

            // For every mapping except UV, the translation is re-expressed relative to the texture
            // centre. The half-size vector (width/2, height/2) is rotated by Angle, and the new
            // translation is that rotated offset minus the original translation.
            if (textureProps.MappingMode != TextureMappingMode.Uv)
            {
                var rotationAngle = textureProps.Angle.DegreesToRadians();

                //offsets
                var x = 1.0 / scaleU;
                var y = 1.0 / scaleV;

                // Using this formula to calculate the new relative texture translation
                var newX = (x / 2.0) * Math.Cos(rotationAngle) + (y / 2.0) * Math.Sin(rotationAngle);
                var newY = (y / 2.0) * Math.Cos(rotationAngle) - (x / 2.0) * Math.Sin(rotationAngle);

                // Recalcuate the translation
                var translationXOffset = (float)-(translationU - newX);
                var translationYOffset = (float)-(translationV - newY);

                textureProps.Trans = new Float2(translationXOffset, translationYOffset);
            }

            if (textureProps.MappingMode == TextureMappingMode.Project ||
                textureProps.MappingMode == TextureMappingMode.Cylinder)
            {
                var uDir = textureProps.UDir;
                var vDir = textureProps.VDir;

                // For projection, V is replaced by the cross product of U and the original V,
                // making it perpendicular to both. Both axes are then rotated by the negated
                // Direction1 angle about the original V, not the new one.
                if (textureProps.MappingMode == TextureMappingMode.Project)
                {
                    // cross product to form texture projection vectors ensure perpendicular
                    vDir = Float3.Cross(uDir, textureProps.VDir);

                    // apply rotation
                    var rotationMatrix = Matrix34.BuildRotationMatrix(-swRenderMaterial.Direction1RotationAngle,
                        textureProps.VDir);
                    uDir = Matrix34.Transform(rotationMatrix, uDir);
                    vDir = Matrix34.Transform(rotationMatrix, vDir);


                    // A second rotation by the negated Direction2 angle is applied about the
                    // positive Y axis to both axes.
                    var rotationMatrix2 = Matrix34.BuildRotationMatrix(-swRenderMaterial.Direction2RotationAngle,
                        Float3.PositiveAxisY);
                    uDir = Matrix34.Transform(rotationMatrix2, uDir);
                    vDir = Matrix34.Transform(rotationMatrix2, vDir);
                }

                if (textureProps.MappingMode == TextureMappingMode.Cylinder)
                {
                    // For cylinder mapping, only U is turned, by the negated AboutAxis value about
                    // the V direction.
                    var rotationMatrix = Matrix34.BuildRotationMatrix(-swRenderMaterial.AboutAxis, vDir);
                    uDir = Matrix34.Transform(rotationMatrix, uDir);
                }

                // Write-back happens only for projection and cylinder mappings; other modes keep
                // the directions copied from the render material.
                textureProps.UDir = uDir;
                textureProps.VDir = vDir;
            }
        }
        #endregion
    }
}
