namespace Daldarix.Common.Asset.Asset
{
    using System;
    
    /// <summary>Asset class which refers to one texture, in this format.</summary>
    [Serializable]
    public abstract class ImageHandle : AssetHandle
    {
        #region Construction

        protected ImageHandle()
        { }

        #endregion Construction
    }
}
