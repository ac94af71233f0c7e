using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Lists TextureCoordinate methods for a texture
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class DecalMappingMode
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public TextureCoordinateGenerationEnum Mode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is supported; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// On construction, a mapping mode is supported
        /// </remarks>
        public bool IsSupported { get; set; } = true;
    }
}
