/*
 * Three settable shadow catcher flags, shared by tree nodes and shadow catcher view models.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IShadowCatcherNodeVm {
        bool IsShadowCatcher { get; set; }
        bool IsFadedShadowCatcher { get; set; }
        bool HasShadowCatcherChild { get; set; }
    }
}
