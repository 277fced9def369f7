using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model.Algorithm.LoadsCombinations;

namespace CalvaRex.Drawer.Model.Algorithm
{
    public enum SeismicMethod
    {
        /// <summary>
        /// Vertical loads only.
        /// </summary>
        None,
        LateralForce,
        MultiModal
    }

    /// <summary>
    /// Linear analysis of a project, load by load, then combined. Vertical loads go down from
    /// element to element: floors to their supports along their span, beams to their supports,
    /// walls and pillars straight down. Horizontal loads (wind, earthquake) go storey by storey
    /// to the walls through rigid floors. Each combination gives every element its forces and
    /// checks (EN 1995-1-1, EN 1995-1-2, EN 1998-1; steel members are not checked, missing
    /// sections and connections fail). Results: Annotation (see AnnotationPaths), the project's
    /// SeismicModel and Modes.
    /// </summary>
    public class StructuralAnalysis
    {
        /// <summary>
        /// EN 1995 creep factor, service class 1.
        /// </summary>
        public const double Kdef = 0.6;

        // Slice and grid sizes (m), timber weight (kN/m³), g (m/s²), characteristic lateral
        // capacity of a 4 mm anchor nail in a steel plate on C24 (kN), connection partial factor,
        // in-plane shear modulus of the wall panels (MPa).
        private const double SliceLength = 0.25, GridStep = 0.25, TimberWeight = 5, Gravity = 9.81, NailCapacity = 1.6, GammaM = 1.3, PanelShearModulus = 500;
        private const double Tol = BaseElement.Tolerance;

        private readonly Project project;
        private readonly SeismicMethod seismic;
        private readonly bool fire;
        private readonly List<LoadCase> loads = new List<LoadCase>();
        private readonly Dictionary<BaseElement, List<(Point3D P, double[] V)>> deposited = new Dictionary<BaseElement, List<(Point3D, double[])>>();
        private readonly HashSet<BaseElement> carried = new HashSet<BaseElement>();
        private readonly Dictionary<Wall, double[][]> wallSlices = new Dictionary<Wall, double[][]>();
        private readonly Dictionary<Pillar, double[]> pillarLoads = new Dictionary<Pillar, double[]>();
        private readonly Dictionary<BaseElement, List<Span>> spans = new Dictionary<BaseElement, List<Span>>();
        private readonly Dictionary<Floor, (Point3D Centroid, double[] Total, HashSet<BaseElement> Supports)> floorData = new Dictionary<Floor, (Point3D, double[], HashSet<BaseElement>)>();
        private readonly Dictionary<Wall, double[]> wallShears = new Dictionary<Wall, double[]>();
        private readonly Dictionary<Wall, double[]> wallMoments = new Dictionary<Wall, double[]>();
        private readonly Dictionary<Level, double[][]> levelMoves = new Dictionary<Level, double[][]>();
        private List<BaseElement> supports;
        private Dictionary<Wall, List<Tuple<Point3D, Point3D>>> roofs;

        public StructuralAnalysis(Project project, SeismicMethod seismic, bool fire)
        {
            this.project = project;
            this.seismic = seismic;
            this.fire = fire;
        }

        public Annotation Annotation { get; } = new Annotation();

        public Dictionary<string, LoadCombinationDescriptor[]> Combinations { get; private set; }

        public List<DynamicMode> Modes { get; } = new List<DynamicMode>();

        public string[] LoadNames => loads.Select(l => l.Name).ToArray();

        /// <summary>
        /// Runs the analysis; the options' token cancels it with OperationCanceledException.
        /// </summary>
        public void Run(ParallelOptions options)
        {
            var norm = project.NormAndCoefficients;
            loads.Add(new LoadCase("G1", LoadKind.Permanent, LoadDuration.Permanent));
            loads.Add(new LoadCase("G2", LoadKind.Permanent, LoadDuration.Permanent));
            loads.AddRange(project.Elements.Select(LoadsOf).Where(l => l.Variable > 0).Select(l => l.Category).Distinct().OrderBy(c => c).Select(LoadCase.Of));
            if (seismic != SeismicMethod.None && norm.WindPressure > 0)
                loads.AddRange(new[] { LoadCase.Wind("Wx"), LoadCase.Wind("Wy") });
            if (seismic != SeismicMethod.None && project.SeismicInfo.Ag > 0)
                loads.AddRange(new[] { "Ex", "Ey" }.Select(n => new LoadCase(n, LoadKind.Seismic, LoadDuration.Instantaneous)));
            Combinations = CombinationRules.Build(loads, norm.GammaG, norm.GammaQ, fire);

            CarryVerticalLoads(options);
            BuildLevels();
            if (seismic != SeismicMethod.None)
                CarryHorizontalLoads();
            WriteResults(options);
        }

        /// <summary>
        /// The wall's results in every combination, fire excluded.
        /// </summary>
        internal IEnumerable<Tuple<LoadCombinationDescriptor, WallInfo>> WallResults(Wall wall) =>
            Combinations.Where(c => c.Key != AnnotationPaths.FireCheck).SelectMany(c =>
                c.Value.Select(d => Tuple.Create(d, Annotation.GetValue<ConcurrentDictionary<string, WallInfo>>(wall, c.Key)[d.Name])));

        /// <summary>
        /// The element's loads (see BaseElement.Loads); a roof's variable load is the project's snow.
        /// </summary>
        public static Loads LoadsOf(BaseElement element)
        {
            var set = element.Loads ?? (element is Floor f ? new Loads { Permanent = f.IsARoof ? 1 : 2, Variable = 2 } : new Loads());
            return element is Floor floor && floor.IsARoof ? new Loads { Permanent = set.Permanent, Variable = floor.Owner?.NormAndCoefficients.SnowLoad ?? 0, Category = LoadCategory.Snow } : set;
        }

        /// <summary>
        /// The loads over a length (m) or an area (m²): G2 and the variable load of their category.
        /// </summary>
        private double[] Applied(Loads load, double size) => Sum(new[] { Vector(1, load.Permanent * size),
            Vector(loads.FindIndex(l => l.Name == LoadCase.Of(load.Category).Name), load.Variable * size) }, loads.Count);

