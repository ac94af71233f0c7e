/*
 * Produces a project file thumbnail by taking a snapshot of the visible viewport and shrinking it
 * to fit a requested size. BuildProjectFileThumbnail runs BuildThumbnailInternal synchronously on
 * the main window's dispatcher and hands the bitmap back to the calling thread.
 * BuildThumbnailInternal chooses a render snapshot or a drawing snapshot by display method, then
 * scales and freezes the result. Every failure yields null rather than an exception.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Raytrace.Drawing.Viewer.Render;
using Daldarix.Raytrace.Neuray.Viewer.Snapshot;

namespace Daldarix.Rendering.ApplicationLayer.Thumbnails
{
    public class ProjectThumbnailBuilder : IProjectThumbnailBuilder
    {
        private readonly IMainWindowController mainWindowController;

        /// <summary>
        /// Delegate shape that Dispatcher.Invoke needs to carry the resolution and progress state.
        /// </summary>
        private delegate BitmapSource BuildThumbnailDelegate(Size resolution, IProgressState progressState);

        public ProjectThumbnailBuilder(IMainWindowController mainWindowController)
        {
            this.mainWindowController = mainWindowController;
        }

        public BitmapSource BuildProjectFileThumbnail(Size resolution, IProgressState progressState)
        {
            //
            // This function is supposed to be called on a background thread (save thread) so we
            // have to call the grab on the main thread.
            //
            if (mainWindowController.Window != null && mainWindowController.Window.Dispatcher != null)
            {
                // Invoke blocks the calling thread until the snapshot finishes on the dispatcher
                // thread, and its object result is cast back to BitmapSource.
                return mainWindowController.Window.Dispatcher.Invoke(DispatcherPriority.Normal, new BuildThumbnailDelegate(BuildThumbnailInternal), resolution, progressState) as BitmapSource;
            }
            
            // Without a window or a dispatcher no thumbnail is made.
            return null;
        }

        private BitmapSource BuildThumbnailInternal(Size resolution, IProgressState progressState)
        {
            try
            {
                var context = mainWindowController.FindVisibleViewportViewContext() as Contexts.IMainViewContext;
                if (context == null || context.ViewportViewModel == null)
                {
                    // bad / messed-up project -- no thumbnail at all
                    return null;
                }
                
                INeuraySnapshotManager manager = context.Get<INeuraySnapshotManager>();
                if(manager == null)
                {
                    // this context support no 2D or 3D rendering
                    return null;
                }

                BitmapImage source;
                var displayMethod = context.ViewportViewModel.DisplayMethod;
                // Render and Hybrid display use the render snapshot; every other display method
                // uses the drawing snapshot.
                if (displayMethod == Common.Interfaces.System.DisplayMethodEnum.Render || context.ViewportViewModel.DisplayMethod == Common.Interfaces.System.DisplayMethodEnum.Hybrid)
                {
                    source = manager.NeuraySnapshot(progressState);
                }
                else
                {
                    var binding = resolution;  // to account for a single-snapshot render bug, initially set sizes identical
                    if(context.MainViewportController != null)
                    {
                        // in case the thumbnail is not identical with the viewport contents, e.g. empty model tree, use viewport sizes as correct binding
                        binding = new Size(context.MainViewportController.View.DrawControl.ActualWidth, context.MainViewportController.View.DrawControl.ActualHeight);
                    }
                    
                    source = manager.DrawingSnapshot(progressState, binding);
                }

                if(source == null)
                {
                    // snapshot failed
                    return null;
                }

                double widthScale = (double)resolution.Width / (double)source.Width;
                double heightScale = (double)resolution.Height / (double)source.Height;
                // The smaller factor fits the whole image inside the requested size and keeps its
                // aspect ratio. For example, 1920 by 1080 into 256 by 256 gives min(0.133, 0.237)
                // = 0.133, about 256 by 144.
                double scale = Math.Min(widthScale, heightScale);
                var transform = new TransformGroup();
                transform.Children.Add(new ScaleTransform(scale, scale));
                var destination = new TransformedBitmap(source, transform);

                // Freezing makes the bitmap read-only, so the thread that asked for it can use it,
                // not only the dispatcher thread.
                destination.Freeze();

                return destination;
            }
            catch (Exception)
            {
                // Any exception during the snapshot or the scaling is swallowed and reported as no
                // thumbnail.
                return null;
            }
        }

        /// <summary>
        /// Wraps a copied render target buffer as a Bgr32 bitmap at 72 dpi after
        /// ImageOutputHelper.ConvertIntPtrToBytesAndFlipRB turns the buffer into bytes. The stride
        /// is width times four because Bgr32 uses four bytes per pixel.
        /// </summary>
        private static BitmapSource GetBitmapSourceFromNeurayTarget(ICopiedRenderTargetProvider targetProvider, Size resolution)
        {
            var bitmapSource = BitmapSource.Create(targetProvider.NeurayTargetBuffer.Width,
                                                   targetProvider.NeurayTargetBuffer.Height,
                                                   72,
                                                   72,
                                                   System.Windows.Media.PixelFormats.Bgr32,
                                                   null,
                                                   ImageOutputHelper.ConvertIntPtrToBytesAndFlipRB(targetProvider.NeurayTargetBuffer), targetProvider.NeurayTargetBuffer.Width * 4);

            double widthScale = (double)resolution.Width / (double)targetProvider.NeurayTargetBuffer.Width;
            double heightScale = (double)resolution.Height / (double)targetProvider.NeurayTargetBuffer.Height;
            // Uses the same fit-inside scaling as BuildThumbnailInternal, and the negative Y
            // factor below mirrors the image vertically. The result is not frozen.
            double scale = Math.Min(widthScale, heightScale);
            var transform = new TransformGroup();
            transform.Children.Add(new ScaleTransform(scale, -scale));
            transform.Children.Add(new TranslateTransform(0, 1));

            return new TransformedBitmap(bitmapSource, transform);
        }
    }
}
