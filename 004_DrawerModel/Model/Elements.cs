using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model.Data;
using Newtonsoft.Json;

namespace CalvaRex.Drawer.Model
{
    public interface IModelVisitor
    {
        void Visit(Project project);
        void Visit(Wall wall);
        void Visit(Pillar pillar);
        void Visit(Beam beam);
        void Visit(Floor floor);
        void Visit(Foundation foundation);
        void Visit(LoadArea loadArea);
        void Visit(FloorLinearLoad floorLinearLoad);
    }

    public enum ConnectionTreeType
    {
        Wall,
        Pillar,
        Beam,
        Floor,
        Foundation,
        Load
    }

    /// <summary>
    /// An element of the model. Lengths and positions are in metres.
    /// </summary>
    public abstract class BaseElement
    {
        /// <summary>
        /// Distance (m) within which an element counts as resting on another.
        /// </summary>
        internal const double Tolerance = 0.05;

        public string Name { get; set; }

        public Project Owner { get; set; }

        public bool ShowInDxf { get; set; } = true;

        public bool ShowInIfc { get; set; } = true;

        public bool ShowInBoq { get; set; } = true;

        public bool ShowInFoundation { get; set; } = true;

        /// <summary>
        /// The loads set on a wall, floor, load area or line; null for none (a floor then takes
        /// 2 kN/m² permanent, 1 on a roof, and 2 kN/m² residential use).
        /// </summary>
        public Loads Loads { get; set; }

        public string Group { get; set; }

        /// <summary>
        /// Null for the project's fire resistance and the usual exposed sides.
        /// </summary>
        public FireExposure Fire { get; set; }

        public FireProtection FireProtection { get; set; }

        public abstract Point3D Origin { get; }

        public virtual double ZLevel => Origin.Z;

        public abstract ConnectionTreeType Type { get; }

        /// <summary>
        /// The element's node in the connection tree: its down links lead to the elements it rests
        /// on; none means it rests on the ground.
        /// </summary>
        public List<TreeNode> TreeNodes => new List<TreeNode> { new TreeNode(this) };

        /// <summary>
        /// The points by which the element rests on what is below it.
        /// </summary>
        internal virtual IEnumerable<Point3D> BearingPoints => Enumerable.Empty<Point3D>();

        /// <summary>
        /// True when the point lies on the part of this element that carries what is above.
        /// </summary>
        internal virtual bool Carries(Point3D point) => false;

        public abstract void Accept(IModelVisitor visitor);
    }

    public class TreeNode
    {
        public TreeNode(BaseElement element)
        {
            Element = element;
        }

        public BaseElement Element { get; }

        public List<TreeLink> DownLinks => Element.Owner == null ? new List<TreeLink>() :
            Element.Owner.Elements.Where(e => e != Element && Element.BearingPoints.Any(e.Carries))
                .Select(e => new TreeLink(new TreeNode(e))).ToList();
    }

    public class TreeLink
    {
        public TreeLink(TreeNode down)
        {
            Down = down;
        }

        public TreeNode Down { get; }
    }

    public class Wall : BaseElement
    {
        /// <summary>
        /// Base start.
        /// </summary>
        public Point3D Point1 { get; set; }

        /// <summary>
        /// Base end.
        /// </summary>
        public Point3D Point2 { get; set; }

        /// <summary>
        /// Top above Point1.
        /// </summary>
        public Point3D Point3 { get; set; }

        /// <summary>
        /// Top above Point2.
        /// </summary>
        public Point3D Point4 { get; set; }

        /// <summary>
        /// True for a wall whose top is not the straight Point3-Point4 edge: it follows
        /// ExtendedTopPoints or, when there are none, the floors above it.
        /// </summary>
        public bool Extended { get; set; }

        /// <summary>
        /// Top outline of an extended wall, from above Point2 back to above Point1.
        /// </summary>
        public List<Point3D> ExtendedTopPoints { get; set; } = new List<Point3D>();

        public bool PrimaryElement { get; set; } = true;

