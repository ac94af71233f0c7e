using System;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// Single frame render definition command: one image of the current camera.
    /// </summary>
    [Serializable]
    public class SingleFrameRenderDefinitionCommand : RenderDefinitionCommand
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SingleFrameRenderDefinitionCommand()
        {
        }
    }
}
