using System.Collections.Generic;

namespace CalvaRex.Common
{
    /// <summary>
    /// An item that can be clustered: its distance to another and the cluster both make.
    /// </summary>
    public interface IClusterDelegate<T>
    {
        double DistanceTo(T other);

        T MergeWith(T other);
    }

    /// <summary>
    /// Agglomerative clustering: the closest two clusters merge while they are nearer than the threshold.
    /// </summary>
    public class HierarchicalClustering<T> where T : IClusterDelegate<T>
    {
        private readonly List<T> clusters = new List<T>();

        public IEnumerable<T> Clusters => clusters;

        public void Run(List<T> items, double threshold)
        {
            clusters.Clear();
            clusters.AddRange(items);
            while (true)
            {
                int a = -1, b = -1;
                double min = threshold;
                for (int i = 0; i < clusters.Count; i++)
                {
                    for (int j = i + 1; j < clusters.Count; j++)
                    {
                        double d = clusters[i].DistanceTo(clusters[j]);
                        if (d < min)
                        {
                            min = d;
                            a = i;
                            b = j;
                        }
                    }
                }
                if (a < 0)
                {
                    return;
                }
                clusters[a] = clusters[a].MergeWith(clusters[b]);
                clusters.RemoveAt(b);
            }
        }
    }
}
