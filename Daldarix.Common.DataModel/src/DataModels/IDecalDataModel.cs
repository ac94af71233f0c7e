/*
 * A decal as an animatable data model positioned in the world: four mapping infos, planar,
 * spherical, cylindrical and UV, a texture and transparency texture with operations, the part it
 * sits on with other part variants and patterned parts, a material, and projection settings such
 * as depth, winding and detachment.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IDecalDataModel : IAnimatableDataModel, IWorldPositionableDataModel
    {
        MappingInfo PlanarMappingInfo { get; }
        MappingInfo SphericalMappingInfo { get; }
        MappingInfo CylindricalMappingInfo { get; }
        MappingInfo UVMappingInfo { get; }
        /// <summary>
        /// SortIndex is an int, so decals can be put in order by it.
        /// </summary>
        int SortIndex { get; }
        IInventoryTextureDataModel Texture { get; }
        TextureOperations TextureOperations { get; }
        IInventoryTextureDataModel TransparencyTexture { get; }
        bool InvertTransparencyTexture { get; }
        /// <summary>
        /// Part is a single instance, while OtherPartVariants and PatternedParts are observable
        /// collections of further part instances.
        /// </summary>
        IPartInstanceDataModel Part { get; }
        IObservableEnumerable<IPartInstanceDataModel> OtherPartVariants { get; }
        IObservableEnumerable<IPartInstanceDataModel> PatternedParts { get; }
        bool LockDecalAspectRatio { get; }
        bool EnableMultiplePartProjection { get; }
        bool EnableAutomaticReprojection { get; }
        Winding Winding { get; }
        IInventoryMaterialDataModel Material { get; }
        Matrix34 LocalSpaceProjection { get; }
        /// <summary>
        /// The coordinate mapping type is written with its full namespace instead of a using
        /// directive.
        /// </summary>
        Daldarix.Common.Interfaces.Draw.TextureCoordinateGenerationEnum DecalCoordinateMapping { get; }
        float ProjectionMappingHeight { get; }
        bool ShowDecalTexture { get; }
        bool BumpMapDecal { get; }
        float MaximumProjectionDepth { get; }
        bool DetachedDecal { get; }
        bool ProjectThroughSurfaces { get; }
        float Opacity { get; }
        DecalMaskType DecalImageMaskType { get; }
        bool EnableDecalAppearance { get; }
        bool EditDecalAppearance { get; }
        DecalFaceType DecalFacingType {  get; }
    }
}
