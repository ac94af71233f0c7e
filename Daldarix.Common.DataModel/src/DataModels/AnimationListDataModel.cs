/*
 * An empty, serializable data model that implements IAnimationListDataModel with nothing beyond
 * what BaseDataModel supplies.
 */
using Daldarix.Common.Base.Types;
using System.Reflection;
using System;
using Daldarix.Common.Project.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class AnimationListDataModel : BaseDataModel, IAnimationListDataModel
    {

    }
}
