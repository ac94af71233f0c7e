/*
 * Owns a render target and the provider of its copied frames between InitializeTargets and
 * Shutdown, and keeps the target's size equal to the viewport's current size. The resize handler
 * and Shutdown both take the target's lock, so a resize and the disposal never overlap.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using RenderTargetOptions = Daldarix.Common.Interfaces.Raytrace.RenderTargetOptions;

namespace Daldarix.Raytrace.Neuray.Viewer.Render
{
    /// <summary>
    /// The render target of an output render, at the size the render's viewport information gives,
    /// and the copy of its last finished frame.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class OutputRenderTargets
    {
        private readonly INeurayProvider neurayProvider;
        private readonly IViewportInformation viewportInformation;
        private readonly IContext context;

        public OutputRenderTargets(INeurayProvider neurayProvider, IViewportInformation viewportInformation, IContext context)
        {
            this.neurayProvider = neurayProvider;
            this.viewportInformation = viewportInformation;
            this.context = context;
        }

        public IRenderTarget Target { get; private set; }

        public ICopiedRenderTargetProvider Copy { get; private set; }

        public void InitializeTargets()
        {
            Target = neurayProvider.Neuray.CreateRenderTarget(RenderTargetOptions.Default);
            Target.SetBufferTarget(0, "result", 1);
            // The initial size is read here; later changes arrive through the handler subscribed
            // below.
            Target.SetSize(viewportInformation.CurrentSize.X, viewportInformation.CurrentSize.Y);
            Copy = context.Get<ICopiedRenderTargetProvider>();
            viewportInformation.PropertyChanged += ViewportInformationPropertyChanged;
        }

        public void Shutdown()
        {
            // A null target means the targets were never initialized or are already shut down, so
            // repeated Shutdown calls do nothing.
            if (Target == null)
            {
                return;
            }

            // Unsubscribing first stops new resize requests before the target is disposed.
            viewportInformation.PropertyChanged -= ViewportInformationPropertyChanged;
            lock (Target)
            {
                Target.Dispose();
            }
            Target = null;
            Copy.Shutdown();
            Copy = null;
        }

        private void ViewportInformationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a CurrentSize change resizes, and a null Target means the targets are shut
            // down.
            if (e.PropertyName == "CurrentSize" && Target != null)
            {
                lock (Target)
                {
                    Target.SetSize(viewportInformation.CurrentSize.X, viewportInformation.CurrentSize.Y);
                }
            }
        }
    }
}
