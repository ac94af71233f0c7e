/*
 * Turns a decal applied to a face of a SolidWorks model into a project DecalDataModel and records
 * it through the undo/redo manager. Build runs three steps in order: it reads the face decal
 * properties and the decal's render material into a DecalProps and adjusts it for the mapping
 * type, it creates the data model from those props, and it resolves the color texture and an
 * optional mask texture and attaches them. Textures enter the shared project inventory only when
 * they are not already there, and only newly added ones are passed on for asset acquisition. A
 * mask file found in the last step replaces the mask type chosen in the second. AddPartToDecal
 * lets an existing decal also project onto other part instances.
 */
using System;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Visualize.Implementation.Utils;
using Daldarix.Common.Base;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Import.Builders;
using Daldarix.Common.Import.Utility;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Project.Nodes;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.SolidWorksUtils;
using Float2 = Daldarix.Exchange.Common.Types.Float2;
using Float3 = Daldarix.Exchange.Common.Types.Float3;
using Matrix34 = Daldarix.Exchange.Common.Types.Matrix34;

namespace SolidWorks.Visualize.Implementation.Build
{
    /// <summary>
    /// Holds no per-decal state, so one instance can build any number of decals; every field is set
    /// once in the constructor.
    /// </summary>
    public class BuildDecal
    {
        private readonly IUndoRedoManager _undoRedoDataManager;
        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        /// <summary>
        /// Receives each texture that is newly added to the inventory, so its assets can be
        /// acquired.
        /// </summary>
        private readonly IProjectAssetAcquisitionManager _projectAssetAcquisitionManager;
        /// <summary>
        /// Resolves texture data into inventory texture models for both the color image and the
        /// mask image.
        /// </summary>
        private readonly MaterialBuilder _swMaterialBuilder;
        protected readonly IProjectCurrents _projectCurrents;

        public BuildDecal(IUndoRedoManager undoRedoDataManager, IUndoRedoDataProvider undoRedoDataProvider,
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager, MaterialBuilder swMaterialBuilder,
            IProjectCurrents projectCurrents)
        {
            _swMaterialBuilder = swMaterialBuilder;

            _undoRedoDataManager = undoRedoDataManager;
            _undoRedoDataProvider = undoRedoDataProvider;
            _projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            _projectCurrents = projectCurrents;
        }

        /// <summary>
        /// The returned model already has its textures and is already listed under the current
        /// model set's Decals reference, so callers need not register it again.
        /// </summary>
        public DecalDataModel Build(ModelDoc2 swModel, FaceDecalProperties swFaceDecalProperties, Decal decal, IPartInstanceDataModel partInstanceDataModel)
        {
            DecalProps decalProps = InitializeDecalProps(swModel, swFaceDecalProperties, decal);
            DecalDataModel decalDataModel = BuildDecalFromDecalProps(decalProps, partInstanceDataModel);
            AddDecalTextures(decalProps, decalDataModel, swModel);
            this._undoRedoDataManager.AddReference(this._projectCurrents.CurrentModelSet, "Decals", decalDataModel);
            return decalDataModel;
        }

        /// <summary>
        /// When the same part is passed for a decal that is not detached, nothing changes and the
        /// decal stays bound to its single parent part.
        /// </summary>
        public void AddPartToDecal(DecalDataModel decal, IPartInstanceDataModel partInstanceDataModel)
        {
            //if multiple parts already added, or new part added that is different than parent part...
            //"There is also the logic about EnableMultiplePartProjection that is based on other part variants -- this is the detached decal"
            if (decal.Part != partInstanceDataModel || decal.DetachedDecal)
            {
                this._undoRedoDataManager.ChangeProperty<bool>(decal, "EnableMultiplePartProjection", true);
                this._undoRedoDataManager.AddReference(decal, "OtherPartVariants", partInstanceDataModel);
            }
        }

