/*
 * Picks and caches the post processing method generator for a frame and asks it for its fullscreen
 * passes. Each public pass method checks the global block and real-time performance switches,
 * reads PostProcessingData from the frame's drawing strategy and passes it to
 * GetPostProcessingPass. That method returns a cached generator matching the post type and
 * resolution, or creates, attaches and caches a new one. The white balance methods rewrite
 * PostType on the returned data object before the lookup, and GenerateFullscreenPasses may rewrite
 * it to None. Cached generators are flushed and dropped when the device is disposed or lost, when
 * VRAM cleaning touches render targets or swap chains, and one by one when their swap chain is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Events;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// Generates Passes for post processing filters.
    /// </summary>
    public class PostProcessingPassGenerator : IPostProcessingPassGenerator
    {
        /// <summary>
        /// Set to true by the constructor; checked by GenerateFullscreenPasses and
        /// GenerateFullscreenWhiteBalancePasses but not by GenerateSizedWhiteBalancePasses.
        /// </summary>
        public bool PostProcessEnabled
        {
            get;
            set;
        }

        private readonly IPassGeneration passGeneration;

        /// <summary>
        /// Cache of created generators. Lookups scan it in order for the first match on Type and
        /// resolution, and GetPostProcessMapByIndex counts overlay textures across it in the same
        /// order.
        /// </summary>
        private readonly List<PostProcessingMethodPassGenerator> postPasses = new List<PostProcessingMethodPassGenerator>();

        private readonly IGlobalDrawingSettings globalDrawingSettings;

        private readonly IDeviceAdapterContext deviceAdapterContext;

        private readonly IToolKit toolKit;

        private readonly IDeviceManager deviceManager;

        private readonly IDrawHelpers drawHelpers;

        /// <summary>
        /// Creates a new instance of PostProcessingPassGenerator.
        /// </summary>    
        public PostProcessingPassGenerator(IPassGeneration passGeneration, IGlobalDrawingSettings globalDrawingSettings, IDeviceManager deviceManager,
            IDrawTargetManager drawTargetManager, IToolKit toolKit, IDrawHelpers drawHelpers, IDeviceAdapterContext deviceAdapterContext)
        {
            this.passGeneration = passGeneration;
            this.deviceAdapterContext = deviceAdapterContext;
            this.globalDrawingSettings = globalDrawingSettings;
            this.toolKit = toolKit;
            this.deviceManager = deviceManager;
            this.drawHelpers = drawHelpers;

            PostProcessEnabled = true;

            // These subscriptions let cached generators and their textures be dropped when the
            // device or a swap chain goes away; the draw target manager is used only here and is
            // not kept.
            deviceAdapterContext.DeviceContext.DeviceDisposingEvent += DeviceManagerDeviceDisposing;
            deviceAdapterContext.DeviceContext.DeviceLostEvent += DeviceManagerDeviceLost;
            deviceAdapterContext.DeviceContext.CleaningVram += DeviceManagerCleaningVram;
            drawTargetManager.SwapChainDestroyed += DrawTargetManagerSwapChainDestroyed;
        }

        /// <summary>
        /// Returns the post processing pass used to create fullscreen filters.
        /// </summary>
        private PostProcessingMethodPassGenerator GetPostProcessingPass(BaseFrameContext frame, PostProcessingData postData, Int2 res, SwapChainEntry swapchainentry, IDeviceContext deviceContext)
        {
            // The same global gates as the public methods, so no generator is created or returned
            // while either is set.
            if (globalDrawingSettings.BlockPostProcessing)
            {
                return null;
            }

            if (globalDrawingSettings.EnableRealTimePerformanceMode)
            {
                return null;
            }

            if (postData == null)
            {
                return null;
            }

            // Search for the appropriate post process pass generator.
            foreach (PostProcessingMethodPassGenerator pstp in postPasses)
            {
                // The swap chain is not part of the key: a cached generator of the same type and
                // size is reused even if it was created for another swap chain, and it keeps its
                // first attachment.
                if (pstp.Type == postData.PostType && pstp.Resolution.x == res.x && pstp.Resolution.y == res.y)
                {
                    return pstp;
                }
            }

            // Not found so make a new one.
            PostProcessingMethodPassGenerator ppnew = null;

            switch (postData.PostType)
            {
                case PostProcessingType.HDR:
                    ppnew = new HDRPassGenerator(res, passGeneration, deviceContext, toolKit, drawHelpers);
                    break;

                case PostProcessingType.EdgeDetect:
                    ppnew = new EdgeDetectPassGenerator(res, passGeneration, deviceContext, toolKit);
                    break;

                case PostProcessingType.Bloom:
                    ppnew = new BloomPassGenerator(res, passGeneration, deviceContext, toolKit, drawHelpers);
                    break;

                case PostProcessingType.WhiteBalance:
                    ppnew = new WhiteBalancePassGenerator(deviceAdapterContext, res, passGeneration, deviceContext, toolKit, drawHelpers);
                    break;

                case PostProcessingType.WhiteBalanceBackgroundMasked:
                    ppnew = new WhiteBalanceBackgroundMaskedPassGenerator(deviceAdapterContext, res, passGeneration, deviceContext, toolKit, drawHelpers);
                    break;

                case PostProcessingType.LineDrawing:
                    ppnew = new LineDrawingPassGenerator(res, passGeneration, deviceContext, toolKit);
                    break;

                case PostProcessingType.Clown:
                    ppnew = new ClownFilterPassGenerator(res, passGeneration, deviceContext, toolKit);
                    break;

                case PostProcessingType.AlphaOut:
                    ppnew = new AlphaOutPostPassGenerator(res, passGeneration, deviceContext, toolKit);
                    break;

                case PostProcessingType.HalfTone:
                    ppnew = new HalfTonePostPassGenerator(deviceAdapterContext, res, passGeneration, deviceContext, toolKit, drawHelpers);
                    break;

                case PostProcessingType.None:
                    // With the None type a generator is still made for HDR output, unless white
                    // balance is on with a gamma other than 1, or HDR output by default is off.
                    // For example, Gamma 2.2 with white balance enabled returns null here.
                    if (frame.DrawingSettings.EnableWhiteBalance && postData.Gamma != 1.0f)
                    {
                        return null;
                    }

                    if (!frame.DrawingSettings.EnableHdrOutputDefault)
                    {
                        return null;
                    }

                    ppnew = new SimpleHDROutPassGenerator(deviceAdapterContext, res, passGeneration, deviceContext, toolKit, drawHelpers);
                    break;

                case PostProcessingType.SimpleGaussian:
                    ppnew = new SimpleGaussianPassGenerator(res, passGeneration, deviceContext, toolKit, drawHelpers);
                    break;

                default:
                    // Unknown types return before the attach and add below, so nothing is cached
                    // for them and the switch runs again on the next call.
                    return null;
            }

            // Set only at creation; DrawTargetManagerSwapChainDestroyed compares against this to
            // drop the generator along with its swap chain.
            ppnew.AttachedToSwapChain = swapchainentry;

            postPasses.Add(ppnew);

            return ppnew;
        }

        /// <summary>
        /// Generate PassSequence for post processing filters.
        /// </summary>
        public IPassSequence GenerateFullscreenPasses(BaseFrameContext frame)
        {
            if (globalDrawingSettings.BlockPostProcessing)
            {
                return null;
            }

            if (globalDrawingSettings.EnableRealTimePerformanceMode)
            {
                return null;
            }

            PostProcessingData postData = frame.DrawingStrategy.GetPostProcessingData();
            if (postData == null)
            {
                return null;
            }

            if (!PostProcessEnabled)
            {
                return null;
            }

            SwapChainEntry swapchainentry = null;

            // Only frames drawn to a control look up a swap chain; for other targets the generator
            // is created unattached, so swap chain destruction does not remove it.
            if ((frame.FrameTarget == FrameTargets.Control) ||
                (frame.FrameTarget == FrameTargets.ControlWithoutPresent))
            {
                swapchainentry = frame.DrawTargetManager.FindSwapChain(frame.DrawControl);
            }

            if (globalDrawingSettings.EnablePostMoveBRDFSampling)
            {
                // Forces the lookup down the None branch, which yields either a simple HDR output
                // generator or no passes.
                postData.PostType = PostProcessingType.None;
            }

            PostProcessingMethodPassGenerator ppp = GetPostProcessingPass(frame, postData, frame.Resolution, swapchainentry, frame.DeviceContext);
            IPassSequence passes = null;

            // When GetPostProcessingPass returns null, passes stays null, so callers get null both
            // when post processing is off and when no generator fits.
            if (ppp != null)
            {
                passes = ppp.GeneratePasses(frame, postData);
            }

            return passes;
        }

        /// <summary>
        /// Returns PassSquence to white balance textures for preprocessing.
        /// </summary>
        public IPassSequence GenerateFullscreenWhiteBalancePasses(BaseFrameContext frame)
        {
            if (globalDrawingSettings.BlockPostProcessing)
            {
                return null;
            }

            if (globalDrawingSettings.EnableRealTimePerformanceMode)
            {
                return null;
            }

            if (!PostProcessEnabled)
            {
                return null;
            }

            PostProcessingData postData = frame.DrawingStrategy.GetPostProcessingData();

            if (postData == null)
            {
                return null;
            }

            // When white balance is already the main post type, GenerateFullscreenPasses handles
            // it, so no separate white balance pass is made here.
            if (postData.PostType == PostProcessingType.WhiteBalance ||
                postData.PostType == PostProcessingType.WhiteBalanceBackgroundMasked)
            {
                return null;
            }

            SwapChainEntry swapchainentry = null;

            if ((frame.FrameTarget == FrameTargets.Control) ||
                (frame.FrameTarget == FrameTargets.ControlWithoutPresent))
            {
                swapchainentry = frame.DrawTargetManager.FindSwapChain(frame.DrawControl);
            }

            IPassSequence passes = null;

            if (frame.DrawingSettings.EnableWhiteBalance)
            {
                // Only a non-neutral setting needs the pass: Gamma 1 with Brightness 1 gives null,
                // while Gamma 1 with Brightness 1.2 switches the type to WhiteBalance.
                if (postData.Gamma != 1.0f || postData.Brightness != 1.0f)
                {
                    postData.PostType = PostProcessingType.WhiteBalance;
                    postData.CameraPostData = null; // Cameras have no extra settings for Wb.

                    PostProcessingMethodPassGenerator ppp = GetPostProcessingPass(frame, postData, frame.Resolution, swapchainentry, frame.DeviceContext);

                    if (ppp != null)
                    {
                        passes = ppp.GeneratePasses(frame, postData);
                    }
                }
            }

            return passes;
        }

        /// <summary>
        /// Return PassSequence to produce white balance texture for pre-processing.
        /// </summary>
        public IPassSequence GenerateSizedWhiteBalancePasses(BaseFrameContext frame, Int2 size)
        {
            // Unlike the fullscreen variant, this method does not check PostProcessEnabled.
            if (globalDrawingSettings.BlockPostProcessing)
            {
                return null;
            }

            if (globalDrawingSettings.EnableRealTimePerformanceMode)
            {
                return null;
            }

            PostProcessingData postData = frame.DrawingStrategy.GetPostProcessingData();
            if (postData == null)
            {
                return null;
            }

            // Drop out if white balancing is already there
            if (postData.PostType == PostProcessingType.WhiteBalance ||
                postData.PostType == PostProcessingType.WhiteBalanceBackgroundMasked)
            {
                return null;
            }

            IPassSequence passes = null;

            // Generate the sourcetexture for the white balancer 
            if (frame.DrawingSettings.EnableWhiteBalance)
            {
                if (postData.Gamma != 1.0f || postData.Brightness != 1.0f)
                {
                    postData.PostType = PostProcessingType.WhiteBalance;
                    postData.CameraPostData = null; // Cameras have no extra settings for Wb.

                    // Looked up by the given size and with no swap chain. Unless the sizes are
                    // equal, this generator is cached apart from the fullscreen one, and swap
                    // chain destruction never removes it.
                    PostProcessingMethodPassGenerator ppp = GetPostProcessingPass(frame, postData, size, null, frame.DeviceContext);

                    if (ppp != null)
                    {
                        passes = ppp.GeneratePasses(frame, postData);
                    }
                }
            }

            return passes;
        }

        /// <summary>
        /// Returns rendertarget that white balance post processing writes into.
        /// </summary>
        public RenderTarget GetWhiteBalanceSourceRenderTarget(BaseFrameContext frame, Int2 size)
        {
            // Search for the appropriate post process pass generator.
            foreach (PostProcessingMethodPassGenerator pstp in postPasses)
            {
                // Finds the white balance generator cached for this size by one of the white
                // balance pass methods; before either has run for that size, null is returned. A
                // match of any other class is skipped and the scan goes on.
                if (pstp.Type == PostProcessingType.WhiteBalance && pstp.Resolution.x == size.x && pstp.Resolution.y == size.y)
                {
                    if (pstp is WhiteBalancePassGenerator)
                    {
                        return pstp.GetSourceTexture();
                    }
                    else if (pstp is WhiteBalanceComputePassGenerator)
                    {
                        return pstp.GetSourceTexture();
                    }
                }
            }

            return null;
        }

        public ITextureUsage GetPostProcessMapByIndex(int index)
        {
            // Treats the overlay textures of all cached generators as one list in cache order.
            // With counts 2 and 3, index 3 skips the first generator, drops to 1, and returns
            // overlay texture 1 of the second; an index past the total returns null.
            for (int i = 0; i < postPasses.Count; i++)
            {
                if (index < postPasses[i].GetNumOverlayTextures())
                {
                    return postPasses[i].GetOverlayTexture(index);
                }
                else
                {
                    index -= postPasses[i].GetNumOverlayTextures();
                }
            }

            return null;
        }

        public void FlushPostProcesses()
        {
            // Each generator releases its textures before the list is cleared, and later calls
            // create fresh generators on demand.
            foreach (var item in postPasses)
            {
                item.FlushTextures();
            }

            postPasses.Clear();
        }

        private void DeviceManagerDeviceDisposing(object sender, EventArgs eventArgs)
        {
            FlushPostProcesses();
        }

        private void DeviceManagerDeviceLost(object sender, EventArgs eventArgs)
        {
            FlushPostProcesses();
        }

        private void DeviceManagerCleaningVram(object sender, CleaningVramEventArgs eventArgs)
        {
            // Other kinds of VRAM cleaning leave the cached generators in place.
            if (eventArgs.CleanRenderTargetData || eventArgs.CleanSwapChains)
            {
                FlushPostProcesses();
            }
        }

        private void DrawTargetManagerSwapChainDestroyed(object sender, SwapChainChangedArgs eventArgs)
        {
            // Matches are gathered first and removed in a second loop, because removing from
            // postPasses inside the foreach would make its enumerator throw.
            List<PostProcessingMethodPassGenerator> todelete = new List<PostProcessingMethodPassGenerator>();

            foreach (PostProcessingMethodPassGenerator pp in postPasses)
            {
                if (pp.AttachedToSwapChain == eventArgs.SwapChainEntry)
                {
                    pp.FlushTextures();
                    todelete.Add(pp);
                }
            }

            foreach (PostProcessingMethodPassGenerator pp in todelete)
            {
                postPasses.Remove(pp);
            }
        }
    }
}
