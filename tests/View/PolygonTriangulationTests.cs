/*
 * Triangulates an L-shaped hexagon of area 6 in both windings and checks that the index list gives
 * four triangles covering the area exactly once, each wound like the input.
 */
using System;
using System.Linq;
using System.Windows;
using CalvaRex.Drawer.View;
using Xunit;

namespace Drawer.Tests.View
{
    public class PolygonTriangulationTests
    {
        /// <summary>
        /// Half the cross product, positive when a, b, c turn counter-clockwise with y pointing up.
        /// </summary>
        private static double Area(Point a, Point b, Point c) => ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) / 2;

        [Fact]
        public void AnLShapeInEitherWindingIsCoveredOnceWoundAsItIs()
        {
            var l = new[] { new Point(0, 0), new Point(4, 0), new Point(4, 1), new Point(1, 1), new Point(1, 3), new Point(0, 3) };
            // The original L runs counter-clockwise, and its reverse runs clockwise.
            foreach (var polygon in new[] { l, l.Reverse().ToArray() })
            {
                var t = PolygonTriangulation.Triangulate(polygon);
                var areas = Enumerable.Range(0, t.Count / 3).Select(i => Area(polygon[t[3 * i]], polygon[t[3 * i + 1]], polygon[t[3 * i + 2]])).ToList();

                // A simple hexagon splits into 6 − 2 = 4 triangles, hence 12 indices.
                Assert.Equal(12, t.Count);
                // The L is a 4 × 1 bar plus a 1 × 2 upright, so its area is 6; overlaps or gaps
                // would change the sum.
                Assert.Equal(6, areas.Sum(Math.Abs), 9);
                Assert.All(areas, a => Assert.Equal(polygon == l, a > 0));
            }
        }
    }
}
