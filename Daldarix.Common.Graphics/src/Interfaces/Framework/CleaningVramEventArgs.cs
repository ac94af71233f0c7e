using System;
namespace Daldarix.Common.Interfaces.Framework
{

    /// <summary>
    /// Event Args that encapsulate events that are triggered when data is being
    /// removed from VRAM storage
    /// </summary>
    public class CleaningVramEventArgs : EventArgs
    {
        /// <summary>
        /// If true, the mesh data should be cleaned
        /// </summary>
        public bool CleanMeshData { get; set; }

        /// <summary>
        /// If true, the texture data in VRAM should be cleaned.
        /// </summary>
        public bool CleanTextureData { get; set; }

        /// <summary>
        /// If true, all render targes should be cleaned.
        /// </summary>
        public bool CleanRenderTargetData { get; set; }

        /// <summary>
        /// If true, all swap chains should be cleaned.
        /// </summary>
        public bool CleanSwapChains { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CleaningVramEventArgs"/> class.
        /// </summary>
        /// <param name="cleanmeshes"></param>
        /// <param name="cleantextures"></param>
        /// <param name="cleanrendertargets"></param>
        /// <param name="cleanswapchains"></param>
        public CleaningVramEventArgs(bool cleanmeshes, bool cleantextures, bool cleanrendertargets, bool cleanswapchains)
        {
            // Each flag is independent, so a handler can be asked to drop only meshes and textures
            // while keeping render targets and swap chains alive.
            this.CleanMeshData = cleanmeshes;
            this.CleanTextureData = cleantextures;
            // Render targets and swap chains are separate flags from textures, so clearing
            // textures alone leaves them in place.
            this.CleanRenderTargetData = cleanrendertargets;
            this.CleanSwapChains = cleanswapchains;
        }
    }
}
