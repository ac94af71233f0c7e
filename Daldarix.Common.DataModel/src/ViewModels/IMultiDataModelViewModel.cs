/*
 * Exposes a read-only property holding a list of base data model view models.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Collections.Generic;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IMultiDataModelViewModel {
        IList<IBaseDataModelViewModel> BaseViewModels { get; }
    }
}
