namespace Daldarix.Common.Interfaces.Image
{
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Interfaces.Image.TextureImageConversion;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Exchange.Imaging.Types;
    using global::System;
    using global::System.Collections.Generic;

    /// <summary>
    /// Interface for executing an image conversion on the GPU
    /// </summary>
    public interface IImageConversionComputeExecutor : IDisposable
    {
        /// <summary>
        /// Setup the compute executor with the given shader
        /// </summary>
        /// <param name="conversion">The conversion to be applied</param>
        void Setup(TextureMappingImageConversion conversion);

        /// <summary>
        /// Execute the image conversion upon a source image and store to target
        /// </summary>
        /// <param name="source">The source Image to be converted</param>
        /// <param name="target">Target for the conversion (Must be GPU enabled)</param>
        /// <param name="canUseTiling">Whether or not the source can use tiles</param>
        /// <param name="shaderConstants"> Key/Value pairs for injecting dynamic constants into shader</param>
        void Execute(Image source, Image target, bool canUseTiling = false, Dictionary<string, object> shaderConstants = null);

        /// <summary>
        /// Execute the image conversion upon a source image and store to target
        /// Note: Filter kernel can be applied as part of the conversion
        /// </summary>
        /// <param name="target">Target for the conversion (Must be GPU enabled)</param>
        /// <param name="shaderConstants"> Key/Value pairs for injecting dynamic constants into shader</param>
        void Execute(Image target, Dictionary<string, object> shaderConstants = null);

        /// <summary>
        /// Composes the region of the raw buffer between the bottom-left and top-right corners into
        /// the composite image, converting it from the source pixel format to the target buffer
        /// format.
        /// </summary>
        void ComposeAndExecute(IntPtr imageBuffer, Int2 resolution, Int2 bl, Int2 tr, Image compositeImage, PixelFormats sourceFormat, ImageBufferFormat targetFormat);

        /// <summary>
        /// Overload for an image that is already composite, working on the bottom-left to top-right
        /// region at the given resolution.
        /// </summary>
        void Execute(Image compositeImage, Int2 resolution, Int2 bl, Int2 tr, ImageBufferFormat sourceFormat);

        /// <summary>
        /// Execute blend shader
        /// </summary>
        /// <param name="source">The source Image to be blended</param>
        /// <param name="target">Target for the blend (Must be GPU enabled)</param>
        void ExecuteBlend(Image source, Image target);
    }
}
