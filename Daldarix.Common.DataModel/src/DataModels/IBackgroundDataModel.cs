/*
 * Read-only settings for a scene background: its type, color and texture, ground shadow and
 * reflection options, environment image placement such as brightness, rotation, radius and arc,
 * physical sky and grid settings, and Hdrls data. It is animatable, so it also exposes the
 * Animations collection of IAnimatableDataModel.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Project.Base;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IBackgroundDataModel : IAnimatableDataModel
    {
        Color4F BackgroundColor { get; }
        BackgroundType BackgroundType { get; }
        bool ShowInEnvironmentOnly { get; }
        float Reflectivity { get; }
        float GroundReflectionRoughness { get; }
        IInventoryTextureDataModel Texture { get; }
        float ShadowIntensity { get; }
        bool EnableGroundShadow { get; }
        bool FadedGroundShadow { get; }
        bool EnableReflection { get; }


        /// <summary>
        /// The members from here on cover image placement, sky, grid and ground culling, after the
        /// color, type, texture, shadow and reflection settings above.
        /// </summary>
        float Brightness { get; }
        float Rotation { get; }
        Color4F Color { get; }
        float Radius { get; }
        float ImageCenterHeight { get; }
        float GammaCorrection { get; }
        bool FlipImageX { get; }
        bool EnableSecretSauce { get; }
        float ArcBegin { get; }
        float ArcEnd { get; }
        bool EnablePhysicalSky { get; }
        bool EnableGrid { get; }
        float GridCellSize { get; }
        Color4F GridColor { get; }
        EnvironmentPhysicalSkyData PhysicalSkyData { get; }
        bool CullBelowGround { get; }

        /// <summary>
        /// HdrlsProjectData is held as a string, while HdrlsLinkedTextures lists texture data
        /// models kept beside it.
        /// </summary>
        string HdrlsProjectData { get; }
        IEnumerable<IInventoryTextureDataModel> HdrlsLinkedTextures { get; }
        /// <summary>
        /// CanBeLiveUpdated and AutoUpdate also appear on the background plate interface, so both
        /// kinds expose the same pair of flags.
        /// </summary>
        bool CanBeLiveUpdated { get; }
        bool CausticSamplingEnabled { get; }
        bool AutoUpdate { get; }

    }
}
