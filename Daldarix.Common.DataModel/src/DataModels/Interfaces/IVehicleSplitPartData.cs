/*
 * Pairs a part instance with a mesh wrapper, both settable; it is the value type in the vehicle
 * setup's processed wheel and caliper maps.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.Asset.Direct3DWrapper;

    [Obfuscation(Exclude = true)]
    public interface IVehicleSplitPartData
    {
        IPartInstanceDataModel PartInstanceDataModel { get; set; }

        MeshWrapper MeshWrapper { get; set; }
    }
}
