namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// An updater that keeps its declared objects in line with its data model while mapping.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INodeMapUpdater : INodeMapCommon
    {
        /// <summary>
        /// Gets a value indicating whether the updater follows its data model.
        /// </summary>
        bool IsMapping { get; }

        /// <summary>
        /// Starts following the data model.
        /// </summary>
        void StartMapping();

        /// <summary>
        /// Stops following the data model.
        /// </summary>
        void CeaseMapping();
    }
}
