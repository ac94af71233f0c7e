/*
 * Fallback driving adapter that exposes one DrivingDeviceState set to zero throttle and zero
 * steering. Update does nothing, so this class never changes that state and returns the same
 * object on every read.
 */
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.Input
{
  public class NullDrivingAdapter : IDeviceAdapter
  {
    private readonly DrivingDeviceState drivingDeviceState = new DrivingDeviceState();

    public NullDrivingAdapter()
    {
      drivingDeviceState.Throttle = 0.0f;
      drivingDeviceState.Steering = 0.0f;
    }

    public IVirtualDeviceState DeviceState
    {
      get { return drivingDeviceState; }
    }

    public System.Type InterfaceType
    {
      get { return typeof (IDrivingDeviceState); }
    }

    public void Update()
    {
      
    }

    public override string ToString()
    {
      return "NullDrivingAdapter";
    }
  }
}
