/*
 * Declares factory methods for three view mappers (camera, environment and cutting planes), each
 * attributed with the concrete mapper class that implements it, so callers receive only the
 * interface type.
 */
using System.Reflection;

using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;

namespace Daldarix.Raytrace.RendererApi.Mapper.Contexts
{
   [Obfuscation(Exclude = true)]
   public interface IRendererMapperViewContext
   {
      #region Singletons

      [Implementation(typeof(CameraMapper))]
      ICameraMapper CreateCameraMapper();

      [Implementation(typeof(EnvironmentMapper))]
      IEnvironmentMapper CreateEnvironmentMapper();

      [Implementation(typeof(CuttingPlanesMapper))]
      ICuttingPlanesMapper CreateCutPlanesMapper();

      #endregion Singletons
   }
}
