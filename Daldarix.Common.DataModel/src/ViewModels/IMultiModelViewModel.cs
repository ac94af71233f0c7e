/*
 * A multi-item view model with one read-only ShowOnlyInModels flag.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IMultiModelViewModel : IMultiDataModelViewModel {
        bool ShowOnlyInModels { get; }
    }
}
