/*
 * Fallback knob adapter that exposes one KnobDeviceState, left as its constructor sets it. Update
 * does nothing, and the same state object is returned on every read.
 */
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.Input
{
  public class NullKnobAdapter : IDeviceAdapter
  {
    private readonly KnobDeviceState knobDeviceState = new KnobDeviceState();

    public IVirtualDeviceState DeviceState
    {
      get { return knobDeviceState; }
    }

    public System.Type InterfaceType
    {
      get { return typeof (IKnobDeviceState); }
    }

    public void Update()
    {

    }

    public override string ToString()
    {
      return "NullKnobAdapter";
    }
  }
}
