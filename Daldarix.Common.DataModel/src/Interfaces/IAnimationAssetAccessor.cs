namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Resolves animation data models to the assets of their document counterparts.
    /// </summary>
    public interface IAnimationAssetAccessor : IAssetAccessor
    {
    }
}
