namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    using Daldarix.Common.Interfaces.Image.TextureImageConversion;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.LorbeTra.Drawing.Interfaces;
    using Daldarix.LorbeTra.Drawing.Shader.Manage;
    using System;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IShaderManager : IDisposable {
        /// <summary>
        /// Drops the shaders held by the manager, so later calls to the Acquire methods have to
        /// build or load them again.
        /// </summary>
        void FlushShaders();

        /// <summary>
        /// Use this function when you know you will need access to the fragment type and hash 
        /// data for the shaders you will be using and thus need to build it.
        /// </summary>
        IGeneratedShaderSequence AcquireGeneratedShaderSequence(IDrawable drawable,
                                                                IDrawingPass drawingPass,
                                                                IProgressState progressState);

        /// <summary>
        /// Compute and geometry shaders are looked up by the name of a local resource, not built
        /// from a material.
        /// </summary>
        GeneratedComputeShader AcquireLocalResourceComputeShader(string shadername);

        GeneratedComputeShader AcquireComputeShaderForImageConversion(TextureMappingImageConversion conversion);

        GeneratedGeometryShader AcquireLocalResourceGeometryShader(string shadername);
    }
}
