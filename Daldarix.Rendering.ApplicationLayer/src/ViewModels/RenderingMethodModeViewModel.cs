/*
 * Tracks the chosen rendering method and which methods are currently allowed, combining per-mode
 * flags with feature settings and the user's render engine. When a mode becomes disallowed, the
 * current choice moves to a fallback. This can happen through an Allow setter or through a render
 * engine change seen via the user settings PropertyChanged subscription. Each change also raises
 * notifications for dependent values such as the toolbar button width and the label text.
 */
using System.ComponentModel;
using System.Reflection;
using LANLETRA.ProRender.Visualize.Api;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.TooltipResources;
using Daldarix.Common.Base.Types;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class RenderingMethodModeViewModel : BaseViewModel
    {
        private readonly IUserSettings userSettings;
        private readonly IFeatureSettings featureSettings;
        private RenderingMethodEnum renderingMethodMode;

        private bool allowIrtRenderingMode;
        private bool allowClusterRenderingMode;
        private bool allowPowerBoostRenderingMode;
        private bool allowRasterRenderingMode = true;
        private bool allowIrayRenderingMode = true;

        public RenderingMethodModeViewModel(IUserSettings userSettings, IFeatureSettings featureSettings)
        {
            this.userSettings = userSettings;
            this.featureSettings = featureSettings;

            // The subscription lets engine and cluster address changes re-evaluate which modes are
            // allowed.
            userSettings.PropertyChanged += UserSettingsOnPropertyChanged;
        }

        private void UserSettingsOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Runs for every settings change, so clearing the cluster address disables cluster
            // mode and may move a Cluster selection back to Accurate.
            AllowClusterRenderingMode = !string.IsNullOrEmpty(userSettings.ClusterAddress);

            // Only a render engine change affects the engine-dependent getters below, so other
            // settings stop here.
            if (propertyChangedEventArgs.PropertyName != nameof(userSettings.RenderEngine))
                return;

            RaisePropertyChanged("RenderingMethodMode");
            RaisePropertyChanged("RenderModeString");
            RaisePropertyChanged("AllowIrtRenderingMode");
            RaisePropertyChanged("AllowPowerBoostRenderingMode");

            // Re-assigning the current value runs the setter's checks again, so a Fast or Cluster
            // choice that the new engine no longer allows falls back to Accurate.
            RenderingMethodMode = renderingMethodMode;
        }

        public RenderingMethodEnum RenderingMethodMode
        {
            get { return renderingMethodMode; }
            set
            {
                // The two fallback branches raise notifications even when the stored mode is
                // already Accurate, so a bound control that picked Fast or Cluster is pushed back
                // to the effective value.
                if (value == RenderingMethodEnum.Fast && !AllowIrtRenderingMode)
                {
                    renderingMethodMode = RenderingMethodEnum.Accurate;
                    RaisePropertyChanged("RenderingMethodMode");
                    RaisePropertyChanged("RenderModeString");
                    return;
                }

                if (value == RenderingMethodEnum.Cluster && !AllowClusterRenderingMode)
                {
                    renderingMethodMode = RenderingMethodEnum.Accurate;
                    RaisePropertyChanged("RenderingMethodMode");
                    RaisePropertyChanged("RenderModeString");
                    return;
                }

                // Only reached for modes that are allowed, or for modes these checks do not
                // restrict, such as Raster and Accurate.
                if (value == renderingMethodMode)
                    return;
                renderingMethodMode = value;
                RaisePropertyChanged("RenderingMethodMode");
                RaisePropertyChanged("RenderModeString");
            }
        }

        public bool AllowRasterRenderingMode
        {
            get { return allowRasterRenderingMode; }
            set
            {
                if (allowRasterRenderingMode == value)
                    return;
                allowRasterRenderingMode = value;
                RaisePropertyChanged("AllowRasterRenderingMode");
                // Disabling Raster while it is selected moves the choice to Accurate.
                if (!value && renderingMethodMode == RenderingMethodEnum.Raster)
                {
                    RenderingMethodMode = RenderingMethodEnum.Accurate;
                }
            }
        }

        public bool AllowIrtRenderingMode
        {
            // Under ProRender, fast mode also needs a hybrid-capable render device, whatever the
            // stored flag says.
            get { return allowIrtRenderingMode && (userSettings.RenderEngine != RenderEngine.ProRender || RprVizApi.HasHybridSupportRenderDevice); }
            set
            {
                if (allowIrtRenderingMode == value)
                    return;
                allowIrtRenderingMode = value;
                RaisePropertyChanged("AllowIrtRenderingMode");
                RaisePropertyChanged("ButtonWidth");
                // Losing Fast while it is selected falls back to Raster rather than Accurate.
                if (!value && renderingMethodMode == RenderingMethodEnum.Fast)
                {
                    RenderingMethodMode = RenderingMethodEnum.Raster;
                }
            }
        }

        public bool AllowIrayRenderingMode
        {
            get { return allowIrayRenderingMode; }
            set
            {
                if (allowIrayRenderingMode == value)
                    return;
                allowIrayRenderingMode = value;
                RaisePropertyChanged("AllowIrayRenderingMode");
                // Losing Iray while Accurate is selected moves the choice to Raster.
                if (!value && renderingMethodMode == RenderingMethodEnum.Accurate)
                {
                    RenderingMethodMode = RenderingMethodEnum.Raster;
                }
            }
        }

        public bool AllowClusterRenderingMode
        {
            // Cluster needs the stored flag, feature support and a render engine other than
            // ProRender all at once.
            get { return allowClusterRenderingMode && featureSettings.SupportsClusterRendering && (userSettings.RenderEngine != RenderEngine.ProRender); }
            set
            {
                // The flag cannot change when the feature is unsupported, so it keeps its default
                // false.
                if (!featureSettings.SupportsClusterRendering)
                    return;

                if (allowClusterRenderingMode == value)
                    return;
                allowClusterRenderingMode = value;
                // The mode falls back before the notifications below, so listeners see the new
                // mode first.
                if (!value && renderingMethodMode == RenderingMethodEnum.Cluster)
                {
                    RenderingMethodMode = RenderingMethodEnum.Accurate;
                }
                RaisePropertyChanged("AllowClusterRenderingMode");
                RaisePropertyChanged("ButtonWidth");
            }
        }

        public bool AllowPowerBoostRenderingMode
        {
            // The getter reads only feature support and the engine; the stored field is used only
            // by the setter's change check.
            get { return featureSettings.SupportsPowerboostRendering && (userSettings.RenderEngine != RenderEngine.ProRender); }
            set
            {
                if (!featureSettings.SupportsPowerboostRendering)
                    return;

                if (allowPowerBoostRenderingMode == value)
                    return;
                allowPowerBoostRenderingMode = value;
                // Switching this flag off also drops a Cluster selection to Accurate.
                if (!value && renderingMethodMode == RenderingMethodEnum.Cluster)
                {
                    RenderingMethodMode = RenderingMethodEnum.Accurate;
                }
                RaisePropertyChanged("AllowPowerBoostRenderingMode");
                RaisePropertyChanged("ButtonWidth");
            }
        }

        public float ButtonWidth
        {
            get
            {
                const float fullWidth = 220;
                // Reads the stored Irt and cluster fields directly, not their engine-aware
                // getters. For example, with both true, 220 is split across 4 segments for 55
                // each; with neither, 2 segments give 110.
                int segments = 2 + (allowIrtRenderingMode ? 1 : 0) + (allowClusterRenderingMode ? 1 : 0);
                return fullWidth / segments;
            }
        }

        public string RenderModeString
        {
            get
            {
                // Raster, Accurate and Fast use localized resources, while Cluster is shown as
                // "Boost".
                switch (RenderingMethodMode)
                {
                    case RenderingMethodEnum.Raster:
                        return CommonResource.C_Preview;
                    case RenderingMethodEnum.Accurate:
                        return CommonResource.C_Accurate;
                    case RenderingMethodEnum.Fast:
                        return TooltipResource.XML_ToolbarRenderFastButton;
                    case RenderingMethodEnum.Cluster:
                        return "Boost";
                    default:
                        return "???";
                }
            }
        }
    }
}
