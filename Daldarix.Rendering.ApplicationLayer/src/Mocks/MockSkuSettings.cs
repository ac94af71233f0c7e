/*
 * Supplies a fixed product name and fixed URI values. Reading the update-info URI or the help URL
 * throws NotImplementedException, so code using this class must not read those two.
 */
namespace Daldarix.Rendering.ApplicationLayer.Mocks
{
    using System;

    using Daldarix.Common.Interfaces.System;

    public class MockSkuSettings : ISkuSettings
    {
        public string ProductSkuFullName
        {
            get
            {
                return "MOCK SKU";
            }
        }

        public Uri ProductBuildUpdateInfoUri
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public Uri ProductAboutScreenBackgroundSource
        {
            get
            {
                // A new Uri is built on every read and the setter discards any assigned value, so
                // this always returns the same fixed address.
                return new Uri(@"pack://siteoforigin:,,,/AboutWindowMovie.wmv");
            }
            set
            {
            }
        }

        public Uri ProductTutorialSource
        {
            get
            {
                return new Uri(@"http://daldarix.com/shot/tutorials");
            }
        }

        public string HelpUrl
        {
            get
            {
                throw new NotImplementedException();
            }
        }
    }
}
