/*
 * Pairs a part instance data model with the MeshWrapper made for it. The constructor stores both
 * as given, and both properties stay settable afterwards. PhysicsVehicleSetupDataModel keeps lists
 * of these keyed by JointTypes.
 */
using System;
using System.Reflection;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(@Exclude = true)]
    public class VehicleSplitPartData : IVehicleSplitPartData
    {
        public IPartInstanceDataModel PartInstanceDataModel { get; set; }
        public MeshWrapper MeshWrapper { get; set; }

        public VehicleSplitPartData(IPartInstanceDataModel partInstanceDataModel, MeshWrapper meshWrapper)
        {
            this.PartInstanceDataModel = partInstanceDataModel;
            MeshWrapper = meshWrapper;
        }
    }
}
