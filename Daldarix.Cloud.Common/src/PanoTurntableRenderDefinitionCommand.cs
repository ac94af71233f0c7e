using System;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// An animated pano render definition command
    /// </summary>
    [Serializable]
    public class PanoTurntableRenderDefinitionCommand : RenderDefinitionCommand
    {
        /// <summary>
        /// The number of orbital images
        /// </summary>
        public int NumOrbitalImages { get; set; }

        /// <summary>
        /// The number of orbits
        /// </summary>
        public int NumOrbits { get; set; }

        /// <summary>
        /// The start angle for the flyby camera
        /// </summary>
        public float StartAngle { get; set; }

        /// <summary>
        /// THe end angle for the flyby camera.
        /// </summary>
        public float EndAngle { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Constructor
        /// </summary>
        public PanoTurntableRenderDefinitionCommand()
        {
        }
    }
}
