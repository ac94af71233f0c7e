// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): smooths gamepad inputs and hands them to a vehicle; the stand-in vehicle is not driven by them.
using System;

namespace PhysX
{
    public class VehicleInputController : IDisposable
    {
        public void SetCarGamepadInputs(float acceleration, float brake, float steer, bool gearUp, bool gearDown, bool handBrake) { }

        /// <summary>
        /// Rise and fall rates of the smoothed input named by the index.
        /// </summary>
        public void SetPadSmoothingData(int input, float riseRate, float fallRate) { }

        public void Update(float timestep, VehicleWheelQueryResult wheelQueryResult, VehicleWheel vehicle) { }

        public void Dispose() { }
    }
}
