using System.Collections.Generic;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// An image projected onto the geometry nodes in MappedGeometryNodes. The projection maps the
/// decal's unit square into space; the texture values (shift, tile, prescale, flip, rotation)
/// act on the projected coordinates.
/// </summary>
[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class DecalData
{
    /// <summary>
    /// Where the decal's transparency comes from.
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum DecalMaskType
    {
        [EnumMember] None,
        [EnumMember] Alpha,
        [EnumMember] Black,
        [EnumMember] Luminance,
        [EnumMember] Color,
        [EnumMember] Transparency,
        [EnumMember] PresenceAlphaMask,
        [EnumMember] EitherAbsenceOrPresenceAlphaMask,
        [EnumMember] SeparatePresenceMaskAndOpacity,
    }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public TextureData DecalTexture { get; set; }
    [DataMember]
    public TextureData TransparencyTexture { get; set; }
    [DataMember]
    public bool InvertTransparencyTexture { get; set; }
    [DataMember]
    public DecalMaskType MaskType { get; set; }

    [DataMember]
    public TextureData.ProceduralMappingType ProceduralMapping { get; set; }
    [DataMember]
    public TextureData.UvTransformType UvTransform { get; set; }
    [DataMember]
    public float ProjectionMappingHeight { get; set; }
    [DataMember]
    public float MaximumProjectionDepth { get; set; }

    [DataMember]
    public float ShiftS { get; set; }
    [DataMember]
    public float ShiftT { get; set; }
    [DataMember]
    public float TileS { get; set; }
    [DataMember]
    public float TileT { get; set; }
    [DataMember]
    public float PreScaleS { get; set; }
    [DataMember]
    public float PreScaleT { get; set; }
    [DataMember]
    public bool FlipS { get; set; }
    [DataMember]
    public bool FlipT { get; set; }
    [DataMember]
    public float Rotation { get; set; }

    [DataMember]
    public Matrix34 LocalSpaceProjection { get; set; }
    /// <summary>
    /// The local projection carried into world space by the mapped part's world matrix; for a
    /// detached decal the two are the same.
    /// </summary>
    [DataMember]
    public Matrix34 WorldSpaceProjection { get; set; }
    [DataMember]
    public bool IsDetached { get; set; }

    [DataMember]
    public int SortIndex { get; set; }

    [DataMember]
    public List<SceneNodeId> MappedGeometryNodes { get; private set; }

    /// <summary>
    /// Null when the decal brings no material of its own.
    /// </summary>
    [DataMember]
    public LayerElementData<MaterialData> Materials { get; set; }

    /// <summary>
    /// Defaults: no mask, unit tiling and prescale, identity projections.
    /// </summary>
    public DecalData()
    {
        MaskType = DecalMaskType.None;
        TileS = 1f;
        TileT = 1f;
        PreScaleS = 1f;
        PreScaleT = 1f;
        ProjectionMappingHeight = 1f;
        LocalSpaceProjection = Matrix34.Identity;
        WorldSpaceProjection = Matrix34.Identity;
        MappedGeometryNodes = new List<SceneNodeId>();
    }
}
