namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// A mapper of document nodes that can start and stop following them.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INodeMapper : INodeMapCommon
    {
        /// <summary>
        /// Gets a value indicating whether the node is followed.
        /// </summary>
        bool IsMapping { get; }

        /// <summary>
        /// Starts following the node.
        /// </summary>
        void StartMapping();

        /// <summary>
        /// Stops following the node.
        /// </summary>
        void CeaseMapping();
    }
}
