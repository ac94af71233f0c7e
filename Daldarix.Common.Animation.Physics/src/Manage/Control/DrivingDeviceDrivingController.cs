/*
 * Drives a car from live input. Each Update hands back the driving device states held by the
 * physics controller's virtual input device manager, ignores the car passed in, and FirstUpdate
 * does nothing.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Animation.Physics.Manage.Control
{
    public class DrivingDeviceDrivingController : IDrivingController
    {
        private readonly PhysicsController _physicsController;

        public DrivingDeviceDrivingController(PhysicsController physicsController)
        {
            _physicsController = physicsController;
        }

        public void FirstUpdate()
        {
           
        }

        public IList<IDrivingDeviceState> Update(CarPhysicsBridge car)
        {
            return _physicsController.VirtualInputDeviceManager.DrivingDeviceStates;
        }
    }
}
