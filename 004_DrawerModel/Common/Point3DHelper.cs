using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace CalvaRex.Common
{
    /// <summary>
    /// Axis of a point coordinate; Depth is the vertical axis, like Z.
    /// </summary>
    public enum Dimension3D
    {
        Y = 1,
        Z,
        Depth = Z,
    }

    /// <summary>
    /// Geometry of model points. Lengths are in metres.
    /// </summary>
    public static class Point3DHelper
    {
        /// <summary>
        /// Geometric tolerance in metres: points closer than this to a line, an edge or a plane lie on it.
        /// </summary>
        internal const double Eps = 1e-4;

        private const int StandardPrecision = 3;

        /// <summary>
        /// Unit normal of the plane through the three points.
        /// </summary>
        public static Vector3D Normal(Point3D p1, Point3D p2, Point3D p3)
        {
            Vector3D n = Vector3D.CrossProduct(p2 - p1, p3 - p1);
            n.Normalize();
            return n;
        }

        /// <summary>
        /// Unit normal of the polygon plane (Newell's method); the zero vector for a degenerate polygon.
        /// </summary>
        public static Vector3D Normal(this IList<Point3D> polygon)
        {
            var n = new Vector3D();
            for (int i = 0; i < polygon.Count; i++)
            {
                Point3D a = polygon[i], b = polygon[(i + 1) % polygon.Count];
                n += new Vector3D((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            return n.Length > 0 ? n / n.Length : n;
        }

        public static Point3D Add(this Point3D p, double d, Dimension3D dimension) =>
            dimension == Dimension3D.Y ? new Point3D(p.X, p.Y + d, p.Z) : new Point3D(p.X, p.Y, p.Z + d);

        /// <summary>
        /// p + d·v; v is not normalised.
        /// </summary>
        public static Point3D Add(this Point3D p, double d, Vector3D v) => p + d * v;

        public static Point3D Average(Point3D a, Point3D b) => new Point3D((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);

        public static Point3D ToZetaZero(this Point3D p) => new Point3D(p.X, p.Y, 0);

        public static Point3D ToZ(this Point3D p, double z) => new Point3D(p.X, p.Y, z);

        public static Point3D FromPoint(this Point p) => new Point3D(p.X, p.Y, 0);

        public static double Abs(double v) => Math.Abs(v);

        public static double Square(double v) => v * v;

        public static double ToRadians(this double degrees) => degrees * Math.PI / 180;

        public static double ToDegrees(this double radians) => radians * 180 / Math.PI;

        public static double RoundToStandardPrecision(double v) => Math.Round(v, StandardPrecision);

        public static Point3D RoundToStandardPrecision(this Point3D p) => p.Round(StandardPrecision);

        public static Point3D Round(this Point3D p, int digits) => new Point3D(Math.Round(p.X, digits), Math.Round(p.Y, digits), Math.Round(p.Z, digits));

        public static bool RoundEquals(this Point3D p, Point3D q, int digits) => p.Round(digits) == q.Round(digits);

        public static double DistanceTo(Point3D a, Point3D b) => (b - a).Length;

        /// <summary>
        /// Distance in plan, Z ignored.
        /// </summary>
        public static double DistanceTo2D(this Point3D a, Point3D b) => Math.Sqrt(Square(b.X - a.X) + Square(b.Y - a.Y));

        public static bool CheckCoplanarity(List<Point3D> points)
        {
            Vector3D n = points.Normal();
            return points.All(p => Math.Abs(Vector3D.DotProduct(p - points[0], n)) < 1e-3);
        }

        /// <summary>
        /// Whether the point lies inside the polygon (sloped or not), seen along the polygon
        /// normal; a point on the outline counts as inside when border is true.
        /// </summary>
        public static bool IsPointInsidePolygon3D(IList<Point3D> polygon, Point3D point, bool border)
        {
            int axis = DominantAxis(polygon.Normal());
            int where = Locate(polygon.Select(p => Flat(p, axis)).ToList(), Flat(point, axis));
            return where > 0 || (border && where == 0);
        }

        /// <summary>
        /// Null when the line is parallel to the plane.
        /// </summary>
        public static Point3D? LinePlaneIntersection(Line line, Point3D planePoint, Vector3D planeNormal)
        {
            double d = Vector3D.DotProduct(planeNormal, line.Direction);
            if (Math.Abs(d) < 1e-12)
            {
                return null;
            }
            return line.Point + Vector3D.DotProduct(planeNormal, planePoint - line.Point) / d * line.Direction;
        }

        public static IEnumerable<Point3D> SortAlongVector(this IEnumerable<Point3D> points, Vector3D direction) =>
            points.OrderBy(p => Vector3D.DotProduct((Vector3D)p, direction));

        /// <summary>
        /// Orders the top outline of a wall with base p1-p2 from the end above p2 back to the end
        /// above p1. Points at the same place along the wall (a vertical step) follow the one
        /// nearest in height to the previous point. Null when the points do not reach both ends.
        /// </summary>
        public static IEnumerable<Point3D> SortWallTopPoints(this IEnumerable<Point3D> top, Point3D p1, Point3D p2)
        {
            Vector3D u = p2.ToZetaZero() - p1.ToZetaZero();
            double length = u.Length;
            u /= length;
            var rest = top.Where(p => p.Z > Math.Max(p1.Z, p2.Z) + Eps).Select(p => Tuple.Create(p, Vector3D.DotProduct(p - p1, u))).ToList();
            if (rest.Count < 2 || Math.Abs(rest.Max(t => t.Item2) - length) > 0.01 || Math.Abs(rest.Min(t => t.Item2)) > 0.01)
            {
                return null;
            }

            var result = new List<Point3D>();
            Point3D last = p2;
            while (rest.Count > 0)
            {
                double s = rest.Max(t => t.Item2);
                var next = rest.Where(t => s - t.Item2 < Eps).OrderBy(t => Math.Abs(t.Item1.Z - last.Z)).First();
                rest.Remove(next);
                result.Add(last = next.Item1);
            }
            return result;
        }

        /// <summary>
        /// v rotated by angle (radians, right-handed) about axis.
        /// </summary>
        public static Vector3D RotateOnAxes(this Vector3D v, Vector3D axis, double angle)
        {
            axis.Normalize();
            return v * Math.Cos(angle) + Vector3D.CrossProduct(axis, v) * Math.Sin(angle) + axis * Vector3D.DotProduct(axis, v) * (1 - Math.Cos(angle));
        }

        /// <summary>
        /// Parts of s lying on the polygon: none unless both ends are within 1 cm of the polygon
        /// plane; the outline counts as on it.
        /// </summary>
        public static IEnumerable<Segment> GetIntersection3D(this IList<Point3D> polygon, Segment s)
        {
            Vector3D n = polygon.Normal();
            if (Math.Abs(Vector3D.DotProduct(s.Point1 - polygon[0], n)) > 0.01 || Math.Abs(Vector3D.DotProduct(s.Point2 - polygon[0], n)) > 0.01)
            {
                return Enumerable.Empty<Segment>();
            }
            return Clip(polygon, s.Point1, s.Direction, 0, 1, DominantAxis(n));
        }

        /// <summary>
        /// Parts of s that lie inside or on the polygon in plan.
        /// </summary>
        public static IEnumerable<Segment> GetIntersection2D(this IList<Point3D> polygon, Segment s) => Clip(polygon, s.Point1, s.Direction, 0, 1, 2);

        /// <summary>
        /// Parts of the line p + t·d, from t0 to t1, lying inside or on the polygon, seen along
        /// the axis dropped (0 = X, 1 = Y, 2 = Z).
        /// </summary>
        internal static IEnumerable<Segment> Clip(IList<Point3D> polygon, Point3D p, Vector3D d, double t0, double t1, int axis) =>
            Clip(polygon.Select(q => Flat(q, axis)).ToList(), Flat(p, axis), Flat(p + d, axis) - Flat(p, axis), t0, t1)
                .Select(t => new Segment(p + t.Item1 * d, p + t.Item2 * d)).ToList();

        /// <summary>
        /// Parameter intervals of origin + t·dir, from t0 to t1, inside or on the polygon, which
        /// may be closed by repeating its first point or not.
        /// </summary>
        internal static List<Tuple<double, double>> Clip(IList<Point> poly, Point origin, Vector dir, double t0, double t1)
        {
            var result = new List<Tuple<double, double>>();
            double length = dir.Length;
            if (length < 1e-12)
            {
                return result;
            }

            // Parameters where the line meets a vertex or crosses an edge, plus the ends.
            var side = poly.Select(q => Vector.CrossProduct(dir, q - origin) / length).ToList();
            var ts = new List<double> { t0, t1 };
            for (int i = 0; i < poly.Count; i++)
            {
                int j = (i + 1) % poly.Count;
                if (Math.Abs(side[i]) < Eps)
                {
                    ts.Add(Vector.Multiply(poly[i] - origin, dir) / (length * length));
                }
                else if (side[i] * side[j] < 0 && Math.Abs(side[j]) >= Eps)
                {
                    Point x = poly[i] + (poly[j] - poly[i]) * (side[i] / (side[i] - side[j]));
                    ts.Add(Vector.Multiply(x - origin, dir) / (length * length));
                }
            }
            ts = ts.Where(t => t >= t0 && t <= t1 && !double.IsInfinity(t)).OrderBy(t => t).ToList();

            // Consecutive parameters bound a part inside when their midpoint is; touching parts are joined.
            for (int i = 0; i + 1 < ts.Count; i++)
            {
                if ((ts[i + 1] - ts[i]) * length < Eps || Locate(poly, origin + dir * ((ts[i] + ts[i + 1]) / 2)) < 0)
                {
                    continue;
                }
                if (result.Count > 0 && (ts[i] - result[result.Count - 1].Item2) * length < Eps)
                {
                    result[result.Count - 1] = Tuple.Create(result[result.Count - 1].Item1, ts[i + 1]);
                }
                else
                {
                    result.Add(Tuple.Create(ts[i], ts[i + 1]));
                }
            }
            return result;
        }

        private static int DominantAxis(Vector3D n) =>
            Math.Abs(n.Z) >= Math.Abs(n.X) && Math.Abs(n.Z) >= Math.Abs(n.Y) ? 2 : Math.Abs(n.Y) >= Math.Abs(n.X) ? 1 : 0;

        private static Point Flat(Point3D p, int axis) => axis == 2 ? new Point(p.X, p.Y) : axis == 1 ? new Point(p.X, p.Z) : new Point(p.Y, p.Z);

        /// <summary>
        /// 1 inside the polygon, 0 on its outline, -1 outside.
        /// </summary>
        private static int Locate(IList<Point> poly, Point q)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                Point a = poly[i], b = poly[j];
                Vector ab = b - a;
                double t = ab.LengthSquared > 0 ? Math.Max(0, Math.Min(1, Vector.Multiply(q - a, ab) / ab.LengthSquared)) : 0;
                if ((q - (a + ab * t)).Length < Eps)
                {
                    return 0;
                }
                if ((a.Y > q.Y) != (b.Y > q.Y) && q.X < a.X + ab.X * (q.Y - a.Y) / ab.Y)
                {
                    inside = !inside;
                }
            }
            return inside ? 1 : -1;
        }
    }
}
