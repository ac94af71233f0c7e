/*
 * Creates and holds the render targets for shadow mapping: a flat shadow map with opaque depth,
 * transparent depth, transparent colour and edge targets, and a cube shadow map with a cube target
 * and a cube edge target. Each Build method creates its one target only when it is null or reports
 * itself unusable, so callers can invoke them repeatedly and pay only for the check. Sizes come
 * from the global resolution settings and are halved when the device context has shadow-map
 * downsampling enabled under memory control. Depth-like targets take a format probed by
 * GetShadowMapFormat, while colour and edge targets use fixed RGBA8. DisposeTextures and
 * DropTextures pass release on to the two map objects.
 */
using Daldarix.Common;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Pass
{

    public class ShadowMapSet : IShadowMapSet
    {

        #region Fields & Properties -----------------------------------------

        private readonly IDrawHelpers drawHelpers;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IDeviceContext deviceContext;
        /// <summary>
        /// Only stored and exposed by this class; nothing here reads it except the property, and
        /// DisposeTextures resets it to false.
        /// </summary>
        private bool useCubeMap;

        public IShadowMap NormalShadowMap => normalShadowMap;
        /// <summary>
        /// Created once and never replaced, because the field is readonly. The Build methods swap
        /// the textures inside it, so references to NormalShadowMap held elsewhere stay current.
        /// </summary>
        private readonly IShadowMap normalShadowMap = new ShadowMap();

        public ICubeShadowMap CubeShadowMap => cubeShadowMap;
        /// <summary>
        /// Also readonly. The Build methods for cube textures replace only its CubeMap and
        /// CubeMapEdge members.
        /// </summary>
        private readonly ICubeShadowMap cubeShadowMap = new CubeShadowMap();

        public bool UseCubeMap
        {
            get { return useCubeMap; }
            set { useCubeMap = value; }
        }

        public PostProcessMaterial EdgeFilterMaterial
        {
            get { return edgeFilterMaterial; }
        }
        /// <summary>
        /// Created along with the set and only handed out through EdgeFilterMaterial; this class
        /// does no setup on it.
        /// </summary>
        private readonly PostProcessMaterial edgeFilterMaterial = new PostProcessMaterial();

        #endregion

        #region Declarations ------------------------------------------------

        /// <summary>
        /// Only stores the dependencies. No texture is created until one of the Build methods is
        /// called.
        /// </summary>
        public ShadowMapSet (IGlobalDrawingSettings globalDrawingSettings, IDeviceContext deviceContext,
                             IDrawHelpers drawHelpers)
        {
            this.drawHelpers = drawHelpers;
            this.globalDrawingSettings = globalDrawingSettings;
            this.deviceContext = deviceContext;
        }

        #endregion

        #region Methods -----------------------------------------------------

        #region Create or update textures for shadow maps

        public void BuildShadowMapTexture ()
        {
            // An existing usable target is kept as is, even if the resolution setting has changed
            // since it was created. The resolution and downsampling flag are read only here, when
            // a target is recreated.
            if (normalShadowMap.OpaqueDepthMap == null || !normalShadowMap.OpaqueDepthMap.IsUsableTexture())
            {
                normalShadowMap.OpaqueDepthMap = new RenderTarget($"Shadow Map (Opaque Depth)");
                // With downsampling on, the size is integer-divided by two, so 2048 becomes 1024
                // and 1025 becomes 512.
                if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleShadowMaps))
                    normalShadowMap.OpaqueDepthMap.InitializeRenderTarget(
                        globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution / 2,
                        false, GetShadowMapFormat(), 0, deviceContext);
                else
                    normalShadowMap.OpaqueDepthMap.InitializeRenderTarget(
                        globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution,
                        false, GetShadowMapFormat(), 0, deviceContext);

                // Border addressing with a white border makes lookups outside the 0..1 range read
                // 1.0 in every channel instead of repeating edge texels. Point filtering keeps
                // stored values from being blended between texels.
                normalShadowMap.OpaqueDepthMap.TextureSettings.BorderColor = Color4.White;
                normalShadowMap.OpaqueDepthMap.TextureSettings.AddressU = TextureAddress.Border;
                normalShadowMap.OpaqueDepthMap.TextureSettings.AddressV = TextureAddress.Border;
                normalShadowMap.OpaqueDepthMap.TextureSettings.Filter = TextureFilter.MinMagMipPoint;
            }
        }

        public void BuildShadowMapTransparencyDepthTexture ()
        {
            // Same create-if-missing-or-unusable rule as the opaque depth target, with the same
            // size, downsampling and probed format.
            if (normalShadowMap.TransparentDepthMap == null ||
                !normalShadowMap.TransparentDepthMap.IsUsableTexture())
            {
                normalShadowMap.TransparentDepthMap =
                    new RenderTarget($"Shadow Map (Transparent Depth)");
                if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleShadowMaps))
                    normalShadowMap.TransparentDepthMap.InitializeRenderTarget(
                        globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution / 2,
                        false, GetShadowMapFormat(), 0, deviceContext);
                else
                    normalShadowMap.TransparentDepthMap.InitializeRenderTarget(
                        globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution,
                        false, GetShadowMapFormat(), 0, deviceContext);

                normalShadowMap.TransparentDepthMap.TextureSettings.BorderColor = Color4.White;
                normalShadowMap.TransparentDepthMap.TextureSettings.AddressU = TextureAddress.Border;
                normalShadowMap.TransparentDepthMap.TextureSettings.AddressV = TextureAddress.Border;
                normalShadowMap.TransparentDepthMap.TextureSettings.Filter = TextureFilter.MinMagMipPoint;
            }
        }

        public void BuildShadowMapTransparencyColorTexture ()
        {
            if (normalShadowMap.TransparentColorMap == null ||
                !normalShadowMap.TransparentColorMap.IsUsableTexture())
            {
                normalShadowMap.TransparentColorMap =
                    new RenderTarget($"Shadow Map (Transparent Color)");
                // Unlike the depth targets, this one always uses RGBA8 and skips format probing,
                // since it holds colour rather than depth.
                if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleShadowMaps))
                    normalShadowMap.TransparentColorMap.InitializeRenderTarget(
                        globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution / 2,
                        false, Format.R8G8B8A8_UNorm, 0, deviceContext);
                else
                    normalShadowMap.TransparentColorMap.InitializeRenderTarget(
                        globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution,
                        false, Format.R8G8B8A8_UNorm, 0, deviceContext);

                normalShadowMap.TransparentColorMap.TextureSettings.BorderColor = Color4.White;
                normalShadowMap.TransparentColorMap.TextureSettings.AddressU = TextureAddress.Border;
                normalShadowMap.TransparentColorMap.TextureSettings.AddressV = TextureAddress.Border;
                normalShadowMap.TransparentColorMap.TextureSettings.Filter = TextureFilter.MinMagMipPoint;
            }
        }

        public void BuildCubeShadowMapTexture ()
        {
            // Sized from CubeShadowMapSetting, which is separate from the flat map's resolution
            // setting. The cube initializer takes no extra numeric argument after the flag, unlike
            // the flat initializer's 0.
            if (cubeShadowMap.CubeMap == null || !cubeShadowMap.CubeMap.IsUsableTexture())
            {
                cubeShadowMap.CubeMap = new RenderTarget($"Omni-directional Shadow Map");
                if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleShadowMaps))
                    cubeShadowMap.CubeMap.InitializeCubeRenderTarget(
                        globalDrawingSettings.Resolutions.CubeShadowMapSetting.CurrentResolution / 2,
                        false, GetShadowMapFormat(), deviceContext);
                else
                    cubeShadowMap.CubeMap.InitializeCubeRenderTarget(
                        globalDrawingSettings.Resolutions.CubeShadowMapSetting.CurrentResolution,
                        false, GetShadowMapFormat(), deviceContext);

                // No BorderColor is set here, unlike the flat targets, so border sampling uses
                // whatever default TextureSettings carries.
                cubeShadowMap.CubeMap.TextureSettings.AddressU = TextureAddress.Border;
                cubeShadowMap.CubeMap.TextureSettings.AddressV = TextureAddress.Border;
                cubeShadowMap.CubeMap.TextureSettings.Filter = TextureFilter.MinMagMipPoint;
            }
        }

        public void BuildShadowMapEdgeTexture ()
        {
            if (normalShadowMap.EdgeMap == null || !normalShadowMap.EdgeMap.IsUsableTexture())
            {
                // Sized like the other flat targets but created with the fixed edge format instead
                // of the probed depth format.
                normalShadowMap.EdgeMap = new RenderTarget($"Shadow Map Edge");
                if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleShadowMaps))
                    normalShadowMap.EdgeMap.InitializeRenderTarget(
                        globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution / 2,
                        false, GetShadowMapEdgeFormat(), 0, deviceContext);
                else
                    normalShadowMap.EdgeMap.InitializeRenderTarget(
                        globalDrawingSettings.Resolutions.ShadowMapSetting.CurrentResolution,
                        false, GetShadowMapEdgeFormat(), 0, deviceContext);

                normalShadowMap.EdgeMap.TextureSettings.AddressU = TextureAddress.Border;
                normalShadowMap.EdgeMap.TextureSettings.AddressV = TextureAddress.Border;
                normalShadowMap.EdgeMap.TextureSettings.Filter = TextureFilter.MinMagMipPoint;
                normalShadowMap.EdgeMap.TextureSettings.BorderColor = Color4.White;
            }
        }

        public void BuildCubeShadowMapEdgeTexture ()
        {
            // The cube counterpart of the edge target: cube sizing, fixed edge format, and again
            // no BorderColor assignment.
            if (cubeShadowMap.CubeMapEdge == null || !cubeShadowMap.CubeMapEdge.IsUsableTexture())
            {
                cubeShadowMap.CubeMapEdge = new RenderTarget("Omni-directional Shadow Map Edge");
                if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleShadowMaps))
                    cubeShadowMap.CubeMapEdge.InitializeCubeRenderTarget(
                        globalDrawingSettings.Resolutions.CubeShadowMapSetting.CurrentResolution / 2,
                        false, GetShadowMapEdgeFormat(), deviceContext);
                else
                    cubeShadowMap.CubeMapEdge.InitializeCubeRenderTarget(
                        globalDrawingSettings.Resolutions.CubeShadowMapSetting.CurrentResolution,
                        false, GetShadowMapEdgeFormat(), deviceContext);

                cubeShadowMap.CubeMapEdge.TextureSettings.AddressU = TextureAddress.Border;
                cubeShadowMap.CubeMapEdge.TextureSettings.AddressV = TextureAddress.Border;
                cubeShadowMap.CubeMapEdge.TextureSettings.Filter = TextureFilter.MinMagMipPoint;
            }
        }

        /// <summary>
        /// Probes formats in a fixed order of preference and returns the first that drawHelpers
        /// reports it can render to. For example, if R24_UNorm_X8_Typeless is refused but R32_Float
        /// is accepted, the result is R32_Float. Each Build call probes again rather than caching
        /// the answer.
        /// </summary>
        private Format GetShadowMapFormat ()
        {
            if (drawHelpers.CanRenderTo(Format.R24_UNorm_X8_Typeless, false))
                return Format.R24_UNorm_X8_Typeless;
            if (drawHelpers.CanRenderTo(Format.R32_Float, false))
                return Format.R32_Float;
            if (drawHelpers.CanRenderTo(Format.R16_Float, false))
                return Format.R16_Float;
            if (drawHelpers.CanRenderTo(Format.R16G16_UNorm, false))
                return Format.R16G16_UNorm;
            if (drawHelpers.CanRenderTo(Format.R16G16_Float, false))
                return Format.R16G16_Float;
            if (drawHelpers.CanRenderTo(Format.R16_UNorm, false))
                return Format.R16_UNorm;
            if (drawHelpers.CanRenderTo(Format.R8_UNorm, false))
                return Format.R8_UNorm;

            // Returned without a CanRenderTo check once every probed format has been refused.
            return Format.R8G8B8A8_UNorm;
        }

        /// <summary>
        /// Static and constant, so the edge targets always use RGBA8 whatever the device supports.
        /// </summary>
        private static Format GetShadowMapEdgeFormat ()
        {
            return Format.R8G8B8A8_UNorm;
        }

        #endregion

        /// <summary>
        /// Releases both maps through their own DisposeTexture, then clears UseCubeMap so the cube
        /// flag does not outlive its textures.
        /// </summary>
        public void DisposeTextures ()
        {
            normalShadowMap.DisposeTexture();
            cubeShadowMap.DisposeTexture();
            UseCubeMap = false;
        }

        /// <summary>
        /// Hands both maps to their DropTexture. UseCubeMap keeps its value here, which is the one
        /// difference from DisposeTextures.
        /// </summary>
        public void DropTextures ()
        {
            normalShadowMap.DropTexture();
            cubeShadowMap.DropTexture();
        }

        #endregion
    }
}
