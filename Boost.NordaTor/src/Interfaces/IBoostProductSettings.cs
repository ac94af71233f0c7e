using System.Reflection;

using Daldarix.Common.Interfaces.System;

namespace Boost.NordaTor.Interfaces
{
    /// <summary>
    /// Defines the interface for the boost client application product settings.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IBoostProductSettings : IProductSettings
    {
        /// <summary>
        /// Gets the SKU-specific settings for the product variant.
        /// </summary>
        ISkuSettings SkuSettings { get; }
    }
}
