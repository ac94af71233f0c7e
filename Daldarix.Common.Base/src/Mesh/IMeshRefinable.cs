namespace Daldarix.Common.Base.Mesh
{
    /// <summary>
    /// Used to declare that a node can be refined
    /// </summary>
    public interface IMeshRefinable
    {
        /// <summary>
        /// Refinement settings for this node; the setter allows the whole settings object to be
        /// replaced.
        /// </summary>
        IMeshRefinementData MeshRefinementInfo { get; set; }
    }
}
