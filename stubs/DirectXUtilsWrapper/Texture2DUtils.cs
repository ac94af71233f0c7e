// Stand-in for the native DirectXUtilsWrapper library: texture helpers that work on a Direct3D 11 device, which is not here.
using System;
using System.IO;
using SharpDX.Direct3D11;
using SharpDX.Direct3D9;

/// <summary>
/// Each method throws NotSupportedException whatever its arguments, so no texture, encoded stream
/// or saved file is ever produced.
/// </summary>
public static class Texture2DUtils
{
    public static Texture2D ComputeNormalMap(Device device, DeviceContext context, Texture2D texture, int flags, Channel channel, float amplitude)
    {
        throw new NotSupportedException("Computing a normal map needs the native DirectXUtilsWrapper library and a Direct3D 11 device.");
    }

    public static Texture2D FromStream(Device device, Stream stream, int sizeInBytes)
    {
        throw new NotSupportedException("Loading a texture needs the native DirectXUtilsWrapper library and a Direct3D 11 device.");
    }

    public static void ToStream(Device device, DeviceContext context, Resource texture, ImageFileFormat format, Stream stream)
    {
        throw new NotSupportedException("Encoding a texture needs the native DirectXUtilsWrapper library and a Direct3D 11 device.");
    }

    public static void SaveTextureToFile(Device device, DeviceContext context, Resource texture, ImageFileFormat format, string fileName)
    {
        throw new NotSupportedException("Saving a texture needs the native DirectXUtilsWrapper library and a Direct3D 11 device.");
    }
}
