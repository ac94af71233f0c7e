/*
 * Manages posers per animation data model: it hands out, removes and updates them by animation,
 * and PoserChanged carries the animation data model as its argument.
 */
namespace Daldarix.Common.DataModel.Interfaces
{
    using System;
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;

    [Obfuscation(Exclude = true)]
    public interface IAnimationPoserManager
    {
        IPoser GetPoserForAnimation(IAnimationDataModel animationDataModel);

        void RemovePoserFor(IAnimationDataModel animation);

        void UpdatePoserFor(IAnimationDataModel animation);

        event EventHandler<IAnimationDataModel> PoserChanged;
    }
}
