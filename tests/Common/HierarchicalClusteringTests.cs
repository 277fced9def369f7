using System.Collections.Generic;
using System.Linq;
using CalvaRex.Common;
using Xunit;

namespace Drawer.Tests.Common
{
    public class HierarchicalClusteringTests
    {
        /// <summary>
        /// Values on a line; the distance is that between the means.
        /// </summary>
        private class Group : IClusterDelegate<Group>
        {
            public List<double> Values = new List<double>();

            public double DistanceTo(Group other) => System.Math.Abs(Values.Average() - other.Values.Average());

            public Group MergeWith(Group other) => new Group { Values = Values.Concat(other.Values).ToList() };
        }

        [Fact]
        public void ClosestClustersMergeUntilTheThreshold()
        {
            var clustering = new HierarchicalClustering<Group>();
            // 1 and 1.05 merge first; 1.35 is then 0.325 from their mean and stays alone. 0.25
            // joins 0 and 0.1 once they merge (0.2 from their mean).
            clustering.Run(new[] { 0, 0.1, 0.25, 1, 1.05, 1.35 }.Select(v => new Group { Values = { v } }).ToList(), .3);

            var clusters = clustering.Clusters.Select(c => string.Join(" ", c.Values.OrderBy(v => v))).OrderBy(s => s).ToList();
            Assert.Equal(new[] { "0 0.1 0.25", "1 1.05", "1.35" }, clusters);
        }
    }
}
