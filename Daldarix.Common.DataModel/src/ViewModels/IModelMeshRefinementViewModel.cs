/*
 * A mesh refinement view model tied to one model instance, which it also exposes through the base
 * data model view model contract.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    using Daldarix.Common.Base.Mesh;
    using Daldarix.Common.DataModel.DataModels;

    [Obfuscation(Exclude = true)]
    public interface IModelMeshRefinementViewModel : IBaseDataModelViewModel, IMeshRefinementViewModel {
        IModelInstanceDataModel DataModel { get; set; }
    }
}
