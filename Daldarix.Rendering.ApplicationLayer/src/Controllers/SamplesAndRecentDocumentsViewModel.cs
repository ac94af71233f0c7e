/*
 * View model for one welcome window entry: a recent document, a recent SolidWorks file or a
 * downloadable sample project. Each property setter raises a change notification for binding, and
 * the manager listens for IsPinned. The thumbnail loads lazily: a read before loading returns a
 * shared placeholder and starts a background thread, which raises Thumbnail when it is done so the
 * next read gets the real image. DownloadSample fetches the sample bytes, reports progress against
 * the size passed at construction and writes the file to PathToFolder. Equality depends on
 * PathToFolder alone.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.ViewModels;
using System.Threading;
using Microsoft.WindowsAPICodePack.Shell;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Common.Base;
using Daldarix.LocalizationResources.MainResources;
using System.Reflection.Emit;
using System.Windows.Threading;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    using Daldarix.Cloud.Common;
    using PathSettings = Daldarix.Common.Base.PathSettings;

    [Obfuscation(Exclude = true)]
    public class SamplesAndRecentDocumentsViewModel : BaseViewModel, ISamplesAndRecentDocumentsViewModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string BROKEN_FILE_PATH = "pack://application:,,,/Daldarix.UI;component/Images/BrokenFile_WelcomeView.png";
        /// <summary>
        /// One placeholder is shared by all instances. It is frozen in the static constructor so
        /// that worker threads can hand it to the UI thread.
        /// </summary>
        private static readonly ImageSource thumbnailDummy = new BitmapImage(new Uri(BROKEN_FILE_PATH, UriKind.Absolute));
        private ImageSource _thumbnail;
        private bool _isPinned;

        private string _sampleUrl;
        private string _sampleDescription;
        private bool _sampleDownloaded;
        private ImageSource _sampleThumbnailImageSource;
        private bool _sampleDownloading;
        private double _sampleDownloadProgress;
        private string _name;
        /// <summary>
        /// The byte size given at construction is the divisor for download progress. It defaults to
        /// 0 for recent documents.
        /// </summary>
        private long _size;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaiseThisPropertyChanged("Name");
            }
        }

        /// <summary>
        /// For recent entries this is the file path. For samples it is the target file in the
        /// projects folder until a download completes, and after that it is the folder containing
        /// that file.
        /// </summary>
        public string PathToFolder { get; private set; }

        /// <summary>
        /// Computed on every read and the same for all instances; the manager stores sample
        /// thumbnails here.
        /// </summary>
        public string SamplesFolder
        {
            get
            {
                string folderPath = PathSettings.FolderPaths.ProgramDataViz;
                return Path.Combine(folderPath, "Samples");
            }
        }

        private bool isSolidworksProject;
        private bool isSelected;
        /// <summary>
        /// Set by the worker thread. While it is false, each read of Thumbnail starts another load.
        /// </summary>
        private bool isThumbnailLoaded = false;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaiseThisPropertyChanged("IsSelected");
            }
        }

        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                _isPinned = value;
                RaiseThisPropertyChanged("IsPinned");
            }
        }

        public string SampleURL
        {
            get { return _sampleUrl; }
            set
            {
                _sampleUrl = value;
                RaiseThisPropertyChanged("SampleURL");
            }
        }

        public string SampleDescription
        {
            get { return _sampleDescription; }
            set
            {
                _sampleDescription = value;
                RaiseThisPropertyChanged("SampleDescription");
            }
        }

        public bool SampleDownloaded
        {
            get { return _sampleDownloaded; }
            set
            {
                _sampleDownloaded = value;
                RaiseThisPropertyChanged("SampleDownloaded");
            }
        }

        public bool SampleDownloading
        {
            get { return _sampleDownloading; }
            set
            {
                _sampleDownloading = value;
                RaiseThisPropertyChanged("SampleDownloading");
            }
        }

        public double SampleDownloadProgress
        {
            get { return _sampleDownloadProgress; }
            set
            {
                _sampleDownloadProgress = value;
                RaiseThisPropertyChanged("SampleDownloadProgress");
            }
        }

        public ImageSource SampleThumbnailImageSource
        {
            get
            {
                return _sampleThumbnailImageSource;
            }
            set
            {
                _sampleThumbnailImageSource = value;
                RaiseThisPropertyChanged("SampleThumbnailImageSource");
            }
        }

        public bool IsSolidworksProject
        {
            get { return isSolidworksProject; }
            set
            {
                isSolidworksProject = value;
                RaiseThisPropertyChanged("IsSolidworksProject");
            }
        }

        public ImageSource Thumbnail
        {
            get
            {
                // The placeholder is returned at once, so bindings never wait for the shell or the
                // package reader.
                if (!isThumbnailLoaded)
                {
                    LoadThumbnailAsync();
                    return thumbnailDummy;
                }
                else
                {
                    return _thumbnail;
                }
            }
        }

        public DocumentType DocumentType { get; set; }

        public int Index { get; set; }

        static SamplesAndRecentDocumentsViewModel()
        {
            thumbnailDummy.Freeze();
        }

        /// <summary>
        /// The name is assigned through its property, so a change notification is raised during
        /// construction.
        /// </summary>
        public SamplesAndRecentDocumentsViewModel(string name, string path, long size = 0)
        {
            this.Name = name;
            this._size = size;
            this.PathToFolder = path;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Two entries are equal only when both have a non-null PathToFolder and the paths match by
        /// ordinal string comparison. Any other type, or a null on either side, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            SamplesAndRecentDocumentsViewModel compareObject = obj as SamplesAndRecentDocumentsViewModel;

            if (compareObject != null)
            {
                if (this.PathToFolder != null && compareObject.PathToFolder != null)
                {
                    return this.PathToFolder.Equals(compareObject.PathToFolder);
                }
            }

            return false;
        }

        public void DownloadSample()
        {
            // The completion callback takes the value of PathToFolder at that moment, which is the
            // target file, as the write location.
            new AssetServiceProxy().GetAssetAsync(WebLibraryViewModel.WebLibraryServiceUrl, SampleURL, false, OnGetAssetProgress,
                                                       (stream) => OnGetAssetAsyncCompleted(PathToFolder, stream), OnAssetAsyncError);

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                                      {
                                                          // Swaps the texts while the download runs. For
                                                          // example, a sample named "Demo" shows the
                                                          // downloading text as its name and "Demo" as its
                                                          // description; completion swaps them back. The size
                                                          // text in the description is lost.
                                                          var tmp = Name;
                                                          Name = MainResource.WV_Sample_Downloading;
                                                          SampleDescription = tmp;
                                                          SampleDownloading = true;
                                                      }));
        }

        /// <summary>
        /// Clears the download flags and progress, then shows the failure text as the description.
        /// </summary>
        private void OnAssetAsyncError(string obj)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                SampleDownloaded = false;
                SampleDownloading = false;
                SampleDownloadProgress = 0;
                SampleDescription = MainResource.WV_Sample_Download_Failed;

                Logger.ErrorFormat("Exception downloading sample: {0}, Error{1} ", this.Name, obj);
            }));
        }

        private void OnGetAssetAsyncCompleted(string targetPath, byte[] stream)
        {
            // The bytes are written before the UI update, so SampleDownloaded becomes true only
            // once the file exists.
            File.WriteAllBytes(targetPath, stream);
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                                     {
                                         SampleDownloaded = true;
                                         SampleDownloading = false;
                                         Name = SampleDescription;
                                         SampleDescription = string.Empty;
                                         // For example, C:\P\Demo becomes C:\P, so the entry now
                                         // points at its folder.
                                         PathToFolder = Path.GetDirectoryName(targetPath);

                                         
                                     }));
        }

        private void OnGetAssetProgress(long write)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                SampleDownloading = true;
                
                // For example, 250 bytes written out of 1000 sets the progress to 25.
                double percent = ((double)write) / _size;
                SampleDownloadProgress = 100 * percent;
            }));
        }

        private void LoadThumbnailAsync()
        {
            // Files that are not Daldarix project packages use the Windows shell thumbnail;
            // packages have their thumbnail extracted from the file.
            var checkWindowsThumbnail = !DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension(PathToFolder);

            // Each call creates its own thread, so overlapping reads can run several loads for the
            // same entry.
            var thread = new Thread(() =>
            {
                ImageSource thumbnail = thumbnailDummy;

                try
                {
                    if (checkWindowsThumbnail)
                    {
                        // One static lock runs shell thumbnail extraction for every instance one
                        // at a time. Package extraction takes no lock.
                        lock (LoadThumbnailLockAsync)
                        {
                            using (ShellFile pptShellFile = ShellFile.FromFilePath(PathToFolder))
                            {
                                thumbnail = pptShellFile.Thumbnail.BitmapSource;
                            }
                        }
                    }
                    else
                    {
                        thumbnail = DaldarixFileOperations.ExtractThumbnail(this.PathToFolder);
                    }

                    // Mark it as been loaded so that the next time it gets refreshed it'll return the actual
                    isThumbnailLoaded = true;

                    if (thumbnail != null)
                    {
                        // The image is frozen because it is created on the worker thread and must
                        // be readable from the UI thread. When the image is null, _thumbnail keeps
                        // its previous value.
                        thumbnail.Freeze();
                        _thumbnail = thumbnail;
                    }
                }
                catch (Exception e)
                {
                    Logger.ErrorFormat("Exception in thumbnail creation: {0} of file {1}", e.ToString(), this.PathToFolder);
                    _thumbnail = thumbnailDummy;
                    isThumbnailLoaded = true;
                }

                // Raised even after a failure. The placeholder is kept then, and no further load
                // starts.
                RaisePropertyChanged("Thumbnail");
            });

            if (checkWindowsThumbnail)
            {
                // The shell thumbnail call runs on a single-threaded apartment; package extraction
                // keeps the default apartment.
                thread.SetApartmentState(ApartmentState.STA);
            }

            thread.Start();
        }

        /// <summary>
        /// Shared by all instances; it guards only the shell thumbnail path.
        /// </summary>
        private static readonly object LoadThumbnailLockAsync = new object();
    }
}
