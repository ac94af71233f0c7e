/*
 * Request that carries import settings and their view model. OperationDescription reads ModelName
 * from ImportSettings, so ImportSettings must be set before the description is read.
 */
using Daldarix.Common.Asset.Import;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Common.Import.Requests
{
    [System.Serializable]
    public class ImportRequestDataModelCollection : ImportRequest
    {
        public ImportSettings ImportSettings { get; set; }
        public IImportSettingsViewModel ImportSettingsViewModel { get; set; }

        public override string OperationDescription
        {
            get { return "Generating imported set for model '" + ImportSettings.ModelName+"'"; }
        }
    }
}
