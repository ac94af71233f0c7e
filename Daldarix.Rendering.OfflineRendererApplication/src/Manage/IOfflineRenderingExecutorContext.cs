/*
 * Declares the executor context inherited by IOfflineRendererViewContext. Because it also extends
 * IServiceProvider and IDisposable, implementations must provide GetService and Dispose.
 */
using System;
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.RenderExecutors.Context;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IOfflineRenderingExecutorContext : IRenderExecutorExecutorContext, IContext, IServiceProvider, IDisposable
    {
        DocumentInitialization DocumentInitializer { get; }

        /// <summary>
        /// Declared as the concrete RendererViewInitialization, while Provides carries
        /// ISceneSetupNamesSource.
        /// </summary>
        [Provides(typeof(ISceneSetupNamesSource))]
        RendererViewInitialization RendererViewInitialization { get; }
    }
}
