/*
 * Wraps one DirectInput device behind a common interface: each subclass creates the device in its
 * constructor, and callers then call Initialize to set a nonexclusive, background cooperative
 * level and acquire it. Initialize turns every failure into a logged false rather than an
 * exception. GetAndPrintState gives a text dump of the current readings.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Input;
using SlimDX;
using SlimDX.DirectInput;
using System;
using System.Reflection;

namespace Daldarix.Common.Interaction.SlimDX
{
    public interface ISlimDXInputDevice : IInputDevice
    {
        bool Initialize(IntPtr hwnd);
        string GetAndPrintState();
    }

    public abstract class SlimDXInputDevice<DEVICE> : ISlimDXInputDevice where DEVICE : Device
    {
        /// <summary>
        /// Assigned by the subclass constructor; if it is still null, Initialize fails through the
        /// catch and returns false.
        /// </summary>
        protected DEVICE device;
        public DEVICE Device
        {
            get { return device; }
        }
        
        public virtual bool Initialize(IntPtr hwnd)
        {
            try
            {
                device.SetCooperativeLevel(hwnd, CooperativeLevel.Nonexclusive | CooperativeLevel.Background);
                global::SlimDX.Result resultCode = device.Acquire();
                if(resultCode.IsFailure)
                {
                    logger.Error("Failed to initialize SlimDXInputDevice - " + resultCode);
                    return false;
                }
            }
            catch(Exception e)
            {
                logger.Error("Failed to initialize SlimDXInputDevice", e);
                return false;
            }
            logger.Info("Initialized SlimDXInputDevice" + device.Information.ProductName);
            return true;
        }

        public virtual string GetAndPrintState()
        {
            // Subclasses override this; the base version only throws.
            throw new ApplicationException("Must Override");
        }

        protected static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
