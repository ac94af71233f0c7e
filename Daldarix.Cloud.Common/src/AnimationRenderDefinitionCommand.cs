using System;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// An animation render definition class
    /// </summary>
    [Serializable]
    public class AnimationRenderDefinitionCommand : AnimatedRenderDefinitionCommand
    {
        /// <inheritdoc />
        /// <summary>
        /// Constructor
        /// </summary>
        public AnimationRenderDefinitionCommand()
        {
        }
    }
}
