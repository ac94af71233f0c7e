/*
 * Declares P/Invoke entry points into one native DLL. InitializeEncoder writes a handle into a ref
 * IntPtr, which is the type Compress takes first and DeleteEncoder takes. Compress reports an
 * output length, a pointer, ids and counts back through ref parameters. DeleteBuffer takes an
 * IntPtr like the one written to res.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldarix.ImportExport.GltfExporter
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Only this import sets LegacyBehavior search paths. Its managed arrays reach native code
        /// as pointers to their elements.
        /// </summary>
        [DllImport("Daldarix.ImportExport.GltfExporterDracoCompressor.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.LegacyBehavior)]
        internal static extern int Compress(IntPtr pEncoder, uint[] indices, uint numIndices, float[] positions, uint numPositions, float[] normals, uint numNormals, float[] texUVs, uint numTexUVs, float[] colors, uint numColors, float[] texUV2s, uint numTexUV2s, ref UInt64 res_lenght, ref IntPtr res, ref int draco_posId, ref int draco_normId, ref int draco_texId, ref int draco_colorId, ref int draco_tex2Id, ref UInt64 indexCount, ref UInt64 positionCount, ref UInt64 normalCount, ref UInt64 texUVCount, ref UInt64 colorCount, ref UInt64 texUV2Count);

        [DllImport("Daldarix.ImportExport.GltfExporterDracoCompressor.dll")]
        internal static extern void DeleteBuffer(IntPtr bytes);

        [DllImport("Daldarix.ImportExport.GltfExporterDracoCompressor.dll")]
        internal static extern void InitializeEncoder(int compression_level, ref IntPtr encoder);

        [DllImport("Daldarix.ImportExport.GltfExporterDracoCompressor.dll")]
        internal static extern void DeleteEncoder(IntPtr encoder);
    }
}
