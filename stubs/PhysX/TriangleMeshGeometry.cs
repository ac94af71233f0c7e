// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a cooked triangle mesh used at a scale.
namespace PhysX
{
    public class TriangleMeshGeometry : Geometry
    {
        public TriangleMeshGeometry(TriangleMesh triangleMesh)
        {
            TriangleMesh = triangleMesh;
            Scale = new MeshScale(System.Numerics.Vector3.One, System.Numerics.Quaternion.Identity);
        }

        public TriangleMesh TriangleMesh { get; }

        public MeshScale Scale { get; set; }
    }
}
