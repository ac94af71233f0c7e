/*
 * A physics view model for a single part instance. Its data model has a setter, so callers can
 * point it at another part.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    using Daldarix.Common.Base;
    using Daldarix.Common.Graphics.Physics;
    using Daldarix.Common.DataModel.DataModels;

    [Obfuscation(Exclude = true)]
    public interface IPartPhysicsViewModel : IPhysicsViewModel {
        IPartInstanceDataModel DataModel { get; set; }
    }
}
