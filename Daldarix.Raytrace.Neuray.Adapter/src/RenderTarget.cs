/*
 * Wraps native render target and render target buffer handles. RenderTarget holds a handle
 * produced by a subclass constructor, each subclass choosing a different native constructor. It
 * forwards every query and setting to NativeMethods with that handle, so sizes and flags are read
 * from native code on each access. RenderTargetBuffer owns a separate native buffer into which
 * StoreFromRenderTarget copies a target's contents. Both release their handle once through
 * Dispose, and their Handle reads as zero afterwards.
 */
using System;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Interfaces.Neuray;
namespace Daldarix.Raytrace.Neuray.Adapter
{
    public abstract class RenderTarget : IRenderTarget
    {
        private static readonly ILog log = LogManager.GetLogger();
        private bool disposed;

        /// <summary>
        /// Native handle for this target; it becomes zero after Dispose.
        /// </summary>
        private IntPtr handle;

        protected RenderTarget(IntPtr handle)
        {
            this.handle = handle;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            using (log.Scope())
            {
                if (!disposed)
                {
                    // The handle is destroyed once and then zeroed. StoreFromRenderTarget checks
                    // for a zero handle and skips the copy for a disposed target.
                    if (handle != IntPtr.Zero)
                    {
                        NativeMethods.RenderTarget_Destructor(handle);
                        handle = IntPtr.Zero;
                    }
                    disposed = true;
                }
            }
        }

        public IntPtr Handle => handle;

        /// <summary>
        /// Valid indices can be found with GetBufferCount and GetLayerCount.
        /// </summary>
        public IntPtr GetData(int bufferIndex, int layerIndex)
        {
            return NativeMethods.RenderTarget_GetData(handle, bufferIndex, layerIndex);
        }

        public bool IsHDR => NativeMethods.RenderTarget_IsHDR(handle);

        public bool IsFloat => NativeMethods.RenderTarget_IsFloat(handle);

        public int Width => NativeMethods.RenderTarget_GetWidth(handle);
        public int Height => NativeMethods.RenderTarget_GetHeight(handle);

        public void SetSize(int width, int height)
        {
            NativeMethods.RenderTarget_SetSize(handle, width, height);
        }
        public void SetDescaling(int factor)
        {
            NativeMethods.RenderTarget_SetDescaling(handle, factor);
        }
        public int GetDescaling()
        {
            return NativeMethods.RenderTarget_GetDescaling(handle);
        }
        public void SetBufferTarget(int bufferIndex, string bufferResult, int layerCount)
        {
            NativeMethods.RenderTarget_SetBufferTarget(handle, bufferIndex, bufferResult, layerCount);
        }

        public void ClearBuffer(int bufferIndex)
        {
            NativeMethods.RenderTarget_ClearBuffer(handle, bufferIndex);
        }

        public int GetBufferCount()
        {
            return NativeMethods.RenderTarget_GetBufferCount(handle);
        }

        public int GetLayerCount(int bufferIndex)
        {
            return NativeMethods.RenderTarget_GetLayerCount(handle, bufferIndex);
        }

        public void Reset()
        {
        }
    }

    /// <summary>
    /// Chosen by NeurayApi.CreateRenderTarget for Ldr and also for any unknown target type.
    /// </summary>
    class RenderTargetLDR : RenderTarget
    {
        public RenderTargetLDR()
            : base(NativeMethods.RenderTargetLDR_Constructor())
        {
        }
    }
    public class RenderTargetLabel : RenderTarget
    {
        public RenderTargetLabel()
            : base(NativeMethods.RenderTargetLabel_Constructor())
        {
        }
    }
    public class RenderTargetAlpha : RenderTarget
    {
        public RenderTargetAlpha()
            : base(NativeMethods.RenderTargetAlpha_Constructor())
        {
        }
    }
    public class RenderTargetDepth : RenderTarget
    {
        public RenderTargetDepth()
            : base(NativeMethods.RenderTargetDepth_Constructor())
        {
        }
    }
    class RenderTargetHDR : RenderTarget
    {
        public RenderTargetHDR()
            : base(NativeMethods.RenderTargetHDR_Constructor())
        {
        }
    }

    public class RenderTargetBuffer : IRenderTargetBuffer
    {
        private bool disposed;

        private IntPtr handle;

        public RenderTargetBuffer()
        {
            handle = NativeMethods.RenderTargetBuffer_Constructor();
        }

        /// <summary>
        /// The finalizer releases the native buffer when Dispose was never called.
        /// </summary>
        ~RenderTargetBuffer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes the native destructor run at most once, whether it is reached
        /// from Dispose or from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                NativeMethods.RenderTargetBuffer_Destructor(handle);
                handle = IntPtr.Zero;
                disposed = true;
            }
        }

        public IntPtr Handle => handle;

        public IntPtr GetData(int bufferIndex, int layerIndex)
        {
            return NativeMethods.RenderTargetBuffer_GetData(handle, bufferIndex, layerIndex);
        }

        public int GetBufferCount()
        {
            return NativeMethods.RenderTargetBuffer_GetBufferCount(handle);
        }

        public int GetLayerCount(int bufferIndex)
        {
            return NativeMethods.RenderTargetBuffer_GetLayerCount(handle, bufferIndex);
        }

        public bool IsHDR => NativeMethods.RenderTargetBuffer_IsHDR(handle);

        public bool IsFloat => NativeMethods.RenderTargetBuffer_IsFloat(handle);

        public int Width => NativeMethods.RenderTargetBuffer_GetWidth(handle);
        public int Height => NativeMethods.RenderTargetBuffer_GetHeight(handle);

        public void StoreFromRenderTarget(IRenderTarget iTarget, bool swapRedAndBlue)
        {
            // Locks this buffer first and then the target. Render holds the target's lock during a
            // native pass, so a copy waits for that pass to end. A target not created by this
            // adapter, or a zero handle on either side, makes the call do nothing.
            lock (this)
            {
                lock (iTarget)
                {
                    if (iTarget is RenderTarget renderTarget)
                        if (handle != IntPtr.Zero && renderTarget.Handle != IntPtr.Zero)
                        {
                            NativeMethods.RenderTargetBuffer_StoreFromRenderTarget(handle, renderTarget.Handle, swapRedAndBlue);
                        }
                }
            }
        }

    }
}
