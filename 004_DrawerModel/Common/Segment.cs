using System;
using System.Windows.Media.Media3D;

namespace CalvaRex.Common
{
    /// <summary>
    /// Straight piece from Point1 to Point2, lengths in metres. Equality is by reference, so
    /// equal segments can be separate dictionary keys.
    /// </summary>
    public class Segment
    {
        public Segment()
        {
        }

        public Segment(Point3D point1, Point3D point2)
        {
            Point1 = point1;
            Point2 = point2;
        }

        public Point3D Point1 { get; set; }

        public Point3D Point2 { get; set; }

        /// <summary>
        /// Width of the member along this axis (m).
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Parts of the width on each side of the axis: Sx toward (Direction.Y, -Direction.X), on
        /// the right of Point1→Point2 seen from above, as the DXF plans draw it; Dx on the other side.
        /// </summary>
        public double SxHalfWidth { get; set; }

        public double DxHalfWidth { get; set; }

        public Vector3D Direction => Point2 - Point1;

        public double Length => Direction.Length;

        /// <summary>
        /// Plan angle of Point1→Point2 from the X axis, in radians (-π..π).
        /// </summary>
        public double Angle => Math.Atan2(Point2.Y - Point1.Y, Point2.X - Point1.X);

        public Point3D GetCenter() => Point3DHelper.Average(Point1, Point2);

        public Line ToLine() => new Line(Point1, Direction);

        /// <summary>
        /// A copy lengthened by delta in all, half at each end; a negative delta shortens it.
        /// </summary>
        public Segment Extend(double delta)
        {
            Vector3D u = Direction / Length * delta / 2;
            var s = (Segment)MemberwiseClone();
            s.Point1 = Point1 - u;
            s.Point2 = Point2 + u;
            return s;
        }

        /// <summary>
        /// Crossing point of the two segments in plan (ends included), on this segment; null
        /// when they do not meet or are parallel.
        /// </summary>
        public Point3D? Intersection2D(Segment other)
        {
            Vector3D r = Direction, s = other.Direction, q = other.Point1 - Point1;
            double d = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(d) < 1e-12)
            {
                return null;
            }
            double t = (q.X * s.Y - q.Y * s.X) / d, u = (q.X * r.Y - q.Y * r.X) / d;
            const double e = 1e-9;
            return t < -e || t > 1 + e || u < -e || u > 1 + e ? (Point3D?)null : Point1 + t * r;
        }

        /// <summary>
        /// Where the segment meets the plane; Point1 when it lies in it, null when it stays on one side.
        /// </summary>
        public Point3D? IntersectsPlane(Vector3D planeNormal, Point3D planePoint)
        {
            double d1 = Vector3D.DotProduct(Point1 - planePoint, planeNormal), d2 = Vector3D.DotProduct(Point2 - planePoint, planeNormal);
            if ((d1 > Point3DHelper.Eps && d2 > Point3DHelper.Eps) || (d1 < -Point3DHelper.Eps && d2 < -Point3DHelper.Eps))
            {
                return null;
            }
            return Math.Abs(d1 - d2) < 1e-12 ? Point1 : Point1 + d1 / (d1 - d2) * Direction;
        }

        /// <summary>
        /// Whether both segments lie on one straight line.
        /// </summary>
        public bool Collinear(Segment other)
        {
            Vector3D u = Direction / Length;
            return Vector3D.CrossProduct(u, other.Point1 - Point1).Length < Point3DHelper.Eps && Vector3D.CrossProduct(u, other.Point2 - Point1).Length < Point3DHelper.Eps;
        }
    }
}
