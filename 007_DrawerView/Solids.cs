using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;

namespace CalvaRex.Drawer.View
{
    /// <summary>
    /// The solids of the elements, in metres: a wall is its outline made thick by its section,
    /// centred on its axis; a floor its outline made thick downwards; a beam or pillar a box of
    /// its section, centred on its axis.
    /// </summary>
    internal static class Solids
    {
        /// <summary>
        /// Size (m) of a section not yet chosen.
        /// </summary>
        private const double DefaultSize = 0.1;

        /// <summary>
        /// How far (m) details stand out of the element's faces, and the width of thin marks.
        /// </summary>
        private const double Proud = 0.01;

        /// <summary>
        /// The solid of the element; null for an element with no solid (loads, foundations) or a
        /// degenerate one.
        /// </summary>
        public static MeshGeometry3D Build(object element)
        {
            switch (element)
            {
                case Wall w when w.Length > 0:
                    var across = Across(w, 0);
                    var outline = new[] { w.Point1, w.Point2 }.Concat(w.GetRoofPoints().Reverse());
                    return Prism(outline.Select(p => p - across / 2).ToList(), across);
                case Floor f when f.Points.Count > 2:
                    var section = f.FloorSection;
                    var thickness = section is FloorSectionXlam x ? x.Xlam.LayersTotalThickness : section is FloorSectionBeams beams ? beams.Height : 0;
                    return Prism(f.Points, f.GetFloorNormal() * -thickness / 1000);
                case Beam b when b.Length > 0:
                    return Bar(b.Point1, b.Point2, b.LinearSection);
                case Pillar p when p.Height != 0:
                    return Bar(p.Point1, p.Point2, p.LinearSection);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The details shown on the element, each a little proud of its faces: the internal studs
        /// of a framework wall and the panel joints of an xlam wall (wallDetails), the joists of a
        /// joist floor (floorBeams); null for none.
        /// </summary>
        public static MeshGeometry3D Details(object element, bool floorBeams, bool wallDetails)
        {
            var mesh = new MeshGeometry3D();
            if (wallDetails && element is Wall w && w.Length > 0)
            {
                var along = (w.Point2 - w.Point1) / w.Length;
                var panel = (w.WallSection as WallSectionXlam)?.Joint?.PanelBase / 1000 ?? 0;
                var marks = panel > 0 ? Enumerable.Range(1, (int)Math.Ceiling(w.Length / panel) - 1).Select(i => (At: i * panel, Half: Proud))
                    : WallVerificationHelper.EnumerateInternalPillarPositions(w).Select(x => (At: x, Half: Math.Max(Proud, ((WallSectionFramework)w.WallSection).Framework.BmontInt / 2000)));
                foreach (var (at, half) in marks)
                {
                    var p = w.Point1 + along * at;
                    Box(p, p + new Vector3D(0, 0, WallVerificationHelper.GetPillarHeight(w, at) / 1000), Across(w, Proud) / 2, along * half, mesh);
                }
            }
            if (floorBeams && element is Floor f && f.Points.Count > 2 && f.FloorSection is FloorSectionBeams s && !(s is FloorSectionLaminar) && s.Height > 0)
            {
                var down = f.GetFloorNormal() * -s.Height / 2000;
                foreach (var joist in f.EnumerateFloorBeams(s.Width / 1000))
                {
                    var side = Vector3D.CrossProduct(joist.Point2 - joist.Point1, down);
                    Box(joist.Point1 + down, joist.Point2 + down, down * (1 + Proud / down.Length), side * s.Base / 2000 / side.Length, mesh);
                }
            }
            return mesh.Positions.Count > 0 ? mesh : null;
        }

        /// <summary>
        /// A double arrow along the main (external) layers of an xlam wall or floor, as the DXF
        /// export draws it: on a wall upright or along it through its middle, on a floor along the
        /// floor direction (turned by 90 degrees unless the external layers run across it) through
        /// the middle of its outline; null for other elements.
        /// </summary>
        public static MeshGeometry3D XlamArrow(object element)
        {
            if (element is Wall w && w.WallSection is WallSectionXlam wx && w.Length > 0)
            {
                var along = w.Point2 - w.Point1;
                var height = w.GetWallAverageHeight();
                var middle = w.Point1 + along / 2 + new Vector3D(0, 0, height / 2);
                var half = XlamProperties.IsExternalVertical(wx) ? new Vector3D(0, 0, height * 0.4) : along * 0.4;
                return Arrow(middle - half, middle + half, Across(w, Proud) / 2);
            }
            if (element is Floor f && f.FloorSection is FloorSectionXlam fx && f.Points.Count > 2)
            {
                var angle = (f.Direction + (XlamProperties.IsExternalVertical(fx) ? 0 : 90)).ToRadians();
                var direction = new Vector3D(Math.Cos(angle), Math.Sin(angle), 0);
                var centre = new Point3D(f.Points.Average(p => p.X), f.Points.Average(p => p.Y), f.Points.Average(p => p.Z));
                var t = f.Points.Select(p => Vector3D.DotProduct(p - centre, direction)).ToList();
                var normal = f.GetFloorNormal();
                var axis = GeometryHelper.ProjectSegmentAlongZOnPlane(f.Origin, normal, new Segment(centre + direction * t.Min() * 0.8, centre + direction * t.Max() * 0.8));
                var half = normal * fx.Xlam.LayersTotalThickness / 2000;
                return Arrow(axis.Point1 - half, axis.Point2 - half, half + normal * Proud);
            }
            return null;
        }

        /// <summary>
        /// The name written upright over the point, facing south, the given height (m) tall; null
        /// for an empty name.
        /// </summary>
        public static GeometryModel3D Label(string text, Point3D at, double height)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var glyphs = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 1, Brushes.Black, 1).BuildGeometry(new Point());
            var x = new Vector3D(height * glyphs.Bounds.Width / glyphs.Bounds.Height / 2, 0, 0);
            var z = new Vector3D(0, 0, height);
            var mesh = new MeshGeometry3D
            {
                Positions = { at - x, at + x, at + x + z, at - x + z },
                TriangleIndices = { 0, 1, 2, 0, 2, 3 },
                TextureCoordinates = { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(0, 0) }
            };
            var material = new DiffuseMaterial(new DrawingBrush(new GeometryDrawing(Brushes.Black, null, glyphs)));
            return new GeometryModel3D(mesh, material) { BackMaterial = material };
        }

