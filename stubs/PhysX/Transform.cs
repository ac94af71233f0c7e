// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a rotation and a position.
using System.Numerics;

namespace PhysX
{
    public class Transform
    {
        public Quaternion Rotation { get; set; } = Quaternion.Identity;

        public Vector3 Position { get; set; }

        public Matrix4x4 ToMatrix()
        {
            return Matrix4x4.CreateFromQuaternion(Rotation) * Matrix4x4.CreateTranslation(Position);
        }
    }
}
