/*
 * Stores the state of a vehicle physics setup: the setup mode and orientation, the model being set
 * up, and per-joint part selections for wheels and calipers in manual and automatic modes. Work is
 * passed to an IVehicleBuildingManager, which receives this object itself both when asked whether
 * an automatic-mode preview is possible and when producing one. A failed preview is reported
 * through INotifications. Both services must be assigned before those two methods are called,
 * because the methods use the backing fields directly. LinkReferences exposes only the model, and
 * Clone gives the copy its own outer collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Base;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.LocalizationResources.NodePropertiesResources;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(@Exclude = true)]
    public class PhysicsVehicleSetupDataModel : BaseDataModel, IPhysicsVehicleSetupDataModel
    {
        private IVehicleBuildingManager _vehicleBuildingManager;

        public IVehicleBuildingManager VehicleBuildingManager
        {
            get
            {
                return _vehicleBuildingManager;
            }
            set
            {
                _vehicleBuildingManager = value;
            }
        }

        private INotifications _notifications;

        public INotifications Notifications
        {
            get
            {
                return _notifications;
            }
            set
            {
                _notifications = value;
            }
        }

        private SetupMode _setupType;
        public SetupMode SetupType
        {
            get { return _setupType; }
            set
            {
                // Assigning the current mode again raises no notification.
                if (value == _setupType)
                    return;

                _setupType = value;
                RaiseThisPropertyChanged("SetupType");
            }
        }

        public IModelInstanceDataModel Model { get; set; }

        private VehicleBuilderOrientation? _currentVehicleBuilderOrientation;
        public VehicleBuilderOrientation? CurrentVehicleBuilderOrientation
        {
            get { return _currentVehicleBuilderOrientation; }
            set
            {
                VehicleBuilderOrientation? temp = value;
                VehicleBuilderOrientation? cost = _currentVehicleBuilderOrientation;
                // Two nullable values count as equal only when both are null or both hold the same
                // value. For example, going from null to a value equal to
                // default(VehicleBuilderOrientation) still notifies, because HasValue differs.
                if (temp.GetValueOrDefault() == cost.GetValueOrDefault() && temp.HasValue == cost.HasValue)
                    return;

                _currentVehicleBuilderOrientation = value;
                RaiseThisPropertyChanged("CurrentVehicleBuilderOrientation");
            }
        }

        public Dictionary<JointTypes, ObservableCollection<IPartViewModel>> UserSelectedParts { get; set; }
        public ObservableCollection<IPartViewModel> AutomaticWheelsSetup { get; set; } = new ObservableCollection<IPartViewModel>();
        public ObservableCollection<IPartViewModel> AutomaticCalipersSetup { get; set; } = new ObservableCollection<IPartViewModel>();
        public List<Dictionary<JointTypes, IVehicleSplitPartData>> AutoModeProcessedWheels { get; set; }
        public List<Dictionary<JointTypes, IVehicleSplitPartData>> AutoModeProcessedCalipers { get; set; }

        /// <summary>
        /// DO NOT USE UNLESS YOU'RE VehicleBuilding.Save()
        /// </summary>
        /// 
        public PhysicsVehicleSetupDataModel()
        {
            // Seeds one empty collection for each of the four wheel joints and four caliper
            // joints, so lookups by these keys find a collection on a new instance.
            UserSelectedParts = new Dictionary<JointTypes, ObservableCollection<IPartViewModel>>{
                { JointTypes.FrontLeftWheel, new ObservableCollection<IPartViewModel>() },
                { JointTypes.FrontRightWheel, new ObservableCollection<IPartViewModel>() },
                { JointTypes.RearLeftWheel, new ObservableCollection<IPartViewModel>() },
                { JointTypes.RearRightWheel, new ObservableCollection<IPartViewModel>() },
                { JointTypes.FrontLeftCaliper, new ObservableCollection<IPartViewModel>() },
                { JointTypes.FrontRightCaliper, new ObservableCollection<IPartViewModel>() },
                { JointTypes.RearLeftCaliper, new ObservableCollection<IPartViewModel>() },
                { JointTypes.RearRightCaliper, new ObservableCollection<IPartViewModel>() }
            };
            AutoModeProcessedWheels = new List<Dictionary<JointTypes, IVehicleSplitPartData>>();
            AutoModeProcessedCalipers = new List<Dictionary<JointTypes, IVehicleSplitPartData>>();
            AutomaticWheelsSetup = new ObservableCollection<IPartViewModel>();
            AutomaticCalipersSetup = new ObservableCollection<IPartViewModel>();
        }

        public bool CanGetAutomaticModePreview()
        {
            // The answer comes entirely from the manager, which is passed this instance; a
            // NullReferenceException follows if VehicleBuildingManager was never set.
            return _vehicleBuildingManager.CanProcessAutomaticModePreview(this);
        }

        public void GetAutomaticModePreview()
        {
            // A false result from the manager shows a generic error notification with a single OK
            // button; a true result shows nothing here.
            if(!_vehicleBuildingManager.GetAutomaticModePreview(this))
                _notifications.Show(NodePropertiesResource.PVSW_AutoMode_SplitFail_Message, NotificationButtons.OK, NotificationTypes.GenericError);
        }

        #region Cloneable Implementation

        public override object Clone(bool replaceGuid)
        {
            // Each collection below is rebuilt around the same elements, so adding to or removing
            // from the copy's outer collections leaves the source's alone. The part view models
            // and split data themselves are shared.
            PhysicsVehicleSetupDataModel cpyDataModel = (PhysicsVehicleSetupDataModel)base.Clone(replaceGuid);
            if (AutomaticCalipersSetup != null)
            {
                cpyDataModel.AutomaticCalipersSetup = new ObservableCollection<IPartViewModel>(AutomaticCalipersSetup);
            }
            if (AutomaticWheelsSetup != null)
            {
                cpyDataModel.AutomaticWheelsSetup = new ObservableCollection<IPartViewModel>(AutomaticWheelsSetup);
            }
            if (UserSelectedParts != null)
            {
                // The dictionary copy holds the same ObservableCollection instances as values, so
                // the per-joint part lists are shared between source and copy.
                cpyDataModel.UserSelectedParts = new Dictionary<JointTypes, ObservableCollection<IPartViewModel>>(UserSelectedParts);
            }
            if (AutoModeProcessedWheels != null)
            {
                cpyDataModel.AutoModeProcessedWheels = new List<Dictionary<JointTypes, IVehicleSplitPartData>>(AutoModeProcessedWheels);
            }
            if (AutoModeProcessedCalipers != null)
            {
                cpyDataModel.AutoModeProcessedCalipers = new List<Dictionary<JointTypes, IVehicleSplitPartData>>(AutoModeProcessedCalipers);
            }
            if (Model != null)
            {
                // Model is shared by reference, not cloned.
                cpyDataModel.Model = Model;
            }
            return cpyDataModel;
        }

        #endregion Cloneable Implementation

        #region Override Virtual Functions

        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                // base.LinkReferences is not included; only a non-null Model is reported.
                if (Model != null)
                    yield return Model;
            }
        }

        #endregion Override Virtual Functions
    }
}
