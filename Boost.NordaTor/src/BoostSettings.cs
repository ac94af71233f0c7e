/*
 * Wraps the generated settings store so each setting can be bound. Every property reads straight
 * through to the store. Each setter that changes a value raises a change notification and then
 * saves the whole store. The constructor loads the store; if it throws a ConfigurationException,
 * the settings file is deleted where possible and an ApplicationException leaves the constructor,
 * telling the user to restart or delete the file by hand. Save, Reload and ResetAndSave call the
 * store's own persistence, and save and reset failures are only written to the console.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using Daldarix.Common.Base.General;

namespace Boost.NordaTor
{
    [Obfuscation(Exclude = true)]
    public class BoostSettings : BindableObject, IBoostSettings
    {
        /// <summary>
        /// Holds every value the properties expose. It is assigned only in the constructor, and
        /// when that assignment throws a ConfigurationException the recovery call throws too, so no
        /// instance is produced.
        /// </summary>
        private readonly Properties.Settings settings;

        public string CoordinatorInterface
        {
            get
            {
                return settings.CoordinatorInterface;
            }
            set
            {
                // Assigning an equal value does nothing, so a binding that writes back the same
                // value causes no notification and no disk write. The string setters compare
                // ordinally and case-sensitively.
                if (settings.CoordinatorInterface != value)
                {
                    settings.CoordinatorInterface = value;
                    RaiseThisPropertyChanged("CoordinatorInterface");
                    // Save runs on every single change, so setting several properties in a row
                    // writes the file once per change. A failed save is only logged, leaving the
                    // new value in memory with its notification already raised.
                    Save();
                }
            }
        }

        public bool IsCoordinator
        {
            get
            {
                return settings.IsCoordinator;
            }
            set
            {
                if (settings.IsCoordinator != value)
                {
                    settings.IsCoordinator = value;
                    RaiseThisPropertyChanged("IsCoordinator");
                    Save();
                }
            }
        }

        public string CoordinatorIPAddress
        {
            get
            {
                return settings.CoordinatorIPAddress;
            }
            set
            {
                if (settings.CoordinatorIPAddress != value)
                {
                    settings.CoordinatorIPAddress = value;
                    RaiseThisPropertyChanged("CoordinatorIPAddress");
                    Save();
                }
            }
        }

        public int BoostPort
        {
            get
            {
                return settings.BoostPort;
            }
            set
            {
                if (settings.BoostPort != value)
                {
                    settings.BoostPort = value;
                    RaiseThisPropertyChanged("BoostPort");
                    Save();
                }
            }
        }

        public int NordaTorPort
        {
            get
            {
                return settings.NordaTorPort;
            }
            set
            {
                if (settings.NordaTorPort != value)
                {
                    settings.NordaTorPort = value;
                    RaiseThisPropertyChanged("NordaTorPort");
                    Save();
                }
            }
        }

        public bool RenderEnabled
        {
            get
            {
                return settings.RenderEnabled;
            }
            set
            {
                if (settings.RenderEnabled != value)
                {
                    settings.RenderEnabled = value;
                    RaiseThisPropertyChanged("RenderEnabled");
                    Save();
                }
            }
        }

        public bool NotificationEnabled
        {
            get
            {
                return settings.NotificationEnabled;
            }
            set
            {
                if (settings.NotificationEnabled != value)
                {
                    settings.NotificationEnabled = value;
                    RaiseThisPropertyChanged("NotificationEnabled");
                    Save();
                }
            }
        }

        public BoostSettings()
        {
            // The exception is kept in a local so the recovery call runs after the catch block has
            // finished, with the original exception passed in for its file name.
            ConfigurationException ce = null;
            try
            {
                try
                {
                    settings = new Properties.Settings();
                }
                catch (ConfigurationException ex)
                {
                    ce = ex;
                }

                if (ce != null)
                {
                    // This call always throws, so reaching it means construction fails. The
                    // settings file may already be deleted by then, so a later load no longer
                    // reads it.
                    TryResettingKillingFile(ce);
                }
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        /// <summary>
        /// Looks for the settings file path on the exception, then on its inner exception. If
        /// neither has one, it throws a general error instead.
        /// It always ends by throwing, so the user sees a message.
        /// </summary>
        private static void TryResettingKillingFile(ConfigurationException ce)
        {
            string configFile;

            if (ce.Filename != null)
            {
                configFile = ce.Filename;
            }
            else
            {
                // If the outer exception has no file name, one level of InnerException is checked.
                // If that is not a ConfigurationException, ce becomes null and the general error
                // below carries no inner exception.
                ce = ce.InnerException as ConfigurationException;
                if (ce != null && ce.Filename != null)
                {
                    configFile = ce.Filename;
                }
                else
                {
                    configFile = null;
                }
            }

            if (configFile != null)
            {
                try
                {
                    // Only IOException becomes the manual-delete message. Other failures from
                    // File.Delete, such as UnauthorizedAccessException, leave this method
                    // unchanged.
                    if (File.Exists(configFile))
                    {
                        File.Delete(configFile);
                    }
                }
                catch (IOException ex)
                {
                    throw new ApplicationException(
                        string.Format("Your user settings file is corrupted and we are unable to delete it. Please close the application and manually delete this file: {0}", configFile),
                        ex);
                }
            }
            else
            {
                throw new ApplicationException(
                    string.Format("An error occurred reading your user configuration settings. Please contact Contoso Studio for support."),
                    ce);
            }

            // Reached after a successful delete, or when the file no longer existed. A restart is
            // needed because this instance is never completed.
            throw new ApplicationException("Your user settings file is corrupted. The file has been deleted but you will have to restart.");
        }

        public void Save()
        {
            try
            {
                settings.Save();
            }
            catch (Exception ex)
            {
                // Every exception is swallowed and printed, so callers, including each setter,
                // cannot tell that the values were not persisted.
                Console.WriteLine(string.Format("Exception saving Settings: {0}", ex));
            }
        }

        public void Reload()
        {
            // Reload re-reads stored values without raising change notifications, and its
            // exceptions are not caught here.
            settings.Reload();
        }

        public void ResetAndSave()
        {
            try
            {
                settings.Reset();
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception resetting Settings: {0}", ex));
            }
            // Save runs even when Reset failed, persisting whatever values the store then holds.
            Save();
        }
    }
}
