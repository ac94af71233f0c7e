using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Types.Animatable;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// A camera given by eye point, center of interest and up vector. The defaults look from +Z at the
/// origin with Y up, with a 4:3 aspect.
/// </summary>
[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class CameraData
{
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public Float3 EyePoint { get; set; }
    [DataMember]
    public Float3 CenterOfInterestPoint { get; set; }
    [DataMember]
    public Float3 UpVector { get; set; }

    /// <summary>
    /// Width and height; only their ratio matters.
    /// </summary>
    [DataMember]
    public Float2 AspectRatio { get; set; }

    /// <summary>
    /// In radians.
    /// </summary>
    [DataMember]
    public BakedAnimatableFloat VerticalFieldOfView { get; set; }

    [DataMember]
    public bool IsOrthographic { get; set; }
    /// <summary>
    /// Used only when IsOrthographic is set.
    /// </summary>
    [DataMember]
    public float OrthographicHeight { get; set; }

    /// <summary>
    /// When set, the importer replaces AspectRatio by the size of the scene's background plate
    /// image.
    /// </summary>
    [DataMember]
    public bool SetAspectFromBackplateImage { get; set; }
    [DataMember]
    public bool AllowUnderGround { get; set; }
    [DataMember]
    public bool ActivateAfterImport { get; set; }

    public CameraData()
    {
        EyePoint = new Float3(0f, 0f, 10f);
        CenterOfInterestPoint = Float3.Origin;
        UpVector = Float3.PositiveAxisY;
        AspectRatio = new Float2(4f, 3f);
        VerticalFieldOfView = new BakedAnimatableFloat { DefaultValue = 0.5f };
        OrthographicHeight = 1f;
    }
}
