using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.AppFramework.ProductSettings;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Applications.Queue
{
    /// <summary>
    /// The queue application's product settings; its related products hold the queue server's,
    /// when that program lies beside it, so the options reach the server's configuration file.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class QueueProductSettings : IProductSettings
    {
        public QueueProductSettings()
        {
            PublisherName = "Daldarix";
            ProductName = "Queue";
            ProductFlavour = string.Empty;
            RelatedProductsHelper.CheckAndAddQueueService(RelatedProducts);
        }

        public string PublisherName { get; private set; }

        public string ProductName { get; private set; }

        public string ProductFlavour { get; private set; }

        public ILicense License { get; private set; }

        public List<IProductSettings> RelatedProducts { get; } = new List<IProductSettings>();

        public bool InTrialMode { get { return false; } }

        public string ExeName { get { return typeof(QueueProductSettings).Assembly.GetName().Name; } }

        public void SetAcquiredLicense(ILicense acquiredLicense)
        {
            License = acquiredLicense;
        }
    }
}
