namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Collections.Generic;
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// The decal objects declared for a decal data model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDecalMapData : INodeMapData
    {
        /// <summary>
        /// Gets the parts the decal is projected onto.
        /// </summary>
        IEnumerable<IPartInstanceDataModel> AllParts { get; }

        /// <summary>
        /// Declares the decal, its instance and projection and attaches it to its parts; false when that failed.
        /// </summary>
        bool CreateData(IDecalDataModel decal, IDecalMaterialMapData decalMaterialMapData, IBaseDataModel instanceContainer, ITransactionApi transactionApi);

        void UpdateDecal(ITransactionApi trans);

        void UpdateDecalLocation(ITransactionApi trans);

        void UpdateUVProjection(ITransactionApi trans);

        void UpdatePartTransform(ITransactionApi trans, IPartInstanceDataModel part);

        /// <summary>
        /// Attaches the decal to the parts it now projects onto and detaches it from the others.
        /// </summary>
        void UpdateAttachments();

        void UpdateDecalVisibility();
    }
}
