/*
 * A time span given as start time and duration; IRotationAnimationDataModel extends it.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    #region using

    using System.Reflection;
    using Daldarix.Common.Interfaces;

    #endregion

    [Obfuscation(Exclude = true)]
    public interface ITimeFrameDataModel : IBaseDataModel, ICloneableWithGuids
    {
        float StartTime { get; }

        float Duration { get; }
    }
}
