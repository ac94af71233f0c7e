/*
 * Pairs a built animatable data model with its animations, keyed by animation set name, as one
 * builder result.
 */
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.Import.Builders
{
    public class DataModelWithAnimations<TYPE> where TYPE : IAnimatableDataModel
    {
        public TYPE DataModel { get; set; }
        public IDictionary<string, IAnimationDataModel> AnimationSetNameDictionary { get; set; }
    }
}
