/*
 * Gives names to fixed uint codes, with None as zero. The DX10 entry is written in hex instead of
 * decimal.
 */
namespace Pfim
{
    public enum CompressionAlgorithm : uint
    {
        None = 0U,
        D3DFMT_DXT1 = 827611204U,
        D3DFMT_DXT2 = 844388420U,
        D3DFMT_DXT3 = 861165636U,
        D3DFMT_DXT4 = 877942852U,
        D3DFMT_DXT5 = 894720068U,

        DX10 = 0x30315844, // '01XD'

        ATI2 = 843666497U,
    }
}
