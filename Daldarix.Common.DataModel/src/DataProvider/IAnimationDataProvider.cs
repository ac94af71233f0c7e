/*
 * A data provider that keeps a two-way mapping between document data models and animation data
 * models. It has an initialized flag and generic lookups in each direction that return the
 * caller's own type T.
 */
namespace Daldarix.Common.DataModel.DataProvider
{
    using System.Reflection;
    using Daldarix.Common.Base.Types.Interfaces;
    using Daldarix.Common.DataModel.DataModels;

    [Obfuscation(Exclude = true)]
    public interface IAnimationDataProvider : IDataProvider
    {
        bool IsInitialized { get; }
        IDoubleDictionary<IBaseDataModel, IBaseDataModel> Mapping { get; }

        T GetMappedDataModelDocumentToAnimation<T>(T documentDataModel)
            where T : class, IBaseDataModel;

        T GetMappedDataModelAnimationToDocument<T>(T animationDataModel)
            where T : class, IBaseDataModel;
    }
}
