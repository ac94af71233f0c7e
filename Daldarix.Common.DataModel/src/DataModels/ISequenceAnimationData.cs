/*
 * Maps time points to data models of type TDataModel, which must be base data models, giving a
 * count of time points, their enumeration and a lookup by time.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface ISequenceAnimationData<TDataModel>
        where TDataModel : IBaseDataModel
    {
        int TimePointCount { get; }

        IEnumerable<float> GetTimePoints();

        TDataModel GetDataModelAtTime(float time);
    }
}