        /// <summary>
        /// The color image is resolved from the model's path, the install folder and the user image
        /// accessor. The mask image is resolved from the color image's file name, the install
        /// folder and the model's full path. Both go through the same builder with
        /// TextureUsage.Color.
        /// </summary>
        private void AddDecalTextures(DecalProps decalProps, DecalDataModel decalDataModel, ModelDoc2 swModel)
        {
            //Find decal texture
            VizAPIUserTextureImageAccessor userImageAccessor = new VizAPIUserTextureImageAccessor(swModel);
            TextureData decalTextureData = new TextureData() {
                Source = ImageUtils.TryResolveOrExtractImage(decalProps.Texture.OriginalString, swModel.GetPathName(), 
                    SwHelpers.GetSwInstallDir(), false, userImageAccessor)
            };
            // A new empty DataModelSet is passed on each call.
            IInventoryTextureDataModel decalTexture = _swMaterialBuilder.RetrieveOrCreateTextureDataModel(new DataModelSet(), decalTextureData, TextureUsage.Color);
            decalDataModel.Texture = decalTexture;
            AddToInventory(decalTexture);
            if (decalProps.AlphaTexture != null)
            {
                TextureData decalTransparencyData = new TextureData() {
                    Source = ImageUtils.TryResolveImage(decalProps.AlphaTexture.OriginalString, 
                    Path.GetFileName(decalProps.Texture.OriginalString), SwHelpers.GetSwInstallDir(), false, Path.GetFullPath(swModel.GetPathName()))
                };
                IInventoryTextureDataModel transparencyTexture = _swMaterialBuilder.RetrieveOrCreateTextureDataModel(new DataModelSet(), decalTransparencyData, TextureUsage.Color);
                decalDataModel.TransparencyTexture = transparencyTexture;
                // Copies the invert flag that SolidWorks stores on the decal's mask.
                decalDataModel.InvertTransparencyTexture = decalProps.InvertAlphaMask;

                //Set default image mask type to alpha channel
                decalDataModel.DecalImageMaskType = DecalMaskType.AlphaMaskFromFile;

                AddToInventory(transparencyTexture);
            }
        }

        /// <summary>
        /// Inventory membership is tested by reference equality, so a texture object that is
        /// already listed is neither added again nor sent for acquisition a second time.
        /// </summary>
        private void AddToInventory(IInventoryTextureDataModel texture)
        {
            if (texture == null) return;

            if (!_undoRedoDataProvider.Project.Inventory.Textures.Any(x => x == texture))
            {
                this._undoRedoDataManager.AddReference(this._undoRedoDataProvider.Project.Inventory, "Textures",
                                                       texture);
                _projectAssetAcquisitionManager.AcquireAssets(new[] { texture });
            }
        }

