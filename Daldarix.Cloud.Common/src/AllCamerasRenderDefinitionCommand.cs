using System;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// All cameras render defininition command
    /// </summary>
    [Serializable]
    public class AllCamerasRenderDefinitionCommand : RenderDefinitionCommand
    {
        /// <inheritdoc />
        /// <summary>
        /// Constructor
        /// </summary>
        public AllCamerasRenderDefinitionCommand()
        {
        }
    }
}
