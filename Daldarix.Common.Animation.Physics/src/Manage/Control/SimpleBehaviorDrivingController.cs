/*
 * Produces a fixed test input. Every update sets full throttle and, when the controller is built
 * with turning enabled, full steering in one direction, otherwise straight ahead. The same state
 * object is reused, the car passed in is ignored, and the brake is never written.
 */
using System.Collections.Generic;
using Daldarix.Common.Interaction.Input;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Animation.Physics.Manage.Control
{
    public class SimpleBehaviorDrivingController : IDrivingController
    {
        private readonly bool _doTurn;
        private readonly DrivingDeviceState _drivingState = new DrivingDeviceState();
        private readonly IList<IDrivingDeviceState> _drivingDeviceStates = new List<IDrivingDeviceState>();

        public SimpleBehaviorDrivingController(bool withTurn)
        {
            _drivingDeviceStates.Add(_drivingState);
            _doTurn = withTurn;
        }

        public void FirstUpdate()
        {
           
        }

        public IList<IDrivingDeviceState> Update(CarPhysicsBridge car)
        {
            _drivingState.Steering = _doTurn ? 1.0f : 0.0f;
            _drivingState.Throttle = 1.0f;

            return _drivingDeviceStates;
        }
    }
}