        private double[] Vector(int load, double value)
        {
            var v = new double[loads.Count];
            if (load >= 0)
                v[load] = value;
            return v;
        }

        private static double Dot(double[] a, double[] b) => a.Select((x, i) => x * b[i]).Sum();

        private static double[] Scale(double[] a, double f) => a.Select(x => x * f).ToArray();

        private static double[] Sum(IEnumerable<double[]> vectors, int length) =>
            vectors.Aggregate(new double[length], (s, v) => s.Select((x, i) => x + v[i]).ToArray());

        #region Vertical loads

        /// <summary>
        /// Elements are carried from the top down (by the level they rest at, a floor by its
        /// highest point, where a ridge beam carries a roof; at one level walls and pillars first,
        /// then floors, then the beams under them), each passing its loads to what carries it;
        /// what nothing carries goes to the ground.
        /// </summary>
        private void CarryVerticalLoads(ParallelOptions options)
        {
            int Rank(BaseElement e) => e is Pillar ? 0 : e is Wall ? 1 : e is Beam ? 2 : 3;
            double Bearing(BaseElement e) => Math.Round(e is Wall w ? Math.Min(w.Point1.Z, w.Point2.Z) : e is Pillar p ? p.Point2.Z : e is Floor f ? f.Points.Max(q => q.Z) : e.ZLevel, 2);
            var elements = project.Elements.Where(e => e is Wall || e is Pillar || e is Beam || e is Floor f && f.Points.Count >= 3 && f.GetFloorNormal().Z > 1e-3).ToList();
            elements.ForEach(e => deposited[e] = new List<(Point3D, double[])>());
            roofs = elements.OfType<Wall>().ToDictionary(w => w, w => w.GetRoofPoints().Pairs(false).ToList());
            supports = elements.OrderBy(Rank).ToList();
            foreach (var area in project.Elements.OfType<LoadArea>().Where(a => a.Loads != null && a.Points.Count >= 3))
                Samples(area.Points, (x, y) => area.Points.Average(q => q.Z)).ForEach(p => Deposit(p, Applied(area.Loads, GridStep * GridStep), null));
            foreach (var line in project.Elements.OfType<FloorLinearLoad>().Where(l => l.Loads != null))
            {
                int n = Math.Max(1, (int)Math.Ceiling((line.Point2 - line.Point1).Length / SliceLength - 1e-9));
                for (int i = 0; i < n; i++)
                    Deposit(line.Point1 + (line.Point2 - line.Point1) * ((i + 0.5) / n), Applied(line.Loads, (line.Point2 - line.Point1).Length / n), null);
            }
            foreach (var element in elements.OrderByDescending(Bearing).ThenBy(e => Rank(e) == 3 ? 1 : Rank(e) == 2 ? 2 : 0))
            {
                options.CancellationToken.ThrowIfCancellationRequested();
                if (element is Wall wall)
                    CarryWall(wall);
                else if (element is Pillar pillar)
                    CarryPillar(pillar);
                else if (element is Beam beam)
                    CarryBeam(beam);
                else
                    CarryFloor((Floor)element);
                carried.Add(element);
            }
        }

        /// <summary>
        /// The first element not yet carried that carries the point: pillars, walls, beams, floors.
        /// </summary>
        private BaseElement SupportAt(Point3D p, BaseElement self) => supports.FirstOrDefault(e => e != self && !carried.Contains(e) &&
            (e is Wall w ? roofs[w].Any(s => GeometryHelper.DistanceToSegment(p, s.Item1, s.Item2) < Tol) : e.Carries(p)));

        private void Deposit(Point3D p, double[] v, BaseElement self)
        {
            var support = SupportAt(p, self);
            if (support != null)
                deposited[support].Add((p, v));
        }

        /// <summary>
        /// Own weight and the loads on its top go straight down, slice by slice.
        /// </summary>
        private void CarryWall(Wall wall)
        {
            double length = wall.Length;
            int n = Math.Max(1, (int)Math.Ceiling(length / SliceLength - 1e-9));
            var slices = Enumerable.Range(0, n).Select(_ => Sum(new[] { Vector(0, WallWeight(wall) * wall.GetWallAverageHeight() * length / n), Applied(LoadsOf(wall), length / n) }, loads.Count)).ToArray();
            var axis = (wall.Point2 - wall.Point1) / length;
            foreach (var (p, v) in deposited[wall])
            {
                var i = Math.Max(0, Math.Min(n - 1, (int)(Vector3D.DotProduct(p - wall.Point1, axis) / length * n)));
                slices[i] = Sum(new[] { slices[i], v }, loads.Count);
            }
            wallSlices[wall] = slices;
            for (int i = 0; i < n; i++)
                Deposit(wall.Point1 + (wall.Point2 - wall.Point1) * ((i + 0.5) / n), slices[i], wall);
        }

        private void CarryPillar(Pillar pillar)
        {
            var section = pillar.LinearSection;
            var self = section == null ? 0 : section.Base * section.Height / 1e6 * TimberWeight * pillar.Height;
            var load = Sum(deposited[pillar].Select(d => d.V).Concat(new[] { Vector(0, self) }), loads.Count);
            pillarLoads[pillar] = load;
            Deposit(pillar.Point2, load, pillar);
        }

