using System;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// A class for all configurations render definition commands
    /// </summary>
    [Serializable]
    public class AllConfigurationsRenderDefinitionCommand : RenderDefinitionCommand
    {
        /// <inheritdoc />
        /// <summary>
        /// Constructor
        /// </summary>
        public AllConfigurationsRenderDefinitionCommand()
        {
        }
    }
}
