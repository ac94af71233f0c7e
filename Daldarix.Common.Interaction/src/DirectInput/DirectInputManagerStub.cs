/*
 * Always supplies a new, empty adapter list, so consumers of this manager get no DirectInput
 * devices.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.DirectInput
{
    public class DirectInputManagerStub : IDirectInputManager
    {
        public IEnumerable<IDeviceAdapter> GetAdapters()
        {
            return new List<IDeviceAdapter>();
        }
    }
}
