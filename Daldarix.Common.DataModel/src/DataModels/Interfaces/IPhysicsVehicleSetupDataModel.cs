/*
 * Describes setting up a model instance as a physics vehicle. It holds a setup mode and an
 * optional builder orientation, parts the user selected grouped by joint type, wheel and caliper
 * parts from automatic setup, and processed split-part data for each. CanGetAutomaticModePreview
 * is paired with GetAutomaticModePreview.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IPhysicsVehicleSetupDataModel : IBaseDataModel, ICloneableWithGuids
    {
        IModelInstanceDataModel Model { get; }

        SetupMode SetupType { get; }

        VehicleBuilderOrientation? CurrentVehicleBuilderOrientation { get; }

        Dictionary<JointTypes, ObservableCollection<IPartViewModel>> UserSelectedParts { get; }

        ObservableCollection<IPartViewModel> AutomaticWheelsSetup { get; }

        ObservableCollection<IPartViewModel> AutomaticCalipersSetup { get; }

        List<Dictionary<JointTypes, IVehicleSplitPartData>> AutoModeProcessedWheels { get; }

        List<Dictionary<JointTypes, IVehicleSplitPartData>> AutoModeProcessedCalipers { get; }

        bool CanGetAutomaticModePreview();

        void GetAutomaticModePreview();
    }
}
