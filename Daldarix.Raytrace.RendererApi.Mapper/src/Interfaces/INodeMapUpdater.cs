namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// Forces mapper capable of starting, stopping and destruction.
    /// </summary>
    public interface INodeMapUpdater : INodeMapCommon
    {
        /// <summary>
        /// Property to query if Updater is actively mapping attribute values.
        /// </summary>
        bool IsMapping { get; }

        /// <summary>
        /// Start the mapping process.
        /// </summary>
        void StartMapping();

        /// <summary>
        /// Stop the mapping process.
        /// </summary>
        void CeaseMapping();
    }
}
