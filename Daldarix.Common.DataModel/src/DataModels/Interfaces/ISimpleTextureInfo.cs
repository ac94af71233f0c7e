/*
 * Internal contract that ties a modulated parameter name and an image string to an inventory
 * texture by Guid.
 */
using Daldarix.Common.Interfaces;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    internal interface ISimpleTextureInfo : IBaseDataModel, ICloneableWithGuids
    {
        string ModulatedParameter { get; }

        string Image { get; }

        System.Guid RefInventoryTextureGuid { get; }
    }
}
