/*
 * Finds optional queue products installed beside the executing assembly. It loads the named
 * executable by file path, looks up a settings class by full type name, creates it by reflection
 * and adds the resulting IProductSettings to the caller's list. Lookup helpers then find the queue
 * entry in a product list by a name substring. Any failure to load or create the class yields no
 * entry and is only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.AppFramework.ProductSettings
{
    public class RelatedProductsHelper
    {
        private const string QUEUE_SERVICE_EXE_NAME = "VelroRo.Queue.Server.exe";
        private const string QUEUE_SERVICE_PRODUCT_SETTINGS_CLASS = "Daldarix.Queue.Server.QueueServerProductSettings";

        private const string QUEUE_CLIENT_EXE_NAME = "VelroRo.Queue.exe";
        private const string QUEUE_CLIENT_PRODUCT_SETTINGS_CLASS = "Daldarix.Applications.Queue.QueueProductSettings";

        public const string QUEUE_PRODUCT_NAME = "QueueServer";

        public static bool CheckAndAddQueueService(List<IProductSettings> productSettings)
        {
            // The list is changed only when a settings object was created, and the return value
            // tells the caller whether one was added.
            var fetchedProductSettings = CheckForRelatedProduct(QUEUE_SERVICE_EXE_NAME, QUEUE_SERVICE_PRODUCT_SETTINGS_CLASS);
            if (fetchedProductSettings != null)
            {
                productSettings.Add(fetchedProductSettings);
            }

            return fetchedProductSettings != null;
        }

        public static bool CheckAndAddQueueClient(List<IProductSettings> productSettings)
        {
            var fetchedProductSettings = CheckForRelatedProduct(QUEUE_CLIENT_EXE_NAME, QUEUE_CLIENT_PRODUCT_SETTINGS_CLASS);
            if (fetchedProductSettings != null)
            {
                productSettings.Add(fetchedProductSettings);
            }

            return fetchedProductSettings != null;
        }

        private static IProductSettings CheckForRelatedProduct(string fileName, string className, object[] constructorParams = null)
        {
            IProductSettings productSettings = null;
            // The executable is looked for in the same directory as the assembly running this
            // code.
            var queueExeLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
            try
            {
                if (File.Exists(queueExeLocation))
                {
                    var queueAssembly = Assembly.LoadFile(queueExeLocation);
                    if (queueAssembly != null)
                    {
                        var productSettingsType = queueAssembly.GetType(className);
                        if (productSettingsType != null)
                        {
                            // With constructorParams null, the public parameterless constructor is
                            // used. A type that does not implement IProductSettings yields null
                            // through the as cast.
                            productSettings = Activator.CreateInstance(productSettingsType, constructorParams) as IProductSettings;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions from loading the file, finding the type or running the constructor
                // end here, and the method then returns null.
                Log.Error("Exception trying to Load {0} for Class {1} - {2}", queueExeLocation, className, e.Message);
            }

            return productSettings;
        }

        public static IProductSettings GetQueueProductSettings(IEnumerable<IProductSettings> relatedProducts)
        {
            // Returns the first entry whose ProductName contains "QueueServer" (an ordinal,
            // case-sensitive match); a null sequence gives null.
            return relatedProducts?.FirstOrDefault(ps => ps.ProductName.Contains(QUEUE_PRODUCT_NAME));
        }

        public static bool RelatedProductsHasQueue(IEnumerable<IProductSettings> relatedProducts)
        {
            // True when any product passes the same name test as GetQueueProductSettings.
            return GetQueueProductSettings(relatedProducts) != null;
        }
    }
}
