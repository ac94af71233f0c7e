// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the drive-train set-up of a four-wheeled vehicle, which only the vehicle simulation reads.
namespace PhysX
{
    public class VehicleDriveSimData4W
    {
        public void SetDifferentialData(VehicleDifferential4WData data) { }
        public void SetEngineData(VehicleEngineData data) { }
        public void SetGearsData(VehicleGearsData data) { }
        public void SetClutchData(VehicleClutchData data) { }
        public void SetAckermannGeometryData(VehicleAckermannGeometryData data) { }
        public void Free() { }
    }
}
