/*
 * Declares the executor members that IOfflineRendererDocumentContext gains by inheriting this
 * interface.
 */
using System.Reflection;
using Daldarix.Rendering.RenderExecutors.Context;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IOfflineRenderingDocumentExecutorContext : IRenderExecutorDocContext, IRenderofflineCommunicationContext
    {
         /// <summary>
         /// None of the members here carry any attributes.
         /// </summary>
         RenderingExecutor RenderingExecutorOfAwesomesauz { get; }

        ViewRenderContextProvider ViewRenderContextProvider { get; }
        /// <summary>
        /// The same DocumentInitialization type also appears in IOfflineRenderingExecutorContext,
        /// there under the name DocumentInitializer.
        /// </summary>
        DocumentInitialization DocumentInitialization { get; }
    }
}
