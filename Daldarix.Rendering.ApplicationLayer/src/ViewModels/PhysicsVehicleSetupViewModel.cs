/*
 * Backs a vehicle physics setup wizard by keeping part lists that map model parts to wheel and
 * caliper joints, either as two automatic lists or as eight per-corner manual lists. Assigning
 * DataModel subscribes to its changes, captures the parts already set up and forces Automatic
 * mode. Each later change of SetupType clears every list and has the building manager refill them
 * for the new mode from that capture. CanAddPart checks a dragged part against the lists of the
 * active mode. The commands hand the data model to the building manager to check or apply the
 * setup.
 */
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Base;
using Daldarix.Common.Project.Nodes;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.Presentation.BasicControls;
using System;
using System.Windows;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	public class PhysicsVehicleSetupViewModel : BaseViewModel
	{
		private readonly IUserSettings _userSettings;
		private readonly IMainDocumentController _mainDocumentController;
		private readonly IVehicleBuildingManager _vehicleBuildingManager;
		private readonly INotifications _notifications;

        /// <summary>
        /// Only stores the services; the list properties and commands cannot be used until
        /// DataModel has been assigned.
        /// </summary>
        public PhysicsVehicleSetupViewModel(IUserSettings userSettings, IMainDocumentController mainDocumentController, IVehicleBuildingManager vehicleBuildingManager, INotifications notifciations)
		{
			_userSettings = userSettings;
			_mainDocumentController = mainDocumentController;
			_vehicleBuildingManager = vehicleBuildingManager;
			_notifications = notifciations;
		}

		private IPhysicsVehicleSetupDataModel _dataModel;
		public IPhysicsVehicleSetupDataModel DataModel
		{
			get { return _dataModel; }
			// The order matters: the existing parts are read before SetupType is forced to
			// Automatic, because a SetupType change notification clears every list and refills
			// them from _existingParts.
			set
			{
				if (_dataModel == value)
					return;

				_dataModel = value;

				// The subscription comes before the mode is set so that DataModelPropertyChanged
				// sees the SetupType change made at the end of this setter.
				_dataModel.PropertyChanged += DataModelPropertyChanged;
				RaiseAllPropertiesChanged();

				_existingParts = _vehicleBuildingManager.GetExistingParts(_dataModel);
				((PhysicsVehicleSetupDataModel)_dataModel).SetupType = SetupMode.Automatic;
			}
		}

		public bool DoNotShowWelcomeScreenAgain
		{
			get { return _userSettings.DoNotShowPhysicsWizardWelcomeScreenAgain; }
			// Each assignment saves the user settings at once, so the choice persists without a
			// separate save step.
			set
			{
				_userSettings.DoNotShowPhysicsWizardWelcomeScreenAgain = value;
				_userSettings.Save();
			}
		}

		public SetupMode SetupType
		{
			// Falls back to Automatic while no data model is assigned.
			get { return DataModel?.SetupType ?? SetupMode.Automatic; }
			set
			{
				// The write happens only when the model is the concrete
				// PhysicsVehicleSetupDataModel and the value differs. The view is refreshed
				// through the model's own SetupType notification rather than here.
				var model = DataModel as PhysicsVehicleSetupDataModel;
				if (model != null && model.SetupType != value)
				{
					model.SetupType = value;
				}
			}
		}

		public VehicleBuilderOrientation? CurrentVehicleBuilderOrientation
		{
			// Null while no data model is assigned.
			get { return DataModel?.CurrentVehicleBuilderOrientation; }
			set
			{
				var model = DataModel as PhysicsVehicleSetupDataModel;
				if (model != null)
				{
					model.CurrentVehicleBuilderOrientation = value;
				}
			}
		}

		private IEnumerable<VehicleBuilderOrientation> _allVehicleBuilderOrientations;

		private PartSelectionListVehicleSetupViewModel _automaticWheelsSetupViewModel;
		public PartSelectionListVehicleSetupViewModel AutomaticWheelsSetupViewModel
		{
			// While the backing field is null, each read builds a new wrapper over the same
			// data-model collection. Code that asks whether two wrappers are the same list
			// therefore compares their PartCollection, as CanAddPart does.
			get { return _automaticWheelsSetupViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.AutomaticWheelsSetup, true, _mainDocumentController, this); }
			set
			{
				_automaticWheelsSetupViewModel = value;
				RaiseThisPropertyChanged("AutomaticWheelsSetupViewModel");
			}
		}

		private PartSelectionListVehicleSetupViewModel _automaticCalipersSetupViewModel;
		public PartSelectionListVehicleSetupViewModel AutomaticCalipersSetupViewModel
		{
			get { return _automaticCalipersSetupViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.AutomaticCalipersSetup, true, _mainDocumentController, this); }
			set
			{
				_automaticCalipersSetupViewModel = value;
				RaiseThisPropertyChanged("AutomaticCalipersSetupViewModel");
			}
		}

		private PartSelectionListVehicleSetupViewModel _frontLeftWheelsViewModel;
		public PartSelectionListVehicleSetupViewModel FrontLeftWheelsViewModel
		{
			// The list is looked up in UserSelectedParts by joint type. The other seven
			// manual-mode properties follow the same pattern with their own corner and part kind.
			get { return _frontLeftWheelsViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.UserSelectedParts[JointTypes.FrontLeftWheel], true, _mainDocumentController, this); }
			set
			{
				_frontLeftWheelsViewModel = value;
				RaiseThisPropertyChanged("FrontLeftWheelsViewModel");
			}
		}

		private PartSelectionListVehicleSetupViewModel _frontRightWheelsViewModel;
		public PartSelectionListVehicleSetupViewModel FrontRightWheelsViewModel
		{
			get { return _frontRightWheelsViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.UserSelectedParts[JointTypes.FrontRightWheel], true, _mainDocumentController, this); }
			set
			{
				_frontRightWheelsViewModel = value;
				RaiseThisPropertyChanged("FrontRightWheelsViewModel");
			}
		}

		private PartSelectionListVehicleSetupViewModel _rearLeftWheelsViewModel;
		public PartSelectionListVehicleSetupViewModel RearLeftWheelsViewModel
		{
			get { return _rearLeftWheelsViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.UserSelectedParts[JointTypes.RearLeftWheel], true, _mainDocumentController, this); }
			set
			{
				_rearLeftWheelsViewModel = value;
				RaiseThisPropertyChanged("RearLeftWheelsViewModel");
			}
		}

		private PartSelectionListVehicleSetupViewModel _rearRightWheelsViewModel;
		public PartSelectionListVehicleSetupViewModel RearRightWheelsViewModel
		{
			get { return _rearRightWheelsViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.UserSelectedParts[JointTypes.RearRightWheel], true, _mainDocumentController, this); }
			set
			{
				_rearRightWheelsViewModel = value;
				RaiseThisPropertyChanged("RearRightWheelsViewModel");
			}
		}

		
		private PartSelectionListVehicleSetupViewModel _frontLeftCalipersViewModel;
		public PartSelectionListVehicleSetupViewModel FrontLeftCalipersViewModel
		{
			get { return _frontLeftCalipersViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.UserSelectedParts[JointTypes.FrontLeftCaliper], true, _mainDocumentController, this); }
			set
			{
				_frontLeftCalipersViewModel = value;
				RaiseThisPropertyChanged("FrontLeftCalipersViewModel");
			}
		}

		private PartSelectionListVehicleSetupViewModel _frontRightCalipersViewModel;
		public PartSelectionListVehicleSetupViewModel FrontRightCalipersViewModel
		{
			get { return _frontRightCalipersViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.UserSelectedParts[JointTypes.FrontRightCaliper], true, _mainDocumentController, this); }
			set
			{
				_frontRightCalipersViewModel = value;
				RaiseThisPropertyChanged("FrontRightCalipersViewModel");
			}
		}

		private PartSelectionListVehicleSetupViewModel _rearLeftCalipersViewModel;
		public PartSelectionListVehicleSetupViewModel RearLeftCalipersViewModel
		{
			get { return _rearLeftCalipersViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.UserSelectedParts[JointTypes.RearLeftCaliper], true, _mainDocumentController, this); }
			set
			{
				_rearLeftCalipersViewModel = value;
				RaiseThisPropertyChanged("RearLeftCalipersViewModel");
			}
		}

		private PartSelectionListVehicleSetupViewModel _rearRightCalipersViewModel;
		public PartSelectionListVehicleSetupViewModel RearRightCalipersViewModel
		{
			get { return _rearRightCalipersViewModel ?? new PartSelectionListVehicleSetupViewModel(_dataModel.UserSelectedParts[JointTypes.RearRightCaliper], true, _mainDocumentController, this); }
			set
			{
				_rearRightCalipersViewModel = value;
				RaiseThisPropertyChanged("RearRightCalipersViewModel");
			}
		}

		/// <summary>
		/// A part that is already listed is only accepted by a different list in manual mode. The
		/// caller then records the list that holds the part in DuplicateContainer. For example, a
		/// part in FrontLeftWheels dropped on RearLeftWheels returns true with that link set, but
		/// in Automatic mode a wheel part dropped on the calipers list returns false. An unlisted
		/// part must not be the root group, must belong to the data model's model, and must have no
		/// ancestor or descendant in any list.
		/// </summary>
		public bool CanAddPart(IPartViewModel partViewModel, PartSelectionListVehicleSetupViewModel callerViewModel)
		{
			var viewModelWithPart = IsPartInAnyCollection(partViewModel);
			if (viewModelWithPart != null)
			{
				if (!viewModelWithPart.PartCollection.Equals(callerViewModel.PartCollection))
				{
					// This early branch returns before the root-group, model and ancestor checks
					// below, so those checks apply only to parts not yet listed.
					if (!SetupType.Equals(SetupMode.Automatic))
					{
						callerViewModel.DuplicateContainer = viewModelWithPart;
						return true;
					}
				}
				return false;
			}


			// Do not allow root group partViewModel
			if (IsRootGroup(partViewModel))
				return false;

			// Disable if part is not of the same model
			if (!IsPartOfSameModel(partViewModel))
				return false;

			// Check parent group is part of any container
			for (var parent = partViewModel.Parent as IPartViewModel; parent != null; parent = parent.Parent as IPartViewModel)
			{
				viewModelWithPart = IsPartInAnyCollection(parent);
				if (viewModelWithPart != null)
				{
                    return false;
				}
			}


			// Check the child part is part of any container
			if (partViewModel.Children.Count > 0 && AreChildrenInAnyCollection(partViewModel))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A root group is a group that is the only child of the model node.
		/// </summary>
		private bool IsRootGroup(IPartViewModel partViewModel)
		{
			return partViewModel.Parent is ModelViewModel && partViewModel.Parent.Children.Count == 1 && partViewModel.IsGroup;
		}

		/// <summary>
		/// A model instance is returned as it is, a part instance yields its owning model, and
		/// anything else yields null.
		/// </summary>
		private IModelInstanceDataModel GetModelFromPart(IPartViewModel partViewModel)
		{
			var model = partViewModel.GetModel();
			if (model == null)
				return null;
			if (model is IModelInstanceDataModel)
				return (IModelInstanceDataModel)model;
			return (model as IPartInstanceDataModel)?.Model;
		}

		private bool IsPartOfSameModel(IPartViewModel partViewModel)
		{
			// The static Equals treats two nulls as equal, so a part without a model matches a
			// data model without a model.
			return Equals(DataModel.Model, GetModelFromPart(partViewModel));
		}

		/// <summary>
		/// Searches the whole subtree depth first and returns true at the first listed descendant.
		/// </summary>
		private bool AreChildrenInAnyCollection(IPartViewModel partViewModel)
		{
			foreach (var child in partViewModel.Children)
			{
				var viewModel = child as IPartViewModel;
				if (IsPartInAnyCollection(viewModel) != null)
				{
					return true;
				}
				if (child.Children.Count > 0 && AreChildrenInAnyCollection(viewModel))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only the lists of the active mode are searched, so a part listed under the other mode is
		/// not found. In manual mode the first list that contains the part, in the order below, is
		/// returned.
		/// </summary>
		private PartSelectionListVehicleSetupViewModel IsPartInAnyCollection(IPartViewModel partViewModel)
		{
			if (SetupType == SetupMode.Automatic)
			{
				if (AutomaticWheelsSetupViewModel.PartCollection.Contains(partViewModel))
					return AutomaticWheelsSetupViewModel;
				if (AutomaticCalipersSetupViewModel.PartCollection.Contains(partViewModel))
					return AutomaticCalipersSetupViewModel;
			}
			else
			{
				if (FrontLeftWheelsViewModel.PartCollection.Contains(partViewModel))
					return FrontLeftWheelsViewModel;
				if (RearLeftWheelsViewModel.PartCollection.Contains(partViewModel))
					return RearLeftWheelsViewModel;
				if (FrontRightWheelsViewModel.PartCollection.Contains(partViewModel))
					return FrontRightWheelsViewModel;
				if (RearRightWheelsViewModel.PartCollection.Contains(partViewModel))
					return RearRightWheelsViewModel;
				if (FrontLeftCalipersViewModel.PartCollection.Contains(partViewModel))
					return FrontLeftCalipersViewModel;
				if (RearLeftCalipersViewModel.PartCollection.Contains(partViewModel))
					return RearLeftCalipersViewModel;
				if (FrontRightCalipersViewModel.PartCollection.Contains(partViewModel))
					return FrontRightCalipersViewModel;
				if (RearRightCalipersViewModel.PartCollection.Contains(partViewModel))
					return RearRightCalipersViewModel;
			}

			return null;
		}

		RelayCommand _automaticSetupApplyButtonCommand;
		public System.Windows.Input.ICommand AutomaticSetupApplyButtonCommand
		{
			// The command is created on first read and reused after that. Its CanExecute always
			// returns true.
			get { return _automaticSetupApplyButtonCommand ?? (_automaticSetupApplyButtonCommand = new RelayCommand(param => ApplyAutomaticMode(), param => CanApplyAutomaticMode(param))); }
		}

		private bool CanApplyAutomaticMode(object param)
		{
			return true;
		}

		private void ApplyAutomaticMode()
		{
			_vehicleBuildingManager.ApplyAutomaticMode(_dataModel);
		}

		RelayCommand _manualWheelSetupNextButtonCommand;
		public System.Windows.Input.ICommand ManualModeWheelSetupNextButtonCommand
		{
			// The parameter is passed through so that the handler can write its result into the
			// routed event arguments.
			get { return _manualWheelSetupNextButtonCommand ?? (_manualWheelSetupNextButtonCommand = new RelayCommand((param) => WheelSetupNextManualMode(param), (param) => CanWheelSetupNextManualMode(param))); }
		}

		private bool CanWheelSetupNextManualMode(object param)
		{
			return true;
		}

		/// <summary>
		/// The parameter is used as RoutedEventArgs. Handled receives the manager's verdict, and a
		/// false verdict shows the wrong-container error.
		/// </summary>
		private void WheelSetupNextManualMode(object param)
		{
			(param as RoutedEventArgs).Handled = _vehicleBuildingManager.IsManualModeSuccessful(DataModel);
			if (!(param as RoutedEventArgs).Handled)
			{
				_notifications.Show(NodePropertiesResource.PVSW_ManualMode_PartsInWrongContainer_Message, NotificationButtons.Ok, NotificationTypes.GenericError);
			}
		}

		RelayCommand _manualSetupApplyButtonCommand;
		public System.Windows.Input.ICommand ManualSetupApplyButtonCommand
		{
			// ApplyManualMode is passed as a method group because it needs the routed event
			// parameter.
			get { return _manualSetupApplyButtonCommand ?? (_manualSetupApplyButtonCommand = new RelayCommand(ApplyManualMode, param => CanApplyManualMode(param))); }
		}

		private bool CanApplyManualMode(object param)
		{
			return true;
		}

		/// <summary>
		/// Works like WheelSetupNextManualMode, but asks the manager to apply the manual setup
		/// instead of only checking it.
		/// </summary>
		private void ApplyManualMode(object param)
		{
			(param as RoutedEventArgs).Handled = _vehicleBuildingManager.ApplyManualMode(_dataModel);
			if (!(param as RoutedEventArgs).Handled)
			{
				_notifications.Show(NodePropertiesResource.PVSW_ManualMode_PartsInWrongContainer_Message, NotificationButtons.Ok, NotificationTypes.GenericError);
			}
		}

		/// <summary>
		/// Per-joint snapshot of the parts that were already set up, captured when DataModel is
		/// assigned. It is passed to the manager on each mode change so the lists can be refilled
		/// after they are cleared.
		/// </summary>
		private Dictionary<JointTypes, System.Collections.ObjectModel.ObservableCollection<IPartViewModel>> _existingParts = new Dictionary<JointTypes, System.Collections.ObjectModel.ObservableCollection<IPartViewModel>>(); 

		/// <summary>
		/// Forwards the model's SetupType and CurrentVehicleBuilderOrientation notifications to the
		/// view. A SetupType change also rebuilds every list.
		/// </summary>
		private void DataModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SetupType")
			{
				RaisePropertyChanged("SetupType");
				SetupTypeChanged(SetupType);
			}

			if (e.PropertyName == "CurrentVehicleBuilderOrientation")
			{
				RaisePropertyChanged("CurrentVehicleBuilderOrientation");
			}
		}

		/// <summary>
		/// Clears both automatic lists and each per-joint manual list, then lets the building
		/// manager repopulate them for the given mode from the existing-parts snapshot.
		/// </summary>
		private void SetupTypeChanged(SetupMode setupMode)
		{
			DataModel.AutomaticWheelsSetup.Clear();
			DataModel.AutomaticCalipersSetup.Clear();
			foreach (var partViewModel in DataModel.UserSelectedParts)
			{
				partViewModel.Value.Clear();
			}
			_vehicleBuildingManager.UpdateExistingSetupPartsOnUi(DataModel, setupMode, _existingParts);
		}
	}
}
