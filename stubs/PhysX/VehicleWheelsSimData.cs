// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the per-wheel simulation set-up of a vehicle, which only the vehicle simulation reads.
using System.Numerics;

namespace PhysX
{
    public class VehicleWheelsSimData
    {
        public VehicleWheelsSimData(int numberOfWheels)
        {
        }

        public void SetWheelData(int wheel, VehicleWheelData data) { }
        public void SetTireData(int wheel, VehicleTireData data) { }
        public void SetSuspensionData(int wheel, VehicleSuspensionData data) { }
        public void SetSuspensionTravelDirection(int wheel, Vector3 direction) { }
        public void SetWheelCentreOffset(int wheel, Vector3 offset) { }
        public void SetSuspensionForceApplicationPointOffset(int wheel, Vector3 offset) { }
        public void SetTireForceApplicationPointOffset(int wheel, Vector3 offset) { }
        public void SetSubStepCount(float thresholdLongitudinalSpeed, int lowForwardSpeedSubStepCount, int highForwardSpeedSubStepCount) { }
        public void SetWheelShapeMapping(int wheel, int shape) { }
        public void SetSceneQueryFilterData(int wheel, FilterData filterData) { }
        public void Free() { }
    }
}
