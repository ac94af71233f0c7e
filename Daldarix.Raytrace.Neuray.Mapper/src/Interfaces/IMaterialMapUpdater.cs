namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System;
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Keeps a declared material in line with its material data model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMaterialMapUpdater : INodeMapUpdater
    {
        /// <summary>
        /// Raised when the parts with this material have to be mapped again.
        /// </summary>
        event EventHandler RequiresModelUpdate;

        /// <summary>
        /// Raised when the material starts or stops displacing.
        /// </summary>
        event EventHandler IsDisplacedChanged;

        IMaterialMapData MaterialData { get; }

        /// <summary>
        /// Gets the name the material is declared under.
        /// </summary>
        string MaterialName { get; }

        bool IsDisplaced { get; }

        void Initialize(IInventoryMaterialDataModel materialDataModel, IPartInstanceDataModel partDataModel, bool enableDisplacement, ITransactionApi transaction, bool forIesThumb, bool forDistill = false);
    }
}