        /// <summary>
        /// A beam is a chain of simple spans between its ends and the pillars under it; each load
        /// goes to the two supports of its span by the lever rule.
        /// </summary>
        private void CarryBeam(Beam beam)
        {
            double length = beam.Length;
            var axis = (beam.Point2 - beam.Point1) / length;
            var xs = project.Elements.OfType<Pillar>().Where(p => GeometryHelper.DistanceToSegment(p.Point1, beam.Point1, beam.Point2) < Tol)
                .Select(p => Vector3D.DotProduct(p.Point1 - beam.Point1, axis)).Concat(new[] { 0, length }).Distinct().OrderBy(x => x).ToList();
            var section = beam.LinearSection;
            var self = section == null ? 0 : section.Base * section.Height / 1e6 * TimberWeight;
            int n = Math.Max(1, (int)Math.Ceiling(length / SliceLength - 1e-9));
            var beamLoads = deposited[beam].Select(d => (X: Math.Max(0, Math.Min(length, Vector3D.DotProduct(d.P - beam.Point1, axis))), d.V))
                .Concat(Enumerable.Range(0, n).Select(i => (X: (i + 0.5) * length / n, V: Vector(0, self * length / n)))).ToList();
            var beamSpans = xs.Pairs(false).Select(s => new Span(s.Item2 - s.Item1, beamLoads.Where(l => l.X >= s.Item1 && l.X < s.Item2 || s.Item2 == length && l.X >= length)
                .Select(l => (l.X - s.Item1, l.V)).ToList())).ToList();
            spans[beam] = beamSpans;
            for (int k = 0; k < beamSpans.Count; k++)
            {
                var span = beamSpans[k];
                Deposit(beam.Point1 + axis * xs[k], Sum(span.Loads.Select(l => Scale(l.V, 1 - l.X / span.Length)), loads.Count), beam);
                Deposit(beam.Point1 + axis * xs[k + 1], Sum(span.Loads.Select(l => Scale(l.V, l.X / span.Length)), loads.Count), beam);
            }
        }

        /// <summary>
        /// The floor's loads, sampled on a plan grid, and the loads resting on it go along its
        /// span direction to the nearest support on each side (the walls' tops and beams lying on
        /// it), shared by the lever rule; with a support on one side only, all go to it, the span
        /// taken as twice the distance. The floor is checked on its strips (FloorStrips).
        /// </summary>
        private void CarryFloor(Floor floor)
        {
            var normal = floor.GetFloorNormal();
            var area = Sum(new[] { Vector(0, FloorWeight(floor.FloorSection) / normal.Z), Applied(LoadsOf(floor), 1) }, loads.Count);
            bool OnFloor(Point3D p) => Math.Abs(floor.GetZ(p.X, p.Y) - p.Z) < Tol;
            bool Inside(Point3D p) => Point3DHelper.IsPointInsidePolygon3D(floor.Points, p, true);
            var segments = roofs.SelectMany(r => r.Value.Select(s => (A: s.Item1, B: s.Item2, E: (BaseElement)r.Key)))
                .Concat(project.Elements.OfType<Beam>().Select(b => (A: b.Point1, B: b.Point2, E: (BaseElement)b)))
                .Where(s => OnFloor(s.A) && OnFloor(s.B) && Inside(Point3DHelper.Average(s.A, s.B))).ToList();
            double direction = floor.Direction.ToRadians(), dx = Math.Cos(direction), dy = Math.Sin(direction), maxSpan = 0;

            // The supports' places along the span direction of the span the load goes to, if any.
            (double From, double To)? Spread(Point3D p, double[] v)
            {
                var along = p.X * dx + p.Y * dy;
                var hits = segments.Select(s =>
                {
                    double ex = s.B.X - s.A.X, ey = s.B.Y - s.A.Y, denominator = dx * ey - dy * ex;
                    if (Math.Abs(denominator) < 1e-9)
                        return (T: double.NaN, P: s.A, s.E);
                    double ax = s.A.X - p.X, ay = s.A.Y - p.Y, t = (ax * ey - ay * ex) / denominator, u = (ax * dy - ay * dx) / denominator;
                    return u < -1e-6 || u > 1 + 1e-6 ? (T: double.NaN, P: s.A, s.E) : (T: t, P: s.A + (s.B - s.A) * u, s.E);
                }).Where(h => !double.IsNaN(h.T)).ToList();
                var ahead = hits.Where(h => h.T >= 0).OrderBy(h => h.T).FirstOrDefault();
                var behind = hits.Where(h => h.T < 0).OrderBy(h => -h.T).FirstOrDefault();
                if (ahead.E != null && behind.E != null)
                {
                    var span = ahead.T - behind.T;
                    maxSpan = Math.Max(maxSpan, span);
                    deposited[ahead.E].Add((ahead.P, Scale(v, -behind.T / span)));
                    deposited[behind.E].Add((behind.P, Scale(v, ahead.T / span)));
                    return (along + behind.T, along + ahead.T);
                }
                else if (ahead.E != null || behind.E != null)
                {
                    var hit = ahead.E != null ? ahead : behind;
                    maxSpan = Math.Max(maxSpan, 2 * Math.Abs(hit.T));
                    deposited[hit.E].Add((hit.P, v));
                    return (along - Math.Abs(hit.T), along + Math.Abs(hit.T));
                }
                else if (segments.Count > 0)
                {
                    var nearest = segments.OrderBy(s => GeometryHelper.DistanceToSegment(p, s.A, s.B)).First();
                    deposited[nearest.E].Add((nearest.A + (nearest.B - nearest.A) * 0.5, v));
                }
                return null;
            }

            var samples = Samples(floor.Points, floor.GetZ);
            var cell = Scale(area, GridStep * GridStep);
            samples.ForEach(p => Spread(p, cell));
            var resting = deposited[floor].Select(d => (Across: d.P.Y * dx - d.P.X * dy, At: d.P.X * dx + d.P.Y * dy, Span: Spread(d.P, d.V), d.V)).Where(d => d.Span != null)
                .Select(d => (d.Across, d.Span.Value.From, d.Span.Value.To, d.At, d.V)).ToList();

            var width = floor.FloorSection == null || floor.FloorSection.Width <= 0 ? 1 : floor.FloorSection.Width / 1000;
            spans[floor] = FloorStrips.Spans(maxSpan, Scale(area, width), width, resting).Select(s => new Span(s.Length, s.Loads)).ToList();
            CheckVibration(floor, maxSpan, width, dx, dy);
            floorData[floor] = (samples.Count == 0 ? floor.Origin : new Point3D(samples.Average(p => p.X), samples.Average(p => p.Y), samples.Average(p => p.Z)),
                Scale(cell, samples.Count), new HashSet<BaseElement>(segments.Select(s => s.E)));
        }

