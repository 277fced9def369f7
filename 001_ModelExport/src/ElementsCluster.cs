/*
 * Groups walls into clusters that lie in nearly the same plane. A cluster starts from one wall,
 * which gives it a normal and a centroid taken from the wall's midpoint. DistanceTo scores two
 * clusters by the gap between their planes plus a penalty for the angle between their normals.
 * MergeWith joins two clusters into a new one and rebuilds the centroid and normal from all of the
 * walls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model;

namespace ModelExport
{
    public class ElementsCluster: IClusterDelegate<ElementsCluster>
    {
        public List<Wall> Walls { get; set; } = new List<Wall>();

        public ElementsCluster(Wall w)
        {
            // The normal is built from both wall ends and from Point1 offset by 2.0 on
            // Dimension3D.Z. MergeWith repeats this formula for each wall.
            Normal = Point3DHelper.Normal(w.Point1, w.Point2, Point3DHelper.Add(w.Point1, 2.0, Dimension3D.Z));
            Centroid = Point3DHelper.ToZetaZero(Point3DHelper.Average(w.Point1, w.Point2));
            Walls.Add(w);
        }

        public ElementsCluster()
        {
        }

        public Vector3D Normal { get; set; }

        public Point3D Centroid { get; set; }

        public double DistanceTo(ElementsCluster other)
        {
            if (this == other)
            {
                return 0;
            }

            // The centroid offset is projected on this cluster's normal only, so a.DistanceTo(b)
            // and b.DistanceTo(a) can differ.
            double planeDistance = Point3DHelper.Abs(Vector3D.DotProduct(other.Centroid - Centroid, Normal)); // distance between the planes.

            double angle = Vector3D.AngleBetween(Normal, other.Normal);
            // Angles above 90 fold back, so opposite normals count as parallel; for example, 150
            // becomes 30.
            angle = angle > 90 ? 180 - angle : angle;

            // Each 15 degrees adds 0.2, so a folded angle of 30 adds 0.4 to the plane gap.
            return planeDistance + (angle / 15.0) * 0.2; // angle part also increase the distance.
        }

        public ElementsCluster MergeWith(ElementsCluster other)
        {
            ElementsCluster merged = new ElementsCluster() { Walls = Walls.Concat(other.Walls).ToList() };

            // This is a running mean of wall midpoints in which each step sets Z to 0. Midpoints
            // at X 0, 2 and 4 give 1 after two walls, then (1*2+4)/3 = 2. With a single wall the
            // seed midpoint is kept as it is. First throws if neither cluster has walls.
            merged.Centroid = merged.Walls.Skip(1).Select(w => Point3DHelper.Average(w.Point1, w.Point2))
                .Aggregate(Tuple.Create(Point3DHelper.Average(merged.Walls.First().Point1, merged.Walls.First().Point2), 1),
                (ave, p) => Tuple.Create(
                    new Point3D((ave.Item1.X* ave.Item2 + p.X) / (ave.Item2 + 1), (ave.Item1.Y * ave.Item2 + p.Y) / (ave.Item2 + 1), 0),
                    ave.Item2 + 1)).Item1;

            IEnumerable<Vector3D> normals = merged.Walls.Select(w => Point3DHelper.Normal(w.Point1, w.Point2, Point3DHelper.Add(w.Point1, 2.0, Dimension3D.Z)));
            Vector3D sum = normals.First();

            foreach(Vector3D v in normals.Skip(1))
            {
                Vector3D n = v;
                // A normal more than 90 degrees from the running sum is flipped, so walls drawn in
                // opposite directions add up instead of cancelling.
                if (Vector3D.AngleBetween(sum, n) > 90)
                {
                    n.Negate();
                }
                sum = Vector3D.Add(sum, n);
            }
            sum.Normalize();

            merged.Normal = sum;

            return merged;

        }
    }
}
