/*
 * Declares vehicle physics setup steps for automatic and manual modes, plus queries over the
 * existing parts and joints of a model instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.Animation.Physics.Interfaces
{
    public interface IVehicleBuildingManager
    {
        bool CanProcessAutomaticModePreview(IPhysicsVehicleSetupDataModel dataModel);
        /// <summary>
        /// Takes the concrete PhysicsVehicleSetupDataModel, while the neighbouring members take the
        /// interface.
        /// </summary>
        bool GetAutomaticModePreview(PhysicsVehicleSetupDataModel dataModel);

        void ApplyAutomaticMode(IPhysicsVehicleSetupDataModel dataModel);
        bool IsManualModeSuccessful(IPhysicsVehicleSetupDataModel dataModel);
        bool ApplyManualMode(IPhysicsVehicleSetupDataModel dataModel);
        
        Dictionary<JointTypes, ObservableCollection<IPartViewModel>> GetExistingParts(IPhysicsVehicleSetupDataModel dataModel);
        /// <summary>
        /// Accepts the dictionary that GetExistingParts returns, keyed by joint type with one
        /// observable part list per type.
        /// </summary>
        void UpdateExistingSetupPartsOnUi(IPhysicsVehicleSetupDataModel dataModel, SetupMode setupType, Dictionary<JointTypes, ObservableCollection<IPartViewModel>> existingParts);
        
        IPartInstanceDataModel[] GetGroupTargetJoints(IModelInstanceDataModel modelInstanceDataModel);
        bool IsVehicleSetupCompleted(IModelInstanceDataModel modelInstanceDataModel);
    }
}
