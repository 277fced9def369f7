using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model.Algorithm;

namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// Measures of the model elements, in metres.
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// Mean height of the wall: its face area over its length.
        /// </summary>
        public static double GetWallAverageHeight(this Wall wall) => GetWallArea(wall) / wall.Length;

        /// <summary>
        /// Area (m²) of the wall face, under the top outline.
        /// </summary>
        public static double GetWallArea(Wall wall)
        {
            var top = wall.GetRoofPoints().Select(p => Tuple.Create(wall.Point1.DistanceTo2D(p), p.Z - wall.Point1.Z));
            return top.Pairs(false).Sum(t => (t.Item2.Item1 - t.Item1.Item1) * (t.Item1.Item2 + t.Item2.Item2) / 2);
        }

        /// <summary>
        /// True area (m²) of the floor polygon, sloped or not.
        /// </summary>
        public static double GetFloorArea(Floor floor)
        {
            var sum = new Vector3D();
            var points = floor.Points;
            for (int i = 0; i < points.Count; i++)
                sum += Vector3D.CrossProduct((Vector3D)points[i], (Vector3D)points[(i + 1) % points.Count]);
            return sum.Length / 2;
        }

        /// <summary>
        /// Axes of the joists or strips that fill the floor along its Direction: the outline is cut
        /// into strips width (m) wide across that direction, the last one narrower, and each strip
        /// gives its chords through the outline at its centre line, lying on the floor plane.
        /// </summary>
        public static IEnumerable<Segment> EnumerateFloorBeams(this Floor floor, double width)
        {
            if (width <= 0)
                yield break;
            var direction = new Vector3D(Math.Cos(floor.Direction.ToRadians()), Math.Sin(floor.Direction.ToRadians()), 0);
            var across = new Vector3D(-direction.Y, direction.X, 0);
            var plan = floor.Points.Select(p => p.ToZetaZero()).ToList();
            var offsets = plan.Select(p => Vector3D.DotProduct((Vector3D)p, across)).ToList();
            double min = offsets.Min(), max = offsets.Max();
            var normal = floor.GetFloorNormal();
            for (double start = min; start < max - 1e-6; start += width)
            {
                var stripWidth = Math.Min(width, max - start);
                var line = new Line((Point3D)(across * (start + stripWidth / 2)), direction);
                foreach (var chord in line.GetIntersections2D(plan))
                {
                    var beam = ProjectSegmentAlongZOnPlane(floor.Origin, normal, chord);
                    beam.Width = stripWidth;
                    yield return beam;
                }
            }
        }

        /// <summary>
        /// The segment moved vertically onto the plane.
        /// </summary>
        public static Segment ProjectSegmentAlongZOnPlane(Point3D planePoint, Vector3D planeNormal, Segment s)
        {
            Func<Point3D, Point3D> project = p => new Point3D(p.X, p.Y,
                planePoint.Z - (planeNormal.X * (p.X - planePoint.X) + planeNormal.Y * (p.Y - planePoint.Y)) / planeNormal.Z);
            return new Segment(project(s.Point1), project(s.Point2));
        }

        /// <summary>
        /// The parts of s, a support line of floor over a wall based at z, that no other floor
        /// takes first: where another floor lies between z and s, the wall stops under it.
        /// </summary>
        public static IEnumerable<Segment> FilterSegmentUsedByOtherFloors(Project project, Floor floor, Segment s, double z)
        {
            var flat = new Segment(s.Point1.ToZetaZero(), s.Point2.ToZetaZero());
            var length = flat.Length;
            Func<Point3D, double> at = p => Vector3D.DotProduct(p.ToZetaZero() - flat.Point1, flat.Point2 - flat.Point1) / (length * length);
            var free = new List<Tuple<double, double>> { Tuple.Create(0d, 1d) };
            foreach (var other in project.Elements.OfType<Floor>().Where(f => f != floor))
                foreach (var part in other.Points.Select(p => p.ToZetaZero()).ToList().GetIntersection2D(flat))
                {
                    var mid = Point3DHelper.Average(part.Point1, part.Point2);
                    var otherZ = other.GetZ(mid.X, mid.Y);
                    var sZ = s.Point1.Z + (s.Point2.Z - s.Point1.Z) * at(mid);
                    if (otherZ <= z + BaseElement.Tolerance || otherZ >= sZ - BaseElement.Tolerance)
                        continue;
                    double a = Math.Min(at(part.Point1), at(part.Point2)), b = Math.Max(at(part.Point1), at(part.Point2));
                    free = free.SelectMany(f => new[] { Tuple.Create(f.Item1, Math.Min(f.Item2, a)), Tuple.Create(Math.Max(f.Item1, b), f.Item2) })
                        .Where(f => (f.Item2 - f.Item1) * length > 1e-3).ToList();
                }
            return free.Select(f => new Segment(s.Point1 + (s.Point2 - s.Point1) * f.Item1, s.Point1 + (s.Point2 - s.Point1) * f.Item2));
        }

        /// <summary>
        /// Distance from p to the segment a-b.
        /// </summary>
        internal static double DistanceToSegment(Point3D p, Point3D a, Point3D b)
        {
            var ab = b - a;
            var t = ab.LengthSquared > 0 ? Math.Max(0, Math.Min(1, Vector3D.DotProduct(p - a, ab) / ab.LengthSquared)) : 0;
            return (p - (a + t * ab)).Length;
        }
    }
}
