using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Project.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Daldarix.Common.Animation.Physics.Interfaces
{
    /// <summary>
    /// The IVehicleBuildingManager interface.
    /// </summary>
    public interface IVehicleBuildingManager
    {
        /// <summary>
        /// Determines whether this instance [can process automatic mode preview] the specified data model.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can process automatic mode preview] the specified data model; otherwise, <c>false</c>.
        /// </returns>
        bool CanProcessAutomaticModePreview(IPhysicsVehicleSetupDataModel dataModel);

        /// <summary>
        /// Gets the automatic mode preview.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <returns>True if successful</returns>
        bool GetAutomaticModePreview(PhysicsVehicleSetupDataModel dataModel);

        /// <summary>
        /// Applies the automatic mode.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        void ApplyAutomaticMode(IPhysicsVehicleSetupDataModel dataModel);

        /// <summary>
        /// Determines whether [is manual mode successful] [the specified data model].
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <returns>True if manual mode testing is successful.</returns>
        bool IsManualModeSuccessful(IPhysicsVehicleSetupDataModel dataModel);

        /// <summary>
        /// Applies the manual mode.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <returns>True if successful.</returns>
        bool ApplyManualMode(IPhysicsVehicleSetupDataModel dataModel);

        /// <summary>
        /// Gets the exsiting parts.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <returns>Dictionary of JointTypes and ObservableCollection of IPartViewModels.</returns>
        Dictionary<JointTypes, ObservableCollection<IPartViewModel>> GetExistingParts(IPhysicsVehicleSetupDataModel dataModel);

        /// <summary>
        /// Updates the exsiting setup parts on UI.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <param name="setupType">Type of the setup.</param>
        /// <param name="existingParts">The exsiting parts.</param>
        void UpdateExistingSetupPartsOnUi(IPhysicsVehicleSetupDataModel dataModel, SetupMode setupType, Dictionary<JointTypes, ObservableCollection<IPartViewModel>> existingParts);

        /// <summary>
        /// Gets the group target joints.
        /// </summary>
        /// <param name="modelInstanceDataModel">The model instance data model.</param>
        /// <returns>IPartInstanceDataModels.</returns>
        IPartInstanceDataModel[] GetGroupTargetJoints(IModelInstanceDataModel modelInstanceDataModel);

        /// <summary>
        /// Determines whether [is vehicle setup completed] [the specified model instance data model].
        /// </summary>
        /// <param name="modelInstanceDataModel">The model instance data model.</param>
        /// <returns>True if the vehicle is setup.</returns>
        bool IsVehicleSetupCompleted(IModelInstanceDataModel modelInstanceDataModel);
    }
}
