/*
 * Stands in for the auto-painting manager with no behavior: it never reports stored data, and its
 * painting and erase calls return without doing anything.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.DataModel.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.Mocks
{
    public class MockAutoPaintingManager : IAutoPaintingManager
    {
        public bool ContainsData => false;

        public void AutoPaint(IModelInstanceDataModel modelInstanceDataModel, IAnimationSetDataModel animationSetDataModel,
            IProgressState progressState) {}

        public void EraseAllEntries() {}
    }
}
