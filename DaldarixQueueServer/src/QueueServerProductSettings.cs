using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Queue.Server
{
    /// <summary>
    /// The queue server's product settings: the application loads them from this program by
    /// reflection (RelatedProductsHelper) to find the server's configuration file, and the server
    /// hands them to its queue service.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class QueueServerProductSettings : IProductSettings
    {
        public QueueServerProductSettings()
        {
            PublisherName = "Daldarix";
            ProductName = "QueueServer";
            ProductFlavour = string.Empty;
        }

        public string PublisherName { get; private set; }

        public string ProductName { get; private set; }

        public string ProductFlavour { get; private set; }

        public ILicense License { get; private set; }

        public List<IProductSettings> RelatedProducts { get { return new List<IProductSettings>(); } }

        public bool InTrialMode { get { return false; } }

        public string ExeName { get { return typeof(QueueServerProductSettings).Assembly.GetName().Name; } }

        public void SetAcquiredLicense(ILicense acquiredLicense)
        {
            License = acquiredLicense;
        }
    }
}
