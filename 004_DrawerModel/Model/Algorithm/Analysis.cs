using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using CalvaRex.Drawer.Model.Algorithm.LoadsCombinations;
using CalvaRex.Drawer.Model.Data;

namespace CalvaRex.Drawer.Model.Algorithm
{
    /// <summary>
    /// Sizes the wall connections of a copy of the project: for each wall, the first catalogue
    /// connection of its kind (on the foundation or between storeys), with the fewest anchors or
    /// the widest spacing, under which every combination of the analysis passes. The copy comes
    /// validated, as its annotation tells. When none passes, the strongest candidate is kept.
    /// </summary>
    public class Optimizer
    {
        private const int MaxAnchors = 4;

        public bool HorizontalAnalysis { get; set; }

        public Project OptimizedModel { get; private set; }

        public void Run(Project project)
        {
            var copy = ModelCopy.Copy(project);
            var analysis = new StructuralAnalysis(copy, HorizontalAnalysis ? SeismicMethod.LateralForce : SeismicMethod.None, false);
            analysis.Run(new ParallelOptions());
            var templates = DataRoot.Instance.Templates;
            var ground = copy.Elements.OfType<Wall>().Select(w => w.Point1.Z).DefaultIfEmpty(0).Min();
            foreach (var wall in copy.Elements.OfType<Wall>())
            {
                var interFloor = wall.Point1.Z > ground + BaseElement.Tolerance;
                var results = analysis.WallResults(wall).ToList();
                bool Passes(Func<WallInfo, double> ratio) => results.All(r =>
                {
                    StructuralAnalysis.VerifyWall(wall, r.Item2, r.Item1);
                    return ratio(r.Item2) <= 1;
                });

                var tractions = new[] { wall.TractionConnection }.Where(c => c != null && c.InterFloor == interFloor)
                    .Concat(templates.TractionConnections.Where(c => c.InterFloor == interFloor))
                    .SelectMany(c => Enumerable.Range(1, MaxAnchors).Select(n =>
                    {
                        var sized = ModelCopy.Copy(c);
                        sized.AnchorsNumber = n;
                        return sized;
                    })).ToList();
                wall.TractionConnection = tractions.FirstOrDefault(c =>
                {
                    wall.TractionConnection = c;
                    return Passes(i => i.TractionRatio);
                }) ?? tractions.OrderByDescending(StructuralAnalysis.TractionNails).FirstOrDefault() ?? wall.TractionConnection;

                var shears = new[] { wall.ShearConnection }.Where(c => c != null && c.InterFloor == interFloor)
                    .Concat(templates.ShearConnections.Where(c => c.InterFloor == interFloor))
                    .SelectMany(c => new[] { false, true }.SelectMany(both => new[] { 1, 2, 3, 4 }.Select(d =>
                    {
                        var sized = ModelCopy.Copy(c);
                        sized.Spacing = c.Spacing / d;
                        sized.BothSides = both;
                        return sized;
                    }))).ToList();
                wall.ShearConnection = shears.FirstOrDefault(c =>
                {
                    wall.ShearConnection = c;
                    return Passes(i => i.ShearRatio);
                }) ?? shears.OrderByDescending(c =>
                {
                    wall.ShearConnection = c;
                    return StructuralAnalysis.ShearNails(wall);
                }).FirstOrDefault() ?? wall.ShearConnection;
            }
            new Validators.OptimizerValidator { HorizontalAnalysis = HorizontalAnalysis }.Validate(copy);
            OptimizedModel = copy;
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

    /// <summary>
    /// Forces of an element in one combination, kN and kNm.
    /// </summary>
    public class Sollecitations
    {
        public double TotalShearOnPlaneAbs { get; set; }

        public double TotalMomentumOnPlaneAbs { get; set; }

        /// <summary>
        /// Axial load on equal slices of the element length.
        /// </summary>
        public double[] PunctualAxialLoad { get; set; }
    }

    /// <summary>
    /// A wall in one combination: its forces, the hold-down force (kN) and the usage ratios of its
    /// connections and panel (passed when at most 1).
    /// </summary>
    public class WallInfo
    {
        public Sollecitations Sollecitations { get; set; }

        public double Traction { get; set; }

        public double TractionRatio { get; set; }

        public double ShearRatio { get; set; }

        public double CompressionRatio { get; set; }

        public double BucklingRatio { get; set; }
    }

    public class PillarInfo
    {
        public Sollecitations Sollecitations { get; set; }

        public double CompressionRatio { get; set; }

        public double BucklingRatio { get; set; }
    }

    /// <summary>
    /// A beam, or a floor's joist or strip, in one combination: usage ratios, deflection over span
    /// and the line load (kN/m).
    /// </summary>
    public class BendingInfo
    {
        public double BendingRatio { get; set; }

        public double ShearRatio { get; set; }

        public double RelativeDeflection { get; set; }

        public double LineLoad { get; set; }
    }

    public class FloorInfo : BendingInfo
    {
        /// <summary>
        /// Storey motion; null when the floor does not move.
        /// </summary>
        public FloorMove Move { get; set; }
    }

    /// <summary>
    /// EN 1995-1-1 7.3.3 vibration of a floor: fundamental frequency (Hz), deflection (mm) under a
    /// 1 kN point load, unit impulse velocity response (m/(N s²)), and the largest ratio of them to
    /// their limits (passed at most 1): f1 at least 8 Hz, w at most a, v at most b^(f1 ζ - 1).
    /// </summary>
    public class VibrationInfo
    {
        /// <summary>
        /// ζ, EN 1995-1-1 7.3.1.
        /// </summary>
        private const double Damping = 0.01;

        public double Frequency { get; private set; }

        public double Deflection { get; private set; }

        public double Velocity { get; private set; }

        public double Ratio { get; private set; }

        /// <summary>
        /// A floor of span l and breadth b (m), mass m (kg/m²) and bending stiffness along and
        /// across the span (N m²/m), whose strip (m wide) takes the point load alone.
        /// </summary>
        public static VibrationInfo Of(double span, double breadth, double mass, double along, double across, double strip, VibrationLimits limits)
        {
            var frequency = Math.PI / (2 * span * span) * Math.Sqrt(along / mass);
            var modes = Math.Pow(Math.Max(0, (Math.Pow(40 / frequency, 2) - 1) * Math.Pow(breadth / span, 4) * along / across), 0.25);
            var info = new VibrationInfo
            {
                Frequency = frequency,
                Deflection = 1000 * Math.Pow(span, 3) / (48 * along * strip) * 1000,
                Velocity = 4 * (0.4 + 0.6 * modes) / (mass * breadth * span + 200)
            };
            info.Ratio = new[] { 8 / frequency, info.Deflection / limits.Deflection, info.Velocity / Math.Pow(limits.B, frequency * Damping - 1) }.Max();
            return info;
        }
    }

    /// <summary>
    /// The simple spans a floor is checked on, on a strip (a joist's, or 1 m of panel) of it: its
    /// own load over its longest span, and for each strip and span that other loads rest on (load
    /// areas and lines, walls and pillars standing on it), its own load with those.
    /// </summary>
    public static class FloorStrips
    {
        /// <summary>
        /// uniform: the floor's load on the strip per metre of span, by load case; resting: each
        /// load's place across the span direction, the places of its span's supports and its own
        /// along that direction (m), and its load by case.
        /// </summary>
        public static List<(double Length, List<(double X, double[] V)> Loads)> Spans(double longest, double[] uniform, double width,
            IEnumerable<(double Across, double From, double To, double At, double[] V)> resting)
        {
            List<(double X, double[] V)> Spread(double length) =>
                Enumerable.Range(0, 20).Select(i => ((i + 0.5) * length / 20, uniform.Select(q => q * length / 20).ToArray())).ToList();
            return new[] { (longest, Spread(longest)) }.Concat(resting.GroupBy(r => (Strip: Math.Floor(r.Across / width), From: Math.Round(r.From, 2), To: Math.Round(r.To, 2)))
                .Select(g => (g.Key.To - g.Key.From, Spread(g.Key.To - g.Key.From).Concat(g.Select(r => (r.At - r.From, r.V))).ToList()))).ToList();
        }
    }

    /// <summary>
    /// Storey motion about the centroid: shifts in metres, turn in radians.
    /// </summary>
    public class FloorMove
    {
        public double Vx { get; set; }

        public double Vy { get; set; }

        public double M { get; set; }
    }

    /// <summary>
    /// A vibration mode of the storeys in one direction: period (s), share of the total mass, and
    /// the storey displacements, bottom first, largest 1.
    /// </summary>
    public class DynamicMode
    {
        public string Name { get; set; }

        public double Period { get; set; }

        public double MassRatio { get; set; }

        public double[] Shape { get; set; }

        public override string ToString() => $"{Name}: T = {Period:0.000} s, {MassRatio:P0}";
    }

    /// <summary>
    /// EN 1998-1 3.2.2.5 design spectrum (type 1), in g.
    /// </summary>
    public static class DesignSpectrum
    {
        private static readonly double[][] Soils = { new[] { 1, 0.15, 0.4, 2 }, new[] { 1.2, 0.15, 0.5, 2 }, new[] { 1.15, 0.2, 0.6, 2 }, new[] { 1.35, 0.2, 0.8, 2 }, new[] { 1.4, 0.15, 0.5, 2 } };

        public static double Sd(double ag, SoilCategory soil, double q, double period)
        {
            double s = Soils[(int)soil][0], tb = Soils[(int)soil][1], tc = Soils[(int)soil][2], td = Soils[(int)soil][3], plateau = ag * s * 2.5 / q;
            if (period < tb)
                return ag * s * (2.0 / 3 + period / tb * (2.5 / q - 2.0 / 3));
            if (period < tc)
                return plateau;
            return Math.Max(0.2 * ag, period < td ? plateau * tc / period : plateau * tc * td / (period * period));
        }

        public static double Tc(SoilCategory soil) => Soils[(int)soil][2];

        /// <summary>
        /// EN 1998-1 4.2.5 importance factor of usage classes 1 to 4.
        /// </summary>
        public static double Importance(int usageClass) => 0.8 + 0.2 * (Math.Max(1, Math.Min(4, usageClass)) - 1);
    }

    /// <summary>
    /// A rigid floor on its walls. Each wall (position relative to the point the load acts about,
    /// plan angle, in-plane stiffness kN/m) resists only along itself; the floor moves by
    /// (ux, uy, turn) so that the walls' forces balance the load (Fx, Fy, Mz).
    /// </summary>
    public static class RigidFloor
    {
        public static double[] Solve(IList<(double X, double Y, double Angle, double K)> walls, double fx, double fy, double mz, out double[] shears)
        {
            var a = walls.Select(w => new[] { Math.Cos(w.Angle), Math.Sin(w.Angle), Math.Sin(w.Angle) * w.X - Math.Cos(w.Angle) * w.Y }).ToList();
            var k = new double[3, 4];
            for (int i = 0; i < walls.Count; i++)
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++)
                        k[r, c] += walls[i].K * a[i][r] * a[i][c];
            var trace = k[0, 0] + k[1, 1] + k[2, 2];
            for (int r = 0; r < 3; r++)
                k[r, r] += 1e-12 * trace + 1e-15;
            k[0, 3] = fx;
            k[1, 3] = fy;
            k[2, 3] = mz;
            var u = SolveLinear(k);
            shears = a.Select((ai, i) => walls[i].K * (ai[0] * u[0] + ai[1] * u[1] + ai[2] * u[2])).ToArray();
            return u;
        }

        /// <summary>
        /// Gauss elimination with partial pivoting of an n x (n+1) augmented matrix.
        /// </summary>
        private static double[] SolveLinear(double[,] m)
        {
            int n = m.GetLength(0);
            for (int c = 0; c < n; c++)
            {
                int p = Enumerable.Range(c, n - c).OrderByDescending(r => Math.Abs(m[r, c])).First();
                for (int j = 0; j <= n; j++)
                {
                    var t = m[c, j];
                    m[c, j] = m[p, j];
                    m[p, j] = t;
                }
                for (int r = c + 1; r < n; r++)
                {
                    var f = m[r, c] / m[c, c];
                    for (int j = c; j <= n; j++)
                        m[r, j] -= f * m[c, j];
                }
            }
            var x = new double[n];
            for (int r = n - 1; r >= 0; r--)
                x[r] = (m[r, n] - Enumerable.Range(r + 1, n - r - 1).Sum(j => m[r, j] * x[j])) / m[r, r];
            return x;
        }
    }

