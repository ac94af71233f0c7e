using System;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// A sky study render defintion command
    /// </summary>
    [Serializable]
    public class SkyStudyRenderDefinitionCommand : AnimatedRenderDefinitionCommand
    {
        /// <summary>
        /// The hour at which to start rendering.
        /// </summary>
        public float StartHour { get; set; } 

        /// <summary>
        /// The hour at which to stop rendering.
        /// </summary>
        public float EndHour { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SkyStudyRenderDefinitionCommand()
        {
            // Hours run on a 24-hour clock, so the default study spans 16 hours, from 4:00 to
            // 20:00. Fractional values are allowed, since both are float.
            StartHour = 4f;
            EndHour = 20f;
        }
    }
}
