using System.Collections.Generic;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
    /// <summary>
    /// Represents a compute operation executed before a draw list is drawn.
    /// </summary>
    public interface IComputeExecutor
    {
        /// <summary>
        /// Prepares the executor for use on the given device.
        /// </summary>
        void Setup( IDeviceContext deviceContext, IShaderManager shaderManager, IDrawTargetManager drawTargetManager );

        /// <summary>
        /// Executes the compute operation for the given pass.
        /// </summary>
        void Execute( IDrawingPass pass, IDeviceContext deviceContext, IDeviceAdapterContext adapterContext );

        /// <summary>
        /// Collects the textures and meshes that need to be rebuilt before execution.
        /// </summary>
        void BuildLoadingLists( ICollection<ITextureUsage> texturesToBeRebuilt, ICollection<IMeshWrapper> meshesToBeRebuilt );
    }
}
