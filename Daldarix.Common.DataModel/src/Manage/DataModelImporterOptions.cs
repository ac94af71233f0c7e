using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.DataModel.Manage {

    /// <summary>
    /// Holds the options that decide which files are imported and which dialogs the import shows.
    /// </summary>
    public class DataModelImporterOptions {
        /// <summary>
        /// Whether or not we show the dialog for import settings.
        /// </summary>
        public bool ShowImportSettingsDialog {
            get;
            set;
        }

        /// <summary>
        /// Source URIs of the files to import.
        /// </summary>
        public IList<Uri> SourceUris {
            get;
            set;
        }

      
        /// <summary>
        /// False in every constructor, so information dialogs appear only when a caller turns them
        /// on.
        /// </summary>
        public bool ShowInformationDialogs {
            get;
            set;
        }

        /// <summary>
        /// True in every constructor. This is separate from
        /// ProjectAssetAcquisitionManager.ShowAssetUriResolutionDialog and is not read in this
        /// code.
        /// </summary>
        public bool ShowAssetUriResolverDialogs {
            get;
            set;
        }

        public bool OpenAsTemporary {
            get;
            set;
        }

        /// <summary>
        /// Custom import settings data path for assets read in (file or http).
        /// </summary>
        public Uri CustomImportSettingsDataXml {
            get;
            set;
        }

        /// <summary>
        /// Whether or not the file is imported locally
        /// </summary>
        public bool IsLocalImport {
            get;
            set;
        }

        /// <summary>
        /// Whether or not the file is imported into the platform
        /// </summary>
        public bool IsPlatformImport {
            get;
            set;
        }

        /// <summary>
        /// Project Currents for import, if any
        /// </summary>
        public IProjectCurrents ProjectCurrents {
            get;
            set;
        }

        ///<summary>
        /// Slow frame manager
        ///</summary>
        public ISlowFrameManager SlowFrameManager
        {
            get;
            set;
        }

        /// <summary>
        /// Starts with an empty source list, not null, and both CustomImportSettingsDataXml and
        /// ProjectCurrents left null.
        /// </summary>
        public DataModelImporterOptions() {
            this.SourceUris = new List<Uri>();
            this.ShowImportSettingsDialog = true;
            this.ShowInformationDialogs = false;
            this.ShowAssetUriResolverDialogs = true;
            this.OpenAsTemporary = false;
        }

        public DataModelImporterOptions(string file, bool showImportSettingsDialog, bool openAsTemporary, Uri customImportSettingsDataXml) {
            // new Uri needs an absolute path or URI and throws UriFormatException for a relative
            // file name.
            this.SourceUris = new List<Uri> { new Uri(file) };
            this.ShowImportSettingsDialog = showImportSettingsDialog;
            this.CustomImportSettingsDataXml = customImportSettingsDataXml;
            this.ShowInformationDialogs = false;
            this.ShowAssetUriResolverDialogs = true;
            OpenAsTemporary = openAsTemporary;
        }

        public DataModelImporterOptions(string file) {
            this.SourceUris = new List<Uri> { new Uri(file) }; ;
            this.ShowImportSettingsDialog = true;
            this.ShowInformationDialogs = false;
            this.ShowAssetUriResolverDialogs = true;
            OpenAsTemporary = false;
        }

        public void SetSourceFilenames(IEnumerable<string> files) {
            // Replaces the whole source list. Each name must be an absolute path or URI, or the
            // Uri constructor throws.
            this.SourceUris = files.Select(x => new Uri(x)).ToList();
        }
    }

}
