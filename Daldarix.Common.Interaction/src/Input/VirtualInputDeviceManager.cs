/*
 * Collects device adapters from the DirectInput, SharpDX and WPF input managers and groups them by
 * the state interface each reports, so callers can ask for the n-th device of a kind. OnBuiltUp,
 * the IBuilderAware hook, fills the table, adds null adapters for knob and driving when no real
 * one exists, and runs a first Update. Before that call the table is empty, so lookups return null
 * or zero. Update must be called again to refresh the State snapshots that the getters return.
 */
using System.Collections.Generic;
using Daldarix.Common.Interaction.DirectInput;
using Daldarix.Common.Interaction.SharpDX;
using Daldarix.Common.Interaction.WPF;
using Daldarix.Common.Interfaces.Input;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Common.Interaction.Input
{
  public class VirtualInputDeviceManager : IVirtualInputDeviceManager, IBuilderAware
  {
    /// <summary>
    /// Maps a state interface type to its adapters in discovery order, so index 0 is the first
    /// adapter found for that type.
    /// </summary>
    private readonly Dictionary<System.Type, IList<AdapterAndState>> deviceDictionary =
      new Dictionary<System.Type, IList<AdapterAndState>>();

    private readonly IDirectInputManager directInputManager;
    private readonly ISharpDXInputManager sharpDXInputManager;
    private readonly IWPFInputManager wpfInputManager;

    public VirtualInputDeviceManager(IDirectInputManager directInputManager, ISharpDXInputManager sharpDxInputManager,
      IWPFInputManager wpfInputManager)
    {
      this.directInputManager = directInputManager;
      this.sharpDXInputManager = sharpDxInputManager;
      this.wpfInputManager = wpfInputManager;
    }

    #region IBuilderAware Members

    public void OnBuiltUp(string id)
    {
      List<IDeviceAdapter> adapters = new List<IDeviceAdapter>();
      adapters.AddRange(directInputManager.GetAdapters());
      adapters.AddRange(sharpDXInputManager.GetAdapters());
      adapters.AddRange(wpfInputManager.GetAdapters());

      // Adapters keep manager order: DirectInput first, then SharpDX, then WPF. For example, a
      // knob from SharpDX and one from WPF get indexes 0 and 1.
      foreach (IDeviceAdapter adapter in adapters)
      {
        if (!deviceDictionary.ContainsKey(adapter.InterfaceType))
          deviceDictionary.Add(adapter.InterfaceType, new List<AdapterAndState>());

        deviceDictionary[adapter.InterfaceType].Add(new AdapterAndState(adapter));
      }

      // Guarantees at least one knob entry and one driving entry, so the Default properties always
      // find an adapter at index 0.
      if (!deviceDictionary.ContainsKey(typeof (IKnobDeviceState)))
      {
        deviceDictionary.Add(typeof(IKnobDeviceState), new List<AdapterAndState>());
        deviceDictionary[typeof (IKnobDeviceState)].Add(new AdapterAndState(new NullKnobAdapter()));
      }

      if (!deviceDictionary.ContainsKey(typeof(IDrivingDeviceState)))
      {
        deviceDictionary.Add(typeof(IDrivingDeviceState), new List<AdapterAndState>());
        deviceDictionary[typeof(IDrivingDeviceState)].Add(new AdapterAndState(new NullDrivingAdapter()));
      }

      // Without this first pass every State would stay null until a caller runs Update.
      Update();
    }

    public void OnTearingDown()
    {
    }

    #endregion

    #region IVirtualInputDeviceManager Members

    public STATE GetState<STATE>(int index) where STATE : IVirtualDeviceState
    {
      return (STATE) GetState(typeof (STATE), index);
    }

    public IVirtualDeviceState GetState(System.Type interfaceType, int index)
    {
      if (!deviceDictionary.ContainsKey(interfaceType))
        return null;

      IList<AdapterAndState> entry = deviceDictionary[interfaceType];

      // Out-of-range indexes, including negative ones, yield null instead of throwing.
      if (index < 0 || index >= entry.Count)
        return null;

      return entry[index].State;
    }

    public IList<STATE> GetStates<STATE>() where STATE : IVirtualDeviceState
    {
      IList<STATE> states = new List<STATE>();

      if (deviceDictionary.ContainsKey(typeof (STATE)))
      {
        foreach (AdapterAndState controller in deviceDictionary[typeof (STATE)])
        {
          states.Add((STATE) controller.State);
        }
      }

      return states;
    }

    public int GetCount<STATE>() where STATE : IVirtualDeviceState
    {
      return GetCount(typeof (STATE));
    }

    public int GetCount(System.Type interfaceType)
    {
      if (!deviceDictionary.ContainsKey(interfaceType))
        return 0;

      return deviceDictionary[interfaceType].Count;
    }

    public IKnobDeviceState DefaultKnobDeviceState
    {
      get { return GetState<IKnobDeviceState>(0); }
    }

    public IDrivingDeviceState DefaultDrivingDeviceState
    {
      get { return GetState<IDrivingDeviceState>(0); }
    }

    public IList<IDrivingDeviceState> DrivingDeviceStates
    {
      get { return GetStates<IDrivingDeviceState>(); }
    }

    public IList<IKnobDeviceState> KnobDeviceStates
    {
      get { return GetStates<IKnobDeviceState>(); }
    }

    public void Update()
    {
      foreach (var adapters in deviceDictionary.Values)
      {
        foreach (AdapterAndState pair in adapters)
        {
          pair.Adapter.Update();
          // Copies the adapter's current state reference into the pair, and that reference is what
          // GetState and GetStates hand out.
          pair.State = pair.Adapter.DeviceState;
        }
      }
    }

    #endregion

    #region Nested type: AdapterAndState

    /// <summary>
    /// Pairs an adapter with the state last read from it. State stays null until the first Update.
    /// </summary>
    public class AdapterAndState
    {
      public AdapterAndState(IDeviceAdapter adapter)
      {
        Adapter = adapter;
      }

      public IDeviceAdapter Adapter { get; set; }

      public IVirtualDeviceState State { get; set; }
    }

    #endregion
  }
}
