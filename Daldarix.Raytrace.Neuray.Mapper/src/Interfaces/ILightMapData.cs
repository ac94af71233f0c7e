namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// The light and its instance declared for a light data model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ILightMapData : INodeMapData
    {
        void CreateData(ILightDataModel light, IBaseDataModel instanceContainer, ITransactionApi transaction);

        /// <summary>
        /// Declares the light again after a change of its kind.
        /// </summary>
        void DoRebuildLight(ITransactionApi neuray);

        void UpdateShader(ITransactionApi neuray);

        void UpdateActive();
    }
}
