/*
 * Bundles the targets and settings chosen for one data model import; the constructor sets only the
 * options, and callers assign everything else afterwards.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Common.Import.Manage
{
    public class DataModelImporterChoices
    {
        public IWorldDataModel World { get; set; }

        public IModelSetDataModel ModelSet { get; set; }

        public IAnimationSetDataModel CurrentAnimationSet { get; set; }

        public DataModelImporterOptions Options { get; set; }

        public IImportSettingsViewModel ImportSettingsViewModel { get; set; }

        public bool AssetUriResolverManualSearchEnabled { get; set; }

        public bool AssetUriResolverAutoSearchEnabled { get; set; }

        /// <summary>
        /// Stores the options as given; the other properties keep their defaults, null or false,
        /// until a caller sets them.
        /// </summary>
        public DataModelImporterChoices(DataModelImporterOptions options)
        {
            Options = options;
        }
    }
}
