namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Keeps the decal of one part in line with the decal and the part.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDecalPartMapUpdater : INodeMapUpdater
    {
        IPartInstanceDataModel PartDataModel { get; }

        void Initialize(IDecalDataModel decalDataModel, IPartInstanceDataModel partDataModel, IDecalMaterialMapUpdater decalMaterialMapUpdater, ITransactionApi transaction);

        /// <summary>
        /// Places the decal again after its part or projection moved.
        /// </summary>
        void DoLocationChanged();
    }
}
