/*
 * Adds shadow catcher controls to the node flags. The enablement, visibility and support states
 * are read-only here. Intensity, reflection, roughness and caustic sampling are settable.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IShadowCatcherVm : IShadowCatcherNodeVm {

        bool IsShadowCatcherEnabled { get; }
        bool ShadowCatcherControlEnabled { get; }
        bool FadedShadowCatcherControlVisible { get; }

        float ShadowCatcherIntensity { get; set; }
        float ShadowCatcherReflection { get; set; }

        bool ShadowCatcherRoughnessEnabled { get; }
        float ShadowCatcherRoughness { get; set; }

        bool EnableCausticSampling { get; set; }
        bool IsShadowCatcherSupported { get; }
    }
}
