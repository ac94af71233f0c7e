/*
 * Collects what a model set holds: model instances, pattern instances, decals, cut planes and
 * animation sets, each as a read-only collection.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    #region using

    using System;
    using System.Reflection;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.DataModel.Base;

    #endregion

    [Obfuscation(Exclude = true)]
    public interface IModelSetDataModel : IBaseDataModel, ICloneableWithGuids
    {
        IObservableEnumerable<IModelInstanceDataModel> Models { get; }
        IObservableEnumerable<IPatternInstanceDm> Patterns { get; }
        IObservableEnumerable<IDecalDataModel> Decals { get; }
        IObservableEnumerable<ICutPlaneDataModel> CutPlanes { get; }
        IObservableEnumerable<IAnimationSetDataModel> AnimationSets { get; }
        /// <summary>
        /// Names the current animation set by Guid instead of holding a reference to an item of
        /// AnimationSets.
        /// </summary>
        Guid CurrentAnimationSetGuid { get; }
    }
}
