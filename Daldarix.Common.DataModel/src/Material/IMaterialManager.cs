namespace Daldarix.Common.DataModel.Material
{
    /// <summary>
    /// Merges the project's inventory appearances and textures that are alike.
    /// </summary>
    public interface IMaterialManager
    {
        /// <summary>
        /// Appearances with the same settings and textures become one; whatever used a duplicate
        /// uses the kept one, and the duplicates leave the inventory. One undo step.
        /// </summary>
        void UnifyIdenticalMaterials();

        /// <summary>
        /// Textures of the same image with the same settings and operations become one, in the
        /// same way.
        /// </summary>
        void UnifyIdenticalTextures();
    }
}
