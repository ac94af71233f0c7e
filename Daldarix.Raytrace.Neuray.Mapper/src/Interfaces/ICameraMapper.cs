namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Maps the current camera of a view into the scene camera.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICameraMapper : INodeMapper
    {
        /// <summary>
        /// Gets the name of the camera's instance, which the scene names as its camera.
        /// </summary>
        string CameraInstance { get; }

        /// <summary>
        /// Declares the camera under the given name and follows the current camera.
        /// </summary>
        void MapCurrentCamera(string cameraName, IAnimationCurrents projectCurrents, ITransactionApi trans, bool isCameraOffline);

        void PushTemporaryResolutionChange(Int2 res);

        void ResetCameraResolution(bool isOffline);

        bool HasAnyPixels();

        void BeginSphericalOutputMode(float eyeOffset);

        void EndSphericalOutputMode();
    }
}
