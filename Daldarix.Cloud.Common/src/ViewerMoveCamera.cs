/*
 * Holds a viewer camera as a value: the focus point, vertical field of view, viewport size and
 * position matrix. Empty supplies an origin focus, an identity matrix and zero sizes.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Cloud.Common 
{
    public struct ViewerMoveCamera
    {
        public Float3 Focus { get; set; }
        public float Vfov { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public Matrix34 Position { get; set; }

        public static ViewerMoveCamera Empty
        {
            get
            {
                return new ViewerMoveCamera {Focus = Float3.Origin, Position = Matrix34.Identity, Vfov = 0f, Height = 0, Width = 0};
            }
        }
    }
}
