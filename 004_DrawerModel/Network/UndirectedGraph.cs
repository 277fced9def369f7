/*
 * Stores an undirected graph as lists of neighbours keyed by node, and records each node in the
 * order of its first use so that DFS starts from the earliest one; AddConnection fills both lists,
 * and the queries only read them.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalvaRex.Network
{
    /// <summary>
    /// Undirected graph; with parallel edges, a connection added twice counts twice.
    /// </summary>
    public class UndirectedGraph<T>
    {
        private readonly Dictionary<T, List<T>> adjacency = new Dictionary<T, List<T>>();
        private readonly List<T> nodes = new List<T>();
        private readonly bool parallelEdges;

        public UndirectedGraph(bool parallelEdges)
        {
            this.parallelEdges = parallelEdges;
        }

        public void AddConnection(T a, T b)
        {
            // A connection from a node to itself puts that node twice in its own list, so it
            // counts as two connections.
            if (parallelEdges || GetNumberOfConnections(a, b) == 0)
            {
                Neighbours(a).Add(b);
                Neighbours(b).Add(a);
            }
        }

        /// <summary>
        /// A node reached by repeated connections appears once here; an unknown node gives an empty
        /// sequence.
        /// </summary>
        public IEnumerable<T> GetAdjacentNodes(T node) => adjacency.TryGetValue(node, out var list) ? list.Distinct() : Enumerable.Empty<T>();

        public int GetNumberOfConnections(T a, T b) => adjacency.TryGetValue(a, out var list) ? list.Count(n => EqualityComparer<T>.Default.Equals(n, b)) : 0;

        /// <summary>
        /// Depth-first order of the nodes connected to the first node added.
        /// </summary>
        public IEnumerable<T> DFS()
        {
            var visited = new HashSet<T>();
            var stack = new Stack<T>(nodes.Take(1));
            while (stack.Count > 0)
            {
                T node = stack.Pop();
                if (visited.Add(node))
                {
                    yield return node;
                    // Neighbours are pushed in reverse so that they are popped in the order they
                    // were added; a node pushed twice is skipped at the visited check.
                    foreach (T next in Enumerable.Reverse(adjacency[node]).Where(n => !visited.Contains(n)))
                    {
                        stack.Push(next);
                    }
                }
            }
        }

        private List<T> Neighbours(T node)
        {
            if (!adjacency.TryGetValue(node, out var list))
            {
                adjacency[node] = list = new List<T>();
                nodes.Add(node);
            }
            return list;
        }
    }
}
