namespace Daldarix.Common.Asset.Asset
{
    using System;
    
    using Daldarix.Common.Interfaces.Framework;

    /// <summary>Asset class which refers to one texture, in this format.</summary>
    [Serializable]
    public abstract class TextureHandle : AssetHandle
    {
        #region Protected Methods

        protected TextureHandle() { }

        #endregion Protected Methods

        #region IDeviceContext Members

        /// <summary>Device context used to load and resolve asset data from this handle. </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IDeviceContext DeviceContext { get; set; }

        #endregion IDeviceContext Members
    }
}
