/*
 * Keeps the welcome window's recent documents, recent SolidWorks files and sample projects in step
 * with the persisted application settings. OnBuiltUp hands the two observable collections to the
 * main window view model. It then fills them from settings, the registry and the remote web
 * library, and picks the first welcome view. OnTearingDown writes the list back. Outside a reload,
 * any change to either collection, or to a document's IsPinned flag, saves the list again;
 * loadingRecentDocuments suppresses this during LoadSamplesAndRecentDocuments. Sample metadata is
 * also written to a JSON file and read back when the remote list produces no entries.
 */
using System.Drawing.Printing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Collections.Specialized;
using System.Collections;
using System.IO;
using Daldarix.Rendering.ApplicationLayer.Properties;
using Microsoft.Win32;
using System.Xml.Serialization;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using System.ComponentModel;
using Daldarix.Common.Interfaces.System;
using Daldarix.Cloud.Common;
using System.Net;
using Daldarix.Common.Base;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.LorbeTra.Clipboard;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Cloud.Common.Models;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.MetadataInjector.ExtensionMethods;
using PathSettings = Daldarix.Common.Base.PathSettings;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public class SamplesAndRecentDocumentsManager : IRecentDocumentsManager, IBuilderAware
    {
        private readonly MainWindowViewModel mainWindowViewModel;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        private readonly IUserSettings userSettings;

        /// <summary>
        /// Pinned entries first, then unpinned ones. This collection is assigned to
        /// mainWindowViewModel.RecentDocuments in OnBuiltUp, and the other methods reach it through
        /// that property.
        /// </summary>
        private readonly ObservableCollection<ISamplesAndRecentDocumentsViewModel> recentDocuments =
            new ObservableCollection<ISamplesAndRecentDocumentsViewModel>();

        private readonly ObservableCollection<ISamplesAndRecentDocumentsViewModel> recentSolidWorksDocuments =
            new ObservableCollection<ISamplesAndRecentDocumentsViewModel>();

        private static readonly ILog log = LogManager.GetLogger();
        
        /// <summary>
        /// True only while LoadSamplesAndRecentDocuments runs. Without it, the Clear at the start
        /// of a reload would save, and SaveRecentDocuments would overwrite the settings with empty
        /// lists before they were read.
        /// </summary>
        private bool loadingRecentDocuments;
        private ISharedApplicationSettings sharedSettings;
        
        public SamplesAndRecentDocumentsManager(MainWindowViewModel mainWindowViewModel, IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            IUserSettings userSettings)
        {
            this.mainWindowViewModel = mainWindowViewModel;
            this.userSettings = userSettings;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.sharedSettings = mainWindowViewModel.ApplicationSettings;
            // Both collections share one handler. SaveRecentDocuments only reads RecentDocuments,
            // so a change to the SolidWorks list just rewrites the same recent list.
            recentDocuments.CollectionChanged += RecentDocumentsCollectionChanged;
            recentSolidWorksDocuments.CollectionChanged += RecentDocumentsCollectionChanged;
        }

        /// <summary>
        /// The collections are assigned before loading, so the view model sees the filled lists.
        /// The Samples view is shown only when no recent document, pinned or not, survived the
        /// load.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            mainWindowViewModel.RecentDocuments = this.recentDocuments;
            mainWindowViewModel.RecentSoldiWorksDocuments = recentSolidWorksDocuments;
            LoadSamplesAndRecentDocuments();

            mainWindowViewModel.SelectedWelcomeWindowView =
                            recentDocuments.Count > 0 ? WelcomeWindowView.RecentViz : WelcomeWindowView.Samples;

        }

        public void OnTearingDown()
        {
            SaveRecentDocuments();
        }

        /// <summary>
        /// Loads the recent documents.
        /// </summary>
        public void LoadSamplesAndRecentDocuments()
        {
            // Set before clearing, so the Clear and Add calls below do not trigger saves.
            loadingRecentDocuments = true;
            recentDocuments.Clear();
            recentSolidWorksDocuments.Clear();

            // When the stored list is null, only SolidWorks files and samples are loaded.
            if (Settings.Default.RecentDocuments != null)
            {
                //truncate array to maximum number of recent documents
                if (Settings.Default.NumberOfRecentDocumentsToStore < 5)
                {
                    // A stored limit below 5 is raised and persisted; for example, a limit of 3
                    // becomes 5.
                    Settings.Default.NumberOfRecentDocumentsToStore = 5;
                    Settings.Default.Save();
                }
                int maxNumber = Settings.Default.NumberOfRecentDocumentsToStore;
                if (maxNumber < Settings.Default.RecentDocuments.Count)
                {
                    // Keeps the front entries, which are the newest because NoteRecentDocument
                    // inserts at index 0. For example, with a limit of 5 and 8 stored paths, the
                    // first five stay and the other three are dropped.
                    var trimmed = Settings.Default.RecentDocuments.OfType<string>().Take(maxNumber).ToArray();
                    Settings.Default.RecentDocuments.Clear();
                    Settings.Default.RecentDocuments.AddRange(trimmed);
                    Settings.Default.Save();
                }

                //first add pinned documents
                foreach (string value in Settings.Default.PinnedRecentDocuments)
                {
                    // Paths to files that no longer exist are skipped. Because saving rewrites the
                    // settings from the collection, they vanish from the settings at the next
                    // save.
                    if (File.Exists(value))
                    {
                        var doc = new SamplesAndRecentDocumentsViewModel(Path.GetFileName(value), value);
                        doc.IsPinned = true;
                        // Every entry gets this handler, so unpinning or pinning later saves the
                        // lists and refreshes the view.
                        doc.PropertyChanged += PinnedDocumentPropertyChanged;
                        recentDocuments.Add(doc);
                    }
                }

                // others
                foreach (string value in Settings.Default.RecentDocuments)
                {
                    if (File.Exists(value))
                    {
                        // An exact string match against the pinned list keeps a path that is both
                        // pinned and recent from being added twice.
                        if (!Settings.Default.PinnedRecentDocuments.Contains(value))
                        {
                            var doc = new SamplesAndRecentDocumentsViewModel(Path.GetFileName(value), value);
                            doc.PropertyChanged += PinnedDocumentPropertyChanged;
                            recentDocuments.Add(doc);
                        }
                    }
                }
            }

            LoadRecentSolidWorksProjects();
            log.Debug("Recent SYLERIX CAD projects loaded");

            IEnumerable<PathModel> paths;
            // The returned flag reports success, but paths is still checked for null below.
            bool queryPresetsRemote = AssetServiceProxy.TryBrowsePath(WebLibraryViewModel.WebLibraryServiceUrl,
                "Projects",
                false,
                out paths);
            
            // Cleared in every case, so a failed query leaves the preset list empty rather than
            // stale.
            mainWindowViewModel.PresetDocuments.Clear();
            if (queryPresetsRemote && paths != null)
            {
                mainWindowViewModel.PresetDocuments.AddRange(LoadSampleProjectsMetadata(paths));
            }
            else
            {
                log.Debug("Could not receive Preset/Sample projects");
            }
            
            loadingRecentDocuments = false;
        }

        public void LoadRecentSolidWorksProjects()
        {
            //try read from registry
            string keyName = string.Format(@"Software\SolidWorks\SOLIDWORKS {0}\Recent File List", ProductVersionUtil.SolidworksReleaseYear);
            // The key name depends on the SolidWorks release year. If the key does not exist,
            // OpenSubKey gives null and nothing is added.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(keyName);
            if (rk != null)
            {
                string[] valueNames = rk.GetValueNames();
                foreach (var valueName in valueNames)
                {
                    string value = Registry.GetValue(rk.Name, valueName, null) as string;
                    string fileName = Path.GetFileName(value);
                    // Only assembly and part files are kept, matched without regard to case. These
                    // entries get no IsPinned handler and are never written to settings.
                    if (fileName.EndsWith(".sldasm", StringComparison.OrdinalIgnoreCase) ||
                        fileName.EndsWith(".sldprt", StringComparison.OrdinalIgnoreCase))
                    {
                        var doc = new SamplesAndRecentDocumentsViewModel(fileName, value);
                        doc.IsSolidworksProject = true;
                        recentSolidWorksDocuments.Add(doc);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to IsPinned. The save rebuilds both settings lists from the current pin
        /// flags.
        /// </summary>
        private void PinnedDocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPinned")
            {
                SaveRecentDocuments();
                mainWindowViewModel.RefreshRecentDocumentsView();
            }
        }

        /// <summary>
        /// Builds one entry per remote path and marks an entry as downloaded when a file with the
        /// same name is already in the projects folder. A non-empty result is cached as
        /// SampleProjects.json; an empty one falls back to that cache.
        /// </summary>
        private IList<SamplesAndRecentDocumentsViewModel> LoadSampleProjectsMetadata(IEnumerable<PathModel> paths)
        {
            var results = new List<SamplesAndRecentDocumentsViewModel>();

            string programDataPath = Path.Combine(PathSettings.FolderPaths.ProgramDataViz, "Samples");
            string targetJsonFile = Path.Combine(programDataPath, "SampleProjects.json");

            if (!Directory.Exists(programDataPath))
            {
                Directory.CreateDirectory(programDataPath);
            }

            // When neither the shared nor the user settings name a projects folder, no entries are
            // built and the cached JSON is used.
            if (sharedSettings.ProjectsFolder == null)
                sharedSettings.ProjectsFolder = userSettings.ProjectsFolder;
            

            if (sharedSettings.ProjectsFolder != null)
            {
                foreach (var p in paths)
                {
                    SamplesAndRecentDocumentsViewModel viewModel = BuildSamplesAndRecentDocumentsViewModelFromPathModel(p);
                    // For example, a remote path ending in "/Demo" is looked for as
                    // ProjectsFolder\Demo.
                    if(File.Exists(Path.Combine(sharedSettings.ProjectsFolder, Path.GetFileName(p.Path))))
                    {
                        viewModel.SampleDownloaded = true;
                    }
                    
                    results.Add(viewModel);
                }
            }

            // The cache is written only when there is something to write, so an empty result never
            // replaces the last good list.
            if (results.Any())
            {
                File.WriteAllText(targetJsonFile, JsonConvert.SerializeObject(results));
            }
            else if (File.Exists(targetJsonFile))
            {
                results = JsonConvert.DeserializeObject<List<SamplesAndRecentDocumentsViewModel>>(
                    File.ReadAllText(targetJsonFile));
            }

            return results;
        }
        private SamplesAndRecentDocumentsViewModel BuildSamplesAndRecentDocumentsViewModelFromPathModel(PathModel pathModel)
        {
            string projectName = System.IO.Path.GetFileName(pathModel.Path);

            // The local target of a later download is the remote file name inside the projects
            // folder.
            string projectPath = System.IO.Path.Combine(sharedSettings.ProjectsFolder, projectName);

            var results = new SamplesAndRecentDocumentsViewModel(pathModel.DisplayName, projectPath, pathModel.FileSize);

            if (!Directory.Exists(results.SamplesFolder))
            {
                Directory.CreateDirectory(results.SamplesFolder);
            }

            var u = new Uri(pathModel.ThumbnailUrl, UriKind.Absolute);
            var imageName = System.IO.Path.GetFileName(u.LocalPath);

            var targetImageSource = System.IO.Path.Combine(results.SamplesFolder, imageName);

            // The thumbnail is downloaded once into the Samples folder and reused on later loads.
            // A NotSupportedException leaves the entry without a thumbnail and does not stop the
            // load.
            try
            {
                if (!File.Exists(targetImageSource))
                {
                    FileDownloader(pathModel.ThumbnailUrl, targetImageSource, (s, e) =>
                    {
                        // Runs when the download completes, so the image is set only after the
                        // file is on disk.
                        results.SampleThumbnailImageSource = new BitmapImage(new Uri(targetImageSource, UriKind.Absolute));
                    });
                }
                else
                {
                    results.SampleThumbnailImageSource = new BitmapImage(new Uri(targetImageSource, UriKind.Absolute));
                }
            }
            catch (NotSupportedException)
            {
            }

            results.SampleURL = pathModel.Path;
            // The description shows the formatted download size until a download replaces it.
            results.SampleDescription = FormatSampleSize(pathModel.FileSize);
            results.Name = pathModel.DisplayName;
            return results;
        }

        /// <summary>
        /// Sizes under 500 KB are shown as whole KB and larger ones as MB with two decimals. For
        /// example, 1536 bytes is 1.5 KB, which rounds away from zero to "2 KB". 600000 bytes is
        /// 585.94 KB, which is 0.57 MB, shown as "0.57 MB". Zero or negative input gives "0 KB".
        /// The decimal separator follows the current culture.
        /// </summary>
        private string FormatSampleSize(long length)
        {
            if (length > 0)
            {
                float size = length / 1024f; // to kbytes
                if (size >= 500f)
                {
                    size /= 1024f; // to Mbyte
                    var mbString = size.ToString("0.00");
                    return mbString + " MB";
                }

                var kbInt = Math.Round(size, MidpointRounding.AwayFromZero);
                var kbString = kbInt.ToString();
                return kbString + " KB";
            }
            else
            {
                return "0 KB";
            }
        }

        void RecentDocumentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (loadingRecentDocuments)
            {
                //do not update the setting during the loading span
                return;
            }
            SaveRecentDocuments();
        }

        /// <summary>
        /// Starts the download and returns at once. The handlers are attached before the start, so
        /// no completion or progress event is missed.
        /// </summary>
        public static void FileDownloader(string url, string localPath, AsyncCompletedEventHandler completeHanlder = null, DownloadProgressChangedEventHandler progressHandler = null)
        {
            using (WebClient webClient = new WebClient())
            {
                if (completeHanlder != null)
                    webClient.DownloadFileCompleted += completeHanlder;

                if (progressHandler != null)
                    webClient.DownloadProgressChanged += progressHandler;

                webClient.DownloadFileAsync(new Uri(url, UriKind.Absolute), localPath);
            }
        }

        public void NoteRecentDocument(string filename)
        {
            //find if there. If not there load again and update settings
            int i = mainWindowViewModel.RecentDocuments.FindIndex(doc => doc.PathToFolder.Equals(filename));
            if (i == -1)
            {
                // The Insert raises CollectionChanged, which saves, so the settings count below
                // already includes the new entry. For example, with a limit of 5 and five unpinned
                // paths stored, the count becomes 6 and the reload trims it back to 5.
                var doc = new SamplesAndRecentDocumentsViewModel(Path.GetFileName(filename), filename);
                doc.PropertyChanged += PinnedDocumentPropertyChanged;
                mainWindowViewModel.RecentDocuments.Insert(0, doc);
                if (Settings.Default.NumberOfRecentDocumentsToStore < Settings.Default.RecentDocuments.Count)
                {
                    //too many documents in list, reload, which will cut one out.
                    LoadSamplesAndRecentDocuments();
                }
            }
            else
                mainWindowViewModel.RecentDocuments.Move(i, 0);
        }

        /// <summary>
        /// Clears the recent documents.
        /// </summary>
        public void ClearRecentDocuments()
        {
            // Once OnBuiltUp has assigned this manager's collection, the reset saves both lists
            // empty, pinned entries included.
            mainWindowViewModel.RecentDocuments.Clear();
        }

        /// <summary>
        /// Both settings lists are replaced rather than edited and are split by the pin flag,
        /// keeping the collection order. The SolidWorks list is never written.
        /// </summary>
        public void SaveRecentDocuments()
        {
            Settings.Default.PinnedRecentDocuments = new StringCollection();
            Settings.Default.RecentDocuments = new StringCollection();

            foreach (ISamplesAndRecentDocumentsViewModel model in mainWindowViewModel.RecentDocuments)
            {
                if (model.IsPinned)
                {
                    Settings.Default.PinnedRecentDocuments.Add(model.PathToFolder);
                }
                else
                {
                    Settings.Default.RecentDocuments.Add(model.PathToFolder);
                }
            }
            Settings.Default.Save();
        }
    }
}
