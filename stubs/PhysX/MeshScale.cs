// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the scale a cooked mesh is used at.
using System.Numerics;

namespace PhysX
{
    public struct MeshScale
    {
        public MeshScale(Vector3 scale, Quaternion rotation)
        {
            Scale = scale;
            Rotation = rotation;
        }

        public Vector3 Scale { get; }

        public Quaternion Rotation { get; }
    }
}
