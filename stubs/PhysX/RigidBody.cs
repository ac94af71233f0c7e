// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): an actor with mass; the stand-in scene moves no body, so forces change nothing.
using System.Numerics;

namespace PhysX
{
    public abstract class RigidBody : RigidActor
    {
        public Vector3 LinearVelocity { get; set; }

        public float Mass { get; set; } = 1;

        public Vector3 MassSpaceInertiaTensor { get; set; } = Vector3.One;

        public Matrix4x4 CenterOfMassLocalPose { get; set; } = Matrix4x4.Identity;

        public RigidBodyFlag RigidBodyFlags { get; set; }

        public void SetMassAndUpdateInertia(float mass, Vector3? massLocalPose)
        {
            Mass = mass;
        }

        public void AddForce(Vector3 force, ForceMode mode, bool wakeup)
        {
        }
    }
}