        /// <summary>
        /// A new wall takes the first template section; a file replaces it rather than filling it.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public WallSection WallSection { get; set; } = DataRoot.Instance.Templates.WallSections.First();

        public TractionConnection TractionConnection { get; set; }

        public ShearConnection ShearConnection { get; set; }

        public double Length => (Point2 - Point1).Length;

        /// <summary>
        /// Plan direction of Point1-Point2 in radians.
        /// </summary>
        public double Angle => Math.Atan2(Point2.Y - Point1.Y, Point2.X - Point1.X);

        public double Height => Point3.Z - Point1.Z;

        public override Point3D Origin => Point1;

        public override ConnectionTreeType Type => ConnectionTreeType.Wall;

        /// <summary>
        /// Top outline from above Point1 to above Point2: Point3 and Point4 for a plain wall, the
        /// stored top points or else the floors above it for an extended wall.
        /// </summary>
        public IEnumerable<Point3D> GetRoofPoints()
        {
            if (!Extended)
                return new[] { Point3, Point4 };
            if (ExtendedTopPoints.Count > 0)
                return Enumerable.Reverse(ExtendedTopPoints).ToArray();

            var points = new List<Point3D>();
            foreach (var floor in Owner?.Elements.OfType<Floor>() ?? Enumerable.Empty<Floor>())
                foreach (var s in floor.Points.Select(p => p.ToZetaZero()).ToList().GetIntersection2D(ToZetaZeroSegment())
                    .Select(s => GeometryHelper.ProjectSegmentAlongZOnPlane(floor.Origin, floor.GetFloorNormal(), s))
                    .Where(s => s.Point1.Z > Point1.Z + Tolerance && s.Point2.Z > Point2.Z + Tolerance)
                    .SelectMany(s => GeometryHelper.FilterSegmentUsedByOtherFloors(Owner, floor, s, Point1.Z)))
                    points.AddRange(new[] { s.Point1, s.Point2 });

            points = points.OrderBy(p => p.DistanceTo2D(Point1)).ToList();
            if (points.Count == 0 || points[0].DistanceTo2D(Point1) > Tolerance)
                points.Insert(0, Point3);
            if (points.Last().DistanceTo2D(Point2) > Tolerance)
                points.Add(Point4);
            return points.Where((p, i) => i == 0 || (p - points[i - 1]).Length > 1e-6).ToArray();
        }

        public Segment ToUpperSegment() => new Segment(Point3, Point4);

        public Segment ToZetaZeroSegment() => new Segment(Point1.ToZetaZero(), Point2.ToZetaZero());

        internal override IEnumerable<Point3D> BearingPoints => new[] { Point1, Point1 + (Point2 - Point1) / 2, Point2 };

        internal override bool Carries(Point3D point) =>
            GetRoofPoints().Pairs(false).Any(p => GeometryHelper.DistanceToSegment(point, p.Item1, p.Item2) < Tolerance);

        public override void Accept(IModelVisitor visitor) => visitor.Visit(this);
    }

    public class Pillar : BaseElement
    {
        /// <summary>
        /// Top end.
        /// </summary>
        public Point3D Point1 { get; set; }

        /// <summary>
        /// Bottom end.
        /// </summary>
        public Point3D Point2 { get; set; }

        public LinearSection LinearSection { get; set; }

        public double Height => Point1.Z - Point2.Z;

        public override Point3D Origin => Point2;

        public override ConnectionTreeType Type => ConnectionTreeType.Pillar;

        public Segment ToSegment() => new Segment(Point1, Point2);

        internal override IEnumerable<Point3D> BearingPoints => new[] { Point2 };

        internal override bool Carries(Point3D point) => (point - Point1).Length < Tolerance;

        public override void Accept(IModelVisitor visitor) => visitor.Visit(this);
    }

    public class Beam : BaseElement
    {
        public Point3D Point1 { get; set; }

        public Point3D Point2 { get; set; }

        public LinearSection LinearSection { get; set; }

