using System;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// A class for animated rendering defintion commands
    /// </summary>
    [Serializable]
    public class TurntableRenderDefinitionCommand : AnimatedRenderDefinitionCommand
    {
        /// <summary>
        /// The orbiter start angle
        /// </summary>
        public float StartAngle { get; set; } 

        /// <summary>
        /// The orbiter end angle
        /// </summary>
        public float EndAngle { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public TurntableRenderDefinitionCommand()
        {
            // Angles are in radians, so the default span of 0 to 2π makes one full orbit.
            // Construction sets these defaults; a serializer may overwrite them afterwards.
            StartAngle = 0f;
            EndAngle = 2 * (float) Math.PI;
        }
    }
}