        /// <summary>
        /// EN 1995-1-1 7.3.3 vibration of a floor that is no roof, over its longest span, its mass
        /// that of its permanent loads; an xlam panel is stiff across by its cross layers, joists
        /// (whose deck the model does not hold) as much as along.
        /// </summary>
        private void CheckVibration(Floor floor, double span, double width, double dx, double dy)
        {
            var section = Section(floor, false);
            if (floor.IsARoof || span <= 0 || section == null)
                return;
            var xlam = floor.FloorSection as FloorSectionXlam;
            var e = Timber.Of(xlam?.Material ?? (floor.FloorSection as FloorSectionBeams)?.Material).E;
            double along = e * section.Value.I * 1e-6 / width, across = xlam == null ? along : e * Layers(xlam.Xlam.Layers, 1).I * 1e-6;
            var breadth = floor.Points.Max(p => p.Y * dx - p.X * dy) - floor.Points.Min(p => p.Y * dx - p.X * dy);
            var mass = (FloorWeight(floor.FloorSection) + LoadsOf(floor).Permanent) * 1000 / Gravity;
            Annotation.SetValue(floor, AnnotationPaths.VibrationCheck, VibrationInfo.Of(span, breadth, mass, along, across, width, floor.VibrationLimits ?? new VibrationLimits()));
        }

        /// <summary>
        /// The centres of the plan grid cells inside a polygon, at the height z(x, y).
        /// </summary>
        private static List<Point3D> Samples(List<Point3D> polygon, Func<double, double, double> z)
        {
            var samples = new List<Point3D>();
            for (var x = polygon.Min(q => q.X) + GridStep / 2; x < polygon.Max(q => q.X); x += GridStep)
                for (var y = polygon.Min(q => q.Y) + GridStep / 2; y < polygon.Max(q => q.Y); y += GridStep)
                    if (Point3DHelper.IsPointInsidePolygon3D(polygon, new Point3D(x, y, z(x, y)), true))
                        samples.Add(new Point3D(x, y, z(x, y)));
            return samples;
        }

        /// <summary>
        /// Own weight of a wall, pillar, beam or floor, kN.
        /// </summary>
        public static double SelfWeight(BaseElement element)
        {
            var linear = (element as Pillar)?.LinearSection ?? (element as Beam)?.LinearSection;
            return element is Wall wall ? WallWeight(wall) * GeometryHelper.GetWallArea(wall)
                : element is Floor floor ? FloorWeight(floor.FloorSection) * GeometryHelper.GetFloorArea(floor)
                : linear == null ? 0 : linear.Base * linear.Height / 1e6 * TimberWeight * (element is Pillar pillar ? pillar.Height : ((Beam)element).Length);
        }

        /// <summary>
        /// Own weight of the wall face, kN/m²: the panel, or the studs and the boards.
        /// </summary>
        private static double WallWeight(Wall wall)
        {
            if (wall.WallSection is WallSectionXlam xlam)
                return xlam.Xlam.LayersTotalThickness / 1000 * TimberWeight;
            if (wall.WallSection is WallSectionFramework framework && framework.Framework != null)
                return (framework.Framework.BmontInt * framework.Framework.FrameworkDepth / Math.Max(1, framework.Framework.AvgInter) + CladdingThickness(framework)) / 1000 * TimberWeight;
            return 0;
        }

        private static double CladdingThickness(WallSectionFramework framework) =>
            (framework.Side1?.CladdingDepth ?? 0) + (framework.BothSidesCladding ? framework.Side2?.CladdingDepth ?? 0 : 0);

        /// <summary>
        /// Own weight of the floor, kN/m² of its surface.
        /// </summary>
        private static double FloorWeight(FloorSection section) =>
            section is FloorSectionXlam xlam ? xlam.Xlam.LayersTotalThickness / 1000 * TimberWeight
            : section is FloorSectionBeams beams ? beams.Base * beams.Height / 1000 / Math.Max(1, beams.Width) * TimberWeight : 0;

        #endregion

        #region Horizontal loads

        /// <summary>
        /// A storey for each base height of the walls, with the floors its walls carry; storeys
        /// that carry no floor have no diaphragm and are left out. The centroid is the centre of
        /// the storey's seismic weight: its floors, half its walls and half the walls above.
        /// </summary>
        private void BuildLevels()
        {
            var levels = project.SeismicModel.Levels;
            levels.Clear();
            foreach (var wall in project.Elements.OfType<Wall>().OrderBy(w => w.Point1.Z))
            {
                if (levels.Count == 0 || wall.Point1.Z > levels.Last().Walls[0].Point1.Z + Tol)
                    levels.Add(new Level());
                levels.Last().Walls.Add(wall);
            }
            foreach (var floor in floorData.Keys)
                levels.LastOrDefault(l => floorData[floor].Supports.Any(s => l.Walls.Contains(s)))?.Floors.Add(floor);
            levels.RemoveAll(l => l.Floors.Count == 0);
            for (int i = 0; i < levels.Count; i++)
            {
                var masses = Masses(levels, i).ToList();
                var weight = masses.Sum(m => m.W);
                levels[i].Centroid = new Centroid
                {
                    Point = weight <= 0 ? floorData[levels[i].Floors[0]].Centroid : new Point3D(masses.Sum(m => m.P.X * m.W) / weight,
                        masses.Sum(m => m.P.Y * m.W) / weight, levels[i].Floors.Average(f => floorData[f].Centroid.Z))
                };
            }
        }

        private IEnumerable<(Point3D P, double W)> Masses(List<Level> levels, int i) =>
            levels[i].Floors.Select(f => (floorData[f].Centroid, SeismicWeight(floorData[f].Total)))
                .Concat(levels[i].Walls.Concat(i + 1 < levels.Count ? levels[i + 1].Walls : new List<Wall>())
                    .Select(w => (Point3DHelper.Average(w.Point1, w.Point2), 0.5 * WallWeight(w) * GeometryHelper.GetWallArea(w))));

        /// <summary>
        /// EN 1998-1 3.2.4: permanent loads plus ψ2 times the variable ones.
        /// </summary>
        private double SeismicWeight(double[] v) =>
            v.Select((x, i) => x * (loads[i].Kind == LoadKind.Permanent ? 1 : loads[i].Kind == LoadKind.Variable ? loads[i].Psi2 : 0)).Sum();

