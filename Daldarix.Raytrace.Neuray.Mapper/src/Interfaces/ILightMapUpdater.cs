namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Keeps a declared light in line with its light data model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ILightMapUpdater : INodeMapUpdater
    {
        ILightDataModel LightDataModel { get; }

        void Initialize(ILightDataModel light, IBaseDataModel instanceContainer, ITransactionApi transaction);
    }
}
