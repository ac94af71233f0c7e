/*
 * Declares the singletons of the renderer mapper context: one RendererApiManager, attributed as
 * the provider of both IRendererApiProvider and IRendererApiManager, and a watermark image whose
 * attribute names WatermarkImage as its implementation.
 */
using System.Reflection;

using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Raytrace.RendererApi.Mapper.Render;

namespace Daldarix.Raytrace.RendererApi.Mapper.Contexts
{
   [Obfuscation(Exclude = true)]
   public interface IRendererMapperContext
   {
      #region Singletons

      [Provides(typeof(IRendererApiProvider))]
      [Provides(typeof(IRendererApiManager))]
      RendererApiManager RendererApiManager { get; }

      [Implementation(typeof(WatermarkImage))]
      IWatermarkImage WatermarkImage { get; }
      #endregion Singletons
   }
}
