/*
 * Holds the Direct3D 11 device, its immediate context and the draw-state manager, and passes
 * device lifecycle notices on to that manager and to event subscribers. The host calls
 * DeviceCreated first; it records the device, its immediate context and the calling thread.
 * DeviceReset, DeviceLost and DeviceDestroyed then each notify the draw-state manager before
 * raising their own event, so handlers already see the manager's updated state. The feature-level
 * properties read the current device and report false while no device is held. MemoryControl is a
 * set of bit flags; changing it raises MemoryControlChanged.
 */
using Daldarix.Common.Interfaces.Framework;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Threading;

namespace Daldarix.Common.Graphics.Framework
{
    public class DeviceContext : IDeviceContext
    {
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        /// <summary>
        /// Returns a result instead of throwing. It compares against the thread recorded by
        /// DeviceCreated. Before that call the recorded thread is null, so the result is false on
        /// every thread.
        /// </summary>
        public bool AssertIsDeviceThread()
        {
            return Thread.CurrentThread == deviceThread;
        }

        public event EventHandler<MemoryControlChangedEventArgs> MemoryControlChanged;

        public event EventHandler DeviceDisposingEvent;

        public event EventHandler DeviceLostEvent;

        public event EventHandler<DeviceEventArgs> DeviceCreatedEvent;

        public event EventHandler<DeviceEventArgs> DeviceResetEvent;

        public event EventHandler<CleaningVramEventArgs> CleaningVram;

        /// <summary>
        /// The event fires only when the new value differs, and it carries both the old and the new
        /// value. The field is updated before the event fires, so handlers that read MemoryControl
        /// see the new value.
        /// </summary>
        public MemoryControlType MemoryControl
        {
            get
            {
                return memoryControl;
            }
            set
            {
                if (memoryControl != value)
                {
                    MemoryControlType oldValue = memoryControl;
                    memoryControl = value;

                    if (MemoryControlChanged != null)
                    {
                        MemoryControlChanged(this, new MemoryControlChangedEventArgs(oldValue, memoryControl));
                    }
                }
            }
        }

        public Device Device { get { return device; } }

        public SharpDX.Direct3D11.DeviceContext ImmediateContext { get { return immediateContext; } }

        public IDrawStateManager DrawStateManager { get { return drawStateManager; } }

        public IGlobalDrawingSettings GlobalDrawingSettings => globalDrawingSettings;

        /// <summary>
        /// Stored as given. The lifecycle methods in this class leave it unchanged, so whoever
        /// detects device loss must set it.
        /// </summary>
        public bool IsDeviceLost
        {
            get
            {
                return deviceLost;
            }
            set
            {
                deviceLost = value;
            }
        }

        public long InitialAvailableTextureMemory
        {
            get
            {
                return initialAvailableTextureMemory;
            }
            set
            {
                initialAvailableTextureMemory = value;
            }
        }

        public long InitialAvailableTextureMemoryFromDevice
        {
            get
            {
                return initialAvailableTextureMemoryFromDevice;
            }
            set
            {
                initialAvailableTextureMemoryFromDevice = value;
            }
        }

        /// <summary>
        /// Each Is*Capable check relies on the FeatureLevel enum being ordered. For example, a
        /// Level_10_1 device reports true for DX9, DX10 and DX101 and false for DX11. All four
        /// report false before DeviceCreated and after DeviceDestroyed.
        /// </summary>
        public bool IsDX9Capable
        {
            get
            {
                if (device == null || device.FeatureLevel < FeatureLevel.Level_9_3)
                    return false;

                return true;
            }
        }

        public bool IsDX10Capable
        {
            get
            {
                if (device == null || device.FeatureLevel < FeatureLevel.Level_10_0)
                    return false;
                return true;
            }
        }

        public bool IsDX101Capable
        {
            get
            {
                if (device == null || device.FeatureLevel < FeatureLevel.Level_10_1)
                    return false;
                return true;
            }
        }

        public bool IsDX11Capable
        {
            get
            {
                if (device == null || device.FeatureLevel < FeatureLevel.Level_11_0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Only stores the collaborators. Device and ImmediateContext stay null until DeviceCreated
        /// runs.
        /// </summary>
        public DeviceContext(IGlobalDrawingSettings globalDrawingSettings, IDrawStateManager drawStateManager)
        {
            this.globalDrawingSettings = globalDrawingSettings;
            this.drawStateManager = drawStateManager;
        }

        /// <summary>
        /// Tests whether the argument shares any bit with the current flags. If memoryControl is
        /// A|B, asking for A or for A|C both return true, and an argument of zero always returns
        /// false.
        /// </summary>
        public bool IsMemoryControlEnabled(MemoryControlType memoryControlType)
        {
            return (memoryControl & memoryControlType) != 0;
        }

        /// <summary>
        /// Creates an event query, ends it on the immediate context and disposes it at once; the
        /// query's result is never read back. It needs a device, so it can only run after
        /// DeviceCreated.
        /// </summary>
        public void SynchronizeFlush()
        {
            QueryDescription desc = new QueryDescription
            {
                Type = QueryType.Event,
                Flags = QueryFlags.None
            };

            using (Query query = new Query(device, desc))
            {
                this.ImmediateContext.End(query);
            }
        }

        /// <summary>
        /// The fields are set before the manager and the event are notified, so both can already
        /// use Device and ImmediateContext. The thread making this call becomes the thread that
        /// AssertIsDeviceThread checks against.
        /// </summary>
        public void DeviceCreated(Device device)
        {
            deviceThread = Thread.CurrentThread;
            this.device = device;
            immediateContext = device.ImmediateContext;

            drawStateManager.DeviceCreated(device);

            if (DeviceCreatedEvent != null)
                DeviceCreatedEvent(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// The device is cleared before DeviceDisposingEvent fires, so handlers see Device as null
        /// and every Is*Capable as false.
        /// </summary>
        public void DeviceDestroyed()
        {
            device = null;
            drawStateManager.DeviceDestroyed();
            if (DeviceDisposingEvent != null)
                DeviceDisposingEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// The device field is left as it is; the device passed in goes only to the draw-state
        /// manager, which resets its state to defaults, and to the event.
        /// </summary>
        public void DeviceReset(Device device)
        {
            drawStateManager.DeviceReset(device);

            if (DeviceResetEvent != null)
                DeviceResetEvent(this, new DeviceEventArgs(device));
        }

        public void DeviceLost()
        {
            drawStateManager.DeviceLost();
            if (DeviceLostEvent != null)
                DeviceLostEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises CleaningVram with the caller's own args object, so every handler receives that
        /// same instance.
        /// </summary>
        public void OnCleaningVram(CleaningVramEventArgs args)
        {
            if (CleaningVram != null)
            {
                CleaningVram(this, args);
            }
        }

        private MemoryControlType memoryControl;
        private Device device;
        private SharpDX.Direct3D11.DeviceContext immediateContext;
        private readonly IDrawStateManager drawStateManager;
        private bool deviceLost;
        private long initialAvailableTextureMemory;
        private long initialAvailableTextureMemoryFromDevice;
        /// <summary>
        /// Set only in DeviceCreated and read by AssertIsDeviceThread.
        /// </summary>
        private Thread deviceThread;
    }
}
