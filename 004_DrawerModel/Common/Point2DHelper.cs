/*
 * Returns new System.Windows points with X or Y replaced, or with Y shifted; the input point is
 * left unchanged.
 */
using System.Windows;

namespace CalvaRex.Common
{
    public static class Point2DHelper
    {
        public static Point ShiftY(Point p, double dy) => new Point(p.X, p.Y + dy);

        public static Point ToY(this Point p, double y) => new Point(p.X, y);

        public static Point ToX(this Point p, double x) => new Point(x, p.Y);
    }
}
