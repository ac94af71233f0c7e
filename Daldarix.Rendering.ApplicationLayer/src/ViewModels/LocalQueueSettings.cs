/*
 * Holds editable settings for a local render queue: port, output folder, cleanup thresholds and
 * render timeout. The constructor loads them from the queue product's XML configuration, found
 * through RelatedProductsHelper from the supplied product settings, and falls back to defaults.
 * Edits live only in the backing fields until Save writes each group back, with every step loading
 * and saving the configuration on its own. Readers match setting elements by the value of their
 * first attribute. Writers update the child "value" element of those settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Daldarix.Common.AppFramework.ProductSettings;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationsResources;
using Daldarix.LocalizationResources.GlobalExceptionResources;
using Daldarix.Presentation.BasicControls.Dialogs;
using Daldarix.Presentation.BasicControls.FolderBrowser;
using PathSettings = Daldarix.Common.Base.PathSettings;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class LocalQueueSettings
    {
        /// <summary>
        /// Used by Save and by the cluster head node save to record the exception message before a
        /// generic error box is shown.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Read and written directly by LocateQueueOutputDirectory and SaveQueueOutputDirectory,
        /// bypassing the property.
        /// </summary>
        private string queueOutputDirectory;

        private string queuePort;

        private int deleteAfterDays;

        private int deleteBelowPercent;

        private int renderTimeout;

        /// <summary>
        /// Its RelatedProducts is passed to RelatedProductsHelper.GetQueueProductSettings by every
        /// load and save method, to reach the queue's configuration.
        /// </summary>
        public readonly IProductSettings ProductSettings;

        /// <summary>
        /// Setters here and on the other properties assign only when the value differs, and they
        /// raise no notifications.
        /// </summary>
        public string QueueOutputDirectory
        {
            get
            {
                return queueOutputDirectory;
            }
            set
            {
                if (!(queueOutputDirectory == value))
                {
                    queueOutputDirectory = value;
                }
            }
        }

        public string QueuePort
        {
            get
            {
                return queuePort;
            }
            set
            {
                if (!(queuePort == value))
                {
                    queuePort = value;
                }
            }
        }

        public int DeleteAfterDays
        {
            get
            {
                return deleteAfterDays;
            }
            set
            {
                if (deleteAfterDays != value)
                {
                    deleteAfterDays = value;
                }
            }
        }

        public int DeleteBelowPercent
        {
            get
            {
                return deleteBelowPercent;
            }
            set
            {
                if (deleteBelowPercent != value)
                {
                    deleteBelowPercent = value;
                }
            }
        }

        public int RenderTimeout
        {
            get
            {
                return renderTimeout;
            }
            set
            {
                if (renderTimeout != value)
                {
                    renderTimeout = value;
                }
            }
        }

        public LocalQueueSettings(IProductSettings productSettings)
        {
            ProductSettings = productSettings;
            // The port reader returns an empty string both when no queue product is found and when
            // no matching setting exists. Either case gives "8030", and so does a setting whose
            // text is empty.
            QueuePort = GetQueuePortFromConfigFile();
            if (QueuePort == string.Empty)
            {
                QueuePort = "8030";
            }
            QueueOutputDirectory = GetQueueOutputDirectoryFromConfigFile();
            if (QueueOutputDirectory == string.Empty)
            {
                // Default is a "Queue" folder under PathSettings.FolderPaths.ProgramDataViz. Like
                // the port, it is used for a missing product, a missing setting, or empty text.
                QueueOutputDirectory = Path.Combine(PathSettings.FolderPaths.ProgramDataViz, "Queue");
            }
            // These three readers apply their own defaults, so no empty check is needed here.
            DeleteAfterDays = GetDeleteAfterDaysSetting();
            DeleteBelowPercent = GetDeleteBelowPercentSetting();
            RenderTimeout = GetRenderTimeoutSetting();
        }

        /// <summary>
        /// Steps run in a fixed order, and each saves its own file write, so a throw in a later
        /// step leaves earlier writes in place. SaveClusterHeadNodeAddress handles its own
        /// exceptions, so Save still continues and shows the success message after it fails. Any
        /// other failure skips the remaining steps, logs the message and shows a generic error
        /// instead.
        /// </summary>
        public void Save()
        {
            try
            {
                SaveClusterHeadNodeAddress();
                SaveQueueOutputDirectory();
                SaveCleanupSettings();
                SaveTimeoutSetting();
                TextMessageBox.Show(ApplicationsResource.MVM_Your_settings_have_been_updated_Message, NotificationButtons.OK, NotificationTypes.GenericInformation);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                TextMessageBox.Show(GlobalExceptionResource.GlobalException_General, NotificationButtons.OK, NotificationTypes.GenericError);
            }
        }

        public void LocateQueueOutputDirectory()
        {
            WpfFolderBrowserDialog wpfFolderBrowserDialog = new WpfFolderBrowserDialog
            {
                Description = string.Format(ApplicationsResource.MVM_Please_choose_a_location_Description, Array.Empty<object>()),
                ShowNewFolderButton = true
            };
            // The current folder is preselected only if it still exists on disk.
            if (Directory.Exists(queueOutputDirectory))
            {
                wpfFolderBrowserDialog.SelectedPath = queueOutputDirectory;
            }
            // ShowDialog returns a nullable bool. Only an explicit true changes the setting, so
            // cancelling or closing the dialog keeps the old folder.
            if (wpfFolderBrowserDialog.ShowDialog() == true)
            {
                QueueOutputDirectory = wpfFolderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Reads MaxRenderInactivityInSeconds. A missing setting or non-integer text such as "12m"
        /// gives 720, but 0 is returned when no queue product is found at all.
        /// </summary>
        private int GetRenderTimeoutSetting()
        {
            if (RelatedProductsHelper.GetQueueProductSettings(ProductSettings.RelatedProducts) is IProductSettings productSettings)
            {
                // Only each setting's first attribute is compared with the name, and Value is the
                // text of the whole setting element, including text from any child elements.
                XElement xElement = (from s in productSettings.LoadConfiguration().Descendants("setting")
                                     where s.FirstAttribute.Value.Equals("MaxRenderInactivityInSeconds")
                                     select s).FirstOrDefault();
                if (xElement == null)
                {
                    return 720;
                }
                if (!int.TryParse(xElement.Value, out var result))
                {
                    return 720;
                }
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Reads DeleteFilesIfLessThanXPercentOfDiskSpaceAvailable. It returns 10 when the queue
        /// product is missing, the setting is absent, or its text does not parse as an int.
        /// </summary>
        private int GetDeleteBelowPercentSetting()
        {
            if (RelatedProductsHelper.GetQueueProductSettings(ProductSettings.RelatedProducts) is not IProductSettings productSettings)
            {
                 return 10;
            }
            XElement xElement = (from s in productSettings.LoadConfiguration().Descendants("setting")
                                 where s.FirstAttribute.Value.Equals("DeleteFilesIfLessThanXPercentOfDiskSpaceAvailable")
                                 select s).FirstOrDefault();
            if (xElement == null)
            {
                return 10;
            }
            if (!int.TryParse(xElement.Value, out var result))
            {
                return 10;
            }
            return result;
        }

        /// <summary>
        /// Reads DeleteFilesOlderThanXDays, with 60 as the fallback for the same three cases as the
        /// percent setting.
        /// </summary>
        private int GetDeleteAfterDaysSetting()
        {
            if (RelatedProductsHelper.GetQueueProductSettings(ProductSettings.RelatedProducts) is not IProductSettings productSettings)
            {
                return 60;
            }
            XElement xElement = (from s in productSettings.LoadConfiguration().Descendants("setting")
                                 where s.FirstAttribute.Value.Equals("DeleteFilesOlderThanXDays")
                                 select s).FirstOrDefault();
            if (xElement == null)
            {
                return 60;
            }
            if (!int.TryParse(xElement.Value, out var result))
            {
                return 60;
            }
            return result;
        }

        /// <summary>
        /// Returns the StorageEngineBasePath text unchecked; whether the folder exists is only
        /// tested when saving. An empty string tells the constructor to use its default.
        /// </summary>
        private string GetQueueOutputDirectoryFromConfigFile()
        {
            IProductSettings queueProductSettings = RelatedProductsHelper.GetQueueProductSettings(ProductSettings.RelatedProducts);
            if (queueProductSettings == null)
            {
                return string.Empty;
            }
            XDocument xDocument = queueProductSettings.LoadConfiguration();
            XElement xElement = (from s in xDocument.Descendants("setting")
                                 where s.FirstAttribute.Value.Equals("StorageEngineBasePath")
                                 select s).FirstOrDefault();
            if (xElement == null)
            {
                return string.Empty;
            }
            return xElement.Value;
        }

        /// <summary>
        /// Returns the PowerboostClusterHeadNodePort text as a string. It is not checked to be
        /// numeric here or when written back.
        /// </summary>
        private string GetQueuePortFromConfigFile()
        {
            IProductSettings queueProductSettings = RelatedProductsHelper.GetQueueProductSettings(ProductSettings.RelatedProducts);
            if (queueProductSettings == null)
            {
                 return string.Empty;
            }
            XDocument xDocument = queueProductSettings.LoadConfiguration();
            XElement xElement = (from s in xDocument.Descendants("setting")
                                 where s.FirstAttribute.Value.Equals("PowerboostClusterHeadNodePort")
                                 select s).FirstOrDefault();
            if (xElement == null)
            {
                return string.Empty;
            }
            return xElement.Value;
        }

        /// <summary>
        /// Does nothing when no queue product is found. Any exception, including the configuration
        /// error thrown by the overload, is logged and shown here rather than passed up to Save.
        /// </summary>
        private void SaveClusterHeadNodeAddress()
        {
            try
            {
                if (RelatedProductsHelper.GetQueueProductSettings(ProductSettings.RelatedProducts) is IProductSettings targetProductSettings)
                {
                    SaveClusterHeadNodeAddress(targetProductSettings);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                TextMessageBox.Show(GlobalExceptionResource.GlobalException_General, NotificationButtons.OK, NotificationTypes.GenericError);
            }
        }

        /// <summary>
        /// The head node port setting is required, and its absence throws with the configuration
        /// path for reading. The endpoint and discovery entries are optional and are skipped when
        /// absent.
        /// </summary>
        private void SaveClusterHeadNodeAddress(IProductSettings targetProductSettings)
        {
            XDocument xDocument = targetProductSettings.LoadConfiguration();
            XElement headNodePortValue = (from s in xDocument.Descendants("setting")
                                 where s.FirstAttribute.Value.Equals("PowerboostClusterHeadNodePort")
                                 select s into s
                                 select s.Element("value")).FirstOrDefault();
            if (headNodePortValue == null)
            {
                throw new System.Configuration.ConfigurationErrorsException(string.Format("Unable to parse configuration file: {0}", targetProductSettings.GetTargetConfigurationPathForReading()));
            }
            headNodePortValue.Value = QueuePort;
            XElement queueEndpointValue = (from s in xDocument.Descendants("setting")
                                  where s.FirstAttribute.Value.Equals("QueueEndpoint")
                                  select s into s
                                  select s.Element("value")).FirstOrDefault();
            if (queueEndpointValue != null)
            {
                queueEndpointValue.Value = $"http://localhost:{QueuePort}/Queue";
            }
            // DisableDiscovery is looked up among "add" elements rather than "setting" elements.
            // If present, its value attribute is set to "true" on every save.
            XAttribute disableDiscoveryValue = (from s in xDocument.Descendants("add")
                                     where s.FirstAttribute.Value.Equals("DisableDiscovery")
                                     select s into s
                                     select s.Attribute("value")).FirstOrDefault();
            if (disableDiscoveryValue != null)
            {
                disableDiscoveryValue.Value = "true";
            }
            // All three edits go out in this single SaveConfiguration call.
            targetProductSettings.SaveConfiguration(xDocument);
        }

        private void SaveQueueOutputDirectory()
        {
            // This check runs before the queue product lookup, so a missing folder throws even
            // when there is no queue configuration. Save then skips the cleanup and timeout steps.
            if (!Directory.Exists(queueOutputDirectory))
            {
                throw new ApplicationException("The specified QueueServer output directory does not exist.");
            }
            IProductSettings queueProductSettings = RelatedProductsHelper.GetQueueProductSettings(ProductSettings.RelatedProducts);
            if (queueProductSettings == null)
            {
                return;
            }
            XDocument xDocument = queueProductSettings.LoadConfiguration();
            XElement xElement = (from s in xDocument.Descendants("setting")
                                 where s.FirstAttribute.Value.Equals("StorageEngineBasePath")
                                 select s into s
                                 select s.Element("value")).FirstOrDefault();
            if (xElement == null)
            {
                // The message names the queue product's ExeName rather than a configuration path.
                throw new System.Configuration.ConfigurationErrorsException(string.Format("Unable to parse configuration file: {0}", queueProductSettings.ExeName));
            }
            xElement.Value = queueOutputDirectory;
            queueProductSettings.SaveConfiguration(xDocument);
        }

        /// <summary>
        /// Writes renderTimeout as decimal text into MaxRenderInactivityInSeconds. A missing
        /// setting throws; a missing queue product returns without writing.
        /// </summary>
        private void SaveTimeoutSetting()
        {
            IProductSettings queueProductSettings = RelatedProductsHelper.GetQueueProductSettings(ProductSettings.RelatedProducts);
            if (queueProductSettings == null)
            {
                return;
            }
            XDocument xDocument = queueProductSettings.LoadConfiguration();
            XElement xElement = (from s in xDocument.Descendants("setting")
                                 where s.FirstAttribute.Value.Equals("MaxRenderInactivityInSeconds")
                                 select s into s
                                 select s.Element("value")).FirstOrDefault();
            if (xElement == null)
            {
                throw new System.Configuration.ConfigurationErrorsException(string.Format("Unable to parse comfiguration file: {0}", queueProductSettings.ExeName));
            }
            xElement.Value = renderTimeout.ToString();
            queueProductSettings.SaveConfiguration(xDocument);
        }

        private void SaveCleanupSettings()
        {
            IProductSettings queueProductSettings = RelatedProductsHelper.GetQueueProductSettings(ProductSettings.RelatedProducts);
            if (queueProductSettings == null)
            {
                return;
            }
            XDocument xDocument = queueProductSettings.LoadConfiguration();
            XElement xElement = (from s in xDocument.Descendants("setting")
                                 where s.FirstAttribute.Value.Equals("DeleteFilesOlderThanXDays")
                                 select s into s
                                 select s.Element("value")).FirstOrDefault();
            XElement xElement2 = (from s in xDocument.Descendants("setting")
                                  where s.FirstAttribute.Value.Equals("DeleteFilesIfLessThanXPercentOfDiskSpaceAvailable")
                                  select s into s
                                  select s.Element("value")).FirstOrDefault();
            // Both settings must exist before either is changed, so a file with only one of them
            // is left untouched and the call throws.
            if (xElement == null || xElement2 == null)
            {
                throw new System.Configuration.ConfigurationErrorsException(string.Format("Unable to parse configuration file: {0}", queueProductSettings.ExeName));
            }
            xElement.Value = DeleteAfterDays.ToString();
            xElement2.Value = DeleteBelowPercent.ToString();
            queueProductSettings.SaveConfiguration(xDocument);
        }
    }
}