        /// <summary>
        /// Builds three groups of values. DecalFaceProps is used only by the UV-mapping branch.
        /// TextureProps is an intermediate copy of render-material values. DecalProps is the
        /// result. The mapping-type switch at the end rewrites parts of DecalProps through the
        /// DecalUtils helpers.
        /// </summary>
        private DecalProps InitializeDecalProps(ModelDoc2 swModel, FaceDecalProperties swFaceDecalProperties, Decal swDecal)
        {
            // The decal is read through its render-material interface, which supplies size,
            // position, mapping type and projection vectors.
            IRenderMaterial decalRenderMaterial = (IRenderMaterial)swDecal;

            DecalFaceProps decalFaceProps = new DecalFaceProps();
            decalFaceProps.TransU = (float)swFaceDecalProperties.TextureTranslationU;
            decalFaceProps.TransV = (float)swFaceDecalProperties.TextureTranslationV;
            decalFaceProps.Mirrored = swFaceDecalProperties.TextureMirrored;
            decalFaceProps.AngleUV = (float)swFaceDecalProperties.TextureAngleUV;
            decalFaceProps.Angle = (float)swFaceDecalProperties.TextureAngle;
            decalFaceProps.TransX = (float)swFaceDecalProperties.TextureTranslationX;
            decalFaceProps.TransY = (float)swFaceDecalProperties.TextureTranslationY;

            TextureProps textureProps = new TextureProps();
            textureProps.UsesTextures = string.IsNullOrEmpty(decalRenderMaterial.TextureFilename);
            textureProps.Filename = decalRenderMaterial.TextureFilename;
            // Scale is the reciprocal of the decal size, so a width of 0.5 gives 2. A width or
            // height of zero gives infinity.
            textureProps.Scale = new Float2((float)(1.0 / decalRenderMaterial.Width), (float)(1.0 / decalRenderMaterial.Height));
            textureProps.Trans = new Float2((float)decalRenderMaterial.XPosition, (float)decalRenderMaterial.YPosition);
            // The rotation is reversed, so a SolidWorks angle of 30 becomes 330.
            textureProps.Angle = (float)(360.0 - decalRenderMaterial.RotationAngle);
            textureProps.MirrorVertical = decalRenderMaterial.HeightMirror;
            textureProps.MirrorHorizontal = decalRenderMaterial.WidthMirror;
            textureProps.FaceWidth = (float)decalRenderMaterial.FaceWidth;
            textureProps.Center = BuilderHelpers.ConvertDoubles(decalRenderMaterial.GetCenterPoint2);
            textureProps.UDir = BuilderHelpers.ConvertDoubles(decalRenderMaterial.GetUDirection2);
            textureProps.VDir = BuilderHelpers.ConvertDoubles(decalRenderMaterial.GetVDirection2);

            AxisAlignedBoundingBox modelBoundingBox = BuilderHelpers.GetBoundingBox(swModel);

            DecalProps decalProps = new DecalProps();
            decalProps.ProceduralMapping = DecalUtils.ConvertTextureMappingMode(decalRenderMaterial.MappingType);
            decalProps.UvTransform = TextureData.UvTransformType.ScaleRotateOffset;
            decalProps.TileS = (float)swFaceDecalProperties.TextureUScale;
            decalProps.TileT = (float)swFaceDecalProperties.TextureVScale;
            decalProps.ShiftS = (float)swFaceDecalProperties.TextureTranslationX;
            decalProps.ShiftT = (float)swFaceDecalProperties.TextureTranslationY;
            decalProps.FaceWidth = textureProps.FaceWidth;
            // Pre-scale equals face width times the ratio of one inch in meters to the model's
            // diagonal. For example, a face width of 2 and a diagonal of 4 inches give 2 × 1/4 =
            // 0.5. The T value repeats the S formula, so both are always equal.
            decalProps.PreScaleS = textureProps.FaceWidth * (TextureUtils.MetersPerInch / modelBoundingBox.GetDiagonalLength());
            decalProps.PreScaleT = textureProps.FaceWidth * (TextureUtils.MetersPerInch / modelBoundingBox.GetDiagonalLength());
            // A negative U scale sets FlipS, while TileS above keeps the negative value.
            decalProps.FlipS = (float)swFaceDecalProperties.TextureUScale < 0;
            decalProps.FlipT = false;
            decalProps.Rotation = (float)swFaceDecalProperties.TextureAngle;
            decalProps.Mirror = textureProps.MirrorHorizontal;
            decalProps.Center = textureProps.Center;
            decalProps.Udir = textureProps.UDir;
            decalProps.Vdir = textureProps.VDir;
            decalProps.Name = Path.GetFileNameWithoutExtension(swFaceDecalProperties.TextureFilename);
            // The Uri constructor needs an absolute path and throws UriFormatException on an empty
            // or relative file name.
            decalProps.Texture = new Uri(swFaceDecalProperties.TextureFilename);
            // A missing mask file leaves AlphaTexture null, which makes AddDecalTextures skip the
            // transparency texture.
            decalProps.AlphaTexture = string.IsNullOrEmpty(swDecal.MaskFilename) ? null : new Uri(swDecal.MaskFilename);
            decalProps.InvertAlphaMask = swDecal.MaskInvert;
            decalProps.AlphaMaskType = DecalUtils.GetDecalMaskType(swDecal.MaskType);

            // Mapping types without a case here leave the props exactly as they were filled in
            // above.
            switch (decalProps.ProceduralMapping)
            {
                case TextureData.ProceduralMappingType.Ortho:
                    DecalUtils.UpdateDecalPropsForProjectionMapping(decalProps);
                    break;
                case TextureData.ProceduralMappingType.Sphere:
                    //For Spherical Projection it's the height that determines the size of the projected decal, not the width.
                    decalProps.FaceWidth = modelBoundingBox.max.Y;
                    // The projection axes are rotated first, so the rotated Udir and Vdir are
                    // already in place when the spherical helper runs.
                    SetDecalUV(decalProps, decalRenderMaterial);
                    DecalUtils.UpdateDecalPropsForSphericalMapping(decalProps);
                    break;
                case TextureData.ProceduralMappingType.Cylinder:
                    SetDecalUV(decalProps, decalRenderMaterial);
                    DecalUtils.UpdateDecalPropsForCylindricalMapping(decalProps);
                    break;
                case TextureData.ProceduralMappingType.None:
                case TextureData.ProceduralMappingType.Planar:
                case TextureData.ProceduralMappingType.Axisymmetric:
                    decalProps.FaceWidth = 1; //Pre scales needed for UV maps is already calculated earlier.
                    // Passes the face translations, angles and the mirror flag together with the
                    // model diagonal.
                    DecalUtils.UpdateDecalPropsForUVMapping(decalProps, decalFaceProps, modelBoundingBox.GetDiagonalLength());
                    break;
            }

            return decalProps;
        }

