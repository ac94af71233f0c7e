// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a four-wheel-drive vehicle; the stand-in drives nothing, so it stays where it was put.
namespace PhysX
{
    public class VehicleDrive4W : VehicleWheel
    {
        public VehicleDrive4W(Physics physics, RigidDynamic actor, VehicleWheelsSimData wheelSimData, VehicleDriveSimData4W driveSimData, int numberOfNonDrivenWheels)
            : base(actor, wheelSimData)
        {
        }

        public VehicleDriveDynData DriveDynData { get; } = new VehicleDriveDynData();

        public void SetToRestState()
        {
            Actor.LinearVelocity = System.Numerics.Vector3.Zero;
        }

        public void Free()
        {
        }
    }

    /// <summary>
    /// The drive train's state (gear, gear box mode), which only the vehicle simulation reads.
    /// </summary>
    public class VehicleDriveDynData
    {
        public void SetUseAutoGears(bool useAutoGears) { }
        public void ForceGearChange(int gear) { }
    }
}
