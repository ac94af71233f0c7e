/*
 * Converts managed raytrace data (camera, configuration, groups, images, instances, options,
 * meshes and more) into the NativeMethods structs passed to native code, with one ToStruct
 * extension per type. Plain fields are copied straight across. Arrays and string lists are copied
 * into unmanaged blocks from Marshal.AllocHGlobal, and the returned struct holds those pointers
 * next to their element counts. None of these methods frees that memory, so whoever uses a
 * returned struct holds its blocks. Where source data is empty or null, the pointer field keeps
 * its default value. Options section planes also use a count of -1 to mean the planes are not
 * established.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using Daldarix.Common.Interfaces.Raytrace.Data;


namespace Daldarix.Raytrace.Neuray.Adapter
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Copies each camera field one to one and makes no unmanaged allocation.
        /// </summary>
        public static NativeMethods.CameraStruct ToStruct(this Camera camera)
        {
            return new NativeMethods.CameraStruct
            {
                Orthographic = camera.Orthographic,
                FocalLength = camera.FocalLength,
                Aperture = camera.Aperture,
                ClipMin = camera.ClipMin,
                ClipMax = camera.ClipMax,
                OffsetX = camera.OffsetX,
                OffsetY = camera.OffsetY,
                ResolutionX = camera.ResolutionX,
                ResolutionY = camera.ResolutionY,
                Aspect = camera.Aspect,
                WindowXL = camera.WindowXL,
                WindowXH = camera.WindowXH,
                WindowYL = camera.WindowYL,
                WindowYH = camera.WindowYH,
                Frame = camera.Frame,
                FrameTime = camera.FrameTime,
                BackplateTonemappingEnabled = camera.BackplateTonemappingEnabled,
                BackplateLensEffectsEnabled = camera.BackplateLensEffectsEnabled
            };
        }
        /// <summary>
        /// NumGpuDevices is set before any allocation, so a null device list gives a count of 0 and
        /// leaves GpuDevices at its default.
        /// </summary>
        public static NativeMethods.ConfigurationStruct ToStruct(this Configuration configuration)
        {
            var configStruct = new NativeMethods.ConfigurationStruct
            {
                EnableAdminWebsite = configuration.EnableAdminWebsite,
                AdminWebsitePort = configuration.AdminWebsitePort,
                LogFilename = configuration.LogFilename,
                ShaderPath = configuration.ShadersPath,
                ProxyServer = configuration.ProxyServer,
                ProxyUsername = configuration.ProxyUsername,
                ProxyPassword = configuration.ProxyPassword,
                CpuLoad = configuration.CpuLoad,
                CpuEnabled = configuration.CpuEnabled,
                GpuDetectionEnabled = configuration.GpuDetectionEnabled,
                NumGpuDevices = configuration.GpuDevices?.Count ?? 0
            };

            // Returning here on a null list means nothing is allocated. A non-null empty list
            // carries on and calls AllocHGlobal with a size of zero.
            if (configuration.GpuDevices == null) return configStruct;

            // One contiguous block holds every ConfigGpuDeviceStruct entry. Entry i sits at offset
            // i times the marshalled struct size, so with 3 devices of size s the entries start at
            // 0, s and 2s.
            configStruct.GpuDevices = Marshal.AllocHGlobal(configStruct.NumGpuDevices * Marshal.SizeOf(typeof(NativeMethods.ConfigGpuDeviceStruct)));
            // Each device is reduced to its Id and IsEnabled pair before being written out.
            var gpuDevices = configuration.GpuDevices.Select(x => new NativeMethods.ConfigGpuDeviceStruct { GpuId = x.Id, Enabled = x.IsEnabled }).ToArray();
            // The fDeleteOld argument is false because the block is fresh from AllocHGlobal and
            // holds no earlier structure to release.
            for (var i = 0; i < gpuDevices.Length; i++)
                Marshal.StructureToPtr(gpuDevices[i], IntPtr.Add(configStruct.GpuDevices, i * Marshal.SizeOf(typeof(NativeMethods.ConfigGpuDeviceStruct))), false);

            return configStruct;
        }
        public static NativeMethods.FunctionStruct ToStruct(this Function function)
        {
            return new NativeMethods.FunctionStruct
            {
                FunctionDecl = function.FunctionDecl
            };
        }
        /// <summary>
        /// Builds a native array of ANSI string pointers. One AllocHGlobal block gets IntPtr.Size
        /// bytes per entry, and each attached name gets its own separate ANSI copy.
        /// </summary>
        public static NativeMethods.GroupStruct ToStruct(this Group group)
        {
            var groupStruct = new NativeMethods.GroupStruct();
            // With no attached names, the struct is returned with its default count and pointer,
            // and nothing is allocated.
            if (group.Attached.Count <= 0) return groupStruct;

            groupStruct.NumAttached = group.Attached.Count;
            // The pointers are collected in a managed array first so that a single Marshal.Copy
            // can write them all into the block. For 2 names in a 64-bit process, the block is 16
            // bytes.
            var strings = new IntPtr[group.Attached.Count];
            groupStruct.Attached = Marshal.AllocHGlobal(IntPtr.Size * group.Attached.Count);
            for (var i = 0; i < group.Attached.Count; i++)
                strings[i] = Marshal.StringToHGlobalAnsi(group.Attached[i]);
            Marshal.Copy(strings, 0, groupStruct.Attached, group.Attached.Count);
            return groupStruct;
        }
        /// <summary>
        /// Width and Height come from the image resolution. Each of the three colour buffers is
        /// copied into its own block only when it is present; otherwise its pointer keeps its
        /// default value.
        /// </summary>
        public static NativeMethods.ImageStruct ToStruct(this Image image)
        {
            var imageStruct = new NativeMethods.ImageStruct
            {
                Width = image.Resolution.X,
                Height = image.Resolution.Y
            };

            if (image.RGBEColorData != null)
            {
                // The RGBE and LDR blocks are allocated at one byte per element of their source
                // arrays.
                imageStruct.RGBEColorData = Marshal.AllocHGlobal(image.RGBEColorData.Length);
                Marshal.Copy(image.RGBEColorData, 0, imageStruct.RGBEColorData, image.RGBEColorData.Length);
            }
            if (image.LDRColorData != null)
            {
                imageStruct.LDRColorData = Marshal.AllocHGlobal(image.LDRColorData.Length);
                Marshal.Copy(image.LDRColorData, 0, imageStruct.LDRColorData, image.LDRColorData.Length);
            }
            if (image.HDRColorData != null)
            {
                // The HDR block reserves four bytes per element, so 1000 elements give a 4000-byte
                // block, which Marshal.Copy then fills element by element.
                imageStruct.HDRColorData = Marshal.AllocHGlobal(image.HDRColorData.Length * 4);
                Marshal.Copy(image.HDRColorData, 0, imageStruct.HDRColorData, image.HDRColorData.Length);
            }
            return imageStruct;
        }
        public static NativeMethods.ImageFileStruct ToStruct(this ImageFile imageFile)
        {
            return new NativeMethods.ImageFileStruct
            {
                Filename = imageFile.Filename
            };
        }
        public static NativeMethods.InstanceStruct ToStruct(this Instance instance)
        {
            return new NativeMethods.InstanceStruct
            {
                Attached = instance.Attached
            };
        }
        /// <summary>
        /// Stores the matrix returned by Invert rather than the instance transform itself,
        /// flattened into twelve values from its A, B, C and D parts (X, Y and Z of each).
        /// </summary>
        public static NativeMethods.InstanceTransformStruct ToStruct(this InstanceTransform instance)
        {
            var matrix = instance.Transform.Invert();
            var instanceStruct = new NativeMethods.InstanceTransformStruct
            {
                AX = matrix.A.X,
                AY = matrix.A.Y,
                AZ = matrix.A.Z,
                BX = matrix.B.X,
                BY = matrix.B.Y,
                BZ = matrix.B.Z,
                CX = matrix.C.X,
                CY = matrix.C.Y,
                CZ = matrix.C.Z,
                DX = matrix.D.X,
                DY = matrix.D.Y,
                DZ = matrix.D.Z,
                SrtCount = instance.SrtCount
            };
            // When SrtCount is zero or negative, no SrtData block is made. Otherwise the block is
            // sized from SrtData.Length, not from SrtCount, at eight bytes per element.
            if (instanceStruct.SrtCount <= 0) return instanceStruct;

            instanceStruct.SrtData = Marshal.AllocHGlobal(instance.SrtData.Length * 8);
            Marshal.Copy(instance.SrtData, 0, instanceStruct.SrtData, instance.SrtData.Length);
            return instanceStruct;
        }
        public static NativeMethods.LightStruct ToStruct(this Light light)
        {
            return new NativeMethods.LightStruct
            {
                LightType = light.LightType,
                LightShape = light.LightShape,
                x = light.x,
                y = light.y,
                AreaSize = light.AreaSize
            };
        }
        public static NativeMethods.MaterialStruct ToStruct(this Material material)
        {
            return new NativeMethods.MaterialStruct
            {
                SurfaceGroup = material.SurfaceGroup,
                DisplacementGroup = material.DisplacementGroup
            };
        }
        public static NativeMethods.ShaderGraphStruct ToStruct(this ShaderGraph shaderGraph)
        {
            return new NativeMethods.ShaderGraphStruct
            {
                ShaderGraphDecl = shaderGraph.ShaderGraphDecl,
                DeclSourceFile = shaderGraph.DeclSourceFile
            };
        }
        /// <summary>
        /// NumSectionPlanes covers three cases: -1 when EstablishSectionPlanes is false, 0 when it
        /// is true but the plane array is null, and the array length otherwise. For example, true
        /// with 4 planes gives 4.
        /// </summary>
        public static NativeMethods.OptionsStruct ToStruct(this Options options)
        {
            var optionsStruct = new NativeMethods.OptionsStruct
            {
                FilterSize = options.FilterSize,
                SectionPlanes = IntPtr.Zero,
                NumSectionPlanes = !options.EstablishSectionPlanes
                                                  ? -1
                                                  : options.SectionPlanes != null
                                                      ? options.SectionPlanes.Length
                                                      : 0
            };

            // A block is allocated only when planes are established and at least one exists. In
            // every other case, SectionPlanes stays IntPtr.Zero, as set above.
            if (!options.EstablishSectionPlanes || options.SectionPlanes == null ||
                options.SectionPlanes.Length <= 0) return optionsStruct;

            optionsStruct.SectionPlanes = Marshal.AllocHGlobal(options.SectionPlanes.Length *
                                                               Marshal.SizeOf(typeof(NativeMethods.OptionsSectionPlaneStruct)));
            // The normal and origin of each plane are split into separate scalar components and
            // stored together with its ClipLight flag.
            var sectionPlanes =
                options.SectionPlanes.Select(
                    sp =>
                    new NativeMethods.OptionsSectionPlaneStruct
                    {
                        NormalX = sp.Normal.x,
                        NormalY = sp.Normal.y,
                        NormalZ = sp.Normal.z,
                        OriginX = sp.Origin.x,
                        OriginY = sp.Origin.y,
                        OriginZ = sp.Origin.z,
                        ClipLight = sp.ClipLight
                    }).ToArray();

            // The planes are laid out back to back at multiples of the marshalled struct size. The
            // fDeleteOld argument is false because the newly allocated block holds nothing to
            // free.
            for (var i = 0; i < sectionPlanes.Length; i++)
                Marshal.StructureToPtr(sectionPlanes[i],
                                       IntPtr.Add(
                                           optionsStruct.SectionPlanes,
                                           i * Marshal.SizeOf(typeof(NativeMethods.OptionsSectionPlaneStruct))),
                                       false);

            return optionsStruct;
        }
        public static NativeMethods.DecalStruct ToStruct(this Decal decal)
        {
            return new NativeMethods.DecalStruct
            {
                boundsMin = decal.BoundsMin,
                boundsMax = decal.BoundsMax,
                uvBoundsMin = decal.UvBoundsMin,
                uvBoundsMax = decal.UvBoundsMax,
                priority = decal.Priority,
                textureSpace = decal.TextureSpace,
                projectionReference = decal.ProjectionReference,
                faces = decal.Faces
            };
        }
        public static NativeMethods.SceneStruct ToStruct(this Scene scene)
        {
            return new NativeMethods.SceneStruct
            {
                Options = scene.Options,
                RootGroup = scene.RootGroup,
                CameraInstance = scene.CameraInstance
            };
        }
        public static NativeMethods.TextureStruct ToStruct(this Texture texture)
        {
            return new NativeMethods.TextureStruct
            {
                Image = texture.Image
            };
        }
        /// <summary>
        /// Flattens each mesh list into a tightly packed unmanaged array: three floats per vertex
        /// and per normal, three ints per face and two floats per UV. Each list is handled
        /// independently of the others.
        /// </summary>
        public static NativeMethods.TriangleMeshStruct ToStruct(this TriangleMesh triangleMesh)
        {
            var triangleMeshStruct = new NativeMethods.TriangleMeshStruct();

            // An empty list leaves both its count and its pointer at their defaults, so a mesh
            // without normals still marshals its vertices.
            if (triangleMesh.Vertices.Count > 0)
            {
                triangleMeshStruct.NumVertices = triangleMesh.Vertices.Count;
                triangleMeshStruct.Vertices = Marshal.AllocHGlobal(sizeof(float) * 3 * triangleMesh.Vertices.Count);
                // Components are interleaved per element, so vertices (1,2,3) and (4,5,6) become
                // [1,2,3,4,5,6] in a 24-byte block.
                var vertices = new float[3 * triangleMesh.Vertices.Count];
                for (var i = 0; i < triangleMesh.Vertices.Count; i++)
                {
                    vertices[i * 3] = triangleMesh.Vertices[i].X;
                    vertices[i * 3 + 1] = triangleMesh.Vertices[i].Y;
                    vertices[i * 3 + 2] = triangleMesh.Vertices[i].Z;
                }
                Marshal.Copy(vertices, 0, triangleMeshStruct.Vertices, triangleMesh.Vertices.Count * 3);
            }

            if (triangleMesh.Normals.Count > 0)
            {
                triangleMeshStruct.NumNormals = triangleMesh.Normals.Count;
                triangleMeshStruct.Normals = Marshal.AllocHGlobal(sizeof(float) * 3 * triangleMesh.Normals.Count);
                var normals = new float[3 * triangleMesh.Normals.Count];
                for (var i = 0; i < triangleMesh.Normals.Count; i++)
                {
                    normals[i * 3] = triangleMesh.Normals[i].X;
                    normals[i * 3 + 1] = triangleMesh.Normals[i].Y;
                    normals[i * 3 + 2] = triangleMesh.Normals[i].Z;
                }
                Marshal.Copy(normals, 0, triangleMeshStruct.Normals, triangleMesh.Normals.Count * 3);
            }

            if (triangleMesh.Faces.Count > 0)
            {
                triangleMeshStruct.NumFaces = triangleMesh.Faces.Count;
                triangleMeshStruct.Faces = Marshal.AllocHGlobal(sizeof(int) * 3 * triangleMesh.Faces.Count);
                // Each face contributes its X, Y and Z values as three consecutive ints.
                var faces = new int[3 * triangleMesh.Faces.Count];
                for (var i = 0; i < triangleMesh.Faces.Count; i++)
                {
                    faces[i * 3] = triangleMesh.Faces[i].X;
                    faces[i * 3 + 1] = triangleMesh.Faces[i].Y;
                    faces[i * 3 + 2] = triangleMesh.Faces[i].Z;
                }
                Marshal.Copy(faces, 0, triangleMeshStruct.Faces, triangleMesh.Faces.Count * 3);
            }

            if (triangleMesh.UVs.Count > 0)
            {
                triangleMeshStruct.NumUVs = triangleMesh.UVs.Count;
                // UVs use a stride of two, so three UVs fill six floats, which is 24 bytes.
                triangleMeshStruct.UVs = Marshal.AllocHGlobal(sizeof(float) * 2 * triangleMesh.UVs.Count);
                var uvs = new float[2 * triangleMesh.UVs.Count];
                for (var i = 0; i < triangleMesh.UVs.Count; i++)
                {
                    uvs[i * 2] = triangleMesh.UVs[i].X;
                    uvs[i * 2 + 1] = triangleMesh.UVs[i].Y;
                }
                Marshal.Copy(uvs, 0, triangleMeshStruct.UVs, triangleMesh.UVs.Count * 2);
            }

            return triangleMeshStruct;
        }
    }
}
