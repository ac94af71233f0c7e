/*
 * Declares deletion of the current selection or of given data models, plus a pass that removes
 * assets whose models were deleted.
 */
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Clipboard
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IDeletionManager
    {

        void DeleteSelected();
        void Delete(IEnumerable<IBaseDataModel> datas, bool isInternal = false);
        bool RemoveAssetsOfDeletedDataModeles();

    }

}
