using System.Reflection;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Decal projected onto the scene inside its bounds; the material is the "material" attribute.
    /// </summary>
    public class Decal : AttributeSet
    {
        public Float3 BoundsMin { get; set; }
        public Float3 BoundsMax { get; set; }
        public Float3 UvBoundsMin { get; set; }
        public Float3 UvBoundsMax { get; set; }
        public DecalFaceTypes Faces { get; set; }
        public int Priority { get; set; }
        public int TextureSpace { get; set; }

        /// <summary>
        /// Names of the projector transform and coordinate projection functions.
        /// </summary>
        public string ProjectionReference { get; set; }
        public string CoordinateProjectionReference { get; set; }

        /// <summary>
        /// Faces the decal is applied to.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum DecalFaceTypes
        {
            FrontFace, BackFace, Both
        }
    }
}
