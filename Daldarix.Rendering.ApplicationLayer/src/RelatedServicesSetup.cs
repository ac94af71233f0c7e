/*
 * Starts the queue service of a related product, if the product settings name one. It returns true
 * only when that service reports it started; if there are no related products or no queue product,
 * it returns false.
 */
using System.IO;
using System.Reflection;
using Daldarix.Common.AppFramework.ProductSettings;
using Daldarix.Common.Base.Services;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer
{
    public static class RelatedServicesSetup
    {
        public static bool DoInitializeRelatedServices(IComposerProductSettings productSettings)
        {
            // Without related products there is nothing to start.
            if (productSettings.RelatedProducts == null)
            {
                return false;
            }

            bool result = false;

            var queueProductSettings = RelatedProductsHelper.GetQueueProductSettings(productSettings.RelatedProducts);
            if (queueProductSettings != null)
            {
                // The executable must sit next to this assembly; an ExeName of "Queue" resolves to
                // "<assembly folder>\Queue.exe".
                bool startedQueueService = 
                    ServicesUtility.HandleQueueService(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), $"{queueProductSettings.ExeName}.exe"));
                // With a single service, the result is simply that service's outcome.
                result |= startedQueueService;
            }
            return result;
        }       
    }
}
