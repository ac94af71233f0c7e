using System.Windows;

namespace Daldarix.Ui.CameraMatching
{
    /// <summary>
    /// Line maths of the camera matching overlay.
    /// </summary>
    public static class VanishingLineMathHelpers
    {
        /// <summary>
        /// The point where the two infinite lines through the guide lines' end points cross; null
        /// when they are parallel or a line has no length.
        /// </summary>
        public static Point? LineLineIntersection(VanishingLine first, VanishingLine second)
        {
            return LineLineIntersection(first.StartPoint, first.EndPoint, second.StartPoint, second.EndPoint);
        }

        private static Point? LineLineIntersection(Point a1, Point a2, Point b1, Point b2)
        {
            var da = a2 - a1;
            var db = b2 - b1;
            var denominator = Vector.CrossProduct(da, db);
            if (denominator == 0 || da.LengthSquared == 0 || db.LengthSquared == 0)
                return null;

            var t = Vector.CrossProduct(b1 - a1, db) / denominator;
            return a1 + t * da;
        }

        /// <summary>
        /// The y of the line through p1 and p2 at x; for a vertical line, the y of p1.
        /// </summary>
        public static double SolveLinearEquation(Point p1, Point p2, double x)
        {
            if (p2.X == p1.X)
                return p1.Y;
            var slope = (p2.Y - p1.Y) / (p2.X - p1.X);
            return p1.Y + slope * (x - p1.X);
        }
    }
}
