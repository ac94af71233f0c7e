/*
 * Keeps a per-instance cache of drawing helpers: procedural and embedded meshes, procedural and
 * embedded textures, colour and special materials, and fixed or Poisson-disk sampling arrays for
 * shaders. Each getter tests its backing field, builds the object on first use and returns that
 * same instance on later reads. The device context's lost, disposing and VRAM-cleaning events call
 * FlushMeshes and FlushTextures, which dispose the cached wrappers and null their fields, so the
 * next getter call builds a new one. Materials, the font and the sampling arrays are left
 * untouched by those flushes. BuildShaderPropertyMaps hands every public property to the shader
 * constant mapper by name and reads each value through reflection only when that constant is
 * produced. Dispose releases the named mesh and texture fields and the axes font, and acts only on
 * its first call.
 */
using System;
using System.Drawing;
using System.Reflection;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using IDeviceContext = Daldarix.Common.Interfaces.Framework.IDeviceContext;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Low
{
    /// <summary>
    /// Shared lazily built meshes, textures, materials and sampling patterns. Each getter creates
    /// its object on first access and caches it in a field. A null field means "not built yet",
    /// which is how the flush methods force a rebuild against the current device.
    /// </summary>
    public class ToolKit : IToolKit, IDisposable
    {
        /// <summary>
        /// Passed only to the procedural texture builds; meshes are initialized without it.
        /// </summary>
        private readonly IDeviceAdapterContext _deviceAdapterContext;

        /// <summary>
        /// Used only by BuildShaderPropertyMaps, which registers one property reader per public
        /// property with it.
        /// </summary>
        private readonly IShaderConstantMapper shaderConstantMapper;

        /// <summary>
        /// Source of the three events wired in the constructor, and also handed to every texture
        /// initializer, procedural or resource-based.
        /// </summary>
        private readonly IDeviceContext deviceContext;

        /// <summary>
        /// The three event subscriptions make deviceContext hold a reference to this instance for
        /// as long as they stay attached.
        /// </summary>
        public ToolKit(IDeviceAdapterContext deviceAdapterContext, IShaderConstantMapper shaderConstantMapper, IDeviceContext deviceContext)
        {
            _deviceAdapterContext = deviceAdapterContext;
            this.shaderConstantMapper = shaderConstantMapper;
            this.deviceContext = deviceContext;
            // DeviceDisposing and DeviceLost both end in the same two flushes, while CleaningVram
            // picks one, both or neither from the flags on its event arguments.
            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposing;
            deviceContext.DeviceLostEvent += deviceContext_DeviceLost;
            deviceContext.CleaningVram += deviceContext_CleaningVram;
        }

        /// <summary>
        /// Texture and mesh flags are handled independently; either, both or neither may be set.
        /// </summary>
        private void deviceContext_CleaningVram(object sender, CleaningVramEventArgs eventArgs)
        {
            // CleanTextureData disposes and nulls every cached texture, including the ones loaded
            // from embedded DDS resources, not only the procedural ones.
            if (eventArgs.CleanTextureData)
            {
                FlushTextures();
            }
            // CleanMeshData covers every mesh field and every cube-face slot that has been built.
            if (eventArgs.CleanMeshData)
            {
                FlushMeshes();
            }
        }

        /// <summary>
        /// Releases GPU-backed meshes and textures so the getters rebuild them on the next access.
        /// </summary>
        private void deviceContext_DeviceLost(object sender, EventArgs eventArgs)
        {
            // Materials, the axes font and all sampling arrays survive this call, since neither
            // flush touches them.
            FlushMeshes();
            FlushTextures();
        }

        /// <summary>
        /// Runs the same two flushes as DeviceLost, so a getter called afterwards builds a new
        /// wrapper instead of returning a disposed one.
        /// </summary>
        private void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
        {
            FlushMeshes();
            FlushTextures();
        }

        /// <summary>
        /// Built on the first read and then returned as is until a mesh flush nulls gridMesh; every
        /// mesh getter below follows this same test, build, cache and return pattern.
        /// </summary>
        public MeshWrapper GridMesh
        {
            get
            {
                if (gridMesh != null)
                {
                    return gridMesh;
                }
                gridMesh = new MeshWrapper();
                // The grid data receives 1 and a 100 × 100 Int2. Changing either only takes effect
                // after the cached grid is flushed, because an existing gridMesh is returned
                // without rebuilding.
                ProceduralGridData procMeshData = new ProceduralGridData(1f, new Int2(100, 100));
                gridMesh.InitializeProceduralMesh(ProceduralMeshType.Grid, procMeshData);
                return gridMesh;
            }
        }

        /// <summary>
        /// No parameter object is passed for the box, so its shape comes from
        /// ProceduralMeshType.Box alone.
        /// </summary>
        public MeshWrapper Box
        {
            get
            {
                if (cubeMesh != null)
                {
                    return cubeMesh;
                }
                cubeMesh = new MeshWrapper();
                cubeMesh.InitializeProceduralMesh(ProceduralMeshType.Box, null);
                return cubeMesh;
            }
        }

        /// <summary>
        /// Uses the same Sphere type as LightMesh but passes 2 instead of 1, and also attaches a
        /// texture coordinate mapping. The two are separate instances, so flushing or changing one
        /// does not affect the other's settings.
        /// </summary>
        public MeshWrapper ThumbnailSphere
        {
            get
            {
                if (sphere != null)
                {
                    return sphere;
                }
                sphere = new MeshWrapper();
                sphere.InitializeProceduralMesh(ProceduralMeshType.Sphere, new ProceduralSphereData(2f));
                var textureCoordinateMappingOrtho = new TextureCoordinateMappingOrtho();
                // The three axis vectors are unit length and mutually perpendicular. For example,
                // 0.707² + 0.707² ≈ 1, and the first two dot to 0.408 − 0.408 = 0. The mapping
                // therefore reorients the sphere's texture projection without scaling or shearing.
                textureCoordinateMappingOrtho.TexGenTransformInverse = new Matrix34(-new Float3(0.707f, 0f, 0.707f), new Float3(-0.577f, -0.577f, 0.577f), -new Float3(-0.408f, 0.816f, 0.408f), Float3.Origin);
                // The mapping is added only after InitializeProceduralMesh has produced the mesh.
                // After a flush, this getter sets up the mapping again for the new mesh.
                sphere.TextureCoordinateMappingSet.AddMappingToAllChannels(textureCoordinateMappingOrtho, true);
                return sphere;
            }
        }

        /// <summary>
        /// Axis mesh built from ProceduralAxisData with 1; disposed and rebuilt through the axes
        /// field like the other meshes.
        /// </summary>
        public MeshWrapper Axes
        {
            get
            {
                if (axes != null)
                {
                    return axes;
                }
                axes = new MeshWrapper();
                axes.InitializeProceduralMesh(ProceduralMeshType.Axis, new ProceduralAxisData(1f));
                return axes;
            }
        }

        /// <summary>
        /// No parameter object; the shape is fixed by the ScreenQuad type. The cached quad is
        /// shared by every caller that reads this property.
        /// </summary>
        public MeshWrapper ScreenQuad
        {
            get
            {
                if (screenQuad != null)
                {
                    return screenQuad;
                }
                screenQuad = new MeshWrapper();
                screenQuad.InitializeProceduralMesh(ProceduralMeshType.ScreenQuad, null);
                return screenQuad;
            }
        }

        /// <summary>
        /// A circle with a custom Transform plus an orthographic texture mapping. The transform is
        /// set on the data object before InitializeProceduralMesh reads it.
        /// </summary>
        public MeshWrapper ScreenCircle
        {
            get
            {
                if (screenCircle != null)
                {
                    return screenCircle;
                }
                screenCircle = new MeshWrapper();
                var proceduralCircleData = new ProceduralCircleData(1f);
                proceduralCircleData.Transform = new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.NegYAxis, Float3.Origin);
                screenCircle.InitializeProceduralMesh(ProceduralMeshType.Circle, proceduralCircleData);
                // The texture mapping shares its first two axes with the circle transform above;
                // changing one side alone shifts texture coordinates on this mesh.
                screenCircle.TextureCoordinateMappingSet.AddMappingToAllChannels(new TextureCoordinateMappingOrtho(new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.YAxis, Float3.Origin)), true);
                return screenCircle;
            }
        }

        /// <summary>
        /// Only this arc is cached. A caller needing a partial sweep must build its own mesh,
        /// because this field always holds the full turn.
        /// </summary>
        public MeshWrapper FullArc
        {
            get
            {
                if (fullArc != null)
                {
                    return fullArc;
                }
                // The arc sweeps from 0 to 2π radians, a full turn.
                var procMeshData = new ProceduralArcData(0.6f, 0f, (float)Math.PI * 2f);
                fullArc = new MeshWrapper();
                fullArc.InitializeProceduralMesh(ProceduralMeshType.Arc, procMeshData);
                return fullArc;
            }
        }

        /// <summary>
        /// One cached mesh per face. (int)face indexes a six-slot array, so a value outside 0..5
        /// throws IndexOutOfRangeException.
        /// </summary>
        public MeshWrapper GetScreenCubeFaceMesh(CubeMapFaceEnum face)
        {
            // The array slot is the whole cache for one face: an empty slot is filled on the first
            // request and FlushMeshes empties it again. Each face gets data built from its own
            // enum value, so the six slots hold six different meshes that are built independently.
            if (screenCubeFaces[(int)face] == null)
            {
                screenCubeFaces[(int)face] = new MeshWrapper();
                screenCubeFaces[(int)face].InitializeProceduralMesh(ProceduralMeshType.ScreenCubeFace, new ProceduralScreenCubeFaceData(face));
            }
            return screenCubeFaces[(int)face];
        }

        /// <summary>
        /// Uses the Line type with null data, unlike LineMesh, which passes an explicit segment.
        /// The two therefore come from the same procedural type but different inputs.
        /// </summary>
        public MeshWrapper LineSquare
        {
            get
            {
                if (lineSquare != null)
                {
                    return lineSquare;
                }
                lineSquare = new MeshWrapper();
                lineSquare.InitializeProceduralMesh(ProceduralMeshType.Line, null);
                return lineSquare;
            }
        }

        /// <summary>
        /// No parameter object; the CubeMapQuad type alone decides the geometry.
        /// </summary>
        public MeshWrapper CubeMapQuad
        {
            get
            {
                if (cubeMapQuad != null)
                {
                    return cubeMapQuad;
                }
                cubeMapQuad = new MeshWrapper();
                cubeMapQuad.InitializeProceduralMesh(ProceduralMeshType.CubeMapQuad, null);
                return cubeMapQuad;
            }
        }

        public MeshWrapper CameraMesh
        {
            get
            {
                if (cameraMesh != null)
                {
                    return cameraMesh;
                }
                // Loaded from an embedded resource of this assembly rather than generated. Any
                // failure to find or parse it surfaces on this first read, not when the ToolKit is
                // constructed.
                cameraMesh = new MeshWrapper();
                // The resource name must match the embedded manifest name exactly.
                cameraMesh.InitializeFromResource(Assembly.GetExecutingAssembly(), "Daldarix.LorbeTra.Drawing.Resources.camera.luxt");
                return cameraMesh;
            }
        }

        public MeshWrapper SphericalCameraMesh
        {
            get
            {
                if (sphericalCameraMesh != null)
                {
                    return sphericalCameraMesh;
                }
                sphericalCameraMesh = new MeshWrapper();
                // Loaded the same way as CameraMesh, from a second embedded resource whose name
                // has a different extension. It is reloaded after each mesh flush.
                sphericalCameraMesh.InitializeFromResource(Assembly.GetExecutingAssembly(), "Daldarix.LorbeTra.Drawing.Resources.spherical-camera.bmd");
                return sphericalCameraMesh;
            }
        }

        /// <summary>
        /// Same Sphere type as ThumbnailSphere but a separate instance that passes 1 and carries no
        /// texture mapping.
        /// </summary>
        public MeshWrapper LightMesh
        {
            get
            {
                if (lightMesh != null)
                {
                    return lightMesh;
                }
                lightMesh = new MeshWrapper();
                lightMesh.InitializeProceduralMesh(ProceduralMeshType.Sphere, new ProceduralSphereData(1f));
                return lightMesh;
            }
        }

        public MeshWrapper LightRectangleMesh
        {
            get
            {
                if (lightRectangleMesh != null)
                {
                    return lightRectangleMesh;
                }
                lightRectangleMesh = new MeshWrapper();
                // Default plane data, rotated by its Transform. The rotation is set before
                // InitializeProceduralMesh reads the data, so it is part of the generated geometry
                // rather than applied at draw time.
                ProceduralPlaneData proceduralMeshData = new ProceduralPlaneData();
                // -π/2 radians is -90° about X.
                proceduralMeshData.Transform = Matrix34.RotationX(-(float)Math.PI / 2f);
                lightRectangleMesh.InitializeProceduralMesh(ProceduralMeshType.Plane, proceduralMeshData);
                return lightRectangleMesh;
            }
        }

        public MeshWrapper LightDiscMesh
        {
            get
            {
                if (lightDiscMesh != null)
                {
                    return lightDiscMesh;
                }
                lightDiscMesh = new MeshWrapper();
                var proceduralCircleData = new ProceduralCircleData(1f);
                // The same -90° X rotation as LightRectangleMesh, applied here to a circle built
                // with 1 instead of to a plane.
                proceduralCircleData.Transform = Matrix34.RotationX(-(float)Math.PI / 2f);
                lightDiscMesh.InitializeProceduralMesh(ProceduralMeshType.Circle, proceduralCircleData);
                return lightDiscMesh;
            }
        }

        public MeshWrapper LightCylinderMesh
        {
            get
            {
                if (lightCylinderMesh != null)
                {
                    return lightCylinderMesh;
                }
                lightCylinderMesh = new MeshWrapper();
                var proceduralCylinderData = new ProceduralCylinderData(1f, 1f);
                // Compose receives three Float3 values: (-0.5, 0, 0), (1, 1, 1) and (0, 0, -π/2).
                // The last one carries a quarter turn of -90° in its Z component.
                proceduralCylinderData.Transform = Matrix34.Compose(new Float3(-0.5f, 0f, 0f), new Float3(1f, 1f, 1f), new Float3(0f, 0f, -(float)Math.PI / 2f));
                lightCylinderMesh.InitializeProceduralMesh(ProceduralMeshType.Cylinder, proceduralCylinderData);
                return lightCylinderMesh;
            }
        }

        public MeshWrapper LightDirectionMesh
        {
            get
            {
                if (lightDirMesh != null)
                {
                    return lightDirMesh;
                }
                lightDirMesh = new MeshWrapper();
                // A combination is generated into one mesh from a list of procedurals added in
                // order: first a sphere, then an arrow.
                ProceduralCombinationData procMeshData = new ProceduralCombinationData();
                // null keeps the sphere's default parameters inside the combination.
                procMeshData.AddProcedural(ProceduralMeshType.Sphere, null);
                // Arrow parameters 0.6, 0.3, 1.8 and 4.8. ArrowMeshNegativeZ instead uses a
                // default-constructed arrow with the same -90° X rotation.
                ProceduralArrowData procResource = new ProceduralArrowData(0.6f, 0.3f, 1.8f, 4.8f);
                procResource.Transform = Matrix34.RotationX(-(float)Math.PI / 2f);
                procMeshData.AddProcedural(ProceduralMeshType.Arrow, procResource);
                lightDirMesh.InitializeProceduralMesh(ProceduralMeshType.Combination, procMeshData);
                return lightDirMesh;
            }
        }

        public MeshWrapper LightConeMesh
        {
            get
            {
                if (lightConeMesh != null)
                {
                    return lightConeMesh;
                }
                lightConeMesh = new MeshWrapper();
                var proceduralConeData = new ProceduralConeData(5f, 5f);
                // The fourth Matrix34 argument, which is Float3.Origin in the other meshes here,
                // is (0, 0, -5). That is the same 5 that is passed to the cone data.
                proceduralConeData.Transform = new Matrix34(Float3.NegYAxis, Float3.ZAxis, Float3.XAxis, new Float3(0.0, 0.0, -5.0));
                lightConeMesh.InitializeProceduralMesh(ProceduralMeshType.Cone, proceduralConeData);
                return lightConeMesh;
            }
        }

        public MeshWrapper LineMesh
        {
            get
            {
                if (lineMesh != null)
                {
                    return lineMesh;
                }
                lineMesh = new MeshWrapper();
                // One segment from the origin to Float3.ZAxis. LineSquare uses the same Line type
                // without any segment data.
                lineMesh.InitializeProceduralMesh(ProceduralMeshType.Line, new ProceduralLineData(Float3.Origin, Float3.ZAxis));
                return lineMesh;
            }
        }

        public MeshWrapper LineCubeMesh
        {
            get
            {
                if (lineCubeMesh != null)
                {
                    return lineCubeMesh;
                }
                lineCubeMesh = new MeshWrapper();
                // No parameter object; the LineBox type defines the wireframe cube.
                lineCubeMesh.InitializeProceduralMesh(ProceduralMeshType.LineBox, null);
                return lineCubeMesh;
            }
        }

        public MeshWrapper FlatSquare
        {
            get
            {
                if (flatSquare != null)
                {
                    return flatSquare;
                }
                flatSquare = new MeshWrapper();
                // The plane equation with normal +Y and offset 0 gives a plane through the origin;
                // Float2(1, 1) is the second argument to the plane data.
                flatSquare.InitializeProceduralMesh(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalizedPlaneEquation(Float3.YAxis, 0f), new Float2(1f, 1f)));
                return flatSquare;
            }
        }

        public MeshWrapper ArrowMeshNegativeZ
        {
            get
            {
                if (arrowMeshNegativeZ != null)
                {
                    return arrowMeshNegativeZ;
                }
                arrowMeshNegativeZ = new MeshWrapper();
                // Default arrow data, turned -90° about X through Transform before generation.
                ProceduralArrowData procMeshData = new ProceduralArrowData();
                procMeshData.Transform = Matrix34.RotationX(-(float)Math.PI / 2f);
                arrowMeshNegativeZ.InitializeProceduralMesh(ProceduralMeshType.Arrow, procMeshData);
                return arrowMeshNegativeZ;
            }
        }

        public MeshWrapper GroundFlatSquare
        {
            get
            {
                if (groundFlatSquare != null)
                {
                    return groundFlatSquare;
                }
                groundFlatSquare = new MeshWrapper();
                // A GroundPlane type with 1 as its data; it is a separate mesh and field from
                // FlatSquare, which uses the Plane type.
                var procMeshData = new ProceduralGroundPlaneData(1f);
                groundFlatSquare.InitializeProceduralMesh(ProceduralMeshType.GroundPlane, procMeshData);
                return groundFlatSquare;
            }
        }

        public ITextureWrapper CubeSolidAngle8Tex
        {
            get
            {
                if (cubeSolidAngle8Tex != null)
                {
                    return cubeSolidAngle8Tex;
                }
                // Unlike meshes, procedural textures receive both the adapter context and the
                // device context. This one is 8 × 8; CubeSolidAngle32Tex uses the same lookup type
                // at 32 × 32.
                cubeSolidAngle8Tex = new TextureWrapper();
                ProceduralTextureData proceduralTextureData = new ProceduralTextureData(new Int2(8, 8));
                cubeSolidAngle8Tex.InitializeProcedural(_deviceAdapterContext, ProceduralTextureType.CubeMapDifferentialSolidAngleLookup, proceduralTextureData, deviceContext);
                return cubeSolidAngle8Tex;
            }
        }

        public ITextureWrapper CubeSolidAngle32Tex
        {
            get
            {
                if (cubeSolidAngle32Tex != null)
                {
                    return cubeSolidAngle32Tex;
                }
                cubeSolidAngle32Tex = new TextureWrapper();
                ProceduralTextureData proceduralTextureData = new ProceduralTextureData(new Int2(32, 32));
                // A separate 32 × 32 texture with its own field, so both sizes can be cached and
                // flushed independently.
                cubeSolidAngle32Tex.InitializeProcedural(_deviceAdapterContext, ProceduralTextureType.CubeMapDifferentialSolidAngleLookup, proceduralTextureData, deviceContext);
                return cubeSolidAngle32Tex;
            }
        }

        public ITextureWrapper EdgeSmoothingMap
        {
            get
            {
                if (edgeSmoothingMap != null)
                {
                    return edgeSmoothingMap;
                }
                edgeSmoothingMap = new TextureWrapper();
                // The data uses the two-argument form with false. A flush disposes and rebuilds
                // this texture like any other.
                ProceduralTextureData proceduralTextureData = new ProceduralTextureData(new Int2(8, 8), false);
                edgeSmoothingMap.InitializeProcedural(_deviceAdapterContext, ProceduralTextureType.EdgeSmoothing, proceduralTextureData, deviceContext);
                return edgeSmoothingMap;
            }
        }

        /// <summary>
        /// A new TextureSettings object is returned on every call, so callers may change it without
        /// affecting others. With Border addressing, coordinates outside [0, 1] read the black
        /// border colour.
        /// </summary>
        public TextureSettings EdgeSmoothingTextureSettings
        {
            get
            {
                // Filter is left at its TextureSettings default; only the border colour and U/V
                // addressing are set.
                TextureSettings textureSettings = new TextureSettings();
                textureSettings.BorderColor = Color4.Black;
                textureSettings.AddressU = TextureAddress.Border;
                textureSettings.AddressV = TextureAddress.Border;
                return textureSettings;
            }
        }

        public ITextureWrapper WhiteNoiseMap
        {
            get
            {
                if (whiteNoiseMap != null)
                {
                    return whiteNoiseMap;
                }
                whiteNoiseMap = new TextureWrapper();
                // 1024 × 1024 with no mip chain.
                ProceduralNoiseData procTexData = new ProceduralNoiseData(new Int2(1024, 1024));
                // GenerateMipMaps is changed after construction but before InitializeProcedural
                // reads the data, so the order of these two lines matters.
                procTexData.GenerateMipMaps = false;
                whiteNoiseMap.InitializeProcedural(_deviceAdapterContext, ProceduralTextureType.WhiteNoise, procTexData, deviceContext);
                return whiteNoiseMap;
            }
        }

        /// <summary>
        /// A fresh instance per call. Wrap lets noise coordinates tile past 1.
        /// </summary>
        public TextureSettings WhiteNoiseMapSettings
        {
            get
            {
                // Same U/V wrap as WhiteNoiseVolumeSettings; only the filter differs.
                TextureSettings textureSettings = new TextureSettings();
                textureSettings.AddressU = TextureAddress.Wrap;
                textureSettings.AddressV = TextureAddress.Wrap;
                textureSettings.Filter = TextureFilter.MinMagMipLinear;
                return textureSettings;
            }
        }

        public ITextureWrapper WhiteNoiseVolume
        {
            get
            {
                if (whiteNoiseVolume != null)
                {
                    return whiteNoiseVolume;
                }
                whiteNoiseVolume = new TextureWrapper();
                // 128 × 128 with Volumed set; no mips.
                ProceduralNoiseData proceduralNoiseData = new ProceduralNoiseData(new Int2(128, 128));
                proceduralNoiseData.GenerateMipMaps = false;
                // Volumed is set before InitializeProcedural, which receives the configured data
                // through procTexData.
                proceduralNoiseData.Volumed = true;
                // procTexData holds the finished configuration; nothing changes it after this
                // point.
                ProceduralNoiseData procTexData = proceduralNoiseData;
                whiteNoiseVolume.InitializeProcedural(_deviceAdapterContext, ProceduralTextureType.WhiteNoise, procTexData, deviceContext);
                return whiteNoiseVolume;
            }
        }

        /// <summary>
        /// A fresh instance per call; point filtering, unlike the linear filtering of the 2D noise.
        /// </summary>
        public TextureSettings WhiteNoiseVolumeSettings
        {
            get
            {
                // Only U and V addressing are set here, the same two as the 2D noise settings.
                TextureSettings textureSettings = new TextureSettings();
                textureSettings.AddressU = TextureAddress.Wrap;
                textureSettings.AddressV = TextureAddress.Wrap;
                textureSettings.Filter = TextureFilter.MinMagMipPoint;
                return textureSettings;
            }
        }

        public ITextureWrapper White2DTexture
        {
            get
            {
                if (white2d != null)
                {
                    return white2d;
                }
                white2d = new TextureWrapper();
                // The same white 8 × 8 data as WhiteCubeTexture, differing only in the final flag.
                ProceduralFlatColorData procTexData = new ProceduralFlatColorData(new Color4(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue), new Int2(8, 8), false);
                white2d.InitializeProcedural(_deviceAdapterContext, ProceduralTextureType.FlatColor, procTexData, deviceContext);
                return white2d;
            }
        }

        public ITextureWrapper WhiteCubeTexture
        {
            get
            {
                if (whiteCube != null)
                {
                    return whiteCube;
                }
                whiteCube = new TextureWrapper();
                // Same colour and 8 × 8 size as White2DTexture, with true as the final flag; each
                // has its own field and is rebuilt separately after a flush.
                ProceduralFlatColorData procTexData = new ProceduralFlatColorData(new Color4(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue), new Int2(8, 8), true);
                whiteCube.InitializeProcedural(_deviceAdapterContext, ProceduralTextureType.FlatColor, procTexData, deviceContext);
                return whiteCube;
            }
        }

        public ITextureWrapper WhiteVolumeTexture
        {
            get
            {
                if (whiteVolumeTexture != null)
                {
                    return whiteVolumeTexture;
                }
                whiteVolumeTexture = new TextureWrapper();
                // A 1 × 1 white volume.
                ProceduralFlatColorData procTexData = new ProceduralFlatColorData(Color4.White, new Int2(1, 1));
                procTexData.Volumed = true;
                whiteVolumeTexture.InitializeProcedural(_deviceAdapterContext, ProceduralTextureType.FlatColor, procTexData, deviceContext);
                return whiteVolumeTexture;
            }
        }

        public ITextureWrapper GroundShadowTex
        {
            get
            {
                if (groundShadowTex != null)
                {
                    return groundShadowTex;
                }
                groundShadowTex = new TextureWrapper();
                // The resource name must match the embedded manifest name exactly, including the
                // namespace prefix.
                groundShadowTex.InitializeFromResourceHandle(Assembly.GetExecutingAssembly(), "Daldarix.LorbeTra.Drawing.Resources.softshad.dds", deviceContext);
                return groundShadowTex;
            }
        }

        public ITextureWrapper LockTex
        {
            get
            {
                if (lockTex != null)
                {
                    return lockTex;
                }
                lockTex = new TextureWrapper();
                // Loaded the same way as GroundShadowTex. Each DDS resource has its own field and
                // is reloaded from the assembly after every texture flush.
                lockTex.InitializeFromResourceHandle(Assembly.GetExecutingAssembly(), "Daldarix.LorbeTra.Drawing.Resources.lock.dds", deviceContext);
                return lockTex;
            }
        }

        public ITextureWrapper PhysicsPlayTex
        {
            get
            {
                if (physicsPlayTex != null)
                {
                    return physicsPlayTex;
                }
                physicsPlayTex = new TextureWrapper();
                // Same resource-handle loading; the name must match the embedded manifest name
                // exactly.
                physicsPlayTex.InitializeFromResourceHandle(Assembly.GetExecutingAssembly(), "Daldarix.LorbeTra.Drawing.Resources.physicsplay.dds", deviceContext);
                return physicsPlayTex;
            }
        }

        public ITextureWrapper AnimatedCameraTex
        {
            get
            {
                if (animatedCameraTex != null)
                {
                    return animatedCameraTex;
                }
                animatedCameraTex = new TextureWrapper();
                // Same resource-handle loading with its own cache field.
                animatedCameraTex.InitializeFromResourceHandle(Assembly.GetExecutingAssembly(), "Daldarix.LorbeTra.Drawing.Resources.cameraanimated.dds", deviceContext);
                return animatedCameraTex;
            }
        }

        public ITextureWrapper PerformanceModeTex
        {
            get
            {
                if (performanceModeTex != null)
                {
                    return performanceModeTex;
                }
                performanceModeTex = new TextureWrapper();
                // Same resource-handle loading; disposed by both FlushTextures and Dispose.
                performanceModeTex.InitializeFromResourceHandle(Assembly.GetExecutingAssembly(), "Daldarix.LorbeTra.Drawing.Resources.performancemode.dds", deviceContext);
                return performanceModeTex;
            }
        }

        /// <summary>
        /// Materials are never nulled by the flush methods, so one instance lives for the ToolKit's
        /// lifetime. It uses vertex colours, with black as its base colour.
        /// </summary>
        public UserMaterial ColorMaterial
        {
            get
            {
                if (colorMaterial != null)
                {
                    return colorMaterial;
                }
                // The field is assigned before its two properties are set, so for those two lines
                // it holds a material with default values. DefaultMaterial configures a local
                // first instead.
                colorMaterial = new ColorMaterial();
                colorMaterial.UseVertexColor = true;
                colorMaterial.Color = new Color4F(0f, 0f, 0f, 1f);
                return colorMaterial;
            }
        }

        /// <summary>
        /// Opaque white with vertex colours off. RedMaterial, GreenMaterial and BlueMaterial follow
        /// the same pattern, with one channel at 1.
        /// </summary>
        public UserMaterial WhiteMaterial
        {
            get
            {
                if (whiteMaterial != null)
                {
                    return whiteMaterial;
                }
                whiteMaterial = new ColorMaterial();
                whiteMaterial.UseVertexColor = false;
                whiteMaterial.Color = new Color4F(1f, 1f, 1f, 1f);
                return whiteMaterial;
            }
        }

        public UserMaterial WhiteTransparentMaterial
        {
            get
            {
                if (whiteTransparentMaterial != null)
                {
                    return whiteTransparentMaterial;
                }
                whiteTransparentMaterial = new ColorMaterial();
                whiteTransparentMaterial.UseVertexColor = false;
                // Alpha 0, unlike WhiteMaterial's alpha of 1.
                whiteTransparentMaterial.Color = new Color4F(1f, 1f, 1f, 0f);
                return whiteTransparentMaterial;
            }
        }

        public UserMaterial RedMaterial
        {
            get
            {
                if (redMaterial != null)
                {
                    return redMaterial;
                }
                // Pure red at full alpha, vertex colours off.
                redMaterial = new ColorMaterial();
                redMaterial.UseVertexColor = false;
                redMaterial.Color = new Color4F(1f, 0f, 0f, 1f);
                return redMaterial;
            }
        }

        public UserMaterial GreenMaterial
        {
            get
            {
                if (greenMaterial != null)
                {
                    return greenMaterial;
                }
                // Pure green at full alpha, vertex colours off.
                greenMaterial = new ColorMaterial();
                greenMaterial.UseVertexColor = false;
                greenMaterial.Color = new Color4F(0f, 1f, 0f, 1f);
                return greenMaterial;
            }
        }

        public UserMaterial BlueMaterial
        {
            get
            {
                if (blueMaterial != null)
                {
                    return blueMaterial;
                }
                // Pure blue at full alpha, vertex colours off.
                blueMaterial = new ColorMaterial();
                blueMaterial.UseVertexColor = false;
                blueMaterial.Color = new Color4F(0f, 0f, 1f, 1f);
                return blueMaterial;
            }
        }

        public UserMaterial DefaultMaterial
        {
            get
            {
                if (defaultMaterial != null)
                {
                    return defaultMaterial;
                }
                // Built in a local and assigned to defaultMaterial only after diffuse, specular
                // and roughness are all set.
                var plasticMaterial = new PlasticMaterial();
                plasticMaterial.DiffuseColor = new Color3F(0.898039f);
                plasticMaterial.SpecularColor = new Color3F(1f, 1f, 1f);
                // Roughness 0.025 with a white specular colour.
                plasticMaterial.Roughness = 0.025f;
                defaultMaterial = plasticMaterial;
                return defaultMaterial;
            }
        }

        public UserMaterial EyeShadingMaterial
        {
            get
            {
                if (eyeShadingMaterial != null)
                {
                    return eyeShadingMaterial;
                }
                // The object initializer sets OutputType before the field is assigned, so the
                // cached material is complete from its first read.
                eyeShadingMaterial = new SpecialOutputMaterial
                {
                    OutputType = MaterialDescription.SpecialOutputEnum.EyeShading
                };
                return eyeShadingMaterial;
            }
        }

        /// <summary>
        /// Expression-bodied, with no backing field: each read returns Color3.White. It is public,
        /// so BuildShaderPropertyMaps registers it as a constant too.
        /// </summary>
        public Color3 BrightColor => Color3.White;

        /// <summary>
        /// Same form as BrightColor, returning Color3.Black.
        /// </summary>
        public Color3 DarkColor => Color3.Black;

        /// <summary>
        /// Disposes each cached mesh and nulls its field, so the matching getter creates a fresh
        /// one on next access. Nulling is what makes the next getter rebuild; disposing alone would
        /// leave a dead wrapper cached.
        /// </summary>
        private void FlushMeshes()
        {
            if (cubeMapQuad != null)
            {
                cubeMapQuad.Dispose();
                cubeMapQuad = null;
            }
            if (sphere != null)
            {
                sphere.Dispose();
                sphere = null;
            }
            if (gridMesh != null)
            {
                gridMesh.Dispose();
                gridMesh = null;
            }
            if (cubeMesh != null)
            {
                cubeMesh.Dispose();
                cubeMesh = null;
            }
            if (lineSquare != null)
            {
                lineSquare.Dispose();
                lineSquare = null;
            }
            if (screenQuad != null)
            {
                screenQuad.Dispose();
                screenQuad = null;
            }
            if (screenCircle != null)
            {
                screenCircle.Dispose();
                screenCircle = null;
            }
            if (lineMesh != null)
            {
                lineMesh.Dispose();
                lineMesh = null;
            }
            if (lineCubeMesh != null)
            {
                lineCubeMesh.Dispose();
                lineCubeMesh = null;
            }
            if (flatSquare != null)
            {
                flatSquare.Dispose();
                flatSquare = null;
            }
            if (arrowMeshNegativeZ != null)
            {
                arrowMeshNegativeZ.Dispose();
                arrowMeshNegativeZ = null;
            }
            // Six matches the length of screenCubeFaces. Every slot is nulled, whether or not it
            // was ever built.
            for (int i = 0; i < 6; i++)
            {
                if (screenCubeFaces[i] != null)
                {
                    screenCubeFaces[i].Dispose();
                }
                screenCubeFaces[i] = null;
            }
            // Meshes loaded from embedded resources are flushed as well, so CameraMesh and
            // SphericalCameraMesh reload their resources on the next read.
            if (cameraMesh != null)
            {
                cameraMesh.Dispose();
                cameraMesh = null;
            }
            if (lightMesh != null)
            {
                lightMesh.Dispose();
                lightMesh = null;
            }
            if (lightRectangleMesh != null)
            {
                lightRectangleMesh.Dispose();
                lightRectangleMesh = null;
            }
            if (lightDiscMesh != null)
            {
                lightDiscMesh.Dispose();
                lightDiscMesh = null;
            }
            if (lightCylinderMesh != null)
            {
                lightCylinderMesh.Dispose();
                lightCylinderMesh = null;
            }
            if (lightDirMesh != null)
            {
                lightDirMesh.Dispose();
                lightDirMesh = null;
            }
            if (axes != null)
            {
                axes.Dispose();
                axes = null;
            }
            if (groundFlatSquare != null)
            {
                groundFlatSquare.Dispose();
                groundFlatSquare = null;
            }
            if (fullArc != null)
            {
                fullArc.Dispose();
                fullArc = null;
            }
            if (lightConeMesh != null)
            {
                lightConeMesh.Dispose();
                lightConeMesh = null;
            }
            if (sphericalCameraMesh != null)
            {
                sphericalCameraMesh.Dispose();
                sphericalCameraMesh = null;
            }
        }

        /// <summary>
        /// Disposes first, then clears the fields below; the getters rebuild any texture whose
        /// field is null.
        /// </summary>
        private void FlushTextures()
        {
            // All disposals run before any field is nulled. If one Dispose throws, every texture
            // field keeps its reference, including the ones already disposed.
            if (edgeSmoothingMap != null)
            {
                edgeSmoothingMap.Dispose();
            }
            if (white2d != null)
            {
                white2d.Dispose();
            }
            if (whiteCube != null)
            {
                whiteCube.Dispose();
            }
            if (whiteVolumeTexture != null)
            {
                whiteVolumeTexture.Dispose();
            }
            if (whiteNoiseMap != null)
            {
                whiteNoiseMap.Dispose();
            }
            if (whiteNoiseVolume != null)
            {
                whiteNoiseVolume.Dispose();
            }
            if (groundShadowTex != null)
            {
                groundShadowTex.Dispose();
            }
            if (lockTex != null)
            {
                lockTex.Dispose();
            }
            if (physicsPlayTex != null)
            {
                physicsPlayTex.Dispose();
            }
            if (performanceModeTex != null)
            {
                performanceModeTex.Dispose();
            }
            if (animatedCameraTex != null)
            {
                animatedCameraTex.Dispose();
            }
            if (cubeSolidAngle8Tex != null)
            {
                cubeSolidAngle8Tex.Dispose();
            }
            if (cubeSolidAngle32Tex != null)
            {
                cubeSolidAngle32Tex.Dispose();
            }
            // Nulling is what lets each getter's null test rebuild the texture; the order of these
            // assignments has no effect.
            edgeSmoothingMap = null;
            groundShadowTex = null;
            whiteVolumeTexture = null;
            whiteCube = null;
            white2d = null;
            whiteNoiseMap = null;
            whiteNoiseVolume = null;
            lockTex = null;
            physicsPlayTex = null;
            performanceModeTex = null;
            animatedCameraTex = null;
            cubeSolidAngle8Tex = null;
            cubeSolidAngle32Tex = null;
        }

        /// <summary>
        /// 16 (x, y) offsets, 32 floats, at ±0.5 and ±1.5. These are the centres of a 4×4 texel
        /// block around the sample point, listed row by row with y outermost. For example, the
        /// first row is y = -1.5 with x = -1.5, -0.5, 0.5, 1.5.
        /// </summary>
        private readonly float[] box44Sampling = new float[] { -1.5f, -1.5f, -0.5f, -1.5f, 0.5f, -1.5f, 1.5f, -1.5f, -1.5f, -0.5f, -0.5f, -0.5f, 0.5f, -0.5f, 1.5f, -0.5f, -1.5f, 0.5f, -0.5f, 0.5f, 0.5f, 0.5f, 1.5f, 0.5f, -1.5f, 1.5f, -0.5f, 1.5f, 0.5f, 1.5f, 1.5f, 1.5f };

        /// <summary>
        /// 4 (x, y) offsets at ±1. Each one sits midway between two texel centres on both axes, for
        /// example -1 between -1.5 and -0.5. A bilinear fetch there averages a 2×2 group equally,
        /// so four taps cover the same 4×4 block.
        /// </summary>
        private readonly float[] box44SamplingBilinear = new float[] { -1f, -1f, 1f, -1f, 1f, 1f, -1f, 1f };

        /// <summary>
        /// 9 (x, y) offsets of the 3×3 neighbourhood with the centre first.
        /// </summary>
        private readonly float[] lumFilterSampling = new float[] { 0f, 0f, -1f, 0f, 1f, 0f, 0f, 1f, -1f, 1f, 1f, 1f, 0f, -1f, -1f, -1f, 1f, -1f };

        private float[] lumFilterSamplingBilinear = new float[18] { 0f, 0f, -2f, 0f, 2f, 0f, 0f, 2f, -2f, 2f, 2f, 2f, 0f, -2f, -2f, -2f, 2f, -2f };

        /// <summary>
        /// 13 (offset, weight) pairs, 26 floats: the centre first, then ± offsets outward. Shaders
        /// read them as pairs, so the length must stay even.
        /// </summary>
        private readonly float[] gaussianSampling = new float[26]
        {
        0f,
        DrawHelpers.GaussianDistribution(0f, 0f, 4f),
        1f,
        DrawHelpers.GaussianDistribution(1f, 0f, 4f),
        -1f,
        DrawHelpers.GaussianDistribution(-1f, 0f, 4f),
        2f,
        DrawHelpers.GaussianDistribution(2f, 0f, 4f),
        -2f,
        DrawHelpers.GaussianDistribution(-2f, 0f, 4f),
        3f,
        DrawHelpers.GaussianDistribution(3f, 0f, 4f),
        -3f,
        DrawHelpers.GaussianDistribution(-3f, 0f, 4f),
        4f,
        DrawHelpers.GaussianDistribution(4f, 0f, 4f),
        -4f,
        DrawHelpers.GaussianDistribution(-4f, 0f, 4f),
        5f,
        DrawHelpers.GaussianDistribution(5f, 0f, 4f),
        -5f,
        DrawHelpers.GaussianDistribution(-5f, 0f, 4f),
        6f,
        DrawHelpers.GaussianDistribution(6f, 0f, 4f),
        -6f,
        DrawHelpers.GaussianDistribution(-6f, 0f, 4f)
        };

        /// <summary>
        /// 9 (offset, weight) pairs. Offsets lie at half-texel positions (±1.5, ±3.5, …), so each
        /// bilinear tap falls between two texels.
        /// </summary>
        private readonly float[] gaussianSamplingBilinear = new float[18]
        {
        0f,
        DrawHelpers.GaussianDistribution(0f, 0f, 4f),
        1.5f,
        DrawHelpers.GaussianDistribution(2f, 0f, 4f),
        -1.5f,
        DrawHelpers.GaussianDistribution(-2f, 0f, 4f),
        3.5f,
        DrawHelpers.GaussianDistribution(4f, 0f, 4f),
        -3.5f,
        DrawHelpers.GaussianDistribution(-4f, 0f, 4f),
        5.5f,
        DrawHelpers.GaussianDistribution(6f, 0f, 4f),
        -5.5f,
        DrawHelpers.GaussianDistribution(-6f, 0f, 4f),
        7.5f,
        DrawHelpers.GaussianDistribution(8f, 0f, 4f),
        -7.5f,
        DrawHelpers.GaussianDistribution(-8f, 0f, 4f)
        };

        /// <summary>
        /// 5 (offset, weight) pairs with the same half-texel layout, passing 2 to
        /// GaussianDistribution instead of 4.
        /// </summary>
        private readonly float[] gaussianSamplingBilinear5 = new float[10]
        {
        0f,
        DrawHelpers.GaussianDistribution(0f, 0f, 2f),
        1.5f,
        DrawHelpers.GaussianDistribution(2f, 0f, 2f),
        -1.5f,
        DrawHelpers.GaussianDistribution(-2f, 0f, 2f),
        3.5f,
        DrawHelpers.GaussianDistribution(4f, 0f, 2f),
        -3.5f,
        DrawHelpers.GaussianDistribution(-4f, 0f, 2f)
        };

        /// <summary>
        /// 13 (x, y, weight) triples, 39 floats, forming a diamond. The layout is the centre, then
        /// ±1.5 and ±3.5 on x, then ±1.5 rows with x in {0, ±1.5}, then ±3.5 on y. Readers step by
        /// 3, not 2.
        /// </summary>
        private readonly float[] gaussianSamplingBilinear5Diamond = new float[39]
        {
        0f,
        0f,
        DrawHelpers.GaussianDistribution(0f, 0f, 2f),
        1.5f,
        0f,
        DrawHelpers.GaussianDistribution(2f, 0f, 2f),
        -1.5f,
        0f,
        DrawHelpers.GaussianDistribution(-2f, 0f, 2f),
        3.5f,
        0f,
        DrawHelpers.GaussianDistribution(4f, 0f, 2f),
        -3.5f,
        0f,
        DrawHelpers.GaussianDistribution(-4f, 0f, 2f),
        0f,
        1.5f,
        DrawHelpers.GaussianDistribution(0f, 2f, 2f),
        1.5f,
        1.5f,
        DrawHelpers.GaussianDistribution(2f, 2f, 2f),
        -1.5f,
        1.5f,
        DrawHelpers.GaussianDistribution(-2f, 2f, 2f),
        0f,
        -1.5f,
        DrawHelpers.GaussianDistribution(0f, -2f, 2f),
        1.5f,
        -1.5f,
        DrawHelpers.GaussianDistribution(2f, -2f, 2f),
        -1.5f,
        -1.5f,
        DrawHelpers.GaussianDistribution(-2f, -2f, 2f),
        0f,
        3.5f,
        DrawHelpers.GaussianDistribution(0f, 4f, 2f),
        0f,
        -3.5f,
        DrawHelpers.GaussianDistribution(0f, -4f, 2f)
        };

        /// <summary>
        /// These return the arrays themselves. readonly fixes only the field, so a caller writing
        /// into the result changes the pattern for every other user.
        /// </summary>
        public float[] Box44Sampling => box44Sampling;

        /// <summary>
        /// Nine (x, y) pairs over 18 floats, so readers step by 2.
        /// </summary>
        public float[] LumFilterSampling => lumFilterSampling;

        /// <summary>
        /// GaussianDistribution runs once per instance during field initialization, so these
        /// weights stay fixed for the ToolKit's lifetime and are never flushed.
        /// </summary>
        public float[] GaussianSampling => gaussianSampling;

        /// <summary>
        /// Each bilinear tap at ±(2k − 0.5) takes the weight of the even offset 2k. For example,
        /// 1.5 pairs with the weight at 2, 3.5 with the weight at 4, and 7.5 with the weight at 8.
        /// </summary>
        public float[] GaussianSamplingBilinear => gaussianSamplingBilinear;

        /// <summary>
        /// Five pairs: the centre plus ±1.5 and ±3.5, with weights taken at distances 0, 2 and 4
        /// and 2 as the last GaussianDistribution argument.
        /// </summary>
        public float[] GaussianSamplingBilinear5 => gaussianSamplingBilinear5;

        /// <summary>
        /// Each tap's weight comes from the even grid point beyond its half-texel position. For
        /// example, (1.5, 1.5) uses GaussianDistribution(2, 2, 2) and (0, -3.5) uses (0, -4, 2).
        /// </summary>
        public float[] GaussianSamplingBilinear5Diamond => gaussianSamplingBilinear5Diamond;

        /// <summary>
        /// Generated once and cached. Unlike meshes and textures it is never flushed, so the same
        /// points are returned for the instance's lifetime. The third argument is 0.3 here, 0.28
        /// for 32 points and 0.2 for 48.
        /// </summary>
        public Float2[] GetUnitPoissonSampling16()
        {
            if (poissonSampling16 != null)
            {
                return poissonSampling16;
            }
            // The returned array is the cached one itself, so a caller writing into it changes the
            // points every later caller sees.
            poissonSampling16 = DrawHelpers.GetPoissonDisk(16, 1f, 0.3f);
            return poissonSampling16;
        }

        public Float2[] GetUnitPoissonSampling32()
        {
            if (poissonSampling32 != null)
            {
                return poissonSampling32;
            }
            poissonSampling32 = DrawHelpers.GetPoissonDisk(32, 1f, 0.28f);
            return poissonSampling32;
        }

        /// <summary>
        /// This array also feeds PoissonDiffuseSampling, which reads it once. Writes made by a
        /// caller before that first read change the diffuse pattern.
        /// </summary>
        public Float2[] GetUnitPoissonSampling48()
        {
            if (poissonSampling48 != null)
            {
                return poissonSampling48;
            }
            poissonSampling48 = DrawHelpers.GetPoissonDisk(48, 1f, 0.2f);
            return poissonSampling48;
        }

        /// <summary>
        /// Packs the 48-point disk as (x, y, z, weight) per sample: 48 × 4 = 192 floats. It is
        /// built once from GetUnitPoissonSampling48, so it shares that cached disk.
        /// </summary>
        public float[] PoissonDiffuseSampling
        {
            get
            {
                if (poissonDiffuseSampling != null)
                {
                    return poissonDiffuseSampling;
                }
                Float2[] unitPoissonSampling = GetUnitPoissonSampling48();
                // Four floats per point. The length follows the number of points GetPoissonDisk
                // actually returned, with 192 floats when it returns 48.
                poissonDiffuseSampling = new float[unitPoissonSampling.Length * 4];
                float pi = (float)Math.PI;
                // sampleArea = 4π / 100 ≈ 0.12566, and totalArea = N × sampleArea (≈ 6.0319 for
                // N = 48). Only their ratio reaches the weight.
                float sampleArea = pi * 4f / 100f;
                // totalArea uses the actual point count, so the π / N factor in the weights
                // follows the returned length rather than a fixed 48.
                float totalArea = unitPoissonSampling.Length * sampleArea;
                // Point i occupies floats 4i to 4i + 3, in the same order as the source disk.
                for (int i = 0; i < unitPoissonSampling.Length; i++)
                {
                    poissonDiffuseSampling[i * 4] = unitPoissonSampling[i].X;
                    poissonDiffuseSampling[i * 4 + 1] = unitPoissonSampling[i].Y;
                    // Lifts the disk point onto the unit hemisphere. A point with x² + y² > 1
                    // would give NaN here.
                    poissonDiffuseSampling[i * 4 + 2] = (float)Math.Sqrt(1f - unitPoissonSampling[i].X * unitPoissonSampling[i].X - unitPoissonSampling[i].Y * unitPoissonSampling[i].Y);
                    float radius = unitPoissonSampling[i].Magnitude();
                    // This simplifies to cos(r·π/2) × π / N, since the trailing /π·π cancels. For
                    // N = 48 the weight is ≈ 0.0654 at r = 0, ≈ 0.0463 at r = 0.5 and 0 at r = 1.
                    poissonDiffuseSampling[i * 4 + 3] = (float)(Math.Cos(radius * Math.PI / 2.0) * (sampleArea * pi / totalArea) / pi * pi);
                }
                return poissonDiffuseSampling;
            }
        }

        /// <summary>
        /// Builds the six 48-sample sets together from one 288-point disk. The null test on _4_0
        /// alone stands for all six, because every one of them is assigned inside this same block.
        /// Each sample is four floats (x, y, z, weight), so every set is 48 × 4 = 192 floats.
        /// </summary>
        private void Build4PassPoissonSamplingPattern()
        {
            if (poissonDiffuseSampling_4_0 == null)
            {
                // The six arrays are built only here, so all six getters depend on this single
                // null test.
                float pi = (float)Math.PI;
                // n is the unit disk's area split 288 ways: π × 0.0034722222 = π / 288 ≈ 0.010908.
                float n = pi * 0.0034722222f;
                // Spacing for the disk: the radius of a circle with area n, scaled by 0.85.
                // sqrt(1/288) ≈ 0.058926, and × 0.85 gives ≈ 0.050087. The 0.85 leaves slack below
                // tight packing.
                float spacing = (float)Math.Sqrt(n / (float)Math.PI) * 0.85f;
                Float2[] poissonDisk = DrawHelpers.GetPoissonDisk(288, 1f, spacing);
                // Total area covered by the points, each a circle of radius spacing: 288 ×
                // 0.0025087 × π ≈ 0.7225π ≈ 2.2698 when all 288 points are returned.
                float coveredArea = poissonDisk.Length * spacing * spacing * (float)Math.PI;
                // Four floats per point: 288 points give 1152 floats, which the split below
                // divides into six blocks of 192.
                float[] samples = new float[poissonDisk.Length * 4];
                for (int i = 0; i < poissonDisk.Length; i++)
                {
                    samples[i * 4] = poissonDisk[i].X;
                    samples[i * 4 + 1] = poissonDisk[i].Y;
                    // Lifts the disk point onto the unit hemisphere. It needs x² + y² ≤ 1; a point
                    // outside the unit disk would make Math.Sqrt return NaN.
                    samples[i * 4 + 2] = (float)Math.Sqrt(1f - poissonDisk[i].X * poissonDisk[i].X - poissonDisk[i].Y * poissonDisk[i].Y);
                    float radius = poissonDisk[i].Magnitude();
                    // The π factors cancel, leaving cos(r·π/2) × n / coveredArea. With 288 points
                    // n / coveredArea = 1 / (288 × 0.7225) ≈ 0.004806. That is the weight at the
                    // centre, and it falls to 0 at r = 1.
                    samples[i * 4 + 3] = (float)(Math.Cos(radius * Math.PI / 2.0) * (n * pi / coveredArea) / pi);
                }
                // Each set is a contiguous block of 48 points: set k copies floats 192k to 192k +
                // 191, which are points 48k to 48k + 47. The sets are therefore not interleaved.
                poissonDiffuseSampling_4_0 = new float[192];
                poissonDiffuseSampling_4_1 = new float[192];
                poissonDiffuseSampling_4_2 = new float[192];
                poissonDiffuseSampling_4_3 = new float[192];
                poissonDiffuseSampling_4_4 = new float[192];
                poissonDiffuseSampling_4_5 = new float[192];
                // The copy reads up to index 960 + 191 = 1151, the last float of point 287. If
                // GetPoissonDisk returns fewer than 288 points, this throws
                // IndexOutOfRangeException.
                for (int j = 0; j < 48; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        poissonDiffuseSampling_4_0[j * 4 + k] = samples[j * 4 + k];
                        poissonDiffuseSampling_4_1[j * 4 + k] = samples[j * 4 + k + 192];
                        poissonDiffuseSampling_4_2[j * 4 + k] = samples[j * 4 + k + 384];
                        poissonDiffuseSampling_4_3[j * 4 + k] = samples[j * 4 + k + 576];
                        poissonDiffuseSampling_4_4[j * 4 + k] = samples[j * 4 + k + 768];
                        poissonDiffuseSampling_4_5[j * 4 + k] = samples[j * 4 + k + 960];
                    }
                }
            }
        }

        /// <summary>
        /// Each of the six getters runs the shared build, which does work only on the first call,
        /// and then returns its own block.
        /// </summary>
        public float[] PoissonDiffuseSampling_4_0
        {
            get
            {
                // Must run before the return; without it the field would still be null on first
                // access.
                Build4PassPoissonSamplingPattern();
                return poissonDiffuseSampling_4_0;
            }
        }

        public float[] PoissonDiffuseSampling_4_1
        {
            get
            {
                Build4PassPoissonSamplingPattern();
                return poissonDiffuseSampling_4_1;
            }
        }

        public float[] PoissonDiffuseSampling_4_2
        {
            get
            {
                Build4PassPoissonSamplingPattern();
                return poissonDiffuseSampling_4_2;
            }
        }

        public float[] PoissonDiffuseSampling_4_3
        {
            get
            {
                Build4PassPoissonSamplingPattern();
                return poissonDiffuseSampling_4_3;
            }
        }

        public float[] PoissonDiffuseSampling_4_4
        {
            get
            {
                Build4PassPoissonSamplingPattern();
                return poissonDiffuseSampling_4_4;
            }
        }

        public float[] PoissonDiffuseSampling_4_5
        {
            get
            {
                Build4PassPoissonSamplingPattern();
                return poissonDiffuseSampling_4_5;
            }
        }

        /// <summary>
        /// Plain storage with no side effects. As a public property it is also registered by
        /// BuildShaderPropertyMaps, so its current value is read each time that constant is
        /// produced.
        /// </summary>
        public float DebugShaderValue
        {
            get
            {
                return debugShaderValue;
            }
            set
            {
                debugShaderValue = value;
            }
        }

        /// <summary>
        /// Whatever Font is current when Dispose runs gets disposed there, so a font assigned
        /// through this setter becomes owned by this instance.
        /// </summary>
        public Font AxesFont
        {
            get
            {
                return axesFont;
            }
            set
            {
                // The replaced font is not disposed by this setter; the caller stays responsible
                // for it.
                axesFont = value;
            }
        }

        /// <summary>
        /// Registers one shader constant per public property of ToolKit, keyed by the property
        /// name, so renaming a property renames its constant. Only properties declared on
        /// typeof(ToolKit) are seen, so properties added in a derived class are not registered.
        /// Get… methods such as GetUnitPoissonSampling16 are not registered either.
        /// </summary>
        public void BuildShaderPropertyMaps()
        {
            // The properties are listed afresh on each call, so calling this twice registers every
            // name twice; what happens to duplicates is decided by the mapper.
            PropertyInfo[] properties = typeof(ToolKit).GetProperties();
            foreach (PropertyInfo p in properties)
            {
                // Each delegate captures its own PropertyInfo.
                PropertyInfo invokeProperty = p;
                // The getter runs when the constant is produced, not here, so lazy meshes and
                // textures are built on first shader use. An exception thrown inside a getter
                // surfaces from GetValue wrapped in TargetInvocationException.
                shaderConstantMapper.RegisterConstant(p.Name, delegate (IShaderValueProductionContext context)
                {
                    // GetValue runs the getter on this instance each time the constant is
                    // produced, so lazily built values and later DebugShaderValue changes are seen
                    // at that moment.
                    object value = invokeProperty.GetValue(this, null);
                    if (value != null)
                    {
                        // The value is passed as object, so float arrays, Float2-free sampling
                        // data, wrappers, materials, colours and the font all go through this
                        // single call.
                        context.Writer.SetCurrentParameter(value);
                    }
                    // A null value writes nothing and reports false. The settings and colour
                    // properties never return null.
                    return value != null;
                });
            }
        }

        /// <summary>
        /// Indexed by (int)CubeMapFaceEnum. The six slots match the loop bound in FlushMeshes.
        /// </summary>
        private readonly MeshWrapper[] screenCubeFaces = new MeshWrapper[6];

        /// <summary>
        /// Created along with the instance, so AxesFont is non-null until something assigns null.
        /// </summary>
        private Font axesFont = new Font("Tahoma", 8f);

        private MeshWrapper axes;

        private MeshWrapper screenQuad;

        private MeshWrapper screenCircle;

        private MeshWrapper fullArc;

        private MeshWrapper lineSquare;

        private MeshWrapper cubeMapQuad;

        private MeshWrapper cameraMesh;

        private MeshWrapper sphericalCameraMesh;

        private MeshWrapper cubeMesh;

        private MeshWrapper lightMesh;

        private MeshWrapper lightRectangleMesh;

        private MeshWrapper lightDiscMesh;

        private MeshWrapper lightCylinderMesh;

        private MeshWrapper lightDirMesh;

        private MeshWrapper lightConeMesh;

        private MeshWrapper lineMesh;

        private MeshWrapper lineCubeMesh;

        private MeshWrapper flatSquare;

        private MeshWrapper arrowMeshNegativeZ;

        private MeshWrapper gridMesh;

        private MeshWrapper sphere;

        private MeshWrapper groundFlatSquare;

        private TextureWrapper edgeSmoothingMap;

        private TextureWrapper whiteNoiseMap;

        private TextureWrapper whiteNoiseVolume;

        private TextureWrapper white2d;

        private TextureWrapper whiteCube;

        private TextureWrapper whiteVolumeTexture;

        private TextureWrapper groundShadowTex;

        private TextureWrapper lockTex;

        private TextureWrapper physicsPlayTex;

        private TextureWrapper animatedCameraTex;

        private TextureWrapper performanceModeTex;

        private TextureWrapper cubeSolidAngle8Tex;

        private TextureWrapper cubeSolidAngle32Tex;

        private ColorMaterial colorMaterial;

        private ColorMaterial whiteMaterial;

        private ColorMaterial whiteTransparentMaterial;

        private ColorMaterial redMaterial;

        private ColorMaterial greenMaterial;

        private ColorMaterial blueMaterial;

        /// <summary>
        /// Typed UserMaterial rather than ColorMaterial because it holds a PlasticMaterial.
        /// </summary>
        private UserMaterial defaultMaterial;

        private SpecialOutputMaterial eyeShadingMaterial;

        private float debugShaderValue;

        private Float2[] poissonSampling16;

        private Float2[] poissonSampling32;

        private Float2[] poissonSampling48;

        /// <summary>
        /// Packed cache for PoissonDiffuseSampling; neither flush touches it.
        /// </summary>
        private float[] poissonDiffuseSampling;

        private float[] poissonDiffuseSampling_4_0;

        private float[] poissonDiffuseSampling_4_1;

        private float[] poissonDiffuseSampling_4_2;

        private float[] poissonDiffuseSampling_4_3;

        private float[] poissonDiffuseSampling_4_4;

        private float[] poissonDiffuseSampling_4_5;

        private bool _disposedValue;

        /// <summary>
        /// The _disposedValue flag makes repeat calls no-ops. Dispose(false) only sets the flag,
        /// because everything released here is managed wrappers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Fields are disposed here but not nulled, so the references remain after this
                    // call.
                    arrowMeshNegativeZ?.Dispose();
                    animatedCameraTex?.Dispose();
                    axes?.Dispose();
                    // The font is disposed along with the GPU wrappers, even though it is not a
                    // mesh or texture.
                    axesFont?.Dispose();
                    cameraMesh?.Dispose();
                    cubeMapQuad?.Dispose();
                    cubeMesh?.Dispose();
                    cubeSolidAngle32Tex?.Dispose();
                    cubeSolidAngle8Tex?.Dispose();
                    edgeSmoothingMap?.Dispose();
                    flatSquare?.Dispose();
                    fullArc?.Dispose();
                    gridMesh?.Dispose();
                    groundFlatSquare?.Dispose();
                    groundShadowTex?.Dispose();
                    lightConeMesh?.Dispose();
                    lightCylinderMesh?.Dispose();
                    lightDirMesh?.Dispose();
                    lightDiscMesh?.Dispose();
                    lightMesh?.Dispose();
                    lightRectangleMesh?.Dispose();
                    lineCubeMesh?.Dispose();
                    lineMesh?.Dispose();
                    lineSquare?.Dispose();
                    lockTex?.Dispose();
                    performanceModeTex?.Dispose();
                    physicsPlayTex?.Dispose();
                    screenCircle?.Dispose();
                    screenQuad?.Dispose();
                    sphere?.Dispose();
                    sphericalCameraMesh?.Dispose();
                    white2d?.Dispose();
                    whiteCube?.Dispose();
                    whiteNoiseMap?.Dispose();
                    whiteNoiseVolume?.Dispose();
                    whiteVolumeTexture?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer in this class; the call keeps the standard pattern for derived
            // types.
            GC.SuppressFinalize(this);
        }
    }
}
