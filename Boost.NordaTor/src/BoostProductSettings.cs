using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;

namespace Boost.NordaTor
{
    /// <summary>
    /// The product settings for the application.
    /// </summary>
    public class BoostProductSettings : Interfaces.IBoostProductSettings
    {
        /// <summary>
        /// Created once per instance; RelatedProducts starts empty.
        /// </summary>
        public ISkuSettings SkuSettings { get; } = new BoostSkuSettings();

        public List<IProductSettings> RelatedProducts { get; } = new List<IProductSettings>();

        public BoostProductSettings()
        {
        }

        #region Properties

        public string PublisherName
        {
            get { return ProductVersionUtil.PublisherName; }
        }

        public string ProductName
        {
            get { return ProductVersionUtil.ProductName; }
        }

        /// <summary>
        /// Stays null until SetAcquiredLicense is given a non-null license.
        /// </summary>
        public string ProductFlavour { get; private set; }

        /// <summary>
        /// Gets the acquired licenses.
        /// </summary>
        /// <value>The acquired licenses.</value>
        public ILicense License { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is trial license.
        /// </summary>
        /// <value><c>true</c> if this instance is trial license; otherwise, <c>false</c>.</value>
        public bool InTrialMode { get; private set; }

        public string ExeName
        {
            // Returns the name of the assembly this code is compiled into.
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        #endregion

        /// <summary>
        /// Sets the acquired license.
        /// </summary>
        /// <param name="acquiredLicenses">The acquired licenses.</param>
        public void SetAcquiredLicense(ILicense acquiredLicenses)
        {
            License = acquiredLicenses;

            // A null license counts as not being in trial mode.
            InTrialMode = License != null && License.IsTrialLicense;

            // A null license leaves ProductFlavour at its previous value instead of clearing it.
            if (License != null)
            {
                ProductFlavour = ProductVersionUtil.ProductFlavorStd;
            }
        }
    }
}
