// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a vehicle's actor and its wheels.
namespace PhysX
{
    public abstract class VehicleWheel
    {
        protected VehicleWheel(RigidDynamic actor, VehicleWheelsSimData wheelSimData)
        {
            Actor = actor;
            WheelSimData = wheelSimData;
        }

        public RigidDynamic Actor { get; }

        public VehicleWheelsSimData WheelSimData { get; }
    }
}
