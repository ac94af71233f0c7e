/// <summary>
/// Fragment property kinds, implicitly numbered from InstanceId at 0 to SampleCount at 14;
/// inserting a member shifts every later value.
/// </summary>
public enum StellarFragmentProperty
{
    InstanceId = 0,
    Position,
    Normal,
    ShadingNormal,
    ImposterNormal,
    DenoiserNormal,
    SampledDenoiserNormal,
    DenoiserAlbedo,
    SampledDenoiserAlbedo,
    TextureCoordinate,
    Tangent,
    Bitangent,
    CustomData,
    DebugData,
    SampleCount
}