    /// <summary>
    /// Modes of a chain of storeys (shear building): masses m (t) and storey stiffnesses k (kN/m),
    /// bottom first. K φ = ω² M φ is solved as the symmetric M^-½ K M^-½ by Jacobi rotations.
    /// </summary>
    public static class ShearBuilding
    {
        /// <summary>
        /// Period, shape (largest 1), participation factor Γ = Σmφ / Σmφ² and effective mass share,
        /// longest period first.
        /// </summary>
        public static List<(double Period, double[] Shape, double Participation, double MassRatio)> Modes(double[] m, double[] k)
        {
            int n = m.Length;
            var a = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                a[i, i] = (k[i] + (i + 1 < n ? k[i + 1] : 0)) / m[i];
                if (i + 1 < n)
                    a[i, i + 1] = a[i + 1, i] = -k[i + 1] / Math.Sqrt(m[i] * m[i + 1]);
            }
            var v = new double[n, n];
            for (int i = 0; i < n; i++)
                v[i, i] = 1;
            for (int sweep = 0; sweep < 100; sweep++)
                for (int p = 0; p < n; p++)
                    for (int q = p + 1; q < n; q++)
                    {
                        if (Math.Abs(a[p, q]) < 1e-12 * (Math.Abs(a[p, p]) + Math.Abs(a[q, q])))
                            continue;
                        var theta = 0.5 * Math.Atan2(2 * a[p, q], a[q, q] - a[p, p]);
                        double c = Math.Cos(theta), s = Math.Sin(theta);
                        for (int r = 0; r < n; r++)
                        {
                            double arp = a[r, p], arq = a[r, q];
                            a[r, p] = c * arp - s * arq;
                            a[r, q] = s * arp + c * arq;
                        }
                        for (int r = 0; r < n; r++)
                        {
                            double apr = a[p, r], aqr = a[q, r];
                            a[p, r] = c * apr - s * aqr;
                            a[q, r] = s * apr + c * aqr;
                            double vrp = v[r, p], vrq = v[r, q];
                            v[r, p] = c * vrp - s * vrq;
                            v[r, q] = s * vrp + c * vrq;
                        }
                    }
            var total = m.Sum();
            return Enumerable.Range(0, n).Select(j =>
            {
                var phi = Enumerable.Range(0, n).Select(i => v[i, j] / Math.Sqrt(m[i])).ToArray();
                var max = phi.OrderByDescending(Math.Abs).First();
                phi = phi.Select(x => x / max).ToArray();
                double mphi = m.Select((mi, i) => mi * phi[i]).Sum(), mphi2 = m.Select((mi, i) => mi * phi[i] * phi[i]).Sum();
                return (2 * Math.PI / Math.Sqrt(Math.Max(a[j, j], 1e-12)), phi, mphi / mphi2, mphi * mphi / mphi2 / total);
            }).OrderByDescending(x => x.Item1).ToList();
        }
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

        /// <summary>
        /// The shortest duration among the loads it holds, which sets the timber strength (kmod).
        /// </summary>
        public LoadDuration Duration { get; set; }

        /// <summary>
        /// The coefficients, as a combination row shows them.
        /// </summary>
        public double[] LoadCombination => Coefficients;

        public string LoadDurationString => Duration.ToString();
    }
}
