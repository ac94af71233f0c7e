/*
 * Offers a single adapter, the keyboard driving adapter, registered once at construction.
 * GetAdapters returns the same list on each call, and KeyboardDrivingAdapter exposes that same
 * instance so its key flags can be set directly.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.WPF
{
    public class WPFInputManager : IWPFInputManager
    {
        private readonly List<IDeviceAdapter> adapters = new List<IDeviceAdapter>();
        private readonly WPFKeyboardDrivingAdapter keyboardDrivingAdapter = new WPFKeyboardDrivingAdapter();

        public WPFInputManager()
        {
            adapters.Add(keyboardDrivingAdapter);
        }

        public IWPFKeyboardDrivingAdapter KeyboardDrivingAdapter
        {
            get { return keyboardDrivingAdapter; }
        }

        public IEnumerable<IDeviceAdapter> GetAdapters()
        {
            return adapters;
        }
    }
}
