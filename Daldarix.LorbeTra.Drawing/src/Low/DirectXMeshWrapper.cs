/*
 * Turns a generic mesh into Direct3D 11 vertex and index buffers, and issues the indexed draw
 * calls for them. InitializeFrom first releases any earlier buffers. It then splits the source
 * mesh into pieces within the global face and vertex limits. For each non-empty piece it derives
 * an interleaved vertex layout, fills a GPU-only vertex buffer and a 16- or 32-bit index buffer,
 * and records index ranges per primitive type. Draw and DrawTrianglesRange bind each piece's
 * buffers in turn and draw either every recorded range or one shared triangle range. Input layouts
 * are cached per vertex shader signature until DisposeMeshes, which also releases all buffers and
 * is what Dispose runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.D3DCompiler;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using IDeviceContext = Daldarix.Common.Interfaces.Framework.IDeviceContext;
using Daldarix.Common.Graphics.Geometry;
using SDX = SharpDX;

using Float4 = Daldarix.Common.Base.Types.Float4;
using Buffer = SharpDX.Direct3D11.Buffer;
using Color4 = Daldarix.Common.Base.Types.Color4;
using Int3 = Daldarix.Common.Base.Types.Int3;

namespace Daldarix.LorbeTra.Drawing.Low
{
    /// <summary>
    /// One instance holds the GPU data for one source mesh at a time. The buffers are created on
    /// the device of the context passed to InitializeFrom, so drawing is expected through a context
    /// of that same device.
    /// </summary>
    public class DirectXMeshWrapper : IDisposable
    {
        /// <summary>
        /// Holds the GPU resources and draw ranges for one split piece of the source mesh.
        /// WriteVertices fills the vertex fields, WriteFaces fills the index fields, and
        /// BuildDxMeshesFromMeshes adds the regions.
        /// </summary>
        private class DxMesh
        {
            public Buffer VertexBuffer = null;
            /// <summary>
            /// Kept after the buffer is created so DisposeMeshes and VramTracker can read the size
            /// back. SizeInBytes equals the vertex count times BytesPerVertex.
            /// </summary>
            public BufferDescription VertexDescription = new BufferDescription();
            /// <summary>
            /// Stride of one interleaved vertex in bytes, as summed by DeriveInputElements
            /// including any padding. It is used as the stride of the vertex buffer binding and to
            /// recover the vertex count from the buffer size.
            /// </summary>
            public int BytesPerVertex = 0;
            /// <summary>
            /// Set by WriteFaces; holds every index group of the piece back to back.
            /// </summary>
            public Buffer IndexBuffer = null;
            /// <summary>
            /// Its SizeInBytes is the index count times BytesPerIndex.
            /// </summary>
            public BufferDescription IndexDescription = new BufferDescription();
            /// <summary>
            /// Element descriptions that match, one to one, the byte layout WriteVertices writes.
            /// Draw combines them with a shader signature to create the InputLayout.
            /// </summary>
            public InputElement[] VertexElements = null;
            /// <summary>
            /// Either 2 or 4 once WriteFaces has run; Draw selects R32_UInt for 4 and R16_UInt
            /// otherwise.
            /// </summary>
            public int BytesPerIndex = 2;
            /// <summary>
            /// Ranges in the shared index buffer, in the fixed order triangle list, strip, lines,
            /// points. Draw issues one DrawIndexed per entry.
            /// </summary>
            public List<MeshRegion> MeshRegions = new List<MeshRegion>();
        }

        /// <summary>
        /// One contiguous run of indices that is drawn with a single topology.
        /// </summary>
        private struct MeshRegion
        {
            /// <summary>
            /// Offset counted in indices, not bytes, from the start of the piece's index buffer.
            /// </summary>
            public int StartIndex;
            /// <summary>
            /// Holds an index count, not a primitive count, because it is passed as the index count
            /// of DrawIndexed. For example, 10 triangles store 30 here.
            /// </summary>
            public int NumPrimitives;
            /// <summary>
            /// Topology set on the input assembler just before this range is drawn.
            /// </summary>
            public SharpDX.Direct3D.PrimitiveTopology PrimitiveType;
        }

        /// <summary>
        /// True once a build has created the list, even when every split piece had no indices and
        /// the list stayed empty. It is false before InitializeFrom, after DisposeMeshes, and when
        /// the split returned no pieces.
        /// </summary>
        public bool HasMesh { get { return (dxMeshes != null); } }
        /// <summary>
        /// Reports the packing choice of the last build, which is also the form in which tangents
        /// were written.
        /// </summary>
        public bool PackedNormals { get { return this.packedNormals; } }
        /// <summary>
        /// Counts only pieces that had indices, since empty pieces are skipped during the build.
        /// </summary>
        public int DxMeshCount { get { if (dxMeshes != null) return dxMeshes.Count; else return 0; } }

        /// <summary>
        /// One entry per non-empty split piece; null means nothing is built.
        /// </summary>
        private List<DxMesh> dxMeshes = null;
        /// <summary>
        /// Copied from the global drawing settings at the start of each build. Both
        /// DeriveInputElements and WriteVertices read it, so the declared formats and the written
        /// bytes agree. It governs tangents as well as normals.
        /// </summary>
        private bool packedNormals = false;  // if true, convert normals to unsigned bytes
        /// <summary>
        /// Lets Dispose(bool) release resources at most once.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Input layouts cached per vertex shader signature object. Draw and DrawTrianglesRange
        /// fill it lazily, and DisposeMeshes releases and clears it.
        /// </summary>
        private Dictionary<ShaderBytecode, InputLayout> inputLayouts = new Dictionary<ShaderBytecode, InputLayout>();

        /// <summary>
        /// Creates an empty wrapper; nothing can be drawn until InitializeFrom has run.
        /// </summary>
        public DirectXMeshWrapper()
        {
        }

        /// <summary>
        /// Replaces any existing GPU data with buffers built from the given mesh. Old buffers and
        /// cached layouts are released before building, so a build that throws leaves the wrapper
        /// with no mesh.
        /// </summary>
        public void InitializeFrom(IMesh mesh, IDeviceContext deviceContext)
        {
            // Checks the calling thread before any resource is released or created.
            deviceContext.AssertIsDeviceThread();
            // Also clears the layout cache, since the new pieces may declare a different vertex
            // layout than the old ones.
            DisposeMeshes();
            // Any previous mesh is already gone here; a failure below leaves dxMeshes null or
            // partly filled.
            BuildMeshesFrom(mesh, deviceContext);
        }

        /// <summary>
        /// Draws every recorded region of every piece, using the given vertex shader signature to
        /// pick or build the input layout.
        /// </summary>
        public void Draw(IDeviceContext deviceContext, ShaderBytecode vertexShaderSignature)
        {
            // Nothing is built yet, or it has been disposed, so nothing is drawn.
            if (dxMeshes == null)
                return;

            // Each piece has its own buffers and its own index numbering, so all bindings are set
            // again for every piece.
            foreach (DxMesh dxMesh in dxMeshes)
            {
                // Binds the piece's vertex buffer at slot 0, with its stride and a zero byte
                // offset.
                VertexBufferBinding vertexBufferBinding = new VertexBufferBinding(dxMesh.VertexBuffer, dxMesh.BytesPerVertex, 0);
                // The index format must match the width WriteFaces used, or the GPU reads every
                // index wrongly.
                deviceContext.ImmediateContext.InputAssembler.SetIndexBuffer(dxMesh.IndexBuffer, (dxMesh.BytesPerIndex == 4) ? SharpDX.DXGI.Format.R32_UInt : SharpDX.DXGI.Format.R16_UInt, 0);
                deviceContext.ImmediateContext.InputAssembler.SetVertexBuffers(0, vertexBufferBinding);

                InputLayout inputLayout;
                // The cache is keyed only by the signature. The layout created from the first
                // piece drawn with a given signature is reused for every later piece and call with
                // that signature, until DisposeMeshes clears the cache.
                if (!inputLayouts.TryGetValue(vertexShaderSignature, out inputLayout))
                {
                    // Direct3D checks the elements against the shader's input signature, and
                    // SharpDX throws if the layout cannot be created.
                    inputLayout = new InputLayout(deviceContext.Device, vertexShaderSignature, dxMesh.VertexElements);
                    inputLayouts.Add(vertexShaderSignature, inputLayout);
                }

                // Must be set before the draws below, because DrawIndexed uses the layout bound at
                // the time of the call.
                deviceContext.ImmediateContext.InputAssembler.InputLayout = inputLayout;

                // The regions share the bound buffers, so only the topology changes between calls.
                foreach (MeshRegion meshRegion in dxMesh.MeshRegions)
                {
                    deviceContext.ImmediateContext.InputAssembler.PrimitiveTopology = meshRegion.PrimitiveType;
                    // Base vertex 0, because the indices are absolute within the piece's own
                    // vertex buffer.
                    deviceContext.ImmediateContext.DrawIndexed(meshRegion.NumPrimitives, meshRegion.StartIndex, 0);
                }
            }
        }

        /// <summary>
        /// Draw a range of triangles from each mesh.
        /// </summary>
        /// <param name="deviceContext"></param>
        /// <param name="vertexShaderSignature"></param>
        /// <param name="firstIndex"></param>
        /// <param name="numIndices"></param>
        public void DrawTrianglesRange(IDeviceContext deviceContext, ShaderBytecode vertexShaderSignature, int firstIndex, int numIndices)
        {
            // Nothing is built, so nothing is drawn.
            if (dxMeshes == null)
                return;

            // A zero or negative count draws nothing, for every piece.
            if (numIndices <= 0)
                return;

            // The same firstIndex and numIndices apply to each piece's index buffer. Recorded
            // regions are ignored here.
            foreach (DxMesh dxMesh in dxMeshes)
            {
                VertexBufferBinding vertexBufferBinding = new VertexBufferBinding(dxMesh.VertexBuffer, dxMesh.BytesPerVertex, 0);
                deviceContext.ImmediateContext.InputAssembler.SetIndexBuffer(dxMesh.IndexBuffer, (dxMesh.BytesPerIndex == 4) ? SharpDX.DXGI.Format.R32_UInt : SharpDX.DXGI.Format.R16_UInt, 0);
                deviceContext.ImmediateContext.InputAssembler.SetVertexBuffers(0, vertexBufferBinding);

                InputLayout inputLayout;
                if (!inputLayouts.TryGetValue(vertexShaderSignature, out inputLayout))
                {
                    inputLayout = new InputLayout(deviceContext.Device, vertexShaderSignature, dxMesh.VertexElements);
                    inputLayouts.Add(vertexShaderSignature, inputLayout);
                }

                deviceContext.ImmediateContext.InputAssembler.InputLayout = inputLayout;
                // The range is always read as a plain triangle list, whatever region it falls in.
                deviceContext.ImmediateContext.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;
                // firstIndex counts indices, not triangles. For example, firstIndex 6 with
                // numIndices 9 draws triangles 2 to 4 of the list.
                deviceContext.ImmediateContext.DrawIndexed(numIndices, firstIndex, 0);
            }
        }

        #region Private Methods

        /// <summary>
        /// Build one or more DirectX meshes from the given IMesh mesh
        /// </summary>
        /// <param name="mesh"></param>
        private void BuildMeshesFrom(IMesh mesh, IDeviceContext deviceContext)
        {
            // Splits the mesh into pieces no larger than the global MaxFaceCount and
            // MaxVertexCount. Each piece becomes its own DxMesh with separate buffers.
            IList<IMesh> splitMeshes = MeshSplitter.Split(mesh, deviceContext.GlobalDrawingSettings.MaxFaceCount, deviceContext.GlobalDrawingSettings.MaxVertexCount);
            BuildDxMeshesFromMeshes(splitMeshes, deviceContext);
        }

        /// <summary>
        /// Creates a DxMesh for every piece that has indices, in piece order. packedNormals must be
        /// set before the first WriteVertices call, because the layout and the written data both
        /// depend on it.
        /// </summary>
        private void BuildDxMeshesFromMeshes(IList<IMesh> meshes, IDeviceContext deviceContext)
        {
            // The timer scope ends when the build returns or throws.
            using (new FunctionTimer("BuildDxMeshesFromMeshes"))
            {
                // Checked before dxMeshes is assigned, so a missing device leaves HasMesh false.
                if (deviceContext.Device == null)
                    throw new ApplicationException("Direct3D device not initialized.");

                // With no pieces the method returns and leaves dxMeshes null, as DisposeMeshes set
                // it.
                if (meshes == null || meshes.Count == 0)
                    return;

                // Assigned before the loop, so even an all-empty split leaves an empty, non-null
                // list.
                dxMeshes = new List<DxMesh>();

                // Read once per build, so every piece of one build uses the same normal and
                // tangent format.
                packedNormals = deviceContext.GlobalDrawingSettings.EnablePackedNormals;

                foreach (IMesh mesh in meshes)
                {
                    // Pieces with no indices get no buffers, no regions and no entry in dxMeshes.
                    int numIndices = mesh.NumTotalIndices;
                    if (numIndices == 0)
                        continue;

                    // Rounds up to whole triangles; for example, 7 indices give (7 + 2) / 3 = 3.
                    int numTriangles = (mesh.NumTotalIndices + 2) / 3;
                    int numVertices = mesh.Vertices.Count;

                    ConsoleOutput.Debug("Building DirectX Mesh with " + mesh.NumTotalIndices.ToString() + " indices, "
                                        + numVertices.ToString() + " vertices");

                    // 32-bit indices are chosen when either count exceeds 65534. For example,
                    // 65535 vertices select 32-bit, while 65534 stays at 16-bit.
                    bool use32BitIndexes = numVertices > ushort.MaxValue - 1 ||
                                           numTriangles > ushort.MaxValue - 1;

                    DxMesh dxMesh = new DxMesh();

                    // The vertex buffer is written first, because it sets BytesPerVertex, which
                    // the VramTracker call below divides by.
                    WriteVertices(mesh, dxMesh, deviceContext);
                    // Writes the index groups in the same order in which the regions below take
                    // their start offsets.
                    WriteFaces(mesh, use32BitIndexes, dxMesh, deviceContext);

                    // Running offset into the index buffer. Example: 10 faces give a list region
                    // at 0 with 30 indices, a 12-index strip then starts at 30, 5 lines (10
                    // indices) at 42, and points at 52.
                    int startIndex = 0;
                    if (mesh.HasFaces)
                    {
                        MeshRegion mr;
                        // Three indices per triangle.
                        mr.NumPrimitives = mesh.Faces.Count * 3;
                        mr.PrimitiveType = PrimitiveTopology.TriangleList;
                        mr.StartIndex = 0;

                        dxMesh.MeshRegions.Add(mr);
                        // The next group starts right after these indices.
                        startIndex += mr.NumPrimitives;
                    }
                    if (mesh.HasFacesStrip)
                    {
                        MeshRegion mr;
                        // Strip entries are already indices, one per entry.
                        mr.NumPrimitives = mesh.FacesStrip.Count;
                        mr.PrimitiveType = PrimitiveTopology.TriangleStrip;
                        mr.StartIndex = startIndex;

                        dxMesh.MeshRegions.Add(mr);
                        startIndex += mr.NumPrimitives;
                    }
                    if (mesh.HasLines)
                    {
                        MeshRegion mr;
                        // Two indices per line.
                        mr.NumPrimitives = mesh.Lines.Count * 2;
                        mr.PrimitiveType = PrimitiveTopology.LineList;
                        mr.StartIndex = startIndex;

                        dxMesh.MeshRegions.Add(mr);
                        startIndex += mr.NumPrimitives;
                    }
                    if (mesh.HasPoints)
                    {
                        MeshRegion mr;
                        // One index per point; nothing follows, so the offset is not advanced.
                        mr.NumPrimitives = mesh.Points.Count;
                        mr.PrimitiveType = PrimitiveTopology.PointList;
                        mr.StartIndex = startIndex;

                        dxMesh.MeshRegions.Add(mr);
                    }

                    // Only pieces that reached this point are counted by DxMeshCount.
                    dxMeshes.Add(dxMesh);

                    // Reports half the index-buffer byte size, the vertex count (buffer bytes over
                    // stride) and the stride. DisposeMeshes passes the same expression to
                    // RemoveMesh, so the totals match.
                    VramTracker.AddMesh(dxMesh.IndexDescription.SizeInBytes / 2, dxMesh.VertexDescription.SizeInBytes / dxMesh.BytesPerVertex, dxMesh.BytesPerVertex, "");
                }
            }
        }

        /// <summary>
        /// Derives the vertex layout, then writes every vertex's attributes into a stream in layout
        /// order and creates the vertex buffer from it. The stride and elements are stored on
        /// dxMesh for Draw.
        /// </summary>
        private void WriteVertices(IMesh mesh, DxMesh dxMesh, IDeviceContext deviceContext)
        {
            int totalBytes;
            int bytePadding;
            // bytePadding is 0 or 2 and tells the loop below how many zero bytes end each vertex.
            InputElement[] inputElements = DeriveInputElements(mesh, out totalBytes, out bytePadding);

            dxMesh.VertexElements = inputElements;
            // Stride, e.g. 12 position + 4 packed normal + 4 color + 8 for one 2-component channel
            // = 28.
            dxMesh.BytesPerVertex = totalBytes;

            // Default usage with no CPU access means the contents are fixed at creation, so
            // changed vertices need a rebuild through InitializeFrom. For example, 1000 vertices
            // at a 28-byte stride take 28000 bytes.
            BufferDescription bufferDescription = new BufferDescription()
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = mesh.Vertices.Count * totalBytes,
                StructureByteStride = totalBytes,
                Usage = ResourceUsage.Default
            };

            // Stored so Draw, DisposeMeshes and the buffer constructor below all use the same
            // size.
            dxMesh.VertexDescription = bufferDescription;

            // The attribute lists are indexed per vertex, so each present list must hold at least
            // as many entries as Vertices.
            List<Float3> vertices = mesh.Vertices;
            List<Float3> normals = mesh.Normals;
            List<Color4> colors = mesh.Colors;
            List<Float3> tangents = mesh.Tangents;
            List<Float2> atlasCoords = mesh.Atlas;
            // Read once; DeriveInputElements loops over the same count, so elements and writes
            // stay paired.
            int numTexChannels = mesh.TextureCoordinates.NumberOfChannels;

            // Write-only stream sized to the whole buffer. Each vertex must write exactly
            // BytesPerVertex bytes, or every later vertex lands at the wrong offset.
            using (DataStream ds = new DataStream(bufferDescription.SizeInBytes, false, true))
            {
                // Each attribute below is written in the same order and size as
                // DeriveInputElements declares it. Changing one without the other shifts every
                // following field.
                for (int vertexIndex = 0; vertexIndex < vertices.Count; vertexIndex++)
                {
                    // Position is always written first, three floats for the R32G32B32_Float
                    // element at offset 0.
                    ds.Write(vertices[vertexIndex].X);
                    ds.Write(vertices[vertexIndex].Y);
                    ds.Write(vertices[vertexIndex].Z);

                    if (mesh.HasNormals)
                    {
                        // The packed form maps each component from -1..1 to a byte: -1 gives 0, 0
                        // gives 127 and 1 gives 254. The shader sees R8G8B8A8_UNorm values as byte
                        // / 255.
                        if (packedNormals)
                        {
                            ds.Write((byte)(normals[vertexIndex].X * 127 + 127));
                            ds.Write((byte)(normals[vertexIndex].Y * 127 + 127));
                            ds.Write((byte)(normals[vertexIndex].Z * 127 + 127));
                            // Fills the fourth byte, so the element is 4 bytes as declared.
                            ds.Write((byte)0);
                        }
                        else
                        {
                            // The unpacked form writes three floats, 12 bytes, matching
                            // R32G32B32_Float.
                            ds.Write(normals[vertexIndex].X);
                            ds.Write(normals[vertexIndex].Y);
                            ds.Write(normals[vertexIndex].Z);
                        }
                    }

                    if (mesh.HasColors)
                    {
                        // One 4-byte int per vertex, read by the GPU as R8G8B8A8_UNorm.
                        ds.Write(colors[vertexIndex].ToInt());
                    }

                    // A channel whose component count is neither 2 nor 3 writes nothing here and
                    // also gets no element in DeriveInputElements.
                    for (int channel = 0; channel < numTexChannels; channel++)
                    {
                        // Two components means 8 bytes, R32G32_Float.
                        if (mesh.TextureCoordinates.GetChannel(channel).NumberOfComponents == 2)
                        {
                            ds.Write(mesh.TextureCoordinates.GetChannel(channel).Tex2[vertexIndex].X);
                            ds.Write(mesh.TextureCoordinates.GetChannel(channel).Tex2[vertexIndex].Y);
                        }
                        else if (mesh.TextureCoordinates.GetChannel(channel).NumberOfComponents == 3)
                        {
                            // Three components means 12 bytes, R32G32B32_Float.
                            ds.Write(mesh.TextureCoordinates.GetChannel(channel).Tex3[vertexIndex].X);
                            ds.Write(mesh.TextureCoordinates.GetChannel(channel).Tex3[vertexIndex].Y);
                            ds.Write(mesh.TextureCoordinates.GetChannel(channel).Tex3[vertexIndex].Z);
                        }
                    }

                    // Tangents follow the packedNormals choice too, so they take the same 4-byte
                    // or 12-byte form as the normals.
                    if (mesh.HasTangents)
                    {
                        if (packedNormals)
                        {
                            ds.Write((byte)(tangents[vertexIndex].X * 127 + 127));
                            ds.Write((byte)(tangents[vertexIndex].Y * 127 + 127));
                            ds.Write((byte)(tangents[vertexIndex].Z * 127 + 127));
                            ds.Write((byte)(0));
                        }
                        else
                        {
                            ds.Write(tangents[vertexIndex].X);
                            ds.Write(tangents[vertexIndex].Y);
                            ds.Write(tangents[vertexIndex].Z);
                        }
                    }

                    // Two floats, declared as the TEXCOORD that follows the texture channels.
                    if (mesh.HasAtlas)
                    {
                        ds.Write(atlasCoords[vertexIndex].x);
                        ds.Write(atlasCoords[vertexIndex].y);
                    }

                    // At most one of the three coefficient sets is written per vertex. The else-if
                    // precedence matches DeriveInputElements.
                    if (mesh.HasPrtCoeffs)
                    {
                        // The compressed array is used whenever it is present, matching the
                        // byte-sized elements declared for that case.
                        if (mesh.PrtData.CompressedSelfShadowCoeffs != null)
                        {
                            // Nine values per vertex starting at vertexIndex * 9, so vertex 2
                            // reads entries 18 to 26. In compressed form they fill elements of 4,
                            // 4 and 1 bytes.
                            ds.Write(mesh.PrtData.CompressedSelfShadowCoeffs[vertexIndex * 9 + 0]);
                            ds.Write(mesh.PrtData.CompressedSelfShadowCoeffs[vertexIndex * 9 + 1]);
                            ds.Write(mesh.PrtData.CompressedSelfShadowCoeffs[vertexIndex * 9 + 2]);
                            ds.Write(mesh.PrtData.CompressedSelfShadowCoeffs[vertexIndex * 9 + 3]);
                            ds.Write(mesh.PrtData.CompressedSelfShadowCoeffs[vertexIndex * 9 + 4]);
                            ds.Write(mesh.PrtData.CompressedSelfShadowCoeffs[vertexIndex * 9 + 5]);
                            ds.Write(mesh.PrtData.CompressedSelfShadowCoeffs[vertexIndex * 9 + 6]);
                            ds.Write(mesh.PrtData.CompressedSelfShadowCoeffs[vertexIndex * 9 + 7]);
                            ds.Write(mesh.PrtData.CompressedSelfShadowCoeffs[vertexIndex * 9 + 8]);
                        }
                        else
                        {
                            // In uncompressed form the nine values fill three float3 elements, 36
                            // bytes.
                            ds.Write(mesh.PrtData.SelfShadowCoeffs[vertexIndex * 9 + 0]);
                            ds.Write(mesh.PrtData.SelfShadowCoeffs[vertexIndex * 9 + 1]);
                            ds.Write(mesh.PrtData.SelfShadowCoeffs[vertexIndex * 9 + 2]);
                            ds.Write(mesh.PrtData.SelfShadowCoeffs[vertexIndex * 9 + 3]);
                            ds.Write(mesh.PrtData.SelfShadowCoeffs[vertexIndex * 9 + 4]);
                            ds.Write(mesh.PrtData.SelfShadowCoeffs[vertexIndex * 9 + 5]);
                            ds.Write(mesh.PrtData.SelfShadowCoeffs[vertexIndex * 9 + 6]);
                            ds.Write(mesh.PrtData.SelfShadowCoeffs[vertexIndex * 9 + 7]);
                            ds.Write(mesh.PrtData.SelfShadowCoeffs[vertexIndex * 9 + 8]);
                        }
                    }
                    else if (mesh.HasTwoSidedPrtCoeffs)
                    {
                        // Same compressed-first choice as for the one-sided data.
                        if (mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs != null)
                        {
                            // Eighteen values per vertex starting at vertexIndex * 18. In
                            // compressed form they fill four 4-byte elements and one 2-byte
                            // element, 18 bytes in all.
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 0]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 1]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 2]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 3]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 4]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 5]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 6]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 7]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 8]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 9]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 10]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 11]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 12]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 13]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 14]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 15]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 16]);
                            ds.Write(mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vertexIndex * 18 + 17]);
                        }
                        else
                        {
                            // In uncompressed form, 16 values go to four float4 elements and 2 to
                            // a float2, 72 bytes in all.
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 0]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 1]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 2]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 3]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 4]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 5]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 6]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 7]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 8]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 9]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 10]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 11]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 12]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 13]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 14]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 15]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 16]);
                            ds.Write(mesh.TwoSidedPrtData.SelfShadowCoeffs[vertexIndex * 18 + 17]);
                        }
                    }
                    else if (mesh.HasTwoSidedAOCoeffs)
                    {
                        // Same compressed-first choice as above.
                        if (mesh.TwoSidedAOData.CompressedAOCoeffs != null)
                        {
                            // Two values per vertex starting at vertexIndex * 2, filling one
                            // R8G8_UNorm element.
                            ds.Write(mesh.TwoSidedAOData.CompressedAOCoeffs[vertexIndex * 2 + 0]);
                            ds.Write(mesh.TwoSidedAOData.CompressedAOCoeffs[vertexIndex * 2 + 1]);
                        }
                        else
                        {
                            // Two floats for one R32G32_Float element.
                            ds.Write(mesh.TwoSidedAOData.AOCoeffs[vertexIndex * 2 + 0]);
                            ds.Write(mesh.TwoSidedAOData.AOCoeffs[vertexIndex * 2 + 1]);
                        }
                    }

                    // Writes the zero bytes that DeriveInputElements reserved as an extra element,
                    // so the stride written here equals totalBytes.
                    if (bytePadding > 0)
                    {
                        for (int i = 0; i < bytePadding; i++)
                        {
                            ds.Write((byte)0);
                        }
                    }
                }

                // Returns the stream to its start after writing, so the buffer is built from the
                // first byte written.
                ds.Seek(0, SeekOrigin.Begin);
                // The device copies the initial data at creation, so the stream can be disposed
                // when the using block ends.
                Buffer buffer = new Buffer(deviceContext.Device, ds, dxMesh.VertexDescription);
                dxMesh.VertexBuffer = buffer;
            }
        }

        /// <summary>
        /// Writes every index group of the piece into one index buffer, at the width chosen by the
        /// caller. The group order matches the region offsets built in BuildDxMeshesFromMeshes.
        /// </summary>
        private void WriteFaces(IMesh mesh, bool use32BitIndexes, DxMesh dxMesh, IDeviceContext deviceContext)
        {
            // Also stored on dxMesh, so Draw can choose the matching DXGI index format.
            int bytesPerIndex = use32BitIndexes ? 4 : 2;

            // The size is NumTotalIndices times the index width; for example, 300 indices at 16
            // bits take 600 bytes.
            BufferDescription bufferDescription = new BufferDescription()
            {
                BindFlags = BindFlags.IndexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = mesh.NumTotalIndices * bytesPerIndex,
                Usage = ResourceUsage.Default
            };

            dxMesh.IndexDescription = bufferDescription;
            dxMesh.BytesPerIndex = bytesPerIndex;

            List<Int3> faces = mesh.Faces;
            List<int> facesStrip = mesh.FacesStrip;
            List<Int2> lines = mesh.Lines;
            List<int> points = mesh.Points;

            using (DataStream ds = new DataStream(bufferDescription.SizeInBytes, false, true))
            {
                // This group order — triangle list, strip, lines, points — fixes the StartIndex of
                // each region.
                if (use32BitIndexes)
                {
                    if (mesh.HasFaces)
                    {
                        for (int faceIndex = 0; faceIndex < faces.Count; faceIndex++)
                        {
                            // Each face contributes its three corner indices as 32-bit ints.
                            ds.Write(faces[faceIndex].x);
                            ds.Write(faces[faceIndex].y);
                            ds.Write(faces[faceIndex].z);
                        }
                    }

                    if (mesh.HasFacesStrip)
                    {
                        for (int faceStripIndex = 0; faceStripIndex < facesStrip.Count; faceStripIndex++)
                        {
                            // Strip indices are written as they are, with no separators between
                            // strips.
                            ds.Write(facesStrip[faceStripIndex]);
                        }
                    }

                    if (mesh.HasLines)
                    {
                        for (int linesIndex = 0; linesIndex < lines.Count; linesIndex++)
                        {
                            ds.Write(lines[linesIndex].x);
                            ds.Write(lines[linesIndex].y);
                        }
                    }

                    if (mesh.HasPoints)
                    {
                        // Point indices follow the lines and end the buffer.
                        foreach (int value in points)
                        {
                            ds.Write(value);
                        }
                    }
                }
                else  // 16-bit indexes
                {
                    if (mesh.HasFaces)
                    {
                        for (int faceIndex = 0; faceIndex < faces.Count; faceIndex++)
                        {
                            // Casting to short keeps the low 16 bits, which R16_UInt reads back as
                            // unsigned. For example, 40000 is written as -25536 and read as 40000.
                            ds.Write((short)faces[faceIndex].x);
                            ds.Write((short)faces[faceIndex].y);
                            ds.Write((short)faces[faceIndex].z);
                        }
                    }

                    if (mesh.HasFacesStrip)
                    {
                        for (int faceStripIndex = 0; faceStripIndex < facesStrip.Count; faceStripIndex++)
                        {
                            // Same 16-bit cast as for faces.
                            ds.Write((short)facesStrip[faceStripIndex]);
                        }
                    }

                    if (mesh.HasLines)
                    {
                        for (int linesIndex = 0; linesIndex < lines.Count; linesIndex++)
                        {
                            // Both line endpoints are cast the same way.
                            ds.Write((short)lines[linesIndex].x);
                            ds.Write((short)lines[linesIndex].y);
                        }
                    }

                    if (mesh.HasPoints)
                    {
                        foreach (int value in points)
                        {
                            // Last group in the 16-bit layout, matching the 32-bit branch.
                            ds.Write((short)value);
                        }
                    }
                }

                // Rewinds before creation, as for the vertex buffer.
                ds.Seek(0, SeekOrigin.Begin);

                // Created from the stored description, so the size matches what was written.
                Buffer buffer = new Buffer(deviceContext.Device, ds, dxMesh.IndexDescription);
                dxMesh.IndexBuffer = buffer;
            }
        }

        /// <summary>
        /// Derives the InputElement[] array for the given mesh's attributes.  Also returns
        /// the used byte stride of each vertex/element.
        /// </summary>
        /// <param name="mesh">Mesh</param>
        /// <param name="totalBytes">Number of bytes per element</param>
        /// <returns>InputElement[] array</returns>
        private InputElement[] DeriveInputElements(IMesh mesh, out int totalBytes, out int bytePadding)
        {
            // Fixed scratch array. Declaring more than 16 elements throws
            // IndexOutOfRangeException, and only the used prefix is copied out at the end.
            const int maxInputLength = 16;
            InputElement[] workElementArray = new InputElement[maxInputLength];

            // 1. Position (always present)
            // 2. Normal (optional)
            // 3. Color  (optional)
            // 4. Texture Channel 0
            // 5. Texture Channel 1
            // ... Texture Channel Last
            // 6. Tangent (optional)
            // 7. Atlas

            int elementIndex = 0;
            // Byte offset of the next element within one vertex. Each block adds its element's
            // size, so the final value is the stride.
            short currentByteOffset = 0;

            // Position (always present)
            workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32_Float;
            // Position always takes the first 12 bytes, at offset 0.
            workElementArray[elementIndex].SemanticName = "POSITION";
            workElementArray[elementIndex].AlignedByteOffset = 0;
            workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
            workElementArray[elementIndex].SemanticIndex = 0;
            workElementArray[elementIndex].Slot = 0;
            currentByteOffset += 3 * sizeof(float);
            elementIndex++;

            // Normal (optional)
            if (mesh.HasNormals)
            {
                // Packed normals take 4 bytes instead of 12, matching the bytes WriteVertices
                // writes.
                if (packedNormals)
                {
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    workElementArray[elementIndex].SemanticName = "NORMAL";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 0;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(byte);
                    elementIndex++;
                }
                else
                {
                    // Unpacked normals, 12 bytes.
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32_Float;
                    workElementArray[elementIndex].SemanticName = "NORMAL";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 0;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 3 * sizeof(float);
                    elementIndex++;
                }
            }

            // Color
            if (mesh.HasColors)
            {
                // Colors are always 4 bytes, whatever the packing setting.
                workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                workElementArray[elementIndex].SemanticName = "COLOR";
                workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                workElementArray[elementIndex].SemanticIndex = 0;
                workElementArray[elementIndex].Slot = 0;
                currentByteOffset += 4 * sizeof(byte);
                elementIndex++;
            }

            // TexCoord(s)
            for (int channel = 0; channel < mesh.TextureCoordinates.NumberOfChannels; channel++)
            {
                // Texture channels use their channel number as the TEXCOORD index, so channel 0 is
                // TEXCOORD0 and channel 1 is TEXCOORD1.
                if (mesh.TextureCoordinates.GetChannel(channel).NumberOfComponents == 2)
                {
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = channel;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 2 * sizeof(float);
                    elementIndex++;
                }
                else if (mesh.TextureCoordinates.GetChannel(channel).NumberOfComponents == 3)
                {
                    // A 3-component channel takes 12 bytes.
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = channel;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 3 * sizeof(float);
                    elementIndex++;
                }
            }

            // Tangent
            if (mesh.HasTangents)
            {
                // Follows the same packing choice as the normals above.
                if (packedNormals)
                {
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TANGENT";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 0;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(byte);
                    elementIndex++;
                }
                else
                {
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32_Float;
                    workElementArray[elementIndex].SemanticName = "TANGENT";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 0;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 3 * sizeof(float);
                    elementIndex++;
                }
            }

            // Atlas
            if (mesh.HasAtlas)
            {
                workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32_Float;
                workElementArray[elementIndex].SemanticName = "TEXCOORD";
                workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                // The atlas takes the TEXCOORD index right after the texture channels; for
                // example, 2 channels make it TEXCOORD2.
                workElementArray[elementIndex].SemanticIndex = mesh.TextureCoordinates.NumberOfChannels;
                workElementArray[elementIndex].Slot = 0;
                currentByteOffset += 2 * sizeof(float);
                elementIndex++;
            }

            // PRT Coeffs
            if (mesh.HasPrtCoeffs)
            {
                // PRT, two-sided PRT and two-sided AO data take TEXCOORD indices from 3 upward.
                // Only the first present set is declared.
                if (mesh.PrtData.CompressedSelfShadowCoeffs != null)
                {
                    // Compressed form: two 4-byte elements and one 1-byte element, 9 bytes over
                    // TEXCOORD3 to TEXCOORD5.
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 3;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(byte);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 4;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(byte);
                    elementIndex++;

                    // The single byte can leave the offset at an odd value, which the padding step
                    // below does not change.
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 5;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 1 * sizeof(byte);
                    elementIndex++;
                }
                else
                {
                    // Uncompressed form: three float3 elements, 36 bytes over TEXCOORD3 to
                    // TEXCOORD5.
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 3;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 3 * sizeof(float);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 4;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 3 * sizeof(float);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 5;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 3 * sizeof(float);
                    elementIndex++;
                }
            }
            else if (mesh.HasTwoSidedPrtCoeffs)
            {
                // Compressed form: four 4-byte elements and one 2-byte element, 18 bytes over
                // TEXCOORD3 to TEXCOORD7.
                if (mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs != null)
                {
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 3;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(byte);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 4;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(byte);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 5;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(byte);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 6;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(byte);
                    elementIndex++;

                    // The 2-byte tail can leave the offset 2 short of a multiple of 4, which the
                    // padding step covers.
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 7;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 2 * sizeof(byte);
                    elementIndex++;
                }
                else
                {
                    // Uncompressed form: four float4 elements and one float2, 72 bytes over
                    // TEXCOORD3 to TEXCOORD7.
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32A32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 3;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(float);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32A32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 4;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(float);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32A32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 5;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(float);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32B32A32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 6;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 4 * sizeof(float);
                    elementIndex++;

                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 7;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 2 * sizeof(float);
                    elementIndex++;
                }
            }
            else if (mesh.HasTwoSidedAOCoeffs)
            {
                // Compressed AO is a single 2-byte element at TEXCOORD3.
                if (mesh.TwoSidedAOData.CompressedAOCoeffs != null)
                {
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8_UNorm;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 3;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 2 * sizeof(byte);
                    elementIndex++;
                }
                else
                {
                    // Uncompressed AO is two floats, 8 bytes.
                    workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R32G32_Float;
                    workElementArray[elementIndex].SemanticName = "TEXCOORD";
                    workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                    workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                    workElementArray[elementIndex].SemanticIndex = 3;
                    workElementArray[elementIndex].Slot = 0;
                    currentByteOffset += 2 * sizeof(float);
                    elementIndex++;
                }
            }

            // Check for padding requirement
            bytePadding = 0;
            // Only a remainder of 2 adds padding: a 2-byte R8G8_UNorm element at TEXCOORD8, which
            // WriteVertices fills with zeros. For example, 12 position + 2 compressed AO = 14, and
            // 14 % 4 = 2, so the stride becomes 16.
            int mismatchShift = currentByteOffset % 4;
            if (mismatchShift == 2)
            {
                bytePadding = 2;

                workElementArray[elementIndex].Format = SharpDX.DXGI.Format.R8G8_UNorm;
                workElementArray[elementIndex].SemanticName = "TEXCOORD";
                workElementArray[elementIndex].AlignedByteOffset = currentByteOffset;
                workElementArray[elementIndex].Classification = InputClassification.PerVertexData;
                workElementArray[elementIndex].SemanticIndex = 8;
                workElementArray[elementIndex].Slot = 0;
                currentByteOffset += 2 * sizeof(byte);
                elementIndex++;
            }

            // Effectively evaluates to sizeof(instance of Vertex)
            totalBytes = currentByteOffset;

            // Copies the used prefix, so the array handed to InputLayout holds exactly the
            // declared elements.
            InputElement[] resultElementArray = new InputElement[elementIndex];
            for (int index = 0; index < elementIndex; index++)
            {
                resultElementArray[index] = workElementArray[index];
            }

            // Elements appear in offset order, the same order WriteVertices writes them.
            return resultElementArray;
        }

        #endregion

        //=============================================================================
        // Dispose
        //=============================================================================

        #region Dispose

        /// <summary>
        /// Implements IDisposable.Dispose.
        /// </summary>
        public void Dispose()
        {
            // Tell the derived most class to cleanup.
            Dispose(true);
            // Stops a finalizer, if a derived type declares one, from running Dispose(false)
            // afterwards.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the
        /// runtime from inside the finalizer and you should not reference
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    DisposeMeshes();
                }

                // Note disposing has been done.
                _disposed = true;
            }
        }

        /// <summary>
        /// Disposes any DirectX resources associated with the mesh.
        /// </summary>
        public void DisposeMeshes()
        {
            // Can be called more than once: after the first call dxMeshes is null and the cache is
            // empty, so later calls release nothing.
            if (dxMeshes != null)
            {
                foreach (DxMesh dxMesh in dxMeshes)
                {
                    if (dxMesh != null)
                    {
                        // A piece is reported and released only when both of its buffers exist.
                        // Each buffer is then set to null.
                        if (dxMesh.VertexBuffer != null && dxMesh.IndexBuffer != null)
                        {
                            ConsoleOutput.Debug("Disposing a DirectX Mesh: " + dxMesh.IndexDescription.SizeInBytes.ToString() + " index bytes, "
                                                + dxMesh.VertexDescription.SizeInBytes.ToString() + " vertex bytes.");

                            // Same arguments as the AddMesh call in BuildDxMeshesFromMeshes, so
                            // the reported totals balance.
                            VramTracker.RemoveMesh(dxMesh.IndexDescription.SizeInBytes / 2, dxMesh.VertexDescription.SizeInBytes / dxMesh.BytesPerVertex, dxMesh.BytesPerVertex, "");

                            dxMesh.VertexBuffer.Dispose();
                            dxMesh.IndexBuffer.Dispose();

                            dxMesh.VertexBuffer = null;
                            dxMesh.IndexBuffer = null;
                        }
                    }
                }
            }

            // Layouts are released even when no meshes were built, because the cache belongs to
            // the wrapper rather than to any one piece.
            foreach (KeyValuePair<ShaderBytecode, InputLayout> keyValuePair in inputLayouts)
            {
                keyValuePair.Value.Dispose();
            }

            // An empty cache makes the next draw create layouts for the newly built elements.
            inputLayouts.Clear();
            // A null list makes HasMesh false and turns both draw methods into no-ops until the
            // next InitializeFrom.
            dxMeshes = null;
        }

        #endregion
    }
}
