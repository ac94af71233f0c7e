/*
 * A mesh refinement view model tied to one part instance, which it also exposes through the base
 * data model view model contract.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    using Daldarix.Common.Base.Mesh;
    using Daldarix.Common.DataModel.DataModels;

    [Obfuscation(Exclude = true)]
    public interface IPartMeshRefinementViewModel : IBaseDataModelViewModel, IMeshRefinementViewModel {
        IPartInstanceDataModel DataModel { get; set; }
    }
}
