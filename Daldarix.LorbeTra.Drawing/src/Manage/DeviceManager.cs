/*
 * Creates and tracks Direct3D 11 devices, one device adapter context per requested adapter index,
 * all guarded by syncRoot. GetDeviceContextForTarget makes a context lazily through
 * CreateAdapterContext. That method builds the device with CreateDevice, then constrains the
 * shared drawing settings and sets up the context. Callers wrap drawing in
 * EnsureDeviceIsAvailableAndInvoke, which turns device removal into a lost flag. The flush and
 * clean methods act on a snapshot of all contexts, and DestroyAllDevices empties the table before
 * tearing the devices down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LocalizationResources.DrawingResources;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// Keeps one Direct3D 11 device per graphics adapter. Each device lives in a device adapter
    /// context of its own, made below the drawing context when a target on that adapter first
    /// asks for it; a target on an adapter the machine does not have uses the first adapter.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// Device creation takes the first level in this order that the adapter supports, so a 10.1
        /// card gets 10.1, and an adapter supporting none of these fails to create a device.
        /// </summary>
        private static readonly FeatureLevel[] FeatureLevels =
        {
            FeatureLevel.Level_11_0, FeatureLevel.Level_10_1, FeatureLevel.Level_10_0, FeatureLevel.Level_9_3
        };

        private readonly IHierarchicalContext context;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IWPFInteropImageManager wpfInteropImageManager;
        /// <summary>
        /// Keyed by the requested adapter index, not by the adapter actually used.
        /// </summary>
        private readonly Dictionary<int, IDeviceAdapterContext> adapterContexts = new Dictionary<int, IDeviceAdapterContext>();
        private readonly object syncRoot = new object();

        public event EventHandler<DeviceEventArgs> DeviceCreated;

        public DeviceManager(IHierarchicalContext context, IGlobalDrawingSettings globalDrawingSettings, IWPFInteropImageManager wpfInteropImageManager)
        {
            this.context = context;
            this.globalDrawingSettings = globalDrawingSettings;
            this.wpfInteropImageManager = wpfInteropImageManager;
        }

        public IEnumerable<IDeviceAdapterContext> AllDeviceContexts
        {
            get
            {
                lock (syncRoot)
                {
                    // A copy made under the lock, so callers can iterate it while contexts are
                    // added or destroyed.
                    return adapterContexts.Values.ToList();
                }
            }
        }

        /// <summary>
        /// Creates the device of the first adapter; throws when it cannot be created.
        /// </summary>
        public void Initialize()
        {
            GetDeviceContextForTarget(null);
        }

        public void Shutdown()
        {
            DestroyAllDevices();
            wpfInteropImageManager.Shutdown();
        }

        public IDeviceAdapterContext GetDeviceContextForTarget(IAdapterIndexProvider adapterIndexProvider)
        {
            // A null provider means adapter 0, which is what Initialize relies on.
            int adapterIndex = adapterIndexProvider != null ? adapterIndexProvider.AdapterIndex : 0;

            lock (syncRoot)
            {
                IDeviceAdapterContext adapterContext;
                if (!adapterContexts.TryGetValue(adapterIndex, out adapterContext))
                {
                    // Creation runs inside the lock, so two threads asking for one index get one
                    // context, and DeviceCreated handlers run while syncRoot is held.
                    adapterContext = CreateAdapterContext(adapterIndex);
                    adapterContexts.Add(adapterIndex, adapterContext);
                }
                return adapterContext;
            }
        }

        /// <summary>
        /// A device that was lost or removed is not drawn with; a removal found while drawing marks
        /// the device lost.
        /// </summary>
        public bool EnsureDeviceIsAvailableAndInvoke(IDeviceContext deviceContext, VoidDelegate invokation)
        {
            // Once IsDeviceLost is set, every later call returns false here without invoking
            // anything.
            if (deviceContext == null || deviceContext.Device == null || deviceContext.IsDeviceLost)
            {
                return false;
            }

            try
            {
                invokation();
                return true;
            }
            catch (SharpDXException exception) when (exception.ResultCode == SharpDX.DXGI.ResultCode.DeviceRemoved ||
                                                      exception.ResultCode == SharpDX.DXGI.ResultCode.DeviceReset ||
                                                      exception.ResultCode == SharpDX.DXGI.ResultCode.DeviceHung)
            {
                // Only the DXGI removed, reset and hung codes are caught; any other exception
                // leaves the method. The flag is set before DeviceLost is raised, so handlers
                // already see the device as lost.
                deviceContext.IsDeviceLost = true;
                deviceContext.DeviceLost();
                return false;
            }
        }

        public void FlushAccumulationBuffers(IDrawControl drawControl, Int2 viewportSize)
        {
            foreach (IDeviceAdapterContext adapterContext in AllDeviceContexts)
            {
                adapterContext.DrawTargetManager.FlushAccumulationBuffers(drawControl, viewportSize);
            }
        }

        public void CleanVram(bool cleanmeshes, bool cleantextures, bool cleanrendertargets, bool cleanswapchains)
        {
            foreach (IDeviceAdapterContext adapterContext in AllDeviceContexts)
            {
                // Every device context hears the clean request first; the draw target flushes
                // follow only for the kinds asked for.
                adapterContext.DeviceContext.OnCleaningVram(new CleaningVramEventArgs(cleanmeshes, cleantextures, cleanrendertargets, cleanswapchains));
                if (cleanrendertargets)
                {
                    adapterContext.DrawTargetManager.FlushTemporaryTargets();
                    adapterContext.DrawTargetManager.FlushAccumulationBuffers();
                }
                if (cleanswapchains)
                {
                    adapterContext.DrawTargetManager.FlushSwapChains();
                }
            }
        }

        public void DestroyAllDevices()
        {
            List<IDeviceAdapterContext> destroyed;
            lock (syncRoot)
            {
                // The contexts are taken out under the lock and destroyed outside it, which keeps
                // the lock free during teardown; a request made meanwhile creates a fresh context.
                destroyed = adapterContexts.Values.ToList();
                adapterContexts.Clear();
            }

            foreach (IDeviceAdapterContext adapterContext in destroyed)
            {
                // The device is read before DeviceDestroyed and disposed after it, so handlers
                // still get an undisposed device; the context itself is disposed last.
                Device device = adapterContext.DeviceContext.Device;
                adapterContext.DeviceContext.DeviceDestroyed();
                device?.Dispose();
                adapterContext.Dispose();
            }
        }

        /// <summary>
        /// The device is made first, so no context is left behind when the machine has no usable
        /// adapter or Direct3D 11.
        /// </summary>
        private IDeviceAdapterContext CreateAdapterContext(int adapterIndex)
        {
            Device device = CreateDevice(adapterIndex);

            var adapterContext = context.CreateChildContext<IDeviceAdapterContext>();
            // ConstrainToDevice writes the one shared settings object, so the most recently
            // created device sets the limits for all devices. The settings are constrained before
            // the context learns of the device.
            globalDrawingSettings.ConstrainToDevice(device);
            adapterContext.DeviceContext.DeviceCreated(device);
            adapterContext.ShaderConstantMapBuilder.BuildConstantMaps();
            // The prompter listens to the load pass of this context for as long as the context lives.
            _ = adapterContext.OutOfVideoMemoryPrompter;

            DeviceCreated?.Invoke(this, new DeviceEventArgs(device));
            return adapterContext;
        }

        private static Device CreateDevice(int adapterIndex)
        {
            try
            {
                using (var factory = new Factory1())
                {
                    int adapterCount = factory.GetAdapterCount1();
                    if (adapterCount == 0)
                    {
                        throw new ApplicationException(DrawingResource.DeviceManager_No_available_graphics_adapters_NotificationText);
                    }

                    // An index at or past the adapter count falls back to adapter 0: asking for
                    // index 2 on a machine with two adapters makes a device on adapter 0, stored
                    // under key 2.
                    using (Adapter1 adapter = factory.GetAdapter1(adapterIndex < adapterCount ? adapterIndex : 0))
                    {
                        return new Device(adapter, DeviceCreationFlags.BgraSupport, FeatureLevels);
                    }
                }
            }
            catch (Exception exception) when (!(exception is ApplicationException))
            {
                // Any failure other than the no-adapter ApplicationException is wrapped in one
                // ApplicationException carrying the Direct3D failure text, with the cause as the
                // inner exception.
                throw new ApplicationException(DrawingResource.DeviceManager_Failed_To_Initialize_Direct3D_NotificationText, exception);
            }
        }
    }
}
