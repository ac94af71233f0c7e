/*
 * Describes shadow maps as cameras with textures. IShadowMap holds a view matrix, projection
 * settings and four render targets. IShadowMapSet pairs a normal map with a cube map, builds each
 * texture kind on request, and drops or disposes them.
 */
using Daldarix.Common.Interfaces.Drawing;

using Daldarix.LorbeTra.Drawing.Low;


using SharpDX;

using BaseMatrix = Daldarix.Common.Base.Types.Matrix44;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Matrix34 = Daldarix.Common.Base.Types.Matrix34;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Exchange.Imaging;

using Daldarix.LorbeTra.Drawing.Base;
using SharpDX.Mathematics.Interop;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;


namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    public interface IShadowMap
    {
        Matrix34 ViewMatrix { get; set; }

        /// <summary>
        /// PerspectiveVFov and OrthoHeight sit side by side with CameraType, and NearPlane and
        /// FarPlane bound depth in either case.
        /// </summary>
        float PerspectiveVFov { get; set; }

        float OrthoHeight { get; set; }

        float NearPlane { get; set; }

        float FarPlane { get; set; }

        CameraTypes CameraType { get; set; }

        RenderTarget OpaqueDepthMap { get; set; }

        RenderTarget TransparentDepthMap { get; set; }

        RenderTarget TransparentColorMap { get; set; }

        RenderTarget EdgeMap { get; set; }

        /// <summary>
        /// Has no setter, unlike the camera values above, so callers read it but never assign it.
        /// </summary>
        BaseMatrix CompleteMatrix { get; }

        /// <summary>
        /// DropTexture and DisposeTexture are separate calls, mirrored on the set by DropTextures
        /// and DisposeTextures.
        /// </summary>
        void DropTexture();

        void DisposeTexture();
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IShadowMapSet
    {
        IShadowMap NormalShadowMap { get; }
        ICubeShadowMap CubeShadowMap { get; }

        /// <summary>
        /// Settable next to NormalShadowMap and CubeShadowMap, so a caller can choose which of the
        /// two applies.
        /// </summary>
        bool UseCubeMap { get; set; }

        PostProcessMaterial EdgeFilterMaterial { get; }

        void BuildShadowMapTexture();

        void BuildShadowMapTransparencyDepthTexture();

        void BuildShadowMapTransparencyColorTexture();

        void BuildCubeShadowMapTexture();

        void BuildShadowMapEdgeTexture();

        void BuildCubeShadowMapEdgeTexture();

        void DisposeTextures();

        void DropTextures();
    }
}
