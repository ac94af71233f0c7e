// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): creates scenes, actors, materials and cooked meshes.
using System;
using System.IO;
using System.Numerics;

namespace PhysX
{
    public class Physics : IDisposable
    {
        private VehicleSDK _vehicleSdk;

        public Physics(Foundation foundation, bool trackOutstandingAllocations, VisualDebugger.Pvd pvd)
        {
            Foundation = foundation;
        }

        public Foundation Foundation { get; }

        public bool Disposed { get; private set; }

        public VehicleSDK VehicleSDK => _vehicleSdk ?? (_vehicleSdk = new VehicleSDK());

        /// <summary>
        /// Gravity and the thread count are ignored here, unlike PhysX, which sets them on the
        /// scene it creates.
        /// </summary>
        public Scene CreateScene(float gravity, int numberOfThreads)
        {
            return new Scene(this);
        }

        public RigidDynamic CreateRigidDynamic(Matrix4x4? pose = null)
        {
            return new RigidDynamic { GlobalPose = pose ?? Matrix4x4.Identity };
        }

        public RigidStatic CreateRigidStatic(Matrix4x4? pose = null)
        {
            return new RigidStatic { GlobalPose = pose ?? Matrix4x4.Identity };
        }

        /// <summary>
        /// The friction and restitution arguments are dropped here; PhysX keeps them on the
        /// material it creates.
        /// </summary>
        public Material CreateMaterial(float staticFriction, float dynamicFriction, float restitution)
        {
            return new Material();
        }

        public Cooking CreateCooking()
        {
            return new Cooking();
        }

        /// <summary>
        /// Null, with the error reported, when the stream holds no cooked mesh.
        /// </summary>
        public ConvexMesh CreateConvexMesh(Stream stream)
        {
            return Cooking.Read(stream, out var points, out var triangles) ? new ConvexMesh(points, triangles) : ReportInvalidStream<ConvexMesh>();
        }

        public TriangleMesh CreateTriangleMesh(Stream stream)
        {
            return Cooking.Read(stream, out var points, out var triangles) ? new TriangleMesh(points, triangles) : ReportInvalidStream<TriangleMesh>();
        }

        private T ReportInvalidStream<T>() where T : class
        {
            Foundation.ErrorCallback?.ReportError(ErrorCode.InvalidParameter, "The stream holds no cooked mesh.", "Physics.cs", 0);
            return null;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