        /// <summary>
        /// In-plane stiffness (kN/m) of a wall as a cantilever panel: shear h/(G t L) plus
        /// bending 4h³/(E t L³).
        /// </summary>
        private static double Stiffness(Wall wall)
        {
            double h = wall.GetWallAverageHeight(), l = wall.Length, t = (wall.WallSection is WallSectionXlam xlam ? xlam.Xlam.LayersTotalThickness
                : wall.WallSection is WallSectionFramework framework ? CladdingThickness(framework) : 0) / 1000;
            return t <= 0 || l <= 0 ? 0 : 1 / (h / (PanelShearModulus * 1000 * t * l) + 4 * h * h * h / (Timber.Of(Material(wall)).E * 1000 * t * l * l * l));
        }

        private static Material Material(Wall wall) =>
            (wall.WallSection as WallSectionXlam)?.Material ?? (wall.WallSection as WallSectionFramework)?.Framework?.FrameworkMaterial;

        /// <summary>
        /// Storey forces of the wind (pressure on the facade across the direction) and of the
        /// earthquake (EN 1998-1 4.3.3.2 lateral forces, or the SRSS of the modal storey shears),
        /// then each storey's shear, with the load's eccentricity (5% accidental for the
        /// earthquake), is shared among its walls by the rigid floor.
        /// </summary>
        private void CarryHorizontalLoads()
        {
            var levels = project.SeismicModel.Levels;
            int n = levels.Count;
            if (n == 0)
                return;
            var info = project.SeismicInfo;
            double ground = levels[0].Walls.Min(w => w.Point1.Z), ag = info.Ag * DesignSpectrum.Importance(info.UsageClass);
            var weights = Enumerable.Range(0, n).Select(i => Masses(levels, i).Sum(m => m.W)).ToArray();
            var heights = levels.Select(l => Math.Max(0.1, l.Centroid.Point.Z - ground)).ToArray();
            project.Elements.OfType<Wall>().ForEach(w => wallShears[w] = new double[loads.Count]);
            levels.ForEach(l => levelMoves[l] = Enumerable.Range(0, loads.Count).Select(_ => new double[3]).ToArray());
            for (int direction = 0; direction < 2; direction++)
            {
                double Projection(Wall w) => Math.Pow(direction == 0 ? Math.Cos(w.Angle) : Math.Sin(w.Angle), 2);
                double Extent(Level l, bool x) => l.Walls.SelectMany(w => new[] { w.Point1, w.Point2 }).Max(p => x ? p.X : p.Y) - l.Walls.SelectMany(w => new[] { w.Point1, w.Point2 }).Min(p => x ? p.X : p.Y);
                var stiffness = levels.Select(l => l.Walls.Sum(w => Stiffness(w) * Projection(w))).ToArray();
                var wind = loads.FindIndex(l => l.Name == (direction == 0 ? "Wx" : "Wy"));
                if (wind >= 0)
                    Share(wind, direction, levels.Select(l => project.NormAndCoefficients.WindPressure * Extent(l, direction == 1) * l.Walls.Max(w => w.GetRoofPoints().Max(p => p.Z) - w.Point1.Z)).ToArray(), false);
                var quake = loads.FindIndex(l => l.Name == (direction == 0 ? "Ex" : "Ey"));
                if (quake < 0)
                    continue;
                double[] forces;
                if (seismic == SeismicMethod.MultiModal && stiffness.All(k => k > 0) && weights.All(w => w > 0))
                {
                    var masses = weights.Select(w => w / Gravity).ToArray();
                    var modes = ShearBuilding.Modes(masses, stiffness);
                    Modes.AddRange(modes.Select((m, i) => new DynamicMode { Name = (direction == 0 ? "X" : "Y") + (i + 1), Period = m.Period, MassRatio = m.MassRatio, Shape = m.Shape }));
                    var shears = Enumerable.Range(0, n).Select(j => Math.Sqrt(modes.Sum(m =>
                        Math.Pow(Enumerable.Range(j, n - j).Sum(i => m.Participation * m.Shape[i] * masses[i] * DesignSpectrum.Sd(ag, info.Soil, info.BehaviourFactor, m.Period) * Gravity), 2)))).ToArray();
                    forces = shears.Select((v, j) => v - (j + 1 < n ? shears[j + 1] : 0)).ToArray();
                }
                else
                {
                    var period = 0.05 * Math.Pow(heights.Max(), 0.75);
                    var lambda = n > 2 && period <= 2 * DesignSpectrum.Tc(info.Soil) ? 0.85 : 1;
                    var baseShear = DesignSpectrum.Sd(ag, info.Soil, info.BehaviourFactor, period) * lambda * weights.Sum();
                    var sum = weights.Select((w, i) => w * heights[i]).Sum();
                    forces = weights.Select((w, i) => sum > 0 ? baseShear * w * heights[i] / sum : 0).ToArray();
                }
                Share(quake, direction, Scale(forces, info.AttenuationSLV ?? 1), true);
            }
            // A wall's base moment: its shear times its height plus the base moments of the walls of the storey above
            // standing on it (midpoint over its axis), so a stack of walls carries the sum of shear x height of its storeys.
            for (int s = n - 1; s >= 0; s--)
                foreach (var w in levels[s].Walls)
                    wallMoments[w] = Sum(new[] { Scale(wallShears[w], w.GetWallAverageHeight()) }.Concat((s + 1 < n ? levels[s + 1].Walls : new List<Wall>()).Where(u =>
                        GeometryHelper.DistanceToSegment(new Point3D((u.Point1.X + u.Point2.X) / 2, (u.Point1.Y + u.Point2.Y) / 2, w.Point1.Z), w.Point1, w.Point2) < Tol)
                        .Select(u => Scale(wallMoments[u], Math.Cos(u.Angle - w.Angle)))), loads.Count);
        }

