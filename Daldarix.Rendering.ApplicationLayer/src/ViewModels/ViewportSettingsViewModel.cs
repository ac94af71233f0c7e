/*
 * Presents viewport display options as bindable properties backed by user settings and by the
 * document's current camera. These options are maximum resolution, interactivity acceleration,
 * render layer and whether the toon filter is on. The settings-backed setters write through to
 * IUserSettings and raise a change only when the value differs. The constructor subscribes to
 * settings and document events, so changes made elsewhere are raised again under this class's
 * property names. The render layers offered depend on an effective rendering method derived from
 * display method and renderer selection. When that method changes, a layer it no longer supports
 * is replaced by its first supported one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class ViewportSettingsViewModel : BaseViewModel
    {
        private readonly IUserSettings _userSettings;
        private readonly DocumentViewModel _documentViewModel;
        /// <summary>
        /// Camera whose PropertyChanged is currently subscribed; swapped by OnCurrentCameraChanged,
        /// null until the document reports a camera change.
        /// </summary>
        private CameraViewModel _currentCameraViewModel;

        public ViewportSettingsViewModel(IUserSettings userSettings, DocumentViewModel documentViewModel)
        {
            _userSettings = userSettings;
            _documentViewModel = documentViewModel;
            // These handlers translate external setting and camera changes into notifications for
            // this view model's own properties.
            _userSettings.PropertyChanged += UserSettingsPropertyChanged;
            _documentViewModel.PropertyChanged += DocumentViewModelPropertyChanged;
        }

        /// <summary>
        /// Kept only here, not in user settings; the setter raises a change even when the value is
        /// unchanged.
        /// </summary>
        private bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaiseThisPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Not stored; read from and written to the width and height settings through
        /// OptionsViewModel helpers, compared first to skip redundant writes and notifications.
        /// </summary>
        public MaxResolutions MaximumResolution
        {
            get => OptionsViewModel.MaxResolutionsFromUserSettings(_userSettings);
            set
            {
                if (OptionsViewModel.MaxResolutionsFromUserSettings(_userSettings) == value) return;
                OptionsViewModel.MaxResolutionsToUserSettings(value, _userSettings);
                RaiseThisPropertyChanged(nameof(MaximumResolution));
            }
        }

        public IEnumerable<MaxResolutions> AllMaximumResolutions { get; } = new List<MaxResolutions>
        {
            MaxResolutions.Unlimited,
            MaxResolutions.Max3840X2160,
            MaxResolutions.Max2880X1620,
            MaxResolutions.Max1920X1080,
            MaxResolutions.Max1280X720,
            MaxResolutions.Max960X540,
            MaxResolutions.Max640X360,
            MaxResolutions.Max480X270
        };

        public IEnumerable<InteractivityAccelerationModes> AllInteractivityAccelerationModes { get; } = new List<InteractivityAccelerationModes>
        {
            InteractivityAccelerationModes.None,
            InteractivityAccelerationModes.Blended,
            InteractivityAccelerationModes.Downscaled
        };

        public InteractivityAccelerationModes InteractivityAccelerationMode
        {
            get => _userSettings.InteractivityAccelerationMode;
            set
            {
                if (_userSettings.InteractivityAccelerationMode == value) return;
                _userSettings.InteractivityAccelerationMode = value;
                RaiseThisPropertyChanged(nameof(InteractivityAccelerationMode));
            }
        }

        public RenderLayers RenderLayer
        {
            get => _userSettings.RenderLayer; 
            set
            {
                if (_userSettings.RenderLayer == value) return;
                _userSettings.RenderLayer = value;
                RaiseThisPropertyChanged(nameof(RenderLayer));
            }
        }

        /// <summary>
        /// False when the effective method's list holds only None, as Raster's does; a method
        /// missing from the table makes the dictionary indexer throw.
        /// </summary>
        public bool IsRenderLayerSupported => _supportedRenderLayers[CurrentRenderSelection()].Any(x => x != RenderLayers.None);

        public IEnumerable<RenderLayers> AllRenderLayers => _supportedRenderLayers[CurrentRenderSelection()];

        /// <summary>
        /// False while no camera is tracked.
        /// </summary>
        public bool IsToonEnabled => _currentCameraViewModel?.EnableToonFilter ?? false;

        /// <summary>
        /// Layers available per effective rendering method; the first entry of each list is the
        /// fallback chosen when the current layer is unsupported. Fast adds Shadow and
        /// AmbientOcclusion to the Accurate set, and Raster offers only None.
        /// </summary>
        private readonly Dictionary<RenderingMethodEnum, List<RenderLayers>> _supportedRenderLayers = new Dictionary<RenderingMethodEnum, List<RenderLayers>>
        {
            {
                RenderingMethodEnum.Accurate, new List<RenderLayers>
                {
                    RenderLayers.Beauty,
                    RenderLayers.Alpha,
                    RenderLayers.Depth,
                    RenderLayers.Normal,
                    RenderLayers.Uvw,
                    RenderLayers.ObjectId,
                    RenderLayers.Diffuse,
                    RenderLayers.Specular,
                    RenderLayers.Glossy,
                    RenderLayers.Emission,
                    RenderLayers.Albedo
                }
            },
            {
                RenderingMethodEnum.Fast, new List<RenderLayers>
                {
                    RenderLayers.Beauty,
                    RenderLayers.Alpha,
                    RenderLayers.Depth,
                    RenderLayers.Normal,
                    RenderLayers.Uvw,
                    RenderLayers.ObjectId,
                    RenderLayers.Diffuse,
                    RenderLayers.Specular,
                    RenderLayers.Glossy,
                    RenderLayers.Emission,
                    RenderLayers.Shadow,
                    RenderLayers.AmbientOcclusion,
                    RenderLayers.Albedo
                }
            },
            {
                RenderingMethodEnum.Raster, new List<RenderLayers>
                {
                    RenderLayers.None
                }
            },
            {
                RenderingMethodEnum.Cluster, new List<RenderLayers>
                {
                    RenderLayers.Beauty,
                    RenderLayers.Alpha,
                    RenderLayers.Depth,
                    RenderLayers.Normal,
                    RenderLayers.Uvw,
                    RenderLayers.ObjectId,
                    RenderLayers.Diffuse,
                    RenderLayers.Specular,
                    RenderLayers.Glossy,
                    RenderLayers.Emission,
                    RenderLayers.Albedo
                }
            }
        };

        private void UserSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // MaximumResolution is computed from both dimensions, so a change to either one
            // re-raises it.
            if (e.PropertyName == nameof(_userSettings.MaximumResolutionWidth) || e.PropertyName == nameof(_userSettings.MaximumResolutionHeight))
            {
                RaisePropertyChanged(nameof(MaximumResolution));
            }

            if (e.PropertyName == nameof(_userSettings.InteractivityAccelerationMode))
            {
                RaisePropertyChanged(nameof(InteractivityAccelerationMode));
            }

            if (e.PropertyName == nameof(_userSettings.RenderLayer))
            {
                RaisePropertyChanged(nameof(RenderLayer));
            }

            // Both settings feed CurrentRenderSelection, so either one can change the layers on
            // offer.
            if (e.PropertyName == nameof(_userSettings.RendererSelection) || e.PropertyName == nameof(_userSettings.DisplayMethod))
            {
                OnRenderSelectionChanged(CurrentRenderSelection());
            }
        }

        private void DocumentViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_documentViewModel.CurrentCamera))
            {
                OnCurrentCameraChanged();
            }
        }

        private void CameraPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_currentCameraViewModel.EnableToonFilter))
            {
                RaisePropertyChanged(nameof(IsToonEnabled));
            }
        }

        /// <summary>
        /// Raster display overrides the renderer choice: display Raster with renderer Accurate
        /// yields Raster, while any other display method returns RendererSelection unchanged.
        /// </summary>
        private RenderingMethodEnum CurrentRenderSelection() => _userSettings.DisplayMethod != DisplayMethodEnum.Raster ? _userSettings.RendererSelection : RenderingMethodEnum.Raster;

        private void OnRenderSelectionChanged(RenderingMethodEnum renderingMethod)
        {
            RaisePropertyChanged(nameof(AllRenderLayers));
            RaisePropertyChanged(nameof(IsRenderLayerSupported));
            // Example: with AmbientOcclusion selected under Fast, switching to Accurate finds it
            // missing and sets Beauty; switching to Raster sets None. The assignment goes through
            // the setter, so the setting is persisted and RenderLayer is raised.
            if (!_supportedRenderLayers[renderingMethod].Contains(RenderLayer))
            {
                RenderLayer = _supportedRenderLayers[renderingMethod].First();
            }
        }

        private void OnCurrentCameraChanged()
        {
            // Detach from the previous camera so its later EnableToonFilter changes no longer
            // raise IsToonEnabled.
            if (_currentCameraViewModel != null)
            {
                _currentCameraViewModel.PropertyChanged -= CameraPropertyChanged;
            }
            _currentCameraViewModel = _documentViewModel.CurrentCamera;
            if (_currentCameraViewModel != null)
            {
                _currentCameraViewModel.PropertyChanged += CameraPropertyChanged;
            }
            // Raised unconditionally because the new camera, or its absence, may give a different
            // toon state.
            RaisePropertyChanged(nameof(IsToonEnabled));
        }
    }
}