        /// <summary>
        /// Length (m) between the lateral restraints; null for the whole span.
        /// </summary>
        public double? LateralBucklingLength { get; set; }

        /// <summary>
        /// Null for the default limits.
        /// </summary>
        public DeformationLimits DeformationLimits { get; set; }

        public double Length => (Point2 - Point1).Length;

        /// <summary>
        /// Plan direction of Point1-Point2 in radians.
        /// </summary>
        public double Angle => Math.Atan2(Point2.Y - Point1.Y, Point2.X - Point1.X);

        public override Point3D Origin => Point1;

        public override double ZLevel => Math.Min(Point1.Z, Point2.Z);

        public override ConnectionTreeType Type => ConnectionTreeType.Beam;

        /// <summary>
        /// The axis; no half widths are set, so the section is centred on it.
        /// </summary>
        public Segment ToSegment() => new Segment(Point1, Point2);

        internal override IEnumerable<Point3D> BearingPoints => new[] { Point1, Point2 };

        internal override bool Carries(Point3D point) => GeometryHelper.DistanceToSegment(point, Point1, Point2) < Tolerance;

        public override void Accept(IModelVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A floor or roof slab: a plane polygon, sloped for a roof.
    /// </summary>
    public class Floor : BaseElement
    {
        public List<Point3D> Points { get; set; } = new List<Point3D>();

        public FloorSection FloorSection { get; set; }

        public bool IsARoof { get; set; }

        /// <summary>
        /// Plan direction in degrees of the joists, strips or external xlam layer.
        /// </summary>
        public double Direction { get; set; }

        /// <summary>
        /// Null for the default limits.
        /// </summary>
        public DeformationLimits DeformationLimits { get; set; }

        /// <summary>
        /// Null for the default limits.
        /// </summary>
        public VibrationLimits VibrationLimits { get; set; }

        public override Point3D Origin => Points[0];

        public override double ZLevel => Points.Min(p => p.Z);

        public override ConnectionTreeType Type => ConnectionTreeType.Floor;

        /// <summary>
        /// Unit normal of the floor plane, pointing up.
        /// </summary>
        public Vector3D GetFloorNormal()
        {
            var normal = Points.Normal();
            return normal.Z < 0 ? -normal : normal;
        }

        /// <summary>
        /// Z of the floor plane above a plan point.
        /// </summary>
        internal double GetZ(double x, double y)
        {
            var n = GetFloorNormal();
            return Origin.Z - (n.X * (x - Origin.X) + n.Y * (y - Origin.Y)) / n.Z;
        }

        internal override IEnumerable<Point3D> BearingPoints => Points;

        internal override bool Carries(Point3D point) =>
            Math.Abs(GetZ(point.X, point.Y) - point.Z) < Tolerance && Point3DHelper.IsPointInsidePolygon3D(Points, point, true);

        public override void Accept(IModelVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// The foundation slab: everything resting at its level rests on it.
    /// </summary>
    public class Foundation : BaseElement
    {
        public List<Point3D> Points { get; set; } = new List<Point3D>();

        public override Point3D Origin => Points[0];

        public override ConnectionTreeType Type => ConnectionTreeType.Foundation;

        internal override bool Carries(Point3D point) => Math.Abs(point.Z - ZLevel) < Tolerance;

        public override void Accept(IModelVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A load spread over an area of a floor.
    /// </summary>
    public class LoadArea : BaseElement
    {
        public List<Point3D> Points { get; set; } = new List<Point3D>();

        public override Point3D Origin => Points[0];

        public override ConnectionTreeType Type => ConnectionTreeType.Load;

        public override void Accept(IModelVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A load along a line of a floor.
    /// </summary>
    public class FloorLinearLoad : BaseElement
    {
        public Point3D Point1 { get; set; }

        public Point3D Point2 { get; set; }

        public override Point3D Origin => Point1;

        public override ConnectionTreeType Type => ConnectionTreeType.Load;

        public override void Accept(IModelVisitor visitor) => visitor.Visit(this);
    }
}
