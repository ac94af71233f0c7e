using System;

namespace Pfim
{
    /// <summary>
    /// Header flags of a DDS file; several may be combined, so test them with bitwise AND.
    /// </summary>
    [Flags]
    public enum DdsFlags : uint
    {
        Caps = 1,         // Required for all Dds files
        Height = 2,       // Required for all Dds files
        Width = 4,        // Required for all Dds files
        Pitch = 8,        // Provided instead of LinearSize
        PixelFormat = 4096, // Required for all Dds files
        MipMapCount = 131072, // Required when mipmapping is used
        LinearSize = 524288, // Provided instead of Pitch
        Depth = 8388608   // Required when depth is non-zero. Never appears to be used however. (Present in the spec)
    }
}
