/*
 * Builds an undirected graph from triangles and checks that a diagonal shared by two triangles is
 * counted twice. It also checks that the depth-first walk from the first node reaches only that
 * node's face. Finally, following edges used by a single triangle traces that face's outline in
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using CalvaRex.Common;
using CalvaRex.Network;
using Xunit;

namespace Drawer.Tests.Common
{
    public class UndirectedGraphTests
    {
        [Fact]
        public void BoundaryEdgesOfOneFaceTraceItsOutline()
        {
            // A square face 0-1-2-3 as two triangles sharing the diagonal 0-2, and a second,
            // separate face 4-5-6.
            var graph = new UndirectedGraph<int>(true);
            foreach (var t in new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 }, new[] { 4, 5, 6 } })
            {
                graph.AddConnection(t[0], t[1]);
                graph.AddConnection(t[1], t[2]);
                graph.AddConnection(t[2], t[0]);
            }
            // Edge 2-0 was added by both square triangles, once as 2-0 and once as 0-2, giving a
            // count of 2.
            Assert.Equal(2, graph.GetNumberOfConnections(2, 0));

            // The walk IfcImport makes: from the first node, along edges used by one triangle only.
            var face = graph.DFS().ToArray();
            Assert.Equal(new[] { 0, 1, 2, 3 }, face.OrderBy(n => n));
            var perimeter = new List<int>();
            int node = face[0];
            do
            {
                perimeter.Add(node);
                var adjacents = graph.GetAdjacentNodes(node).ToArray();
                // The diagonal fails the count test, so the first qualifying neighbour is taken: 1
                // from 0, then 2, then 3.
                int next = adjacents.FirstIndex(o => !perimeter.Contains(o) && face.Contains(o) && graph.GetNumberOfConnections(node, o) == 1);
                // From 3, both neighbours 0 and 2 are already in the perimeter, so the start is
                // never re-entered and the walk stops here.
                if (next == -1)
                {
                    break;
                }
                node = adjacents[next];
            }
            while (node != face[0]);

            Assert.Equal(new[] { 0, 1, 2, 3 }, perimeter);
        }
    }
}
