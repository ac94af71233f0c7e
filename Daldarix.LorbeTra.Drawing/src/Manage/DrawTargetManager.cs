/*
 * Caches GPU render and depth targets by their creation parameters, keeps one swap chain entry per
 * distinct control pixel resolution with a usage count, and holds per-control accumulation buffers
 * created on demand. Temporary targets are shared: any caller asking with equal parameters gets
 * the same instance until a flush disposes the whole cache. Controls join through DoAddControl and
 * leave through DoRemoveControl. A size change runs both, so the control moves to the entry for
 * its new resolution. The last control leaving a resolution disposes that swap chain and every
 * temporary target. Device loss, device disposal and VRAM cleaning events from the device context
 * drive the flush methods, so anything handed out may be disposed after any of them.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Events;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.Drawing.Manage
{
	/// <summary>
	/// Draw Target Manager manages swap chains and temporary render targets.
	/// </summary>
	public class DrawTargetManager : IDrawTargetManager
	{
		#region DrawTargetManager

		#region ConstructorsDeconstructors

		/// <summary>
		/// Subscribes to the device context's loss, disposal and VRAM-cleaning events so that
		/// cached targets and swap chains are released through the flush methods; drawHelpers is
		/// used here only for the format capability checks.
		/// </summary>
		public DrawTargetManager(IDrawHelpers drawHelpers, IDeviceContext deviceContext)
		{
			this.drawHelpers = drawHelpers;

			deviceContext.DeviceLostEvent += new EventHandler(deviceContext_DeviceLost);
			deviceContext.DeviceDisposingEvent += new EventHandler(deviceContext_DeviceDisposing);
			deviceContext.CleaningVram += new EventHandler<CleaningVramEventArgs>(deviceContext_CleaningVram);
		}

		#endregion

		#region Events

		/// <summary>
		/// SwapChainCreated is raised by DoAddControl for each new resolution entry before that
		/// entry is added to the list; SwapChainDestroyed is raised by DoRemoveControl before
		/// disposal, but FlushSwapChains disposes swap chains without raising it.
		/// </summary>
		public event EventHandler<SwapChainChangedArgs> SwapChainCreated;
		public event EventHandler<SwapChainChangedArgs> SwapChainDestroyed;

		#endregion

		#region InstanceVariables

		/// <summary>
		/// Keys are compared by value through RenderTargetHashEntry.Equals, so a fresh key with
		/// equal fields finds the stored target; a key must not be changed once it has been added.
		/// </summary>
		private readonly Dictionary<RenderTargetHashEntry, RenderTarget> renderTargetHash = new Dictionary<RenderTargetHashEntry, RenderTarget>();
		private readonly Dictionary<DepthTargetHashEntry, RenderTarget> depthTargetHash = new Dictionary<DepthTargetHashEntry, RenderTarget>();
		/// <summary>
		/// One entry per D3DImage, created on first lookup; FlushSwapChains releases an entry's
		/// targets but keeps the entry in the list.
		/// </summary>
		private readonly List<D3DImageEntry> d3dImageEntries = new List<D3DImageEntry>();
		/// <summary>
		/// Resolutions are unique here because DoAddControl reuses an existing entry before adding
		/// one, and all registered controls of that size share it through Usagecount.
		/// </summary>
		private readonly List<SwapChainEntry> swapChains = new List<SwapChainEntry>();
		/// <summary>
		/// Entries come from DoAddControl or are created on demand by FindDrawControlEntry,
		/// including control-less entries keyed only by viewport size.
		/// </summary>
		private readonly List<DrawControlEntry> drawControls = new List<DrawControlEntry>();
		private readonly IDrawHelpers drawHelpers;

		#endregion

		#region Temporary Render Targets

		/// <summary>
		/// Passes allowUnorderedAccess false, so it shares cache entries with the five-argument
		/// overload called with false.
		/// </summary>
		public RenderTarget GetTemporaryRenderTarget(Int2 size, Format format, int multisamplelevel, IDeviceContext deviceContext)
		{
			return GetTemporaryRenderTarget(size, format, multisamplelevel, false, deviceContext);
		}

		/// <summary>
		/// Returns the one cached target for these parameters, creating and storing it on first
		/// request; every caller with the same key gets this instance, and it stays valid only
		/// until FlushTemporaryTargets disposes it.
		/// </summary>
		public RenderTarget GetTemporaryRenderTarget(Int2 size, Format format, int multisamplelevel, bool allowUnorderedAccess, IDeviceContext deviceContext)
		{
			deviceContext.AssertIsDeviceThread();
			RenderTargetHashEntry key = new RenderTargetHashEntry();
			key.Format = format;
			key.Size = size;
			key.issecondary = false;
			key.multisamplelevel = multisamplelevel;
			key.allowUnorderedAccess = allowUnorderedAccess;
			key.isCube = false;

			if (renderTargetHash.ContainsKey(key))
				return renderTargetHash[key];
			else
			{
				RenderTarget temporaryRenderTarget = new RenderTarget("Temporary Render Target: (" + size.ToString() + ", " + format.ToString() + ", " + multisamplelevel.ToString() + ")");
				temporaryRenderTarget.InitializeRenderTarget(size, false, format, multisamplelevel, allowUnorderedAccess, deviceContext);

				renderTargetHash.Add(key, temporaryRenderTarget);

				return temporaryRenderTarget;
			}
		}

		public RenderTarget GetTemporaryRenderTarget(Int2 size, Format format, int multisamplelevel, RenderTarget notthis, IDeviceContext deviceContext)
		{
			return GetTemporaryRenderTarget(size, format, multisamplelevel, false, notthis, deviceContext);
		}

		/// <summary>
		/// Gives a caller two distinct targets with the same parameters: if the cached primary is
		/// notthis, a second target keyed with issecondary true is returned or created; otherwise
		/// the primary is returned. Example: notthis null yields A, notthis A yields B, and notthis
		/// B yields A again.
		/// </summary>
		public RenderTarget GetTemporaryRenderTarget(Int2 size, Format format, int multisamplelevel, bool allowUnorderedAccess, RenderTarget notthis, IDeviceContext deviceContext)
		{
			deviceContext.AssertIsDeviceThread();
			RenderTargetHashEntry key = new RenderTargetHashEntry();
			key.Format = format;
			key.Size = size;
			key.issecondary = false;
			key.multisamplelevel = multisamplelevel;
			key.allowUnorderedAccess = allowUnorderedAccess;
			key.isCube = false;

			if(renderTargetHash.ContainsKey(key))
			{
				RenderTarget rt = renderTargetHash[key];

				if(rt == notthis)
				{
					// This key instance was only used for lookup and never stored, so switching it
					// to the secondary slot leaves the primary entry's stored key untouched.
					key.issecondary = true;

					if(renderTargetHash.ContainsKey(key))
						return renderTargetHash[key];
					else
					{
						RenderTarget temporaryRenderTarget = new RenderTarget("Temporary Render Target Alternate: (" + size.ToString() + ", " + format.ToString() + ")");
						temporaryRenderTarget.InitializeRenderTarget(size, false, format, multisamplelevel, allowUnorderedAccess, deviceContext);

						renderTargetHash.Add(key, temporaryRenderTarget);

						return temporaryRenderTarget;
					}
				}
				else
					return rt;
			}
			else
			{
				RenderTarget temporaryRenderTarget = new RenderTarget("Temporary Render Target: (" + size.ToString() + ", " + format.ToString() + ")");
				temporaryRenderTarget.InitializeRenderTarget(size, false, format, multisamplelevel, allowUnorderedAccess, deviceContext);

				renderTargetHash.Add(key, temporaryRenderTarget);

				return temporaryRenderTarget;
			}
		}

		/// <summary>
		/// Multisampling is forced to 0 and isMipmapped stays false, so this overload and the
		/// six-argument one called with allowMipmap false share one cache entry.
		/// </summary>
		public RenderTarget GetTemporaryRenderCubeTarget(Int2 size, Format format, bool allowUnorderedAccess, IDeviceContext deviceContext)
		{
			deviceContext.AssertIsDeviceThread();
			RenderTargetHashEntry key = new RenderTargetHashEntry();
			key.Format = format;
			key.Size = size;
			key.issecondary = false;
			key.multisamplelevel = 0;
			key.allowUnorderedAccess = allowUnorderedAccess;
			key.isCube = true;

			if (renderTargetHash.ContainsKey(key))
				return renderTargetHash[key];
			else
			{
				RenderTarget temporaryRenderTarget = new RenderTarget("Temporary RenderCube Target: (" + size.ToString() + ", " + format.ToString() + ")");
				temporaryRenderTarget.InitializeCubeRenderTarget(size, false, format, allowUnorderedAccess, deviceContext);

				renderTargetHash.Add(key, temporaryRenderTarget);

				return temporaryRenderTarget;
			}
		}

		/// <summary>
		/// Here isMipmapped is part of the key, so mipmapped and plain cube targets of the same
		/// size and format are cached separately.
		/// </summary>
		public RenderTarget GetTemporaryRenderCubeTarget(Int2 size, Format format, bool allowUnorderedAccess, bool allowMipmap, IDeviceContext deviceContext)
		{
			deviceContext.AssertIsDeviceThread();
			RenderTargetHashEntry key = new RenderTargetHashEntry();
			key.Format = format;
			key.Size = size;
			key.issecondary = false;
			key.multisamplelevel = 0;
			key.allowUnorderedAccess = allowUnorderedAccess;
			key.isCube = true;
			key.isMipmapped = allowMipmap;

			if (renderTargetHash.ContainsKey(key))
				return renderTargetHash[key];
			else
			{
				RenderTarget temporaryRenderTarget = new RenderTarget("Temporary RenderCube Target: (" + size.ToString() + ", " + format.ToString() + ")");
				temporaryRenderTarget.InitializeCubeRenderTarget(size, allowMipmap, format, allowUnorderedAccess, deviceContext);

				renderTargetHash.Add(key, temporaryRenderTarget);

				return temporaryRenderTarget;
			}
		}

		#endregion

		#region Temporary Depths

		/// <summary>
		/// Depth targets live in their own dictionary, so a depth request and a colour request with
		/// identical size and format never return the same object.
		/// </summary>
		public RenderTarget GetTemporaryDepthTarget(Int2 Size, Format depthFormat, int multisamplingLevel, IDeviceContext deviceContext)
		{
			deviceContext.AssertIsDeviceThread();
			DepthTargetHashEntry depthTargetKey = new DepthTargetHashEntry();
			depthTargetKey.DepthFormat = depthFormat;
			depthTargetKey.Size = Size;
			depthTargetKey.Cube = false;
			depthTargetKey.MultisampleLevel = multisamplingLevel;

			if (depthTargetHash.ContainsKey(depthTargetKey))
				return depthTargetHash[depthTargetKey];
			else
			{
				ConsoleOutput.Debug("Creating temporary depth target: " + Size.ToString() + ", " + depthFormat.ToString() + ".");

				RenderTarget temporaryDepthTarget = new RenderTarget("Temporary Depth Target: (" + Size.ToString() + ")");
				temporaryDepthTarget.InitializeDepthTarget(Size, depthFormat, multisamplingLevel, deviceContext);

				depthTargetHash.Add(depthTargetKey, temporaryDepthTarget);

				return temporaryDepthTarget;
			}
		}

		/// <summary>
		/// Cube depth targets are keyed with Cube true and multisample level 0 and are created
		/// without mipmaps.
		/// </summary>
		public RenderTarget GetTemporaryDepthCubeTarget(Int2 Size, Format depthFormat, IDeviceContext deviceContext)
		{
			deviceContext.AssertIsDeviceThread();
			DepthTargetHashEntry depthTargetKey = new DepthTargetHashEntry();
			depthTargetKey.DepthFormat = depthFormat;
			depthTargetKey.Size = Size;
			depthTargetKey.Cube = true;
			depthTargetKey.MultisampleLevel = 0;

			if (depthTargetHash.ContainsKey(depthTargetKey))
				return depthTargetHash[depthTargetKey];
			else
			{
				ConsoleOutput.Debug("Creating temporary depth target: " + Size.ToString() + ", " + depthFormat.ToString() + ".");

				RenderTarget temporaryDepthTarget = new RenderTarget("Temporary Depth Target: (" + Size.ToString() + ")");
				temporaryDepthTarget.InitializeCubeDepthTarget(Size, false, depthFormat, deviceContext);

				depthTargetHash.Add(depthTargetKey, temporaryDepthTarget);

				return temporaryDepthTarget;
			}
		}

		#endregion 

		#region SwapChains

		/// <summary>
		/// Looks up by the control's current PixelResolution rather than by the control itself, so
		/// all controls of that resolution get the same entry; returns null when no control of that
		/// size is registered.
		/// </summary>
		public SwapChainEntry FindSwapChain(IDrawControl drawControl)
		{
			return FindSwapChainEntry(drawControl.PixelResolution);
		}

		#endregion

		#region D3D Images

		/// <summary>
		/// On first sight of an image, an entry with PresentCount 0 is created and stored, so the
		/// result is never null.
		/// </summary>
		public D3DImageEntry GetD3DImageTarget(D3DImage d3dImage)
		{
			return FindD3DImageEntry(d3dImage);
		}
		#endregion

		#region AccumulationBuffers

		/// <summary>
		/// Exchanges only the two references, without copying pixels; a buffer that was never
		/// created moves as null and the matching getter creates it later. The lookup creates an
		/// entry if the control has none.
		/// </summary>
		public void SwapAccumulationBuffer(IDeviceContext deviceContext, IDrawControl drawControl, Int2 viewportsize)
		{
			DrawControlEntry control = FindDrawControlEntry(drawControl, viewportsize);
			RenderTarget rt = control.accumulationBufferFront;
			control.accumulationBufferFront = control.accumulationBufferBack;
			control.accumulationBufferBack = rt;
		}

		/// <summary>
		/// Creates the buffer lazily at the entry's knownResolution, which can differ from the
		/// viewportsize argument once the entry exists; format comes from
		/// GetAccumulationBufferFormat and the sample count from the global antialiasing level.
		/// </summary>
		public RenderTarget GetAccumulationBackBuffer(IDeviceContext deviceContext, IDrawControl drawControl, Int2 viewportsize)
		{
			DrawControlEntry control = FindDrawControlEntry(drawControl, viewportsize);

			if (control.accumulationBufferBack == null)
			{
				control.accumulationBufferBack = new RenderTarget("Accumulation Buffer 1: (" + control.knownResolution.ToString() + ")");
				control.accumulationBufferBack.InitializeRenderTarget(control.knownResolution, false, GetAccumulationBufferFormat(deviceContext.Device), deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
			}

			return control.accumulationBufferBack;
		}

		/// <summary>
		/// Same lazy creation as the back buffer; the two differ only in debug name until they are
		/// swapped.
		/// </summary>
		public RenderTarget GetAccumulationFrontBuffer(IDeviceContext deviceContext, IDrawControl drawControl, Int2 viewportsize)
		{
			DrawControlEntry control = FindDrawControlEntry(drawControl, viewportsize);

			if (control.accumulationBufferFront == null)
			{
				control.accumulationBufferFront = new RenderTarget("Accumulation Buffer 2: (" + control.knownResolution.ToString() + ")");
				control.accumulationBufferFront.InitializeRenderTarget(control.knownResolution, false, GetAccumulationBufferFormat(deviceContext.Device), deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
			}

			return control.accumulationBufferFront;
		}

		/// <summary>
		/// Uses GetAccumulationInputFormat and, like the buffers, is sized from knownResolution.
		/// </summary>
		public RenderTarget GetAccumulationInput(IDeviceContext deviceContext, IDrawControl drawControl, Int2 viewportsize)
		{
			DrawControlEntry control = FindDrawControlEntry(drawControl, viewportsize);

			if (control.accumulationInput == null)
			{
				control.accumulationInput = new RenderTarget("Accumulation Source: (" + control.knownResolution.ToString() + ")");
				control.accumulationInput.InitializeRenderTarget(control.knownResolution, false, GetAccumulationInputFormat(deviceContext.Device), deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
			}

			return control.accumulationInput;
		}

		/// <summary>
		/// The lookup creates an entry when none matches, so asking about an unknown control adds a
		/// fresh entry and returns its count.
		/// </summary>
		public int GetAccumulationCount(IDrawControl drawControl, Int2 viewportsize)
		{
			DrawControlEntry control = FindDrawControlEntry(drawControl, viewportsize);

			return control.numberOfAccumulates;
		}

		/// <summary>
		/// FlushAccumulationBuffers() later resets this count to 0; the per-control flush drops it
		/// along with the entry.
		/// </summary>
		public void SetAccumulationCount(IDrawControl drawControl, Int2 viewportsize, int count)
		{
			DrawControlEntry control = FindDrawControlEntry(drawControl, viewportsize);

			control.numberOfAccumulates = count;
		}

		/// <summary>
		/// Picks the first renderable format in the order 16-bit float, 32-bit float, 8-bit UNorm;
		/// the last CanRenderTo result is not consulted, so UNorm is the fallback whatever it
		/// reports.
		/// </summary>
		public Format GetAccumulationInputFormat(SharpDX.Direct3D11.Device device)
		{
			if (drawHelpers.CanRenderTo(Format.R16G16B16A16_Float, false))
				return Format.R16G16B16A16_Float;
			else if (drawHelpers.CanRenderTo(Format.R32G32B32A32_Float, false))
				return Format.R32G32B32A32_Float;

			drawHelpers.CanRenderTo(Format.R8G8B8A8_UNorm, false);
			return Format.R8G8B8A8_UNorm;
		}

		/// <summary>
		/// Same preference order as GetAccumulationInputFormat, so input and accumulation buffers
		/// end up with the same format.
		/// </summary>
		public Format GetAccumulationBufferFormat(SharpDX.Direct3D11.Device device)
		{
			if (drawHelpers.CanRenderTo(Format.R16G16B16A16_Float, false))
				return Format.R16G16B16A16_Float;
			else if (drawHelpers.CanRenderTo(Format.R32G32B32A32_Float, false))
				return Format.R32G32B32A32_Float;

			drawHelpers.CanRenderTo(Format.R8G8B8A8_UNorm, false);
			return Format.R8G8B8A8_UNorm;
		}

		#endregion

		#region EventHandlers

		/// <summary>
		/// The lookup does not create an entry, so a view that has no entry, such as one removed
		/// twice, returns at the null check.
		/// </summary>
		private void DoRemoveControl(IDrawControl drawControl)
		{
			// Matched by reference only, without the viewport-size fallback of
			// FindDrawControlEntry.
			DrawControlEntry control = drawControls.Find(entry => entry.drawControl == drawControl);

			if (control == null)
				return;

			// Removes the handler added in DoAddControl, so a removed control no longer triggers
			// re-registration on resize.
			drawControl.SizeChanged -= new SizeChangedEventHandler(drawControl_SizeChanged);

			// knownResolution is the size the control was registered at; during a size change
			// PixelResolution already holds the new size, so only this value finds the old swap
			// chain entry.
			Int2 reso = control.knownResolution;

			if(control.accumulationBufferBack != null)
			{
				control.accumulationBufferBack.Dispose();
				control.accumulationBufferBack = null;
			}

			if(control.accumulationBufferFront!= null)
			{
				control.accumulationBufferFront.Dispose();
				control.accumulationBufferFront= null;
			}

			if(control.accumulationInput != null)
			{
				control.accumulationInput.Dispose();
				control.accumulationInput = null;
			}
			
			drawControls.Remove(control);
			
			ConsoleOutput.Print("DC removed: " + reso.ToString());

			SwapChainEntry silly = FindSwapChainEntry(reso);
			
			if(silly == null)
				return;

			// Example: two 800x600 controls give Usagecount 2; removing one leaves 1 and keeps the
			// swap chain, and removing the second reaches 0 and disposes it.
			silly.Usagecount--;

			if(silly.Usagecount <= 0)
			{
				if(silly.SwapChain != null)
				{
					// Handlers are notified before Dispose runs on the swap chain.
					OnSwapChainDestroyed(silly);
					VramTracker.RemoveSwapChain(silly.SwapChain, "DrawControl BackBuffer: " + silly.Resolution.ToString());
					silly.SwapChain.Dispose();
					silly.SwapChain = null;
				}

				swapChains.Remove(silly);

				// Clears every temporary render and depth target, not only those of this
				// resolution, so targets handed out earlier must be fetched again.
				FlushTemporaryTargets();
			}
		}

		private void DoAddControl(IDrawControl drawControl)
		{
			// The current pixel resolution decides which swap chain entry the control joins and
			// becomes its knownResolution.
			Int2 controlResolution = drawControl.PixelResolution;

			ConsoleOutput.Print("DC added: " + controlResolution.ToString());

			SwapChainEntry swapChain = FindSwapChainEntry(controlResolution);

			if (swapChain != null)
				++swapChain.Usagecount;
			else
			{
				swapChain = new SwapChainEntry();
				swapChain.Resolution = controlResolution;
				swapChain.Usagecount = 1;

				// Raised before the entry is added to swapChains, so a lookup by resolution from a
				// handler does not yet find it; SwapChain itself is not assigned here.
				OnSwapChainCreated(swapChain);

				swapChains.Add(swapChain);
			}

			// Added without checking for an existing entry; accumulation buffers start empty and
			// are created on first use at controlResolution.
			DrawControlEntry control = new DrawControlEntry();
			control.drawControl	= drawControl;
			control.knownResolution = controlResolution;
			control.viewportsize = controlResolution;
			drawControls.Add(control);

			drawControl.SizeChanged += new SizeChangedEventHandler(drawControl_SizeChanged);
		}

		private void OnSwapChainCreated(SwapChainEntry swapChainEntry)
		{
			if (SwapChainCreated != null)
				SwapChainCreated(this, new SwapChainChangedArgs(swapChainEntry));
		}

		private void OnSwapChainDestroyed(SwapChainEntry swapChainEntry)
		{
			if (SwapChainDestroyed != null)
				SwapChainDestroyed(this, new SwapChainChangedArgs(swapChainEntry));
		}

		private void framework_ControlRemoved(object sender, DrawControlEventArgs eventArgs)
		{
			DoRemoveControl(eventArgs.DrawControl);
		}

		private void framework_ControlAdded(object sender, DrawControlEventArgs eventArgs)
		{
			DoAddControl(eventArgs.DrawControl);
		}

		/// <summary>
		/// Re-registers the control under its new size. Removal uses the old knownResolution and
		/// may dispose that swap chain and all temporary targets. Addition then joins or creates
		/// the entry for the new PixelResolution. Accumulation buffers and counts are lost; an
		/// unchanged size returns early.
		/// </summary>
		void drawControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.PreviousSize.Width == e.NewSize.Width && e.PreviousSize.Height == e.NewSize.Height)
				return;

			DoRemoveControl(sender as IDrawControl);
			DoAddControl(sender as IDrawControl);
		}

		#endregion

		#region Helpers

		private SwapChainEntry FindSwapChainEntry(Int2 size)
		{
			foreach (SwapChainEntry entry in swapChains)
				if (entry.Resolution == size)
					return entry;

			return null;
		}

		/// <summary>
		/// A non-null control matches its own entry by reference, and a control-less entry matches
		/// by viewport size; a control-less entry of the same size also matches a non-null control
		/// if it comes first. With no match, a new entry at viewportsize is stored, so this never
		/// returns null.
		/// </summary>
		private DrawControlEntry FindDrawControlEntry(IDrawControl drawControl, Int2 viewportsize)
		{
			foreach (DrawControlEntry entry in drawControls)
				if (entry.drawControl == drawControl && drawControl != null)
					return entry;
				else if(entry.drawControl == null && entry.viewportsize == viewportsize)
					return entry;

			DrawControlEntry control = new DrawControlEntry();
			control.drawControl = drawControl;
			control.knownResolution = viewportsize;
			control.viewportsize = viewportsize;
			drawControls.Add(control);

			return control;
		}

		private D3DImageEntry FindD3DImageEntry(D3DImage image)
		{
			foreach (D3DImageEntry entry in d3dImageEntries)
				if (entry.D3DImage == image)
					return entry;

			D3DImageEntry newEntry = new D3DImageEntry();
			newEntry.D3DImage = image;
			newEntry.PresentCount = 0;
			d3dImageEntries.Add(newEntry);

			return newEntry;
		}

		#endregion

		#region Object Flushing

		#region Temporary Target Flushing

		/// <summary>
		/// Flushes all temporary render and depth targets.
		/// </summary>
		public void FlushTemporaryTargets()
		{
			// Every target any GetTemporary method handed out is disposed here, so callers must
			// not keep them across a flush; disposing before clearing releases each target once
			// and leaves both caches empty.
			foreach (RenderTarget rt in renderTargetHash.Values)
				rt.Dispose();

			foreach (RenderTarget rt in depthTargetHash.Values)
				rt.Dispose();

			renderTargetHash.Clear();
			depthTargetHash.Clear();
		}

		#endregion

		#region Swap Chain Flushing

		/// <summary>
		/// Flushes swap chains.
		/// </summary>
		public void FlushSwapChains()
		{
			// Disposes swap chains but keeps their entries and usage counts, so registered
			// controls stay counted and each entry's SwapChain is null afterwards.
			foreach (SwapChainEntry item in swapChains)
				if (item != null && item.SwapChain != null)
				{
					VramTracker.RemoveSwapChain(item.SwapChain, "DrawControl BackBuffer: " + item.Resolution.ToString());
					item.SwapChain.Dispose();
					item.SwapChain = null;
				}

			foreach (D3DImageEntry item in d3dImageEntries)
				if (item != null)
					if (item.Target != null || item.AntialiasedTarget != null || item.AntialiasedDepthTarget != null)
					{
						// The image's back buffer is cleared under Lock before the targets are
						// disposed, so the D3DImage no longer refers to the surface being
						// released.
						item.D3DImage.Lock();
						item.D3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero, true);
						item.D3DImage.Unlock();

						item.DisposeTarget();
					}
		}

		#endregion

		#region Accumulation Buffer Flushing

		/// <summary>
		/// Flushes all accumulation buffers (IDrawControl instances)
		/// </summary>
		public void FlushAccumulationBuffers()
		{
			// Disposes each control's buffers and resets its count to 0 but keeps the entries, so
			// the getters recreate buffers at each knownResolution.
			foreach (DrawControlEntry control in drawControls)
			{
				if(control.accumulationBufferBack != null)
				{
					control.accumulationBufferBack.Dispose();
					control.accumulationBufferBack = null;
				}

				if(control.accumulationBufferFront != null)
				{
					control.accumulationBufferFront.Dispose();
					control.accumulationBufferFront =null;
				}

				if(control.accumulationInput != null)
				{
					control.accumulationInput.Dispose();
					control.accumulationInput =null;
				}

				control.numberOfAccumulates = 0;
			}
		}

		public void FlushAccumulationBuffers(IDrawControl drawControl, Int2 viewportSize)
		{
			// The lookup creates an entry when none matches, so this path can add an entry only to
			// remove it again below.
			DrawControlEntry control = FindDrawControlEntry(drawControl, viewportSize);

			if (control == null)
				return;

			if (control.accumulationBufferBack != null)
			{
				control.accumulationBufferBack.Dispose();
				control.accumulationBufferBack = null;
			}

			if (control.accumulationBufferFront != null)
			{
				control.accumulationBufferFront.Dispose();
				control.accumulationBufferFront = null;
			}

			if (control.accumulationInput != null)
			{
				control.accumulationInput.Dispose();
				control.accumulationInput = null;
			}

			// Dropping the entry also drops its count and knownResolution; the next accumulation
			// call makes a fresh entry at the viewport size it passes.
			drawControls.Remove(control);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Both device events release everything in the same order: temporary targets, swap chains,
		/// then accumulation buffers.
		/// </summary>
		void deviceContext_DeviceLost(object sender, EventArgs eventArgs)
		{
			FlushTemporaryTargets();
			FlushSwapChains();
			FlushAccumulationBuffers();
		}

		void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
		{
			FlushTemporaryTargets();
			FlushSwapChains();
			FlushAccumulationBuffers();
		}

		void deviceContext_CleaningVram(object sender, CleaningVramEventArgs eventArgs)
		{
			// CleanSwapChains also triggers this flush, so it releases everything the device-lost
			// path does; CleanRenderTargetData alone keeps the swap chains.
			if (eventArgs.CleanRenderTargetData || eventArgs.CleanSwapChains)
			{
				FlushTemporaryTargets();
				FlushAccumulationBuffers();
			}

			if (eventArgs.CleanSwapChains)
				FlushSwapChains();
		}

		#endregion

		#endregion
		
		#endregion
	}

	internal class RenderTargetHashEntry
	{
		public Int2 Size;
		public Format Format;
		public int multisamplelevel;
		public bool issecondary;
		public bool isCube;
		public bool allowUnorderedAccess;
		public bool isMipmapped;

		/// <summary>
		/// Hashes size, multisample level, secondary flag and format only; isCube,
		/// allowUnorderedAccess and isMipmapped affect Equals but not the hash, so Equals tells
		/// such keys apart. With multisamplelevel 4 and issecondary false the bracket is 4 + 289
		/// times the format hash, then multiplied by 17 and the size hash.
		/// </summary>
		public override int GetHashCode()
		{
			return Size.GetHashCode() * 17 * (multisamplelevel.GetHashCode() + 17 * (issecondary.GetHashCode() + 17 * Format.GetHashCode()));
		}

		public override bool Equals(object obj)
		{
			if (!(obj is RenderTargetHashEntry))
				return false;

			RenderTargetHashEntry other = obj as RenderTargetHashEntry;

			// Compares Size by its x and y components rather than through Int2 equality.
			return other.Size.x == Size.x && other.Size.y == Size.y && other.Format == Format && other.issecondary == issecondary && other.multisamplelevel == multisamplelevel && other.isCube == isCube && other.isMipmapped == isMipmapped && other.allowUnorderedAccess == allowUnorderedAccess;
		}
	}
}
