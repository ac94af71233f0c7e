namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Keeps the decal declared for a decal data model in line with it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDecalMapUpdater : INodeMapUpdater
    {
        IDecalDataModel DecalDataModel { get; }

        void Initialize(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction);
    }
}
