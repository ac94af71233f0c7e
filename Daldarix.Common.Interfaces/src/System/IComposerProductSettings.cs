/*
 * Extends rendering product settings with a default content folder name plus SKU and feature
 * settings, all read-only.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.System
{
    [Obfuscation(Exclude = true)]
    public interface IComposerProductSettings : IRenderingProductSettings
    {
        string DefaultContentFolderName { get; }

        ISkuSettings SkuSettings { get; }

        IFeatureSettings FeatureSettings { get; }
    }
}
