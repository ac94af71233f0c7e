/*
 * Marks a data model that can hold animations, exposed as an observable enumerable of animation
 * data models.
 */
using Daldarix.Common.DataModel.Base;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IAnimatableDataModel : IBaseDataModel
    {
        IObservableEnumerable<IAnimationDataModel> Animations { get; }
    }
}