        private void Share(int load, int direction, double[] forces, bool accidental)
        {
            var levels = project.SeismicModel.Levels;
            for (int s = 0; s < levels.Count; s++)
            {
                var level = levels[s];
                var c = level.Centroid.Point;
                var ends = level.Walls.SelectMany(w => new[] { w.Point1, w.Point2 }).ToList();
                double minX = ends.Min(p => p.X), maxX = ends.Max(p => p.X), minY = ends.Min(p => p.Y), maxY = ends.Max(p => p.Y);
                double shear = forces.Skip(s).Sum(), ex = accidental ? 0.05 * (maxX - minX) : (minX + maxX) / 2 - c.X, ey = accidental ? 0.05 * (maxY - minY) : (minY + maxY) / 2 - c.Y;
                double fx = direction == 0 ? shear : 0, fy = direction == 1 ? shear : 0;
                var walls = level.Walls.Select(w => (Point3DHelper.Average(w.Point1, w.Point2).X - c.X, Point3DHelper.Average(w.Point1, w.Point2).Y - c.Y, w.Angle, Stiffness(w))).ToList();
                // The accidental eccentricity on either side (EN 1998-1 4.3.2): each wall keeps its larger shear.
                foreach (var side in accidental ? new[] { 1, -1 } : new[] { 1 })
                {
                    var move = RigidFloor.Solve(walls, fx, fy, side * ((direction == 1 ? ex * fy : 0) - (direction == 0 ? ey * fx : 0)), out var wallForces);
                    if (side == 1)
                        levelMoves[level][load] = move;
                    for (int i = 0; i < walls.Count; i++)
                        if (side == 1 || Math.Abs(wallForces[i]) > Math.Abs(wallShears[level.Walls[i]][load]))
                            wallShears[level.Walls[i]][load] = wallForces[i];
                }
            }
        }

        #endregion

        #region Results and checks

        private void WriteResults(ParallelOptions options)
        {
            foreach (var category in Combinations)
            {
                Annotation.SetValue(project, category.Key, category.Value);
                var isFire = category.Key == AnnotationPaths.FireCheck;
                Parallel.ForEach(project.Elements, options, element =>
                {
                    if (element is Wall wall)
                        Annotation.SetValue(wall, category.Key, Results(category.Value, c => WallResult(wall, c, isFire)));
                    else if (element is Pillar pillar)
                        Annotation.SetValue(pillar, category.Key, Results(category.Value, c => PillarResult(pillar, c, isFire)));
                    else if (element is Beam beam)
                        Annotation.SetValue(beam, category.Key, Results(category.Value, c => Bending(beam, new BendingInfo(), c, isFire)));
                    else if (element is Floor floor)
                        Annotation.SetValue(floor, category.Key, Results(category.Value, c => Bending(floor, new FloorInfo { Move = Move(floor, c) }, c, isFire)));
                });
            }
        }

        private static ConcurrentDictionary<string, T> Results<T>(IEnumerable<LoadCombinationDescriptor> combinations, Func<LoadCombinationDescriptor, T> result) =>
            new ConcurrentDictionary<string, T>(combinations.ToDictionary(c => c.Name, result));

        private FloorMove Move(Floor floor, LoadCombinationDescriptor combination)
        {
            var level = project.SeismicModel.Levels.FirstOrDefault(l => l.Floors.Contains(floor));
            if (level == null || !levelMoves.TryGetValue(level, out var moves))
                return null;
            var u = Enumerable.Range(0, 3).Select(k => moves.Select((m, i) => m[k] * combination.Coefficients[i]).Sum()).ToArray();
            return u.All(x => x == 0) ? null : new FloorMove { Vx = u[0], Vy = u[1], M = u[2] };
        }

        private WallInfo WallResult(Wall wall, LoadCombinationDescriptor combination, bool isFire)
        {
            var shear = wallShears.TryGetValue(wall, out var shears) ? Math.Abs(Dot(shears, combination.Coefficients)) : 0;
            var info = new WallInfo
            {
                Sollecitations = new Sollecitations
                {
                    TotalShearOnPlaneAbs = shear,
                    TotalMomentumOnPlaneAbs = wallMoments.TryGetValue(wall, out var moments) ? Math.Abs(Dot(moments, combination.Coefficients)) : 0,
                    PunctualAxialLoad = wallSlices[wall].Select(s => Dot(s, combination.Coefficients)).ToArray()
                }
            };
            VerifyWall(wall, info, combination, isFire);
            return info;
        }

        /// <summary>
        /// Hold-down force T = M/L - N/2 against the traction connection, shear against the shear
        /// connection, and the panel (or stud) compression and buckling under the heaviest slice.
        /// </summary>
        internal static void VerifyWall(Wall wall, WallInfo info, LoadCombinationDescriptor combination, bool isFire = false)
        {
            var s = info.Sollecitations;
            double length = wall.Length, kmod = Kmod(combination.Duration);
            info.Traction = Math.Max(0, s.TotalMomentumOnPlaneAbs / length - s.PunctualAxialLoad.Sum() / 2);
            info.TractionRatio = Ratio(info.Traction, TractionNails(wall.TractionConnection) * NailCapacity * kmod / GammaM);
            info.ShearRatio = Ratio(s.TotalShearOnPlaneAbs, ShearNails(wall) * NailCapacity * kmod / GammaM);
            var line = s.PunctualAxialLoad.Max() / (length / s.PunctualAxialLoad.Length);
            var timber = Timber.Of(Material(wall));
            double area, thickness;
            if (wall.WallSection is WallSectionFramework framework && framework.Framework != null)
            {
                thickness = framework.Framework.FrameworkDepth;
                area = framework.Framework.BmontInt * thickness;
                line *= framework.Framework.AvgInter;
            }
            else
            {
                thickness = Math.Max(0, ((wall.WallSection as WallSectionXlam)?.Xlam.LayersTotalThickness ?? 0) - (isFire ? Math.Min(2, Sides(wall, 1)) * Charring(wall, timber) : 0));
                area = thickness * 1000;
                line *= 1000;
            }
            var strength = Strength(timber.Fc, timber, kmod, isFire);
            info.CompressionRatio = Ratio(line, area * strength);
            info.BucklingRatio = Ratio(line, area * strength * BucklingFactor(wall.GetWallAverageHeight() * 1000 / (thickness / Math.Sqrt(12)), timber));
        }

