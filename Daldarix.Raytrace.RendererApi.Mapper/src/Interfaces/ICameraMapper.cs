/*
 * Contract for a mapper that maps a named camera from the project's animation currents through a
 * given transaction, exposes the camera data model and names it uses, can push a temporary
 * resolution and reset it, and toggles spherical output.
 */
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
   [Obfuscation(Exclude = true)]
   public interface ICameraMapper : INodeMapper
   {
      ICameraDataModel CameraDataModel { get; }

      string CameraName { get; }

      string CameraInstance { get; }

      void MapCurrentCamera(string cameraName, IAnimationCurrents projectCurrents, ITransactionApi transaction, bool isOffline);
      void PushTemporaryResolutionChange(Int2 res);
      void ResetCameraResolution(bool isOffline);

      bool HasAnyPixels();
      void BeginSphericalOutputMode(float eyeOffset);
      void EndSphericalOutputMode();
   }
}
