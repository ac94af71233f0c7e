// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a cooked convex mesh used at a scale.
namespace PhysX
{
    public class ConvexMeshGeometry : Geometry
    {
        public ConvexMeshGeometry(ConvexMesh convexMesh)
        {
            ConvexMesh = convexMesh;
            Scale = new MeshScale(System.Numerics.Vector3.One, System.Numerics.Quaternion.Identity);
        }

        public ConvexMesh ConvexMesh { get; }

        public MeshScale Scale { get; set; }
    }
}
