/*
 * Base for the SharpDX device wrappers: a subclass creates the concrete DirectInput device and
 * stores it in Device, and a caller then runs Initialize with a window handle before reading
 * state.
 */
using System;
using SharpDX;
using SharpDX.DirectInput;
using Daldarix.Common.Interfaces.Input;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Interaction.SharpDX
{
    public abstract class SharpDXInputDevice<DEVICE> : ISharpDXInputDevice where DEVICE : global::SharpDX.DirectInput.Device
    {
        protected static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public DEVICE Device { get; protected set; }

        public virtual bool Initialize(IntPtr hwnd)
        {
            try
            {
                // Nonexclusive shares the device with other applications, and Background keeps
                // input arriving while the window lacks focus; the level is set before Acquire.
                // Any exception, including one from a null Device, is logged and reported as
                // false.
                Device.SetCooperativeLevel(hwnd, CooperativeLevel.Nonexclusive | CooperativeLevel.Background);
                Device.Acquire();
            }
            catch (Exception e)
            {
                logger.Error("Failed to initialize SharpDXInputDevice", e);
                return false;
            }
            logger.Info("Initialized SharpDXInputDevice" + Device.Information.ProductName);
            return true;
        }

        public virtual string GetAndPrintState()
        {
            throw new ApplicationException("Must Override");
        }
    }
}
