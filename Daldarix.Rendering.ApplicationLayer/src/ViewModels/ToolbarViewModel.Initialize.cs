/*
 * Builds the toolbar's mode tables, subscribes to the mode objects and the viewport, and then
 * reads their present state. The toolbar therefore starts in step with them instead of waiting for
 * the first change event. The handlers are attached before the Update calls, so a change raised
 * while those calls run is still handled.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.CommonResources;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public partial class ToolbarViewModel
    {
        /// <summary>
        /// Fills the mode lists the toolbar offers, starts listening to the modes and the
        /// viewport, and takes the current modes and rendering method from them.
        /// </summary>
        private void Initialize()
        {
            // Material is the only selecting mode whose entry forbids manipulation; the other
            // three allow it.
            selectingModes = new Dictionary<SelectingModes, ISelectingModeViewModel>
            {
                { SelectingModes.Model, new SelectingModeViewModel { Name = CommonResource.C_Model, Mode = SelectingModes.Model, AllowsManipulate = true } },
                { SelectingModes.Part, new SelectingModeViewModel { Name = CommonResource.C_Part, Mode = SelectingModes.Part, AllowsManipulate = true } },
                { SelectingModes.PartGroup, new SelectingModeViewModel { Name = CommonResource.C_Group, Mode = SelectingModes.PartGroup, AllowsManipulate = true } },
                { SelectingModes.Material, new SelectingModeViewModel { Name = CommonResource.C_Appearance, Mode = SelectingModes.Material, AllowsManipulate = false } }
            };
            // Only these three manipulate modes are offered, in this order.
            transformModes = new[] { ManipulateModes.Move, ManipulateModes.Scale, ManipulateModes.Pivot };
            // Enum.GetValues lists every member sorted by underlying value, so a new enum member
            // appears here with no further change.
            irtRenderingModeList = (IrtRenderingModeEnum[])Enum.GetValues(typeof(IrtRenderingModeEnum));

            RenderingMethodViewModel = new RenderingMethodModeViewModel(userSettings, productSettings.FeatureSettings);
            RenderingMethodViewModel.PropertyChanged += RenderingMethodViewModel_PropertyChanged;

            manipulateMode.ModeChanged += ManipulationModeChanged;
            manipulatePositionMode.PropertyChanged += ManipulatePositionModePropertyChanged;
            selectingMode.ModeChanged += SelectingModeChanged;
            // Only a viewport view model that derives from BaseViewModel gets a property-change
            // handler; any other is not listened to.
            if (viewportViewModel is BaseViewModel viewport)
            {
                viewport.PropertyChanged += ViewportViewModelPropertyChanged;
            }

            UpdateCurrentSelectingMode();
            UpdateCurrentTransformMode();
            UpdateCurrentCameraMode();
            SetRenderingMethodsFromViewport();
        }
    }
}
