using System;

namespace Daldarix.Cloud.Common
{
    /// <inheritdoc />
    /// <summary>
    /// A class for pano specific render defintion data
    /// </summary>
    [Serializable]
    public class PanoramicRenderDefinitionCommand : RenderDefinitionCommand
    {

        /// <inheritdoc />
        /// <summary>
        /// Constructor
        /// </summary>
        public PanoramicRenderDefinitionCommand()
        {
        }
    }
}
