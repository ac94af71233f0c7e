// Stand-in for the ProRender engine's native context (LANLETRA.ProRender.Engine.Core.RprContext, RprContextStatus, RprInteractiveController): the device set it was given.
namespace LANLETRA.ProRender.Engine.Core
{
    public enum RprContextStatus
    {
        OK,
        FAIL
    }

    public class RprContext
    {
        public RprContextStatus Status { get; set; }

        public uint DeviceFlags { get; set; }

        public bool IsDeviceEnabled(uint flag) => (DeviceFlags & flag) != 0;
    }

    public class RprInteractiveController
    {
        public enum Mode
        {
            Managed,
            Manual
        }
    }
}
