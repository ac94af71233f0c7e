namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Holds the updaters made for the data models of a document and the meshes shared by their parts.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDocumentMapUpdater
    {
        /// <summary>
        /// Records the mesh declared for an inventory part, so other instances of the part share it.
        /// </summary>
        void CreateEntryInPartToTriangleMeshesDict(IInventoryPartDataModel inventoryPartDataModel, string meshObjectName);

        /// <summary>
        /// Gets the mesh declared for an inventory part, or an empty string.
        /// </summary>
        string FindTriangleMeshForPartInstance(IInventoryPartDataModel inventoryPartDataModel);

        ITransformMapUpdater CreateTransformMapUpdater(IPositionableDataModel positionableDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction);

        ITransformMapUpdater FindTransformMapUpdater(IPositionableDataModel posDataModel);

        IPartMapMultiLayerUpdater CreatePartMapUpdater(IPartInstanceDataModel partInstanceDataModel, ITransactionApi transaction);

        IPartMapMultiLayerUpdater FindPartMapUpdater(IPartInstanceDataModel partInstanceDataModel);

        ILightMapUpdater CreateLightMapUpdater(ILightDataModel lightDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction);

        IDecalMapUpdater CreateDecalMapUpdater(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction);

        IDecalMapUpdater FindDecalMapUpdater(IDecalDataModel decalDataModel);

        /// <summary>
        /// Stops every updater following its data model.
        /// </summary>
        void StopAllUpdaters();

        /// <summary>
        /// Stops and destroys every updater of the document.
        /// </summary>
        void DestroyAll(ITransactionApi transactionApi);
    }
}
