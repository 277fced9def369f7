// Stand-in for netDxf (no registry serves it): the drawing entities the DXF exports create.
using System.Collections.Generic;
using System.Linq;
using netDxf.Blocks;
using netDxf.Tables;

namespace netDxf.Entities
{
    /// <summary>
    /// Base of all entities. A null layer is layer "0", a null line type is "ByLayer".
    /// </summary>
    public abstract class EntityObject
    {
        public Layer Layer { get; set; }
        public AciColor Color { get; set; } = AciColor.ByLayer;
        public Linetype Linetype { get; set; }
        public double LinetypeScale { get; set; } = 1;
    }

    public class LwPolylineVertex
    {
        public LwPolylineVertex(double x, double y, double bulge = 0)
        {
            Position = new Vector2(x, y);
            Bulge = bulge;
        }

        public Vector2 Position { get; }
        internal double Bulge { get; }
    }

    public class LwPolyline : EntityObject
    {
        public LwPolyline(IEnumerable<LwPolylineVertex> vertexes, bool closed)
        {
            Vertexes = vertexes.ToList();
            Closed = closed;
        }

        public LwPolyline(IEnumerable<Vector2> vertexes, bool closed = false)
            : this(vertexes.Select(v => new LwPolylineVertex(v.X, v.Y)), closed)
        {
        }

        public List<LwPolylineVertex> Vertexes { get; }
        public bool Closed { get; }
    }

    public class Circle : EntityObject
    {
        public Circle(Vector2 center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        internal Vector2 Center { get; }
        internal double Radius { get; }
    }

    public class Point : EntityObject
    {
        public Point(Vector3 position)
        {
            Position = position;
        }

        internal Vector3 Position { get; }
    }

    public enum TextAlignment
    {
        BaselineLeft,
        MiddleCenter
    }

    /// <summary>
    /// A single line of text; a null style is "Standard".
    /// </summary>
    public class Text : EntityObject
    {
        public Text(string text, Vector2 position, double height)
        {
            Value = text;
            Position = position;
            Height = height;
        }

        internal string Value { get; }
        internal Vector2 Position { get; }
        internal double Height { get; }
        public TextStyle Style { get; set; }
        public TextAlignment Alignment { get; set; }
    }

    /// <summary>
    /// Where the insertion point of a multiline text lies on its box (the DXF codes).
    /// </summary>
    public enum MTextAttachmentPoint
    {
        TopLeft = 1,
        TopCenter = 2,
        MiddleLeft = 4,
        MiddleCenter = 5,
        Middle = 5,
        BottomCenter = 8,
        BottomRight = 9
    }

    /// <summary>
    /// Multiline text wrapped in a box of the given width; the text may hold MTEXT codes such as
    /// \P (new paragraph). Rotation is in degrees.
    /// </summary>
    public class MText : EntityObject
    {
        public MText(string text, Vector2 position, double height, double rectangleWidth)
        {
            Value = text;
            Position = position;
            Height = height;
            RectangleWidth = rectangleWidth;
        }

        internal string Value { get; }
        internal Vector2 Position { get; }
        internal double Height { get; }
        internal double RectangleWidth { get; }
        public TextStyle Style { get; set; }
        public MTextAttachmentPoint AttachmentPoint { get; set; } = MTextAttachmentPoint.TopLeft;
        public double Rotation { get; set; }
    }

    /// <summary>
    /// A reference to a block; rotation in degrees.
    /// </summary>
    public class Insert : EntityObject
    {
        public Insert(Block block, Vector2 position)
        {
            Block = block;
            Position = position;
        }

        internal Block Block { get; }
        internal Vector2 Position { get; }
        public double Rotation { get; set; }
    }

    /// <summary>
    /// A hatch pattern from acad.pat; each line is angle, base x, y and offset x, y (the offset
    /// taken along and across the line). The static patterns are new on every call, so changing
    /// one changes no other hatch.
    /// </summary>
    public class HatchPattern
    {
        public HatchPattern(string name)
        {
            Name = name;
        }

        internal string Name { get; }
        internal double[][] Lines { get; set; } = new double[0][];
        internal bool IsSolid => Name.ToUpperInvariant() == "SOLID";
        public double Scale { get; set; } = 1;
        public double Angle { get; set; }

        public static HatchPattern Solid => new HatchPattern("SOLID");
        public static HatchPattern Line => new HatchPattern("LINE") { Lines = new[] { new double[] { 0, 0, 0, 0, 0.125 } } };
        public static HatchPattern Net => new HatchPattern("NET") { Lines = new[] { new double[] { 0, 0, 0, 0, 0.125 }, new double[] { 90, 0, 0, 0, 0.125 } } };
    }

    /// <summary>
    /// A hatch boundary: each entity (a closed polyline or a circle) is one loop.
    /// </summary>
    public class HatchBoundaryPath
    {
        public HatchBoundaryPath(IEnumerable<EntityObject> edges)
        {
            Edges = edges.ToList();
        }

        internal List<EntityObject> Edges { get; }
    }

    /// <summary>
    /// A hatch whose boundary is copied from its paths (not associative).
    /// </summary>
    public class Hatch : EntityObject
    {
        public Hatch(HatchPattern pattern, IEnumerable<HatchBoundaryPath> paths, bool associative)
        {
            Pattern = pattern;
            BoundaryPaths = paths.ToList();
        }

        public HatchPattern Pattern { get; set; }
        internal List<HatchBoundaryPath> BoundaryPaths { get; }
    }
}
