namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Material texture information
    /// </summary>
    public class TextureData
    {
        /// <summary>
        /// List of operations
        /// </summary>
        public object Operations { get; set; }

        /// <summary>
        /// Texture settings
        /// </summary>
        public object Settings { get; set; }

        /// <summary>
        /// Texture path
        /// </summary>
        public string Texture { get; set; }

        /// <summary>
        /// Is this texture a height map
        /// </summary>
        public bool IsHeightMap { get; set; }

        /// <summary>
        /// Is this texture a displacement map
        /// </summary>
        public bool IsDisplacement { get; set; }

        /// <summary>
        /// Is this a vector map
        /// </summary>
        public bool IsVectorMap { get; set; }

        /// <summary>
        /// Is this HDR texture
        /// </summary>
        public bool IsHDR { get; set; }
    }
}