        private PillarInfo PillarResult(Pillar pillar, LoadCombinationDescriptor combination, bool isFire)
        {
            var n = Dot(pillarLoads[pillar], combination.Coefficients);
            var info = new PillarInfo { Sollecitations = new Sollecitations { PunctualAxialLoad = new[] { n } } };
            var section = pillar.LinearSection;
            if (section is SteelLinearSection)
                return info;
            if (section == null)
            {
                info.CompressionRatio = info.BucklingRatio = double.PositiveInfinity;
                return info;
            }
            var timber = Timber.Of(section.Material);
            var charred = Charred(section.Base, section.Height, isFire ? Charring(pillar, timber) : 0, Sides(pillar, 4));
            var round = section is CircularSection;
            double b = Math.Max(0, charred.B), h = Math.Max(0, charred.H), strength = b * h * (round ? Math.PI / 4 : 1) * Strength(timber.Fc, timber, Kmod(combination.Duration), isFire);
            info.CompressionRatio = Ratio(n * 1000, strength);
            info.BucklingRatio = Ratio(n * 1000, strength * BucklingFactor(pillar.Height * 1000 / (Math.Min(b, h) / (round ? 4 : Math.Sqrt(12))), timber));
            return info;
        }

        /// <summary>
        /// Each simple span: the largest moment at its loads, the larger reaction as shear, and
        /// the midspan deflection Σ P a (3L² - 4a²) / 48EI, a the load's distance to the nearer
        /// support; a floor is checked on its joist or 1 m strip over its longest span.
        /// </summary>
        private T Bending<T>(BaseElement element, T info, LoadCombinationDescriptor combination, bool isFire) where T : BendingInfo
        {
            var section = Section(element, isFire);
            var floorSection = (element as Floor)?.FloorSection;
            var timber = Timber.Of(element is Beam beam ? beam.LinearSection?.Material : (floorSection as FloorSectionBeams)?.Material ?? (floorSection as FloorSectionXlam)?.Material);
            double kmod = Kmod(combination.Duration);
            foreach (var span in spans.TryGetValue(element, out var list) ? list : new List<Span>())
            {
                if (span.Length <= 0)
                    continue;
                var loadsOnSpan = span.Loads.Select(l => (l.X, P: Dot(l.V, combination.Coefficients))).OrderBy(l => l.X).ToList();
                double r1 = loadsOnSpan.Sum(l => l.P * (1 - l.X / span.Length)), r2 = loadsOnSpan.Sum(l => l.P * l.X / span.Length);
                var moment = loadsOnSpan.Select(l => Math.Abs(r1 * l.X - loadsOnSpan.Where(o => o.X < l.X).Sum(o => o.P * (l.X - o.X)))).DefaultIfEmpty(0).Max();
                info.LineLoad = Math.Max(info.LineLoad, loadsOnSpan.Sum(l => l.P) / span.Length);
                if (section == null)
                {
                    if (!((element as Beam)?.LinearSection is SteelLinearSection))
                        info.BendingRatio = info.ShearRatio = double.PositiveInfinity;
                    continue;
                }
                double l1 = span.Length * 1000, deflection = loadsOnSpan.Sum(l =>
                {
                    var a = Math.Min(l.X, span.Length - l.X) * 1000;
                    return l.P * 1000 * a * (3 * l1 * l1 - 4 * a * a) / (48 * timber.E * section.Value.I);
                });
                double h = 6 * section.Value.W / section.Value.A, kcrit = element is Beam ? Kcrit(section.Value.A / h, h, ((element as Beam).LateralBucklingLength ?? span.Length) * 1000, timber) : 1;
                info.BendingRatio = Math.Max(info.BendingRatio, Ratio(moment * 1e6 / section.Value.W, kcrit * Strength(timber.Fm, timber, kmod, isFire)));
                info.ShearRatio = Math.Max(info.ShearRatio, Ratio(1.5 * Math.Max(Math.Abs(r1), Math.Abs(r2)) * 1000 / section.Value.A, Strength(timber.Fv, timber, kmod, isFire)));
                info.RelativeDeflection = Math.Max(info.RelativeDeflection, Math.Abs(deflection) / l1);
            }
            return info;
        }

        /// <summary>
        /// Area (mm²), section modulus (mm³) and inertia (mm⁴) of a beam or of a floor's joist or
        /// 1 m xlam strip (its layers along the span: the outer ones and every other), after
        /// charring in a fire on its exposed sides, three unless set (from below for xlam); null when it is not timber.
        /// </summary>
        private (double A, double W, double I)? Section(BaseElement element, bool isFire)
        {
            double Char(Material m) => isFire ? Charring(element, Timber.Of(m)) : 0;
            (double, double, double)? Rectangle((double B, double H) s) => s.B <= 0 || s.H <= 0 ? ((double, double, double)?)null : (s.B * s.H, s.B * s.H * s.H / 6, s.B * s.H * s.H * s.H / 12);
            if (element is Beam beam)
                return beam.LinearSection == null || beam.LinearSection is SteelLinearSection ? null
                    : Rectangle(Charred(beam.LinearSection.Base, beam.LinearSection.Height, Char(beam.LinearSection.Material), Sides(beam, 3)));
            var section = ((Floor)element).FloorSection;
            if (section is FloorSectionBeams joists)
                return Rectangle(Charred(joists.Base, joists.Height, Char(joists.Material), Sides(element, 3)));
            if (!(section is FloorSectionXlam xlam))
                return null;
            var charred = Char(xlam.Material);
            var layers = xlam.Xlam.Layers.Select(t =>
            {
                var left = Math.Max(0, t - charred);
                charred = Math.Max(0, charred - t);
                return left;
            }).ToArray();
            var (centre, inertia) = Layers(layers, 0);
            return inertia <= 0 ? null : ((double, double, double)?)(1000 * layers.Sum(), inertia / Math.Max(centre, layers.Sum() - centre), inertia);
        }

        /// <summary>
        /// The inertia (mm⁴) of 1 m of xlam panel from every other layer (mm), from the first
        /// (i = 0) or the second, about their centre (mm above the bottom).
        /// </summary>
        private static (double Centre, double I) Layers(double[] layers, int first)
        {
            var bottoms = layers.Select((t, i) => layers.Take(i).Sum()).ToArray();
            var along = Enumerable.Range(0, layers.Length).Where(i => i % 2 == first && layers[i] > 0).ToList();
            if (along.Count == 0)
                return (0, 0);
            var centre = along.Sum(i => layers[i] * (bottoms[i] + layers[i] / 2)) / along.Sum(i => layers[i]);
            return (centre, along.Sum(i => 1000 * Math.Pow(layers[i], 3) / 12 + 1000 * layers[i] * Math.Pow(bottoms[i] + layers[i] / 2 - centre, 2)));
        }

