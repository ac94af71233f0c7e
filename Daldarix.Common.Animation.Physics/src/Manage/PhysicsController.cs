using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Animation.Physics.Manage
{
    /// <summary>
    /// The input side of the simulation: the user's driving devices, polled once per step.
    /// </summary>
    public class PhysicsController
    {
        public PhysicsController(IVirtualInputDeviceManager virtualInputDeviceManager)
        {
            VirtualInputDeviceManager = virtualInputDeviceManager;
        }

        public IVirtualInputDeviceManager VirtualInputDeviceManager { get; }

        /// <summary>
        /// Reads the devices, so the driving device states follow the user's input.
        /// </summary>
        public void Update()
        {
            VirtualInputDeviceManager.Update();
        }
    }
}
