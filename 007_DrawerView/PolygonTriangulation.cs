using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CalvaRex.Drawer.View
{
    public static class PolygonTriangulation
    {
        /// <summary>
        /// Ear clipping of a simple polygon, convex or not, in either winding: three indices per
        /// triangle, all wound as the polygon is. When no ear is left (a degenerate polygon) the
        /// next corner is cut anyway.
        /// </summary>
        public static List<int> Triangulate(IList<Point> p)
        {
            var ring = Enumerable.Range(0, p.Count).ToList();
            double area = ring.Sum(i => Cross(p[i], p[(i + 1) % p.Count]));
            if (area < 0)
                ring.Reverse();
            var result = new List<int>();
            while (ring.Count > 2)
            {
                int n = ring.Count, ear = 0;
                for (int i = 0; i < n; i++)
                {
                    Point a = p[ring[(i + n - 1) % n]], b = p[ring[i]], c = p[ring[(i + 1) % n]];
                    if (Cross(b - a, c - b) > 1e-12 && !ring.Any(k => k != ring[i] && p[k] != a && p[k] != c && Inside(p[k], a, b, c)))
                    {
                        ear = i;
                        break;
                    }
                }
                result.AddRange(new[] { ring[(ear + n - 1) % n], ring[ear], ring[(ear + 1) % n] });
                ring.RemoveAt(ear);
            }
            if (area < 0)
                result.Reverse();
            return result;
        }

        private static double Cross(Vector u, Vector v) => u.X * v.Y - u.Y * v.X;

        private static double Cross(Point a, Point b) => a.X * b.Y - a.Y * b.X;

        private static bool Inside(Point q, Point a, Point b, Point c) =>
            Cross(b - a, q - a) >= 0 && Cross(c - b, q - b) >= 0 && Cross(a - c, q - c) >= 0;
    }
}
