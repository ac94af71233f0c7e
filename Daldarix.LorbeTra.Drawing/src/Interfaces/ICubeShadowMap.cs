using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// Encapsulates a cube shadow map.
    /// </summary>
    public interface ICubeShadowMap
    {
        /// <summary>
        /// Gets or sets the cube map.
        /// </summary>
        RenderTarget CubeMap { get; set; }

        /// <summary>
        /// Gets or sets the cube map edge.
        /// </summary>
        RenderTarget CubeMapEdge { get; set; }

        /// <summary>
        /// Drops the texture.
        /// </summary>
        void DropTexture();

        /// <summary>
        /// Disposes the texture.
        /// </summary>
        void DisposeTexture();
    }
}
