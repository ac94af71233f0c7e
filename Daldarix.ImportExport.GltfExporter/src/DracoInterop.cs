/*
 * Thin static wrappers that pass every argument straight to the matching NativeMethods call,
 * returning its result where there is one. InitializeEncoderManaged receives an encoder handle
 * through its ref argument; CompressManaged takes that handle, and DeleteEncoderManaged and
 * DeleteBufferManaged take handles back as IntPtr.
 */
using System;

namespace Daldarix.ImportExport.GltfExporter
{
public class DracoInterop
{
    /// <summary>
    /// Output values come back through ref arguments the native call can overwrite, including the
    /// res pointer, its res_lenght length and the id and count values. The int result is passed on
    /// unchanged.
    /// </summary>
    public static int CompressManaged(IntPtr pEncoder,
        uint[] indices, uint numIndices,
        float[] positions, uint numPositions,
        float[] normals, uint numNormals,
        float[] texUVs, uint numTexUVs,
        float[] colors, uint numColors,
        float[] texUV2s, uint numTexUV2s,
        ref ulong res_lenght, ref IntPtr res,
        ref int draco_posId, ref int draco_normId, ref int draco_texId, ref int draco_colorId, ref int draco_tex2Id,
        ref ulong indexCount, ref ulong positionCount, ref ulong normalCount, ref ulong texUVCount, ref ulong colorCount, ref ulong texUV2Count)
    {
        return NativeMethods.Compress(
                pEncoder,
                indices, numIndices,
                positions, numPositions,
                normals, numNormals,
                texUVs, numTexUVs,
                colors, numColors,
                texUV2s, numTexUV2s,
                ref res_lenght, ref res,
                ref draco_posId, ref draco_normId, ref draco_texId, ref draco_colorId, ref draco_tex2Id,
                ref indexCount, ref positionCount, ref normalCount, ref texUVCount, ref colorCount, ref texUV2Count);
    }


    public static void DeleteBufferManaged(IntPtr bytes)
    {
        NativeMethods.DeleteBuffer(bytes);
    }

    public static void InitializeEncoderManaged(int compression_level, ref IntPtr encoder)
    {
        NativeMethods.InitializeEncoder(compression_level, ref encoder);
    }

    public static void DeleteEncoderManaged(IntPtr encoder)
    {
        NativeMethods.DeleteEncoder(encoder);
    }
}
}
