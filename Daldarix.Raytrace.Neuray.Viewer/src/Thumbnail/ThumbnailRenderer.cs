using System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Extensions;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.Thumbnail
{
    /// <summary>
    /// Base of the thumbnail renderers: a small scene of their own, in a render context named after
    /// the scene, rendered into a square target and read back as a bitmap.
    /// </summary>
    public abstract class ThumbnailRenderer
    {
        protected readonly INeurayProvider neurayProvider;
        private readonly ICurrentViewportContextProvider currentViewportContextProvider;

        protected readonly string sceneName;
        protected readonly string optionsName;
        protected readonly string rootGroupName;
        protected readonly string groupName;
        protected readonly string objectName;
        protected readonly string objectInstanceName;
        protected readonly string cameraName;
        protected readonly string cameraInstanceName;

        protected IMaterialMapUpdater materialUpdater;
        protected INeurayRenderer sceneRenderer;
        protected IRenderTarget renderTarget;

        protected ThumbnailRenderer(INeurayProvider neurayProvider, ICurrentViewportContextProvider currentViewportContextProvider, IUniqueNamer uniqueNamer)
        {
            this.neurayProvider = neurayProvider;
            this.currentViewportContextProvider = currentViewportContextProvider;

            sceneName = uniqueNamer.MakeUnique("thumbnail_scene");
            optionsName = sceneName + "_options";
            rootGroupName = sceneName + "_rootgroup";
            groupName = sceneName + "_group";
            objectName = sceneName + "_object";
            objectInstanceName = sceneName + "_objectinstance";
            cameraName = sceneName + "_camera";
            cameraInstanceName = sceneName + "_camerainstance";
        }

        /// <summary>
        /// Declares the scene, and creates the renderer and the render target.
        /// </summary>
        public abstract void ConstructScene();

        /// <summary>
        /// Releases the scene; the next thumbnail builds it again.
        /// </summary>
        public void Shutdown()
        {
            ShutdownScene();
        }

        /// <summary>
        /// The environment mapper of the visible viewport, or null without one.
        /// </summary>
        protected IEnvironmentMapper FindCurrentEnvironmentMapper()
        {
            var viewContext = currentViewportContextProvider.FindVisibleViewportViewContext();
            return viewContext?.Get<INeurayViewManager>()?.ViewportEnvironment;
        }

        /// <summary>
        /// Renders the scene to its end in one call and returns the frame.
        /// </summary>
        protected BitmapSource DoRenderThumbnail()
        {
            sceneRenderer.Render(renderTarget, true);
            return renderTarget.ToBitmapSource();
        }

        protected virtual void ShutdownScene()
        {
            if (sceneRenderer != null)
            {
                sceneRenderer.Dispose();
                sceneRenderer = null;
            }

            if (renderTarget != null)
            {
                renderTarget.Dispose();
                renderTarget = null;
            }

            if (neurayProvider.IsInitialized)
            {
                using (var transaction = neurayProvider.Neuray.CreateTransaction(sceneName))
                {
                    foreach (var name in new[] { sceneName, rootGroupName, groupName, cameraInstanceName, cameraName, objectInstanceName, objectName, optionsName })
                    {
                        transaction.Delete(name);
                    }

                    transaction.Commit();
                }
            }
        }
    }
}
