/*
 * Presents one cut plane's data model to the UI. Visibility, enablement and name are read from the
 * data model but written through the changer. The data model's Active and Enabled changes come
 * back through DataModelPropertyChanged on the dispatcher thread and surface as IsVisible and
 * IsEnabled notifications. Cap state and cap color are written to every cut plane of the model set
 * current in the visible viewport, not just this one. Several panel options live in user settings
 * rather than on the plane, and the show and hide commands simply set IsVisible.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;

	using Daldarix.Common.Base.Types;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.DataModel.Interfaces;
	using Daldarix.Common.DataModel.Manage;
	using Daldarix.Common.DataModel.Project;
	using Daldarix.Common.DataModel.ViewModels;
	using Daldarix.Common.Interfaces;
	using Daldarix.Common.Interfaces.System;
	using Daldarix.Common.Interfaces.Thumbnail;
	using Daldarix.ObjectPanarchy.Panarchy;
	using Daldarix.Presentation.BasicControls;
	using Daldarix.Presentation.BasicControls.Helpers;
	using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
	using Daldarix.LorbeTra.Manipulate.Interfaces;

	[System.Reflection.Obfuscation(Exclude = true)]
    public class CutPlaneViewModel : AnimatableViewModel<ICutPlaneDataModel>, ICutPlaneViewModel
    {
        /// <summary>
        /// Constant returned by GroupType for every instance.
        /// </summary>
        private const string NODE_TYPE_NAME = "CutPlane";
        #region Fields

        /// <summary>
        /// Remembers whether the plane was visible when it was disabled, so enabling restores that
        /// state; it starts true, so enabling a plane this instance never disabled makes it
        /// visible.
        /// </summary>
        private bool oldIsVisible = true;
        #endregion Fields


        public CutPlaneViewModel(IUiChanger changer, IProjectPackageDataStoreProvider projectDataStoreProvider,
                                 ICurrentViewportContextProvider currentViewportContextProvider,
                                 IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
                                 IUserSettings userSettings,
                                 IAnimationAssetAccessor animationAssetAccessor,
			IUiPositionChanger positionChanger,
                                 IDeveloperSettings developerSettings, IComposerProductSettings productSettings, IMainWindowController mainWindowController, FollowableViewModelProvider followableViewModelProvider) : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, followableViewModelProvider, productSettings)
        {
	        // Kept only for BuildCurrentCutPlaneList, which asks it for the visible viewport
	        // context.
	        this.mainWindowController = mainWindowController;
        }

        #region Properties

        public override ICutPlaneDataModel DataModel
        {
            set
            {
                // Unsubscribes from the old model before the base assignment and subscribes to the
                // new one afterwards, so only the current model's changes are forwarded. Both
                // casts require the data model to implement INotifyPropertyChanged.
                if (DataModel != null) ((INotifyPropertyChanged) DataModel).PropertyChanged -= DataModelPropertyChanged;
                base.DataModel = value;
                if (DataModel != null) ((INotifyPropertyChanged) DataModel).PropertyChanged += DataModelPropertyChanged;
            }
        }

        public string Name
        {
            get
            {
                return this.BaseDataModel.Name;
            }
            set
            {

                // A name already used in the project throws with a localized message instead of
                // being applied.
                if (this.CheckName(value))
                {
                    this.changer.ChangeProperty(this.DataModel, "Name", value);
                }
                else
                {
                    throw new Exception(LocalizationResources.NodePropertiesResources.NodePropertiesResource.CN_Already_Exists);
                }
 
            }
        }

        public override bool IsVisible
        {
            get
            {
                // VerifyAccess throws when called from a thread other than the dispatcher's.
                if (this.Dispatcher != null) this.Dispatcher.VerifyAccess();
                return this.DataModel.Active;
            }
            set
            {
                // The view's visibility is the data model's Active property; while IsEnabled is
                // false the assignment is silently ignored.
                if (this.Dispatcher != null) this.Dispatcher.VerifyAccess(); if (this.IsEnabled)
                {
                    this.changer.ChangeProperty(this.DataModel, "Active", value);
                }
            }
        }

        public bool PartiallyVisible { get { return false; } }

        public bool IsShadowCatcher {
            get
            {
                return false;
            }
        }

        public bool HasShadowCatcherChild {
            get
            {
                return false;
            }
        }

        public override bool IsEnabled
        {
            get
            {
                if (this.Dispatcher != null) this.Dispatcher.VerifyAccess();
                return this.DataModel.Enabled;
            }
            set
            {
                if (this.Dispatcher != null) this.Dispatcher.VerifyAccess();

                // Returning early on an unchanged value keeps a repeated disable from overwriting
                // oldIsVisible with the already-hidden state.
                if (this.DataModel.Enabled == value)
                    return;

                if (value)
                {
                    // Enabled is written before visibility is restored, because the IsVisible
                    // setter skips its change whenever IsEnabled reads false.
                    this.changer.ChangeProperty(this.DataModel, "Enabled", true);
                    IsVisible = oldIsVisible;
                }
                else
                {
                    // Visibility is saved and cleared while IsEnabled still reads true, since the
                    // IsVisible setter does nothing once the plane is disabled; only then is
                    // Enabled turned off.
                    this.oldIsVisible = this.IsVisible;
                    IsVisible = false;
                    this.changer.ChangeProperty(this.DataModel, "Enabled", false);
                }

            }
        }

	    /// <summary>
	    /// Returns whether the cap is on or not for the cut plane
	    /// </summary>
	    public bool CapsOn
	    {
		    get
		    {
				if (Dispatcher != null)
					Dispatcher.VerifyAccess();

			    return this.DataModel.CapEnabled;
		    }
		    set
		    {
			    // Only this plane's value is compared, but the new value is written to every cut
			    // plane of the current model set. For example, if this plane is off and two others
			    // are on, setting true writes CapEnabled true to all three. With no visible
			    // viewport or model set, nothing is written and no notification is raised.
			    if (this.DataModel.CapEnabled != value)
			    {
				    /// Get cut plane list. 
				    List<ICutPlaneDataModel> allCutPlaneDataModels = this.BuildCurrentCutPlaneList();
				    if (allCutPlaneDataModels == null)
					    return;

				    /// Loop through the cutplane list and apply changes
				    foreach (var cutPlane in allCutPlaneDataModels)
				    {
					    this.changer.ChangeProperty(cutPlane, "CapEnabled", value);
				    }


				    // Raised here explicitly because DataModelPropertyChanged forwards only Active
				    // and Enabled.
				    this.RaiseThisPropertyChanged("CapsOn");
			    }
		    }
	    }

	    /// <summary>
	    /// Color of the cut plane cap
	    /// </summary>
	    public Color CapColor
	    {
		    get
		    {
				if (Dispatcher != null)
					Dispatcher.VerifyAccess();

			    return this.DataModel.CapColor.ToMediaColor();
		    }
		    set
		    {
			    // The comparison is made in media-color form, and each plane receives the color
			    // converted back to the data model's Color3F form.
			    if (this.DataModel.CapColor.ToMediaColor() == value)
				    return;

			    /// Get cut plane list. 
			    List<ICutPlaneDataModel> allCutPlaneDataModels = this.BuildCurrentCutPlaneList();
			    if (allCutPlaneDataModels == null)
				    return;

			    /// Loop through the cutplane list and apply changes
			    foreach (var cutPlane in allCutPlaneDataModels)
			    {
				    this.changer.ChangeProperty(cutPlane, "CapColor", value.ToColor3F());
			    }

			    this.RaiseThisPropertyChanged("CapColor");
		    }
	    }


		public string GroupType
        {
            get { return NODE_TYPE_NAME; }
        }

		/// <summary>
		/// This and the next two properties are stored in user settings, so they are shared across
		/// cut planes, and setting them raises no notification from this class.
		/// </summary>
		public bool ModelTabTransformExpanded
	    {
		    get
		    {
			    return this.userSettings.ModelTabTransformExpanded;
		    }
		    set
		    {
			    this.userSettings.ModelTabTransformExpanded = value;
		    }
        }

		public bool ModelTabFollowExpanded
	    {
		    get
		    {
			    return this.userSettings.ModelTabFollowExpanded;
		    }
		    set
		    {
			    this.userSettings.ModelTabFollowExpanded = value;
		    }
        }

	    public CutPlaneTabTabItem CurrentCutPlaneTabTabItem
	    {
		    get
		    {
			    return this.userSettings.SelectedCutPlaneTabTabItem;
		    }
		    set
		    {
			    this.userSettings.SelectedCutPlaneTabTabItem = value;
		    }
	    }

		#region Commands

	    public ICommand HideCommand
	    {
		    get
		    {
			    if (Dispatcher != null)
				    Dispatcher.VerifyAccess();

			    // Created on first access and cached, so bindings always get the same instance.
			    if (hideCommand == null)
			    {
				    hideCommand = new RelayCommand(param =>
				    {
					    // Goes through the IsVisible setter, so while the plane is disabled the
					    // command has no effect.
					    this.IsVisible = false;
				    });
			    }

			    return hideCommand;
		    }
	    }

	    public ICommand ShowCommand
	    {
		    get
		    {
			    if (Dispatcher != null)
				    Dispatcher.VerifyAccess();

			    if (showCommand == null)
			    {
				    // Like the hide command, this has no effect while the plane is disabled.
				    showCommand = new RelayCommand(param =>
				    {
					    this.IsVisible = true;
				    });
			    }

			    return showCommand;
		    }
	    }

	    #endregion Commands

		#endregion Properties

		#region Methods

		void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
	    {
		    // Data model events may arrive on another thread; they are re-posted asynchronously to
		    // the dispatcher and handled there on the next pass.
		    if (!this.Dispatcher.CheckAccess())
		    {
			    this.Dispatcher.BeginInvoke(new EventHandler<PropertyChangedEventArgs>(this.DataModelPropertyChanged), sender, e);
			    return;
		    }

		    if (Dispatcher != null)
			    Dispatcher.VerifyAccess();

		    // Translates data model property names to this view model's names; any other name is
		    // ignored.
		    if (e.PropertyName == "Active")
		    {
			    this.RaisePropertyChanged("IsVisible");
		    }
		    else if (e.PropertyName == "Enabled")
		    {
			    this.RaisePropertyChanged("IsEnabled");
		    }
	    }

		#endregion Methods

		bool CheckName(string proposedName)
	    {
		    var objNameMgr = new ObjectNameManager(this.BaseDataModel.DataProvider);
		    // The data model itself is passed along with the proposed name, so the project-wide
		    // uniqueness check is made against it.
		    return objNameMgr.IsNamedObjectProjectUnique(proposedName, this.DataModel);
	    }

		RelayCommand hideCommand;

		RelayCommand showCommand;

		private readonly IMainWindowController mainWindowController;

		List<ICutPlaneDataModel> BuildCurrentCutPlaneList()
		{
			// Returns null, and the callers then change nothing, when there is no visible
			// viewport, no animation-currents service, or no current model set.
			IContext ctx = mainWindowController.FindVisibleViewportViewContext();
			if (ctx == null)
				return null;

			IModelSetDataModel modelSetDataModel = ctx.GetService<Daldarix.Common.DataModel.Currents.IAnimationCurrents>()?.CurrentModelSet;
			// The cut planes are copied into a new list before the callers loop over them.
			var cutPlanes = (modelSetDataModel is null) ? null : modelSetDataModel.CutPlanes.ToList();

			return cutPlanes ?? null;
		}
	}

}
