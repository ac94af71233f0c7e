namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Interface for a mapper that updates a neuray transformation.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ITransformMapUpdater : INodeMapUpdater, INodeMapCommon
    {
        /// <summary>
        /// Gets the data model.
        /// </summary>
        IPositionableDataModel DataModel { get; }

        /// <summary>
        /// Initializes a <see cref="ITransformMapUpdater"/> instance.
        /// </summary>
        /// <param name="posDataModel">The positionable data (pos, transform) model.</param>
        /// <param name="instanceContainer">The object containing the instances for this <paramref name="posDataModel"/>; either the instance data model if this belongs to a node, or the asset data model.</param>
        /// <param name="trans">The <see cref="ITransactionApi"/> to operate on.</param>
        void Initialize(IPositionableDataModel posDataModel, IBaseDataModel instanceContainer, ITransactionApi trans);

        /// <summary>
        /// Gets the name of the transform group.
        /// </summary>
        string TransformGroupName { get; }        
    }
}
