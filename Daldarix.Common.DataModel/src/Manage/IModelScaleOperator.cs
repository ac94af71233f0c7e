/*
 * Declares automatic scaling of a model instance, returning a float. An overload bounds the
 * longest edge and can restrict scaling to power-of-ten factors.
 */
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IModelScaleOperator
    {
        float AutoScale(IModelInstanceDataModel model);

        float AutoScale(IModelInstanceDataModel model, float minLongestEdgeSize, float maxLongestEdgeSize, bool restrictToPowerOfTenFactors);
    }
}
