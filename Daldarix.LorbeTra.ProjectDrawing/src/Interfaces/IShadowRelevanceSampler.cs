/*
 * Given a model instance, returns the list of its part instances expected to matter for shadows,
 * and reports progress through the state passed in.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IShadowRelevanceSampler
    {
        IList<IPartInstanceDataModel> ComputeExpectedShadowRelevantParts(IModelInstanceDataModel modelDataModel, IProgressState progressState);
    }
}
