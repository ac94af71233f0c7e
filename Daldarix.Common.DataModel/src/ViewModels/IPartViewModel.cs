/*
 * A part tree node with its own physics and mesh refinement view models, plus a flag for groups.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IPartViewModel : IPartParentViewModel {
        IPartPhysicsViewModel PhysicsViewModel { get; }
        IPartMeshRefinementViewModel MeshRefinementViewModel { get; }
        bool IsGroup { get; }
    }
}
