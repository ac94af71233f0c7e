namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.Raytrace.Neuray.Mapper.Mappers;

    /// <summary>
    /// The material declared for a material data model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMaterialMapData : INodeMapData
    {
        IInventoryMaterialDataModel MaterialDataModel { get; }

        /// <summary>
        /// Gets the name of the declared material.
        /// </summary>
        string MaterialName { get; }

        /// <summary>
        /// Gets the shader graph and parameters the material is declared with.
        /// </summary>
        MaterialImplInfo CurrentMaterialImpl { get; }

        void CreateData(IInventoryMaterialDataModel materialData, bool enableDisplacement, ITransactionApi transaction, bool forIesThumb);

        /// <summary>
        /// Declares the shader again; true when the material has to be assigned again.
        /// </summary>
        bool RebuildShader(ITransactionApi neuray);

        bool SetAllowDisplacement(bool displacable, ITransactionApi trans);

        void UpdateCornerRounding(float rounding, ITransactionApi trans);

        void UpdateOpacity(float newopacity, bool doAssign, ITransactionApi trans);
    }
}
