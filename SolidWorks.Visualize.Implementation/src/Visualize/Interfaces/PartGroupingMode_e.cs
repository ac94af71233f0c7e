namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// How the parts of a saved document are grouped, and what the package keeps.
    /// </summary>
    public enum PartGroupingMode_e
    {
        /// <summary>
        /// One group of all parts, meshes merged per appearance.
        /// </summary>
        Auto,
        /// <summary>
        /// Groups follow the document's component tree; meshes merged per appearance and component.
        /// </summary>
        Hierarchical,
        /// <summary>
        /// The mesh builder's name of Hierarchical.
        /// </summary>
        PerComponent = Hierarchical,
        /// <summary>
        /// Meshes merged per appearance; the package without its metadata (temporary render jobs).
        /// </summary>
        RemoveMetadata,
        /// <summary>
        /// Meshes merged per appearance; the default of Save.
        /// </summary>
        SeparateJsonAndEachScene
    }
}
