/*
 * Loads and saves keyboard shortcut profile sets. A built-in stock set is read once from an
 * embedded XML resource, chosen by license flavor, given localized names and cached. The user set
 * is read from KeyboardShortcutsProfiles.xml in the product folder, upgraded to the current file
 * version through the versioning manager, then reconciled against the cached stock set by the
 * nested converter: commands are added or removed when the saved flavor differs, and the open/save
 * override entries are added or removed depending on whether the license is 3DxWorks. The stock
 * set must be loaded before any user import, or the import returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Xml.Serialization;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Project.Project;
using Daldarix.Common.Project.Versioning;
using Daldarix.LocalizationResources.HotkeyDescriptionResources;
using Daldarix.UI.Commands;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
	public class HotKeyListProvider : IHotKeyListProvider
	{
        private readonly IComposerProductSettings _productSettings;

        private const string HotkeyProfileFileName = "KeyboardShortcutsProfiles.xml";

        /// <summary>
        /// Full path of the user file, fixed in the constructor and used by both save and load.
        /// </summary>
        private readonly string _hotKeyProfileXmlPath;

        private readonly HotKeyVersioningManager _hotKeyVersioningManager;

        /// <summary>
        /// Cache filled on the first successful stock load; the user import needs it as the
        /// reference for conversions.
        /// </summary>
        private HotKeyProfileLicenseSet _stockHotKeyProfileLicenseSet;

        /// <summary>
        /// Set each time a non-empty user file is opened, and keeps the last file's version
        /// afterwards.
        /// </summary>
        public float FileVersionBeingConverted { get; private set; }

        public HotKeyListProvider(IComposerProductSettings productSettings, IUserApplicationDataFolders userApplicationDataFolders)
        {
            _productSettings = productSettings;
            _hotKeyProfileXmlPath = Path.Combine(userApplicationDataFolders.ProductFolder, HotkeyProfileFileName);
            _hotKeyVersioningManager = new HotKeyVersioningManager();
        }

        public void SaveHotkeyProfileLicenseSet(HotKeyProfileLicenseSet licensesetprofiles)
        {
            // Writes to the same path LoadUserHotKeyProfileLicenseSet reads, so a saved set is
            // what the next load returns.
            ExportHotkeyFile(_hotKeyProfileXmlPath, licensesetprofiles);
        }


        public void ExportHotkeyFile(string fileName, HotKeyProfileLicenseSet licenseSet)
        {
            // File.Create truncates an existing file before the new content is written.
            using (FileStream fs = File.Create(fileName))
            {
                XmlSerializer xs = new XmlSerializer(typeof(HotKeyProfileLicenseSet));
                xs.Serialize(fs, licenseSet);
            }
        }

        public HotKeyProfileLicenseSet LoadStockHotKeyProfileLicenseSet(LicenseFlavor productLicenseFlavor)
        {
            // Once cached, the same set is returned whatever flavor is passed later.
            if (_stockHotKeyProfileLicenseSet != null)
            { 
                return _stockHotKeyProfileLicenseSet;
            }

            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "Daldarix.Rendering.ApplicationLayer.Resources.HotkeyProfiles.xml";

            List<HotKeyProfileLicenseSet> profileList = new List<HotKeyProfileLicenseSet>();
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    // The resource root is a list holding one license set per flavor.
                    XmlSerializer xs = new XmlSerializer(typeof(List<HotKeyProfileLicenseSet>));
                    profileList = xs.Deserialize(stream) as List<HotKeyProfileLicenseSet>;
                }

                // If the root does not deserialize as a list, nothing is cached and null is
                // returned, so the next call reads the resource again.
                if (profileList != null)
                {
                    // Any flavor other than VizProfessional selects the VizStandard set; First
                    // throws if no set matches, which the catch below logs before returning null.
                    _stockHotKeyProfileLicenseSet = productLicenseFlavor == LicenseFlavor.VizProfessional
                        ? profileList.First(x => x.LicenseFlavor == LicenseFlavor.VizProfessional.ToString())
                        : profileList.First(x => x.LicenseFlavor == LicenseFlavor.VizStandard.ToString());

                    // Because this runs before the set is cached, the names are localized and the
                    // profiles are locked only once.
                    foreach (var profile in _stockHotKeyProfileLicenseSet.HotKeyProfiles)
                    {
                        if (profile.Name == "Default")
                        {
                            profile.Name = HotkeyDescriptionResource.HotKey_Default_Profile;
                        }  
                        else if (profile.Name == "Classic")
                        {
                            profile.Name = HotkeyDescriptionResource.HotKey_Classic_Profile;
                        }
                        profile.Locked = true;
                        profile.CreationDate = DateTime.Now;
                    }

                    // Invariant formatting keeps the decimal separator a dot regardless of the
                    // user's culture.
                    _stockHotKeyProfileLicenseSet.Version = HotKeyVersioningManager.CurrentVersion.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);

                    // Under a 3DxWorks license the stock set also gets the override entries, so
                    // the stock and user sets end up with the same command layout.
                    if (_productSettings.License.Is3DxWorks)
                    {
                        HotkeyLicenseSetConverter.CheckAndConvertTo3DxWorks(_stockHotKeyProfileLicenseSet);
                    }
                    return _stockHotKeyProfileLicenseSet;
                }
            }
            catch(Exception ex)
            {
                Log.Error("Error loading stock profiles from assemblie: " + ex?.ToString());
            }

            return null;
        }

        public HotKeyProfileLicenseSet LoadUserHotKeyProfileLicenseSet(LicenseFlavor productLicenseFlavor)
        {
            return ImportUserHotKeyProfileLicenseSet(productLicenseFlavor, _hotKeyProfileXmlPath);
        }

        public HotKeyProfileLicenseSet ImportUserHotKeyProfileLicenseSet(LicenseFlavor productLicenseFlavor, string filePath)
        {
            // Returns null until the stock set has been loaded and a license exists.
            if (_stockHotKeyProfileLicenseSet == null || _productSettings.License == null)
            {
                return null;
            }

            if (!File.Exists(filePath))
            {
                // With no file yet, an empty set stamped with the requested flavor and current
                // version is returned; its HotKeyProfiles list is left null.
                return new HotKeyProfileLicenseSet
                {
                    LicenseFlavor = productLicenseFlavor.ToString(),
                    Version = HotKeyVersioningManager.CurrentVersion.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)
                };
            }

            HotKeyProfileLicenseSet hotKeyProfileLicenseSet;
            // The returned stream is already in the current version format; disposing it here
            // closes either the file or the in-memory copy.
            using (Stream stream = OpenVersionResolvedHotkeyFileStream(filePath))
            {
                var xs = new XmlSerializer(typeof(HotKeyProfileLicenseSet));
                hotKeyProfileLicenseSet = xs.Deserialize(stream) as HotKeyProfileLicenseSet;

                if (hotKeyProfileLicenseSet == null)
                {
                    Log.Error("Could not deserialize user hotkeys");
                    throw new Exception("Could not deserialize user hotkeys");
                }

                // A saved flavor that differs from the product's is converted toward the stock
                // set's flavor; Convert only acts on the Standard and Professional pair.
                if (!hotKeyProfileLicenseSet.LicenseFlavor.Equals(productLicenseFlavor.ToString()))
                {
                    HotkeyLicenseSetConverter.Convert(hotKeyProfileLicenseSet, _stockHotKeyProfileLicenseSet);
                }

                // Exactly one of the two branches always runs, so a file moved between 3DxWorks
                // and other licenses gets the override entries added or removed.
                if (_productSettings.License.Is3DxWorks)
                {
                    HotkeyLicenseSetConverter.CheckAndConvertTo3DxWorks(hotKeyProfileLicenseSet);
                }
                else
                {
                    HotkeyLicenseSetConverter.CheckAndConvertToNon3DxWorks(hotKeyProfileLicenseSet, _stockHotKeyProfileLicenseSet);
                }
                                
                // Missing flavor or version values are filled from the current license and
                // version, so the next save writes them.
                if (string.IsNullOrEmpty(hotKeyProfileLicenseSet.LicenseFlavor) ||
                        string.IsNullOrEmpty(hotKeyProfileLicenseSet.Version))
                {
                        hotKeyProfileLicenseSet.LicenseFlavor = _productSettings.License.LicenseFlavor.ToString();
                        hotKeyProfileLicenseSet.Version = HotKeyVersioningManager.CurrentVersion.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                }
            }
            return hotKeyProfileLicenseSet;
        }

        /// <summary>
        /// Returns a stream positioned at 0 whose content is in the current version's format; the
        /// caller owns and disposes it.
        /// </summary>
        private Stream OpenVersionResolvedHotkeyFileStream(String hotKeyXmlFilePath)
        {
            FileStream hotkeyFileStream = File.OpenRead(hotKeyXmlFilePath);

            try
            {
                //Empty file
                if (hotkeyFileStream.Length == 0)
                {
                    hotkeyFileStream.Close();
                    // An empty file produces null instead of a stream.
                    return null;
                }

                // Version detection reads from the stream, so the position is reset before the
                // stream is returned.
                FileVersionBeingConverted = ProjectDocumentFile.DetermineVersion(hotkeyFileStream);
                // Reads the file as is when its version equals the current one, or is newer within
                // the same whole-number version. For example, if the current version were 2.0, a
                // 2.3 file would load directly, while a 3.0 file would go on to the conversion
                // check.
                if (MathHelpers.FloatingEqual(FileVersionBeingConverted, HotKeyVersioningManager.CurrentVersion) || ((FileVersionBeingConverted > HotKeyVersioningManager.CurrentVersion) && ((int)FileVersionBeingConverted == (int)HotKeyVersioningManager.CurrentVersion)))
                {
                    hotkeyFileStream.Position = 0;
                    return hotkeyFileStream;
                }

                //input file version cannot be converted to the current version, complain
                if (!_hotKeyVersioningManager.CanConvert(FileVersionBeingConverted, HotKeyVersioningManager.CurrentVersion))
                {
                    // The catch below closes the file before this exception reaches the caller.
                    throw new ApplicationException("Could not load file (version " + FileVersionBeingConverted + ", current version = " + HotKeyVersioningManager.CurrentVersion + ")");
                }

                // The upgraded content goes into memory so that the file can be closed before the
                // stream is returned.
                var convertedStream = new MemoryStream();//create a temporary stream to copy to to convert.
                _hotKeyVersioningManager.Convert(hotkeyFileStream, convertedStream, FileVersionBeingConverted, HotKeyVersioningManager.CurrentVersion);
                convertedStream.Position = 0;
                hotkeyFileStream.Close();

                return convertedStream;
            }
            catch (Exception)
            {
                // Closes the file on any failure, then rethrows with the original stack.
                hotkeyFileStream.Close();
                throw;
            }
        }

        private static ILog _log = Daldarix.Common.Base.Diagnostics.LogManager.GetLogger();

        /// <summary>
        /// This handles the conversion of hotkeys from the standard to the professional layout, and vice versa.
        /// 1) read the user hotkey .xml file.
        /// 2) check the license flavor
        /// If the license flavor is different than the Application.product.License.LicenseFlavor
        /// 3) add or remove extra commands from the hotkey profile based on the license flavor
        /// </summary>
        public static class HotkeyLicenseSetConverter
        {

            /// <summary>
            /// Converts actual hotkey mapping, if necessary.  Missing hotkeys do not count as a mapping change, and hotkeys missing from the user named profile.xml are just ignored.
            /// </summary>
            public static void Convert(HotKeyProfileLicenseSet originalHotkeyProfileLayout,
                                       HotKeyProfileLicenseSet targetHotkeyProfileLayout)
            {
                // Standard to Professional
                if (originalHotkeyProfileLayout.LicenseFlavor.Equals(LicenseFlavor.VizStandard.ToString()))
                {
                    if (targetHotkeyProfileLayout.LicenseFlavor.Equals(LicenseFlavor.VizProfessional.ToString()))
                    {
                        originalHotkeyProfileLayout.LicenseFlavor = LicenseFlavor.VizProfessional.ToString();
                        ConvertStandardToProfessional(originalHotkeyProfileLayout, targetHotkeyProfileLayout);
                        return;
                    }
                }

                // Professional to Standard
                if (originalHotkeyProfileLayout.LicenseFlavor.Equals(LicenseFlavor.VizProfessional.ToString()))
                {
                    if (targetHotkeyProfileLayout.LicenseFlavor.Equals(LicenseFlavor.VizStandard.ToString()))
                    {
                        originalHotkeyProfileLayout.LicenseFlavor = LicenseFlavor.VizStandard.ToString();
                        ConvertProfessionalToStandard(originalHotkeyProfileLayout, targetHotkeyProfileLayout);
                        return;
                    }
                }
            }

            /// <summary>
            /// Adds the commands of the stock profile that are missing from the user profiles.
            /// </summary>
            public static void ConvertStandardToProfessional(HotKeyProfileLicenseSet userHotKeyProfileLicenseSet,
                                                             HotKeyProfileLicenseSet stockHotKeyProfileLicenseSet)
            {
                // The first user profile is taken as the reference for which commands exist, on
                // the premise that all profiles share one command layout; First throws if there
                // are no profiles.
                var previousCommandIdentifiers = userHotKeyProfileLicenseSet.HotKeyProfiles.First().HotKeyCommandDataCollection;

                // For example, a user reference profile with A,B and a stock first profile with
                // A,B,C,D yields C,D, which is then added to every user profile.
                var standardCommands = stockHotKeyProfileLicenseSet.HotKeyProfiles.First().HotKeyCommandDataCollection

                                                    .Where(item => !previousCommandIdentifiers.Any(x => x.CommandIdentifier.Equals(item.CommandIdentifier))).ToList();

                foreach (var hotKeyProfile in userHotKeyProfileLicenseSet.HotKeyProfiles)
                {
                    // The same entry objects from the stock set are added to every profile, so
                    // changing Keys on one of them changes it in all profiles and in the cached
                    // stock set.
                    hotKeyProfile.HotKeyCommandDataCollection.AddRange(standardCommands);
                }
            }

            /// <summary>
            /// Removes from the user profiles the commands that are not in the stock profile.
            /// </summary>
            public static void ConvertProfessionalToStandard(HotKeyProfileLicenseSet userHotKeyProfileLicenseSet,
                                                             HotKeyProfileLicenseSet stockHotKeyProfileLicenseSet)
            {
                var previousCommandIdentifiers = userHotKeyProfileLicenseSet.HotKeyProfiles.First().HotKeyCommandDataCollection;
                var stockCommandIdentifiers = stockHotKeyProfileLicenseSet.HotKeyProfiles.First().HotKeyCommandDataCollection;

                // Commands in the user's first profile that the stock first profile lacks; for
                // example, user A,B,X against stock A,B yields X.
                var proCommands = previousCommandIdentifiers
                                                    .Where(item => !stockCommandIdentifiers.Any(x => x.CommandIdentifier.Equals(item.CommandIdentifier))).ToList();

                foreach (var hotKeyProfile in userHotKeyProfileLicenseSet.HotKeyProfiles)
                {
                    foreach (var proCmd in proCommands)
                    {
                        // Removes by identifier, so any duplicates of a command go too.
                        hotKeyProfile.HotKeyCommandDataCollection.RemoveAll(x => x.CommandIdentifier.Equals(proCmd.CommandIdentifier));
                    }
                }
            }

            /// <summary>
            /// When converting from a non3DxWorks flavor, to a 3dxWorks flavor, entries were missing in the hotkey "strorage" xml file.
            /// </summary>
            public static void CheckAndConvertTo3DxWorks(HotKeyProfileLicenseSet userHotKeyProfileLicenseSet)
            {
                //User has already customized the open/save hotkey, and don't overwrite that.
                if(userHotKeyProfileLicenseSet.HotKeyProfiles.Any(profile=>profile.HotKeyCommandDataCollection.Any(cmd=>cmd.CommandIdentifier.Equals(MainCommands.OpenDefaultOverride.Name) || cmd.CommandIdentifier.Equals(MainCommands.SaveWithOptions.Name))))
                {
                    // If any profile already has either override command, nothing is changed,
                    // which keeps a user's customized keys.
                    return;
                }

                // Each of these two entries is created once, and that same instance is inserted
                // into every profile.
                HotKeyCommandData openWithLockRights = new HotKeyCommandData()
                {
                    Category = HotKeyCategoryEnum.General,
                    CommandIdentifier = MainCommands.OpenDefaultOverride.Name,
                    Keys = "Ctrl+Shift+O"
                };

                HotKeyCommandData saveWithLockRights = new HotKeyCommandData()
                {
                    Category = HotKeyCategoryEnum.General,
                    CommandIdentifier = MainCommands.SaveWithOptions.Name,
                    Keys = "Ctrl+Shift+S"
                };

                foreach (HotKeyProfile profile in userHotKeyProfileLicenseSet.HotKeyProfiles)
                {
                    // The loop walks a copy because it inserts into and removes from the live
                    // list.
                    var existingCommandData = new List<HotKeyCommandData>(profile.HotKeyCommandDataCollection);
                    foreach (HotKeyCommandData command in existingCommandData)
                    {
                        if (command.CommandIdentifier.Equals(ApplicationCommands.Open.Name))
                        {
                            var index = profile.HotKeyCommandDataCollection.IndexOf(command);
                            // The open override goes directly after Open.
                            profile.HotKeyCommandDataCollection.Insert(index+1, openWithLockRights);
                        }
                        else if(command.CommandIdentifier.Equals(ApplicationCommands.SaveAs.Name))
                        {
                            var index = profile.HotKeyCommandDataCollection.IndexOf(command);
                            // SaveWithOptions takes SaveAs's position and SaveAs is removed; for
                            // example, [Open, Save, SaveAs] becomes [Open, OpenDefaultOverride,
                            // Save, SaveWithOptions].
                            profile.HotKeyCommandDataCollection.Insert(index, saveWithLockRights);
                            profile.HotKeyCommandDataCollection.Remove(command);
                        }
                    }
                }
            }

            /// <summary>
            /// Check and convert to a non-3Dx works hotkey collection, because when converting from a 3Dx works license type HotkeyProfileLicenseSet, new blank commands are generated
            /// </summary>
            public static void CheckAndConvertToNon3DxWorks(HotKeyProfileLicenseSet userHotKeyProfileLicenseSet, HotKeyProfileLicenseSet stockHotKeyProfileLicenseSet)
            {
                // The stock first profile must contain an entry with the identifier "SaveAs", or
                // First throws; that one stock instance is reused for every profile.
                HotKeyCommandData saveAsHotKeyCommandData = stockHotKeyProfileLicenseSet.HotKeyProfiles.First().HotKeyCommandDataCollection.First(data => data.CommandIdentifier.Equals("SaveAs"));
                foreach (HotKeyProfile profile in userHotKeyProfileLicenseSet.HotKeyProfiles)
                {
                    var profileHotKeyCommandData = new List<HotKeyCommandData>(profile.HotKeyCommandDataCollection);
                    foreach (HotKeyCommandData command in profileHotKeyCommandData)
                    {
                        // This reverses the 3DxWorks layout: [Open, OpenDefaultOverride, Save,
                        // SaveWithOptions] becomes [Open, Save, SaveAs], with the restored entry
                        // taken from the stock set.
                        if (command.CommandIdentifier.Equals(MainCommands.OpenDefaultOverride.Name))
                        {
                            profile.HotKeyCommandDataCollection.Remove(command);
                        }
                        else if (command.CommandIdentifier.Equals(MainCommands.SaveWithOptions.Name))
                        {
                            var index = profile.HotKeyCommandDataCollection.IndexOf(command);
                            // Inserting before removing keeps the replacement at the removed
                            // entry's index.
                            profile.HotKeyCommandDataCollection.Insert(index, saveAsHotKeyCommandData);
                            profile.HotKeyCommandDataCollection.Remove(command);
                        }
                    }
                }
            }
        }
    }
}