        /// <summary>
        /// Spherical mapping replaces V with a vector perpendicular to U and the original V. It
        /// then rotates both vectors about the original V by the first angle, and afterward about
        /// world +Y by the second angle. Cylindrical mapping rotates only U. Every other mapping
        /// type writes the directions back unchanged. Angles are given in degrees and applied
        /// negated.
        /// </summary>
        private void SetDecalUV(DecalProps decalProps, IRenderMaterial decalRenderMaterial)
        {
            Float3 decalDir1 = decalProps.Udir;
            Float3 decalDir2 = decalProps.Vdir;

            if (decalProps.ProceduralMapping == TextureData.ProceduralMappingType.Sphere)
            {
                // decalProps.Vdir is not reassigned until the end of the method, so this line and
                // both rotations below use the original V direction.
                decalDir2 = Float3.Cross(decalDir1, decalProps.Vdir);
                //Handle Field Rotation angle
                Matrix34 rotation1Matrix = Matrix34.BuildRotationMatrix(-(float)(MathHelpers.DegreesToRadians(decalRenderMaterial.Direction1RotationAngle)), decalProps.Vdir);
                decalDir1 = Matrix34.Transform(rotation1Matrix, decalDir1);
                decalDir2 = Matrix34.Transform(rotation1Matrix, decalDir2);
                //Handle Normal Rotation angle
                Matrix34 rotation2Matrix = Matrix34.BuildRotationMatrix(-(float)(MathHelpers.DegreesToRadians(decalRenderMaterial.Direction2RotationAngle)), Float3.PositiveAxisY);
                decalDir1 = Matrix34.Transform(rotation2Matrix, decalDir1);
                decalDir2 = Matrix34.Transform(rotation2Matrix, decalDir2);
            }
            else if (decalProps.ProceduralMapping == TextureData.ProceduralMappingType.Cylinder)
            {
                //Handle Rotation angle
                Matrix34 rotation1Matrix = Matrix34.BuildRotationMatrix(-(float)(MathHelpers.DegreesToRadians(decalRenderMaterial.Direction1RotationAngle)), decalProps.Vdir);
                decalDir1 = Matrix34.Transform(rotation1Matrix, decalDir1);
            }

            decalProps.Udir = decalDir1;
            decalProps.Vdir = decalDir2;
        }

