using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// A Hyperion Data Description Material object that can be serialized into a
    /// Data Description file (.hydd), but not into an IR file.
    /// </summary>
    public class Material : AttributeSet
    {
        #region Public Properties

        /// <summary>
        /// User Defined Material Object
        /// </summary>
        public object UserMaterial { get; set; }

        /// <summary>
        /// The textures this material uses over it's various channels
        /// </summary>
        public IDictionary<TextureChannel, TextureData> Textures { get; set; }

        /// <summary>
        /// All textures in this material, regardless of whether they are set to a specific channel
        /// or on material by generic textures slots or flagged as displacement maps.
        /// </summary>
        public IDictionary<string, TextureData> GenericTextures { get; set; }

        /// <summary>
        /// Surface group to assign as the surface shader
        /// </summary>
        public string SurfaceGroup { get; set; }

        /// <summary>
        /// Displacement group to assign as the displacement shader
        /// </summary>
        public string DisplacementGroup { get; set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Material()
        {
            // A null group means no surface or displacement shader is assigned. Textures and
            // GenericTextures also start as null.
            SurfaceGroup = null;
            DisplacementGroup = null;
        }
    }
}
