using System;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.BoostResources;

namespace Boost.NordaTor
{
    /// <summary>
    /// The SKU settings of Boost: its display name and the About screen background, which the About
    /// window controller sets. Boost has no tutorial, update information or help URL of its own.
    /// </summary>
    public class BoostSkuSettings : ISkuSettings
    {
        public string ProductSkuFullName => BoostResource.BSDS_NordaTorBoostTitle;

        public Uri ProductAboutScreenBackgroundSource { get; set; }

        public Uri ProductTutorialSource => null;

        public Uri ProductBuildUpdateInfoUri => null;

        public string HelpUrl => null;
    }
}
