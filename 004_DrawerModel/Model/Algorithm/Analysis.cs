using System;
using System.Windows.Media.Media3D;

namespace CalvaRex.Drawer.Model.Algorithm
{
    /// <summary>
    /// Sizes the connections of a project into a new, optimized one.
    /// </summary>
    public class Optimizer
    {
        public bool HorizontalAnalysis { get; set; }

        public Project OptimizedModel { get; private set; }

        public void Run(Project project)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Rigid motion of a storey: a turn of M radians about the centroid, then a shift (Vx, Vy).
    /// </summary>
    public class LevelShift
    {
        private readonly double vx, vy, m;
        private readonly Point3D centroid;

        public LevelShift(double vx, double vy, Point3D centroid, double m)
        {
            this.vx = vx;
            this.vy = vy;
            this.centroid = centroid;
            this.m = m;
        }

        /// <summary>
        /// The point moved by the storey motion scaled by factor.
        /// </summary>
        public Point3D GetShiftedPoint(Point3D p, double factor)
        {
            double cos = Math.Cos(m * factor), sin = Math.Sin(m * factor), x = p.X - centroid.X, y = p.Y - centroid.Y;
            return new Point3D(centroid.X + x * cos - y * sin + vx * factor, centroid.Y + x * sin + y * cos + vy * factor, p.Z);
        }
    }

    public class Sollecitations
    {
        public double TotalShearOnPlaneAbs { get; set; }

        public double TotalMomentumOnPlaneAbs { get; set; }

        /// <summary>
        /// Axial load on equal slices of the element length.
        /// </summary>
        public double[] PunctualAxialLoad { get; set; }
    }

    public class WallInfo
    {
        public Sollecitations Sollecitations { get; set; }
    }

    public class PillarInfo
    {
        public Sollecitations Sollecitations { get; set; }
    }

    public class FloorInfo
    {
        /// <summary>
        /// Storey motion; null when the floor does not move.
        /// </summary>
        public FloorMove Move { get; set; }
    }

    public class FloorMove
    {
        public double Vx { get; set; }

        public double Vy { get; set; }

        public double M { get; set; }
    }
}

namespace CalvaRex.Drawer.Model.Algorithm.LoadsCombinations
{
    public class LoadCombinationDescriptor
    {
        public int SortingIndex { get; set; }

        public string Name { get; set; }

        public string[] LoadNames { get; set; }

        /// <summary>
        /// One per load, in LoadNames order.
        /// </summary>
        public double[] Coefficients { get; set; }
    }
}
