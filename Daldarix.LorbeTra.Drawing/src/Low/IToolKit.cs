namespace Daldarix.LorbeTra.Drawing.Low {
    using Daldarix.Common.Asset.Direct3DWrapper;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Graphics.Interfaces.Draw;
    using Daldarix.Common.Graphics.Material;
    using Daldarix.Common.Interfaces.Asset;
    using System.Drawing;
    using System.Reflection;

    /// <summary>
    /// A device independent collection of side-effect-less assets that are used to visualize all 3d coming from LorbeTra.
    /// </summary>
    /// <remarks>
    /// The device-independent piece of a higher level of abstraction wrapping a common DX 11 device.  Everything utilizes the 
    /// one common device to put together the mesh-based pieces that are used by pretty much any of the drawing.  This includes
    /// default shaders and materials now that the default material is used always for rendering a mesh.
    /// </remarks>
    [Obfuscation(Exclude = true)]
    public interface IToolKit {
        /// <summary>
        /// Every mesh, texture, material and sampling table below is a shared instance, so callers
        /// read from it and never change or dispose it.
        /// </summary>
        MeshWrapper Axes { get; }

        MeshWrapper Box { get; }

        MeshWrapper ScreenQuad { get; }

        MeshWrapper ScreenCircle { get; }

        MeshWrapper FullArc { get; }

        /// <summary>
        /// One screen-aligned mesh per cube map face, picked by the face value, for drawing or
        /// filtering into that face.
        /// </summary>
        MeshWrapper GetScreenCubeFaceMesh(CubeMapFaceEnum face);

        MeshWrapper LineSquare { get; }

        MeshWrapper CubeMapQuad { get; }

        MeshWrapper CameraMesh { get; }

        MeshWrapper SphericalCameraMesh { get; }

        MeshWrapper LightMesh { get; }

        MeshWrapper LightRectangleMesh { get; }

        MeshWrapper LightDiscMesh { get; }

        MeshWrapper LightCylinderMesh { get; }

        MeshWrapper LightDirectionMesh { get; }

        MeshWrapper LightConeMesh { get; }

        MeshWrapper LineMesh { get; }

        MeshWrapper LineCubeMesh { get; }

        MeshWrapper FlatSquare { get; }

        MeshWrapper ArrowMeshNegativeZ { get; }

        MeshWrapper GridMesh { get; }

        MeshWrapper ThumbnailSphere { get; }

        MeshWrapper GroundFlatSquare { get; }

        // Textures

        ITextureWrapper EdgeSmoothingMap { get; }

        /// <summary>
        /// Settings that go with EdgeSmoothingMap, so it is sampled the same way wherever it is
        /// bound.
        /// </summary>
        TextureSettings EdgeSmoothingTextureSettings { get; }

        ITextureWrapper WhiteNoiseMap { get; }

        TextureSettings WhiteNoiseMapSettings { get; }

        ITextureWrapper WhiteNoiseVolume { get; }

        TextureSettings WhiteNoiseVolumeSettings { get; }

        ITextureWrapper White2DTexture { get; }

        ITextureWrapper WhiteCubeTexture { get; }

        ITextureWrapper WhiteVolumeTexture { get; }

        ITextureWrapper GroundShadowTex { get; }

        ITextureWrapper LockTex { get; }

        ITextureWrapper PhysicsPlayTex { get; }

        ITextureWrapper AnimatedCameraTex { get; }

        ITextureWrapper PerformanceModeTex { get; }

        /// <summary>
        /// Get a texture filled with sample directions corresponding to the solid
        /// angle (SA) that each texel covers in the environment (cube) map.
        /// </summary>
        ITextureWrapper CubeSolidAngle8Tex { get; }

        /// <summary>
        /// Get a texture filled with sample directions corresponding to the solid
        /// angle (SA) that each texel covers in the environment (cube) map.
        /// </summary>
        ITextureWrapper CubeSolidAngle32Tex { get; }

        /// <summary>
        /// Material that uses a32,r32,g32,b32 float as pixel color
        /// </summary>
        UserMaterial ColorMaterial { get; }

        /// <summary>
        /// Material that is solid white
        /// </summary>
        UserMaterial WhiteMaterial { get; }

        /// <summary>
        /// Material that is white out to 90% viewing angle then fades out
        /// </summary>
        UserMaterial WhiteTransparentMaterial { get; }

        /// <summary>
        /// Material that is solid red
        /// </summary>
        UserMaterial RedMaterial { get; }

        /// <summary>
        /// Material that is solid green
        /// </summary>
        UserMaterial GreenMaterial { get; }

        /// <summary>
        /// Material that is solid blue
        /// </summary>
        UserMaterial BlueMaterial { get; }

        /// <summary>
        /// Every mesh is rendered with a material, and this one is used when a drawable supplies
        /// none of its own.
        /// </summary>
        UserMaterial DefaultMaterial { get; }

        UserMaterial EyeShadingMaterial { get; }

        Color3 BrightColor { get; }

        Color3 DarkColor { get; }

        #region DEVICE-INDEPENDENT SAMPLING CONSTANTS

        // Multipliers
        float[] Box44Sampling { get; }

        /// <summary>
        /// Each table is a flat float array uploaded as shader constants, so its length and element
        /// order must match what the consuming shader expects.
        /// </summary>
        float[] LumFilterSampling { get; }

        float[] GaussianSampling { get; }

        float[] GaussianSamplingBilinear { get; }

        float[] GaussianSamplingBilinear5 { get; }

        float[] GaussianSamplingBilinear5Diamond { get; }

        /// <summary>
        /// Returns a shared array of normalize poisson disc samples, scale be range 0 to 1 if you want to use
        /// it to scale up a point and get to values that are between 1 and 2 distance away.
        /// </summary>
        Float2[] GetUnitPoissonSampling16();

        /// <summary>
        /// Returns a shared array of normalize poisson disc samples, scale be range 0 to 1 if you want to use
        /// it to scale up a point and get to values that are between 1 and 2 distance away.
        /// </summary>
        Float2[] GetUnitPoissonSampling32();

        /// <summary>
        /// Returns a shared array of normalize poisson disc samples, scale be range 0 to 1 if you want to use
        /// it to scale up a point and get to values that are between 1 and 2 distance away.
        /// </summary>
        Float2[] GetUnitPoissonSampling48();

        /// <summary>
        /// The _4_0 to _4_5 variants are separate tables that share one layout, so a shader can
        /// pick among them by index.
        /// </summary>
        float[] PoissonDiffuseSampling { get; }

        float[] PoissonDiffuseSampling_4_0 { get; }

        float[] PoissonDiffuseSampling_4_1 { get; }

        float[] PoissonDiffuseSampling_4_2 { get; }

        float[] PoissonDiffuseSampling_4_3 { get; }

        float[] PoissonDiffuseSampling_4_4 { get; }

        float[] PoissonDiffuseSampling_4_5 { get; }

        #endregion DEVICE-INDEPENDENT SAMPLING CONSTANTS

        /// <summary>
        /// Just a float value of up to 2048 that is sometimes used to quickly toggle between debug requirement states.
        /// </summary>
        float DebugShaderValue { get; set; }

        Font AxesFont { get; }

        /// <summary>
        /// Builds the property maps the shader constant machinery reads, so it has to run before
        /// any material drawn with these assets asks for its constants.
        /// </summary>
        void BuildShaderPropertyMaps();
    }
}
