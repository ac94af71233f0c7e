/*
 * The content of a world: cameras, scenes, model sets and animation sets, each as a read-only
 * collection on a base data model cloneable with GUIDs.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    #region using

    using System.Reflection;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.DataModel.Base;

    #endregion

    [Obfuscation(Exclude = true)]
    public interface IWorldDataModel : IBaseDataModel, ICloneableWithGuids
    {
        IObservableEnumerable<ICameraDataModel> Cameras { get; }

        IObservableEnumerable<ISceneDataModel> Scenes { get; }

        IObservableEnumerable<IModelSetDataModel> ModelSets { get; }

        IObservableEnumerable<IAnimationSetDataModel> AnimationSets { get; }
    }
}
