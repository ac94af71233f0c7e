/*
 * A physics view model for one model instance. PartsCollectionChanged has an event handler
 * signature, so it can be subscribed to change events of the part collection.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    using Daldarix.Common.Base;
    using Daldarix.Common.DataModel.Base;
    using Daldarix.Common.DataModel.DataModels;

    [Obfuscation(Exclude = true)]
    public interface IModelPhysicsViewModel : IPhysicsViewModel {
        IModelInstanceDataModel DataModel { get; set; }

        void PartsCollectionChanged(object sender, NotifyCollectionChangedEventArgsEx e);
    }
}
