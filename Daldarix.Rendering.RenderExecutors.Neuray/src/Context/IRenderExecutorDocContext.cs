/*
 * Exposes the per-document rendering services an executor reads: the executor context provider,
 * the render definition provider (bound to RenderDefinitionProvider through its attribute),
 * offline status and the next-frame command store.
 */
namespace Daldarix.Rendering.RenderExecutors.Context
{
   using System.Reflection;

   using Manage;

   using Daldarix.ObjectPanarchy.Panarchy.Attributes;

   [Obfuscation(Exclude = true)]
   public interface IRenderExecutorDocContext
   {
      RenderExecutorExecutorContextProvider ViewRenderExecutorContextProvider { get; }

      [Implementation(typeof(RenderDefinitionProvider))]
      IRenderDefinitionProvider RenderDefinitionProvider { get; }

      OfflineRenderingStatus OfflineRenderingStatus { get; }

      NextFrameCommandStore CommandStore { get; }
   }
}
