/*
 * Describes one animation as a data model: its looping method, lock and ribbon flags, element
 * color, and the grouped animation returned by Parent.
 */
using Daldarix.Common.Base.Animation;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationDataModel : IBaseDataModel
    {
        AnimationLoopingEnum LoopMethod { get; }
        bool IsLocked { get; }
        bool RibbonEnabled { get; }
        ISimpleColorInfo ElementColor { get; }
        IGroupedAnimationDm Parent { get; }
    }
}
