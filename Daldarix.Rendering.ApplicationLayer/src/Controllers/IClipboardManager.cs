/*
 * Declares clipboard operations for copying one material or a list of data models. Only a material
 * can be checked for and read back for pasting.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Rendering.ApplicationLayer.Controllers;

[Obfuscation(Exclude = true)]
public interface IClipboardManager
{
    void CopyMaterialToClipboard(IInventoryMaterialDataModel material);
    void CopyDataModelsToClipboard(IList<IBaseDataModel> dataModels);

    bool CanPasteMaterialFromClipboard();

    IInventoryMaterialDataModel GetMaterialFromClipboard();
}
