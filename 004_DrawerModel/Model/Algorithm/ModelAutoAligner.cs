/*
 * Runs two passes over a project. The first snaps every Z of walls, pillars, beams and floors down
 * to a shared level. The second tests each wall end against every other wall at about the same
 * level. Walls are changed in place, one after another, so later tests see ends that have already
 * moved, and the outcome can depend on the order of the elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace CalvaRex.Drawer.Model.Algorithm
{
    /// <summary>
    /// Tidies an imported model: each Z within LevelTolerance above a lower one becomes that lower
    /// level, and a wall end that stops short of, or runs past, the axis of another wall
    /// at the same level is moved onto the crossing of the two axes.
    /// </summary>
    public class ModelAutoAligner
    {
        private const double LevelTolerance = 0.05;

        private const double EndTolerance = 0.3;

        public void Run(Project project)
        {
            AlignLevels(project);
            var walls = project.Elements.OfType<Wall>().ToList();
            foreach (var wall in walls)
                foreach (var other in walls.Where(w => w != wall && Math.Abs(w.Point1.Z - wall.Point1.Z) < LevelTolerance))
                {
                    SnapEnd(wall, true, other);
                    SnapEnd(wall, false, other);
                }
        }

        private void AlignLevels(Project project)
        {
            var levels = new List<double>();
            // A new level starts only when a Z exceeds that level's lowest value by more than
            // LevelTolerance: Z values 0, 0.03, 0.06 and 0.10 give levels 0 and 0.06, so 0.10
            // becomes 0.06.
            foreach (var z in AllPoints(project).Select(p => p.Z).OrderBy(z => z))
                if (levels.Count == 0 || z - levels.Last() > LevelTolerance)
                    levels.Add(z);
            // Last always finds a level because every snapped point was among those collected, so
            // AllPoints and the switch below must cover the same points.
            Func<Point3D, Point3D> snap = p => new Point3D(p.X, p.Y, levels.Last(l => l <= p.Z));
            foreach (var element in project.Elements)
                switch (element)
                {
                    case Wall w:
                        w.Point1 = snap(w.Point1); w.Point2 = snap(w.Point2); w.Point3 = snap(w.Point3); w.Point4 = snap(w.Point4);
                        w.ExtendedTopPoints = w.ExtendedTopPoints.Select(snap).ToList();
                        break;
                    case Pillar p:
                        p.Point1 = snap(p.Point1); p.Point2 = snap(p.Point2);
                        break;
                    case Beam b:
                        b.Point1 = snap(b.Point1); b.Point2 = snap(b.Point2);
                        break;
                    case Floor f:
                        f.Points = f.Points.Select(snap).ToList();
                        break;
                }
        }

        private static IEnumerable<Point3D> AllPoints(Project project) => project.Elements.SelectMany(e =>
            e is Wall w ? new[] { w.Point1, w.Point2, w.Point3, w.Point4 }.Concat(w.ExtendedTopPoints) :
            e is Pillar p ? new[] { p.Point1, p.Point2 } :
            e is Beam b ? new[] { b.Point1, b.Point2 } :
            e is Floor f ? f.Points : Enumerable.Empty<Point3D>());

        /// <summary>
        /// Moves the end of the wall (Point1 when first) onto the axis of the other wall, with the
        /// top point above it.
        /// </summary>
        private void SnapEnd(Wall wall, bool first, Wall other)
        {
            var end = first ? wall.Point1 : wall.Point2;
            var d = wall.Point2 - wall.Point1;
            var e = other.Point2 - other.Point1;
            var cross = d.X * e.Y - d.Y * e.X;
            // Parallel or collinear axes have no single crossing, so the wall is left alone.
            if (Math.Abs(cross) < 1e-9 * d.Length * e.Length)
                return;
            // t places the crossing along this wall and u along the other wall, as fractions of
            // their XY vectors.
            var t = ((other.Point1.X - wall.Point1.X) * e.Y - (other.Point1.Y - wall.Point1.Y) * e.X) / cross;
            var u = ((other.Point1.X - wall.Point1.X) * d.Y - (other.Point1.Y - wall.Point1.Y) * d.X) / cross;
            var crossing = new Point3D(wall.Point1.X + t * d.X, wall.Point1.Y + t * d.Y, end.Z);
            var move = crossing - end;
            // Example: a wall from (0,0) to (2.9,0) and another from (3,-1) to (3,1) give t of
            // about 1.034 and u of 0.5, so Point2 moves 0.1 to (3,0), while Point1 would have to
            // move 3 and stays; the u * e.Length test keeps the crossing within EndTolerance of
            // the other wall's span.
            if (move.Length < 1e-6 || move.Length > EndTolerance || u * e.Length < -EndTolerance || (u - 1) * e.Length > EndTolerance)
                return;
            var oldEnd = end;
            // ExtendedTopPoints with the old end's X and Y make the same move; oldEnd is captured
            // before the ends change.
            Func<Point3D, Point3D> follow = p => Math.Abs(p.X - oldEnd.X) < 1e-6 && Math.Abs(p.Y - oldEnd.Y) < 1e-6 ? p + move : p;
            if (first)
            {
                wall.Point1 = crossing;
                wall.Point3 += move;
            }
            else
            {
                wall.Point2 = crossing;
                wall.Point4 += move;
            }
            wall.ExtendedTopPoints = wall.ExtendedTopPoints.Select(follow).ToList();
        }
    }
}
