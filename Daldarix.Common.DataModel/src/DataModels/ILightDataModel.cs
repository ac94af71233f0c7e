/*
 * Declares the read-only properties of a light that can be animated, aimed and backed by an asset
 * handle: colour and colour temperature, attenuation, positional and directional intensity,
 * spotlight angles, area-light size, shape and dimensions, shadow and visibility flags, and a
 * profile path.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using System.Reflection;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Project.Base;

    [Obfuscation(Exclude = true)]
    public interface ILightDataModel : IAnimatableDataModel, IAimableDataModel, IAssetHandleDataModel
    {
        // color temperature attributes
        float ColorTemperature { get; }

        // light attenuation
        Float3 LightAttenuation { get; }

        // area light
        float AreaLightSize { get; }

        bool ActiveInHypershot { get; }

        // area light
        float AreaLightWidth { get; }

        // area light
        float AreaLightLength { get; }

        // area light
        float AreaLightLengthCylinder { get; }

        // area light
        float AreaLightRadiusCylinder { get; }

        Color3 Color { get; }

        float PositionalIntensity { get; }

        float DirectionalIntensity { get; }

        // spotlight things
        float SpotLightMinAngle { get; }

        /// <summary>
        /// Paired with SpotLightMinAngle, so the spotlight angle is given as a range of two floats.
        /// </summary>
        float SpotLightMaxAngle { get; }

        bool ShadowEnabled { get; }

        bool Visible { get; }

        LightTypes LightType { get; }

        AreaLightShapes AreaLightShape { get; }  

        /// <summary>
        /// The profile is referenced by an asset-handle path held as a string, not by an asset
        /// object.
        /// </summary>
        string IesProfileAssetHandlePath { get; }
    }
}
