using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace CalvaRex.Common
{
    /// <summary>
    /// Infinite straight line through Point along Direction.
    /// </summary>
    public class Line
    {
        public Line(Point3D point, Vector3D direction)
        {
            Point = point;
            Direction = direction;
        }

        /// <summary>
        /// Horizontal line at a plan angle (radians) from the X axis.
        /// </summary>
        public Line(Point3D point, double angle)
            : this(point, new Vector3D(Math.Cos(angle), Math.Sin(angle), 0))
        {
        }

        public Point3D Point { get; set; }

        public Vector3D Direction { get; set; }

        /// <summary>
        /// Turns the direction in plan by angle radians (anticlockwise).
        /// </summary>
        public void AddAngle(double angle)
        {
            Vector3D d = Direction;
            Direction = new Vector3D(d.X * Math.Cos(angle) - d.Y * Math.Sin(angle), d.X * Math.Sin(angle) + d.Y * Math.Cos(angle), d.Z);
        }

        /// <summary>
        /// Segment of the given length along the direction, centred on point.
        /// </summary>
        public Segment ToSegment(double length, Point3D point)
        {
            Vector3D half = Direction / Direction.Length * length / 2;
            return new Segment(point - half, point + half);
        }

        /// <summary>
        /// Chords of the line inside or on the polygon in plan, in the order of the direction.
        /// </summary>
        public IEnumerable<Segment> GetIntersections2D(IList<Point3D> polygon) =>
            Point3DHelper.Clip(polygon, Point, Direction, double.NegativeInfinity, double.PositiveInfinity, 2);
    }
}
