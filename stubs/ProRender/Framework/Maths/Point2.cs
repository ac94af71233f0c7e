// Stand-in for the ProRender framework's integer point and rectangle (LANLETRA.ProRender.Framework.Maths.Point2, Rect2).
namespace LANLETRA.ProRender.Framework.Maths
{
    public struct Point2
    {
        public int X;
        public int Y;

        public Point2(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Min and Max are inclusive, so Size counts both ends.
    /// </summary>
    public struct Rect2
    {
        public Point2 Min;
        public Point2 Max;

        public Rect2(Point2 min, Point2 max)
        {
            Min = min;
            Max = max;
        }

        public Point2 Size => new Point2(Max.X - Min.X + 1, Max.Y - Min.Y + 1);
    }
}
