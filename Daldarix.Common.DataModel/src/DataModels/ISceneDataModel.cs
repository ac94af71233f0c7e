/*
 * Holds a scene's content as five read-only collections: prop instances, backgrounds, light sets,
 * foreground plates and background plates. Lights are reached through the light sets, not through
 * a collection of their own.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    #region using

    using System.Reflection;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.DataModel.Base;

    #endregion

    [Obfuscation(Exclude = true)]
    public interface ISceneDataModel : IBaseDataModel, ICloneableWithGuids
    {
        IObservableEnumerable<IPropInstanceDataModel> Props { get; }
        IObservableEnumerable<IBackgroundDataModel> Backgrounds { get; }
        IObservableEnumerable<ILightSetDataModel> LightSets { get; }
        IObservableEnumerable<IForegroundPlateDataModel> ForegroundPlates { get; }
        IObservableEnumerable<IBackgroundPlateDataModel> BackgroundPlates { get; }
    }
}