        private static double Ratio(double demand, double capacity) => demand <= 0 ? 0 : capacity > 0 ? demand / capacity : double.PositiveInfinity;

        /// <summary>
        /// EN 1995-1-1 3.1.3 kmod, service class 1.
        /// </summary>
        private static double Kmod(LoadDuration duration) => new[] { 0.6, 0.7, 0.8, 0.9, 1.1 }[(int)duration];

        /// <summary>
        /// Design strength: kmod f / γM, or in a fire (EN 1995-1-2 2.3) kfi f.
        /// </summary>
        private static double Strength(double f, Timber timber, double kmod, bool isFire) => isFire ? timber.Kfi * f : kmod * f / GammaM;

        /// <summary>
        /// EN 1995-1-2 4.2.2 effective charring depth (mm): βn (t - tch) + 7 mm, t the element's fire
        /// resistance or else the project's, tch the start of charring behind its protection.
        /// </summary>
        private static double Charring(BaseElement element, Timber timber) => timber.BetaN
            * Math.Max(0, (element.Fire?.Minutes ?? element.Owner?.NormAndCoefficients.FireResistance ?? 0) - (element.FireProtection?.CharringStart() ?? 0)) + 7;

        private static int Sides(BaseElement element, int usual) => element.Fire?.ExposedSides ?? usual;

        /// <summary>
        /// A b × h section charred d deep on its exposed sides: below, then the flanks, then above.
        /// </summary>
        private static (double B, double H) Charred(double b, double h, double d, int sides) =>
            (b - d * Math.Max(0, Math.Min(2, sides - 1)), h - d * (Math.Min(1, Math.Max(0, sides)) + (sides >= 4 ? 1 : 0)));

        /// <summary>
        /// EN 1995-1-1 6.3.3 kcrit of a b × h (mm) beam over a lateral buckling length l (mm):
        /// σm,crit = 0.78 b² E05 / (h l).
        /// </summary>
        private static double Kcrit(double b, double h, double l, Timber timber)
        {
            var relative = Math.Sqrt(timber.Fm * h * l / (0.78 * b * b * timber.E05));
            return relative <= 0.75 ? 1 : relative <= 1.4 ? 1.56 - 0.75 * relative : 1 / (relative * relative);
        }

        /// <summary>
        /// EN 1995-1-1 6.3.2 kc of a slenderness λ.
        /// </summary>
        private static double BucklingFactor(double slenderness, Timber timber)
        {
            var relative = slenderness / Math.PI * Math.Sqrt(timber.Fc / timber.E05);
            if (relative <= 0.3)
                return 1;
            var k = 0.5 * (1 + timber.BetaC * (relative - 0.3) + relative * relative);
            return 1 / (k + Math.Sqrt(k * k - relative * relative));
        }

        /// <summary>
        /// Nails of the traction connection at one wall end.
        /// </summary>
        internal static double TractionNails(TractionConnection c)
        {
            if (c == null)
                return 0;
            var holdDown = c.TractionAnchorType == TractionAnchorType.RolledStrapTie ? null
                : c.TractionAnchorType == TractionAnchorType.RegularTractionPlate || c.TractionAnchorType == TractionAnchorType.DiagonalTractionPlate ? c.TractionPlateInConnection
                : c.TractionAnchorType == TractionAnchorType.HoldDownWithGap ? c.HoldDownWithGapInConnection : c.HoldDownInConnection;
            var strap = c.RolledStrapTieInConnection;
            var nails = c.TractionAnchorType == TractionAnchorType.RolledStrapTie ? (strap == null ? 0 : strap.ConnectorPerRow * strap.ConnectorRowsCount) : holdDown?.HoldDown?.NailCount ?? 0;
            return nails * ConnectionHelper.GetTractionAnchorsNumber(c);
        }

        /// <summary>
        /// Nails of the shear connection along the whole wall.
        /// </summary>
        internal static double ShearNails(Wall wall)
        {
            var c = wall.ShearConnection;
            if (c == null)
                return 0;
            if (c.ShearAnchorType == ShearAnchorType.Airtech)
                return c.AirtechInConnection == null ? 0 : c.AirtechInConnection.ConnectorPerRow * c.AirtechInConnection.ConnectorRowsCount * wall.Length;
            var strap = c.ShearRolledStrapTieInConnection;
            var bracket = c.AngleBracketInConnection?.AngleBracket;
            var each = c.ShearAnchorType == ShearAnchorType.RolledStrapTie ? (strap == null ? 0 : strap.ConnectorPerRow * strap.ConnectorRowsCount)
                : bracket == null ? 0 : bracket.NailCountVertical + (bracket.NailCountVertical2 ?? 0);
            return each * ConnectorProperties.GetShearConnectorNumber(wall);
        }

        #endregion

        /// <summary>
        /// A simple span (m) and its point loads (distance from the first support, load by case).
        /// </summary>
        private class Span
        {
            public Span(double length, List<(double X, double[] V)> loads)
            {
                Length = length;
                Loads = loads;
            }

            public double Length { get; }

            public List<(double X, double[] V)> Loads { get; }
        }

        /// <summary>
        /// Characteristic values (MPa) of EN 338 C24 or, for a material named GL..., EN 14080
        /// GL24h, with the buckling βc, the fire kfi and the charring rate βn (mm/min).
        /// </summary>
        private class Timber
        {
            private static readonly Timber Solid = new Timber { Fm = 24, Fc = 21, Fv = 4, E = 11000, E05 = 7400, BetaC = 0.2, Kfi = 1.25, BetaN = 0.8 };
            private static readonly Timber Glulam = new Timber { Fm = 24, Fc = 24, Fv = 3.5, E = 11500, E05 = 9600, BetaC = 0.1, Kfi = 1.15, BetaN = 0.7 };

            public double Fm, Fc, Fv, E, E05, BetaC, Kfi, BetaN;

            public static Timber Of(Material material) => material?.Name?.StartsWith("GL") == true ? Glulam : Solid;
        }
    }
}
