using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model;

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
        /// The solid of the element; null for an element with no solid (loads, foundations) or a
        /// degenerate one.
        /// </summary>
        public static MeshGeometry3D Build(object element)
        {
            switch (element)
            {
                case Wall w when w.Length > 0:
                    var along = w.Point2 - w.Point1;
                    var across = new Vector3D(-along.Y, along.X, 0);
                    across *= (w.WallSection is WallSectionFramework framework ? framework.Framework.FrameworkDepth / 1000
                        : w.WallSection is WallSectionXlam xlam ? xlam.Xlam.LayersTotalThickness / 1000 : DefaultSize) / across.Length;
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

        private static MeshGeometry3D Bar(Point3D p1, Point3D p2, LinearSection section)
        {
            var axis = p2 - p1;
            var u = Vector3D.CrossProduct(axis, new Vector3D(0, 0, 1));
            if (u.Length < 1e-9)
                u = new Vector3D(1, 0, 0);
            var v = Vector3D.CrossProduct(u, axis);
            u *= (section?.Base / 1000 ?? DefaultSize) / 2 / u.Length;
            v *= (section?.Height / 1000 ?? DefaultSize) / 2 / v.Length;
            return Prism(new[] { p1 - u - v, p1 + u - v, p1 + u + v, p1 - u + v }, axis);
        }

        /// <summary>
        /// The solid swept by the plane polygon along the offset.
        /// </summary>
        private static MeshGeometry3D Prism(IList<Point3D> ring, Vector3D offset)
        {
            var n = ring.Normal();
            var ax = new[] { n.X, n.Y, n.Z }.Select(System.Math.Abs).ToArray();
            var flat = ring.Select(p => ax[2] >= ax[0] && ax[2] >= ax[1] ? new Point(p.X, p.Y) : ax[1] >= ax[0] ? new Point(p.X, p.Z) : new Point(p.Y, p.Z));
            var cap = PolygonTriangulation.Triangulate(flat.ToList());
            var mesh = new MeshGeometry3D();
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
