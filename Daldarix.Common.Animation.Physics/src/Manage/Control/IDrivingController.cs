/*
 * Contract for whatever steers a car: a first update once, then the driving device states for a
 * given car on each update.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Animation.Physics.Manage.Control
{
    public interface IDrivingController
    {
        void FirstUpdate();
        IList<IDrivingDeviceState> Update(CarPhysicsBridge car);
    }
}