        /// <summary>
        /// Small cubes (m wide) round the points.
        /// </summary>
        public static MeshGeometry3D Markers(IEnumerable<Point3D> points, double size)
        {
            var mesh = new MeshGeometry3D();
            var (x, y, z) = (new Vector3D(size / 2, 0, 0), new Vector3D(0, size / 2, 0), new Vector3D(0, 0, size / 2));
            foreach (var p in points)
                Box(p - z, p + z, x, y, mesh);
            return mesh;
        }

        /// <summary>
        /// Across a wall, its thickness plus twice the margin (m) long.
        /// </summary>
        private static Vector3D Across(Wall w, double margin)
        {
            var across = new Vector3D(w.Point1.Y - w.Point2.Y, w.Point2.X - w.Point1.X, 0);
            return across * ((w.WallSection is WallSectionFramework framework ? framework.Framework.FrameworkDepth / 1000
                : w.WallSection is WallSectionXlam xlam ? xlam.Xlam.LayersTotalThickness / 1000 : DefaultSize) + 2 * margin) / across.Length;
        }

        /// <summary>
        /// A shaft from a to b, in the plane across the half depth, with heads at both ends.
        /// </summary>
        private static MeshGeometry3D Arrow(Point3D a, Point3D b, Vector3D depth)
        {
            var mesh = new MeshGeometry3D();
            var u = b - a;
            var side = Vector3D.CrossProduct(depth, u);
            side /= side.Length;
            Box(a, b, depth, side * 2 * Proud, mesh);
            foreach (var (end, back) in new[] { (a, u), (b, -u) })
                foreach (var sign in new[] { -1, 1 })
                {
                    var barb = back * 0.1 * Math.Cos(Math.PI / 6) + side * sign * u.Length * 0.1 * Math.Sin(Math.PI / 6);
                    var width = Vector3D.CrossProduct(depth, barb);
                    Box(end, end + barb, depth, width * 2 * Proud / width.Length, mesh);
                }
            return mesh;
        }

        private static MeshGeometry3D Bar(Point3D p1, Point3D p2, LinearSection section)
        {
            var axis = p2 - p1;
            var u = Vector3D.CrossProduct(axis, new Vector3D(0, 0, 1));
            if (u.Length < 1e-9)
                u = new Vector3D(1, 0, 0);
            var v = Vector3D.CrossProduct(u, axis);
            u *= (section?.Base / 1000 ?? DefaultSize) / 2 / u.Length;
            v *= (section?.Height / 1000 ?? DefaultSize) / 2 / v.Length;
            return Box(p1, p2, u, v, new MeshGeometry3D());
        }

        /// <summary>
        /// Adds to the mesh the box from p1 to p2 whose section spans the half vectors u and v.
        /// </summary>
        private static MeshGeometry3D Box(Point3D p1, Point3D p2, Vector3D u, Vector3D v, MeshGeometry3D mesh) =>
            Prism(new[] { p1 - u - v, p1 + u - v, p1 + u + v, p1 - u + v }, p2 - p1, mesh);

        /// <summary>
        /// The solid swept by the plane polygon along the offset, added to the mesh.
        /// </summary>
        private static MeshGeometry3D Prism(IList<Point3D> ring, Vector3D offset, MeshGeometry3D mesh = null)
        {
            var n = ring.Normal();
            var ax = new[] { n.X, n.Y, n.Z }.Select(System.Math.Abs).ToArray();
            var flat = ring.Select(p => ax[2] >= ax[0] && ax[2] >= ax[1] ? new Point(p.X, p.Y) : ax[1] >= ax[0] ? new Point(p.X, p.Z) : new Point(p.Y, p.Z));
            var cap = PolygonTriangulation.Triangulate(flat.ToList());
            mesh = mesh ?? new MeshGeometry3D();
            foreach (var shift in new[] { new Vector3D(), offset })
            {
                var start = mesh.Positions.Count;
                foreach (var p in ring)
                    mesh.Positions.Add(p + shift);
                foreach (var i in cap)
                    mesh.TriangleIndices.Add(start + i);
            }
            for (int i = 0; i < ring.Count; i++)
            {
                var start = mesh.Positions.Count;
                Point3D a = ring[i], b = ring[(i + 1) % ring.Count];
                foreach (var p in new[] { a, b, b + offset, a + offset })
                    mesh.Positions.Add(p);
                foreach (var k in new[] { 0, 1, 2, 0, 2, 3 })
                    mesh.TriangleIndices.Add(start + k);
            }
            return mesh;
        }
    }
}
