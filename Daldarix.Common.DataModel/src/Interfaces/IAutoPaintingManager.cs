/*
 * Declares a service that auto-paints a model instance for an animation set with progress
 * reporting, reports whether it holds data, and erases all its entries.
 */
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IAutoPaintingManager
    {
        bool ContainsData { get; }

        void AutoPaint(IModelInstanceDataModel modelInstanceDataModel, IAnimationSetDataModel animationSetDataModel, IProgressState progressState);
        void EraseAllEntries();
    }
}
