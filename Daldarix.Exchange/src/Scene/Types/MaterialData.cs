/*
 * Abstract base for every material. It holds a name, a set of optional texture slots, an abstract
 * default color and an abstract copy without animations. The KnownType list lets
 * DataContractSerializer write and read each concrete subclass through MaterialData-typed
 * references, such as a LayerElementData<MaterialData> layer. A new subclass that is neither
 * listed nor known in some other way fails to serialize there. IsReference keeps one material
 * shared by several layers as a single object after a round trip.
 */
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.Exchange.Scene.Types;

[DataContract(IsReference = true)]
[KnownType(typeof(AnisotropicMaterialData))]
[KnownType(typeof(ColorMaterialData))]
[KnownType(typeof(EmissiveMaterialData))]
[KnownType(typeof(GenericMaterialData))]
[KnownType(typeof(GlassMaterialData))]
[KnownType(typeof(LambertMaterialData))]
[KnownType(typeof(MatteMaterialData))]
[KnownType(typeof(MetallicPaintMaterialData))]
[KnownType(typeof(MetalMaterialData))]
[KnownType(typeof(PaintMaterialData))]
[KnownType(typeof(PhongMaterialData))]
[KnownType(typeof(PlasticMaterialData))]
[KnownType(typeof(XRayMaterialData))]
[KnownType(typeof(GenericMdlMaterialData))]
[KnownType(typeof(PbrMaterialData))]
[KnownType(typeof(ThinFilmMaterialData))]
[KnownType(typeof(SubsurfaceMaterialData))]
[KnownType(typeof(DsPBRMaterialData))]
[System.Reflection.Obfuscation(Exclude = true)]
public abstract class MaterialData
{
    [DataMember]
    public string Name { get; set; }

    #region Texture slots
    /// <summary>
    /// No slot is set here, so each starts null. Code that reads a slot must allow for null.
    /// </summary>
    [DataMember]
    public TextureData DiffuseTextureData { get; set; }
    [DataMember]
    public TextureData SpecularTextureData { get; set; }
    [DataMember]
    public TextureData SpecularAmountTextureData { get; set; }
    [DataMember]
    public TextureData MetallicTextureData { get; set; }
    [DataMember]
    public TextureData RoughnessTextureData { get; set; }
    [DataMember]
    public TextureData DisplacementTextureData { get; set; }
    [DataMember]
    public TextureData ThinFilmThicknessTextureData { get; set; }
    [DataMember]
    public TextureData BumpTextureData { get; set; }
    [DataMember]
    public TextureData TransparencyTextureData { get; set; }
    [DataMember]
    public TextureData AnisotropicTextureData { get; set; }
    [DataMember]
    public TextureData AnisotropicRotationTextureData { get; set; }
    [DataMember]
    public TextureData SheenColorTextureData { get; set; }
    [DataMember]
    public TextureData SheenRoughnessTextureData { get; set; }
    [DataMember]
    public TextureData EmissionTextureData { get; set; }
    [DataMember]
    public TextureData ClearCoatAmountTextureData { get; set; }
    [DataMember]
    public TextureData ClearCoatNormalTextureData { get; set; }
    [DataMember]
    public TextureData ClearCoatRoughnessAmountTextureData { get; set; }

    /// <summary>
    /// Each subclass supplies its own animatable default color.
    /// </summary>
    public abstract AnimatableFloat4 DefaultColor { get; }
    #endregion

    /// <summary>
    /// Each subclass returns its own copy, typed as the base class.
    /// </summary>
    public abstract MaterialData CloneWithoutAnimations();
}