        /// <summary>
        /// Ortho and Planar both produce Ortho coordinate generation, and None reads the mesh's
        /// first texture-coordinate set. Only Cylinder sets a projection height, fixed at 1. The
        /// projection depth is always 100.
        /// </summary>
        public DecalDataModel BuildDecalFromDecalProps(DecalProps decalProps, IPartInstanceDataModel partInstanceWithDecal)
        {
            DecalDataModel decalDataModel = new DecalDataModel()
            {
                Name = decalProps.Name,
                Part = partInstanceWithDecal,
                LocalSpaceProjection = ExchangeBasicTypesConverter.Convert(decalProps.LocalSpaceProjection),
                MaximumProjectionDepth = 100.0f
            };

            switch (decalProps.ProceduralMapping)
            {
                case TextureData.ProceduralMappingType.Ortho:
                    decalDataModel.DecalCoordinateMapping = TextureCoordinateGenerationEnum.Ortho;
                    break;
                case TextureData.ProceduralMappingType.Sphere:
                    decalDataModel.DecalCoordinateMapping = TextureCoordinateGenerationEnum.Spherical;
                    break;
                case TextureData.ProceduralMappingType.Planar:
                    decalDataModel.DecalCoordinateMapping = TextureCoordinateGenerationEnum.Ortho;
                    break;
                case TextureData.ProceduralMappingType.Cylinder:
                    decalDataModel.DecalCoordinateMapping = TextureCoordinateGenerationEnum.CylindricalMapping;
                    decalDataModel.ProjectionMappingHeight = 1.0f;
                    break;
                case TextureData.ProceduralMappingType.Axisymmetric:
                    decalDataModel.DecalCoordinateMapping = TextureCoordinateGenerationEnum.AxisymmetricMapping;
                    break;
                case TextureData.ProceduralMappingType.None:
                    decalDataModel.DecalCoordinateMapping = TextureCoordinateGenerationEnum.MeshLookupTC_0;
                    break;
            }

            // The operations are copied out, changed and then assigned back at the end. The
            // changes therefore take effect whether TextureOperations is a value type or a
            // reference type.
            TextureOperations textureOperations = decalDataModel.TextureOperations;
            textureOperations.ShiftS = decalProps.ShiftS;
            textureOperations.ShiftT = decalProps.ShiftT;
            textureOperations.TileS = decalProps.TileS;
            textureOperations.TileT = decalProps.TileT;
            textureOperations.PreScaleS = decalProps.PreScaleS;
            textureOperations.PreScaleT = decalProps.PreScaleT;
            textureOperations.FlipS = decalProps.FlipS;
            textureOperations.FlipT = decalProps.FlipT;
            textureOperations.Rotation = decalProps.Rotation;
            // A transform type other than these two leaves the default UvTransform of the
            // operations.
            if (decalProps.UvTransform == TextureData.UvTransformType.MidrotateOffsetScale)
            {
                textureOperations.UvTransform = TextureOperations.UvTransformType.MidrotateOffsetScale;
            }
            else if (decalProps.UvTransform == TextureData.UvTransformType.ScaleRotateOffset)
            {
                textureOperations.UvTransform = TextureOperations.UvTransformType.ScaleRotateOffset;
            }
            decalDataModel.TextureOperations = textureOperations;
            // Any mask type not listed maps to None. When a mask file exists, AddDecalTextures
            // later replaces this value with AlphaMaskFromFile.
            decalDataModel.DecalImageMaskType = decalProps.AlphaMaskType switch
            {
                DecalData.DecalMaskType.Alpha => DecalMaskType.EmbeddedAlphaMask,
                DecalData.DecalMaskType.Luminance => DecalMaskType.BrightnessAsOpacity,
                DecalData.DecalMaskType.Transparency => DecalMaskType.AlphaMaskFromFile,
                _ => DecalMaskType.None
            };
            return decalDataModel;
        }

        private static void DebugPrintDecalProps(DecalProps decalProps)
        {

        }

        private static void DebugPrintTextureProps(TextureProps textureProps)
        {

        }
    }
}
