namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Constants shared by the base types.
    /// </summary>
    public static class BaseDefines
    {
        public const ushort kMaxUInt16 = ushort.MaxValue;
    }
}
