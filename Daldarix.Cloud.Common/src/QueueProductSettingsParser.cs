/*
 * Turns product settings into a "ProductSettings" document with the publisher name, product name
 * and trial flag. It rebuilds them as a DeserializedProductSettings object that implements
 * IProductSettings. Only those three values cross the document; license, flavour and related
 * products are not carried. The nested DeserializedLicense is a plain property holder for
 * ILicense.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using MindTouch.Xml;

namespace Daldarix.Cloud.Common
{
    public class QueueProductSettingsParser : DreamParser
    {
        public static readonly ILog Log = LogManager.GetLogger();
        
        /// <summary>
        /// Errors while reading the settings, such as a null argument, are logged and the document
        /// built so far is returned. Callers may therefore get a root with fewer than three
        /// children.
        /// </summary>
        public static XDoc WrapQueueProductSettings(IProductSettings productSettings)
        {
            XDoc doc = new XDoc("ProductSettings");
            try
            {
                doc.Start("PublisherName").Value(productSettings.PublisherName).End();
                doc.Start("ProductName").Value(productSettings.ProductName).End();
                doc.Start("InTrialMode").Value(productSettings.InTrialMode).End();
            }
            catch (Exception exception)
            {
                Log.Error("Error trying to serialize ProductSettings!", exception);
            }

            return doc;

        }

        /// <summary>
        /// Reads the values from the element selected by the "ProductSettings" path on the given
        /// document, not from the document node itself.
        /// </summary>
        public static IProductSettings UnwrapQueueProductSettings(XDoc productSettingsDoc)
        {
            var productSettings = new DeserializedProductSettings();

            var doc = productSettingsDoc["ProductSettings"];
            productSettings.PublisherName = GetValue(doc, "PublisherName");
            productSettings.ProductName = GetValue(doc, "ProductName");
            bool inTrialmode;
            // A missing or unparsable flag, such as "yes", leaves inTrialmode false; TryParse
            // accepts both "true" and "True".
            bool.TryParse(GetValue(doc, "InTrialMode"), out inTrialmode);
            productSettings.InTrialMode = inTrialmode;
            return productSettings;
        }

        #region Nested type: DeserializedLicense

        /// <summary>
        /// Most flags have internal setters, so only this assembly fills them. The login, logoff,
        /// offline, update and 3DxWorks members have public setters.
        /// </summary>
        internal class DeserializedLicense : ILicense, INotifyPropertyChanged
        {
            #region ILicense Members

            public LicenseProduct LicenseProduct { get; internal set; }

            public LicenseFlavor LicenseFlavor { get; internal set; }

            public int DaysBeforeExpiry { get; internal set; }

            public bool IsNetworkLicense { get; internal set; }

            public String SerialNumber { get; internal set; }

            public bool IsStudentEdition { get; internal set; }

            public bool IsEduEdition { get; internal set; }

            public bool IsTrialLicense { get; internal set; }

            public bool IsShowActivate { get; internal set; }

            public bool IsShowDeactivate { get; internal set; }

            public bool IsShowSnlManager { get; internal set; }

            public bool IsShowLogin { get; set; }

            public bool IsShowLogoff { get; set; }

            public bool IsShowTakeLicenseOffline { get; set; }

            public bool OnlineIsOffline { get; set; }

            public bool IsShowCheckForUpdates { get; set; }

            public bool Is3DxWorks { get; set; }

            public bool Is3DxWorkOffline { get; set; }

            public bool Is3DxPlatformOffline { get; set; }

            public string PackageVersion3DxWorks { get; set; }

            #endregion //ILicense Members

            public event PropertyChangedEventHandler PropertyChanged;
        }

        #endregion //Nested type: DeserializedLicense

        #region Nested type: DeserializedProductSettings

        /// <summary>
        /// Fixed answers stand in for what the document does not carry: RelatedProducts is always
        /// null and ExeName is always empty.
        /// </summary>
        internal class DeserializedProductSettings : IProductSettings
        {
            #region IProductSettings Members

            public string PublisherName { get; set; }

            public string ProductName { get; set; }

            public String ProductFlavour { get; internal set; }

            public ILicense License { get; internal set; }

            /// <summary>
            /// The only public way to attach a license, since License has an internal setter.
            /// </summary>
            public void SetAcquiredLicense(ILicense acquiredLicense)
            {
                License = acquiredLicense;
            }

            public List<IProductSettings> RelatedProducts => null;

            public bool InTrialMode { get; set; }

            public string ExeName => string.Empty;

            #endregion //IProductSettings Members
        }

        #endregion //Nested type: DeserializedProductSettings
    }
}
