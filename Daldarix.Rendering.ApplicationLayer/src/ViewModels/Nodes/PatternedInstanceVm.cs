/*
 * View model for a patterned model instance node, built on ModelViewModel. It forwards every
 * injected service to the base constructor and adds no state of its own beyond Parent. Its members
 * read through the base DataModel, viewed as an IPatternedModelInstanceDm: Opacity reads
 * TrueOpacity from it and routes writes through the shared changer instead of setting the data
 * model directly.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    public class PatternedInstanceVm : ModelViewModel
    {
        #region Constructor
        /// <summary>
        /// All services are handed straight to the base; note that followableViewModelProvider goes
        /// in right after developerSettings in the base call, not last as in this constructor's
        /// parameter list.
        /// </summary>
        public PatternedInstanceVm(IUiChanger changer,
                                   IProgressManager progressManager,
                                   IModelHelpers modelHelpers,
                                   IContext context,
                                   IProjectPackageDataStoreProvider projectDataStoreProvider,
                                   ICurrentViewportContextProvider currentViewportContextProvider,
                                   IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
                                   IUserSettings userSettings,
                                   IComposerProductSettings productSettings,
                                   IUiPositionChanger positionChanger,
                                   IAnimationAssetAccessor animationAssetAccessor,
                                   IModelScaleOperator modelScaleOperator,
                                   IAnimationDataProvider animationDataProvider,
                                   ICameraFocusManager cameraFocusManager,
                                   IDeveloperSettings developerSettings,
                                   IVehicleBuilder vehicleBuilder,
                                   IFileDialogManager fileDialogManager,
                                   ILongJobManager longJobManager,
                                   IClipboardManager clipboardManager,
                                   IMainWindowController mainWindowController,
                                   INotifications notifications,
                                   FollowableViewModelProvider followableViewModelProvider)
            : base(
                changer,
                progressManager,
                modelHelpers,
                context,
                projectDataStoreProvider,
                currentViewportContextProvider,
                nodeThumbnailQueue,
                userSettings,
                productSettings,
                positionChanger,
                animationAssetAccessor,
                modelScaleOperator,
                animationDataProvider,
                cameraFocusManager,
                developerSettings,
                followableViewModelProvider,
                vehicleBuilder,
                fileDialogManager,
                longJobManager,
                clipboardManager,
                mainWindowController,
                notifications)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The cast runs on every access, so a DataModel that does not implement
        /// IPatternedModelInstanceDm throws InvalidCastException here, and a null DataModel yields
        /// null, making Opacity fail with NullReferenceException.
        /// </summary>
        public IPatternedModelInstanceDm PatternedModelInstanceDm => (IPatternedModelInstanceDm)DataModel;
        #endregion

        #region Opacity
        public float Opacity
        {
            // Reads TrueOpacity directly from the data model, so the getter reflects whatever
            // value the model holds at the time.
            get => PatternedModelInstanceDm.TrueOpacity;
            // The write goes through the changer with the target model, the property name, the
            // current value and the new value; nameof keeps the name string in step if TrueOpacity
            // is renamed.
            set => changer.ChangePropertyIfNotEqual(PatternedModelInstanceDm,
                                                    nameof(PatternedModelInstanceDm.TrueOpacity),
                                                    PatternedModelInstanceDm.TrueOpacity,
                                                    value);
        }
        #endregion

        #region Parent
        /// <summary>
        /// Plain auto-property with no change notification raised here; it holds whatever pattern
        /// view model a caller assigns and starts as null.
        /// </summary>
        public IPatternVm Parent { get; set; }
        #endregion
    }
}
