namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Maps the current background, backplate and ground of a view into the scene environment.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IEnvironmentMapper : INodeMapper
    {
        /// <summary>
        /// Gets the shader the options name as the environment.
        /// </summary>
        string ActiveEnvironmentShader { get; }

        /// <summary>
        /// Gets the mapper of the background's image, or null.
        /// </summary>
        ITextureMapper TextureMapper { get; }

        /// <summary>
        /// Declares the environment of the current background for the camera and options, and follows the currents.
        /// </summary>
        void MapCurrentBackground(string cameraName, string optionsName, IAnimationCurrents projectCurrents, ITransactionApi trans);

        void SetFullResolutionMode();
    }
}
