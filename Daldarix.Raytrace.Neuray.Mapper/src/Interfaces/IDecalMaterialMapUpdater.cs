namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System;
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Keeps the material of a decal in line with the decal data model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDecalMaterialMapUpdater : INodeMapUpdater
    {
        /// <summary>
        /// Raised when the decal's material was declared anew, so the decal has to be assigned it again.
        /// </summary>
        event EventHandler ReassignMaterialRequiredEvent;

        IDecalMaterialMapData DecalMaterialMapData { get; }

        void Initialize(IDecalDataModel decalDataModel, ITransactionApi transaction);
    }
}
