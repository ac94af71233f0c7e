/*
 * Declares mapping between document and animation in both directions; each call takes an animation
 * data provider and returns an untyped object.
 */
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Interfaces
{
    public interface IDataProviderAware
    {
        object MapDocumentToAnimation(IAnimationDataProvider animationDataProvider);
        object MapAnimationToDocument(IAnimationDataProvider animationDataProvider);
    }
}
