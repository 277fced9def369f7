// Stand-in for netDxf (no registry serves it): layers, line types, styles, viewport, blocks, header.
using System.Collections.Generic;
using System.Linq;
using netDxf.Entities;

namespace netDxf.Tables
{
    public class Layer
    {
        /// <summary>
        /// Characters a DXF table name cannot hold become '_'.
        /// </summary>
        public Layer(string name)
        {
            Name = new string(name.Select(c => "<>/\\\":;?*|=`".IndexOf(c) >= 0 ? '_' : c).ToArray());
        }

        internal string Name { get; }
        public bool IsVisible { get; set; } = true;
        public Linetype Linetype { get; set; } = Linetype.Continuous;
        public AciColor Color { get; set; } = AciColor.Default;
    }

    /// <summary>
    /// A line type; the pattern holds dash (positive), gap (negative) and dot (0) lengths.
    /// </summary>
    public class Linetype
    {
        internal Linetype(string name, string description, params double[] pattern)
        {
            Name = name;
            Description = description;
            Pattern = pattern;
        }

        internal string Name { get; }
        internal string Description { get; }
        internal double[] Pattern { get; }

        internal static Linetype ByLayer => new Linetype("ByLayer", "");
        internal static Linetype ByBlock => new Linetype("ByBlock", "");
        public static Linetype Continuous => new Linetype("Continuous", "Solid line");
        public static Linetype Dashed => new Linetype("DASHED", "Dashed __ __ __ __ __ __", 0.5, -0.25);
        public static Linetype DashDot => new Linetype("DASHDOT", "Dash dot __ . __ . __ . __", 0.5, -0.25, 0, -0.25);
    }

    public enum FontStyle
    {
        None
    }

    /// <summary>
    /// A text style drawn with a TrueType font; the style takes the font family's name.
    /// </summary>
    public class TextStyle
    {
        public TextStyle(string fontFamily, FontStyle fontStyle)
        {
            Name = fontFamily;
            FontFile = fontFamily.ToLowerInvariant() + ".ttf";
        }

        internal TextStyle(string name, string fontFile)
        {
            Name = name;
            FontFile = fontFile;
        }

        internal string Name { get; }
        internal string FontFile { get; }
    }

    /// <summary>
    /// The view a CAD program opens the drawing with.
    /// </summary>
    public class VPort
    {
        public Vector2 ViewCenter { get; set; }
        public double ViewHeight { get; set; } = 10;
    }
}

namespace netDxf.Blocks
{
    public class Block
    {
        public Block(string name)
        {
            Name = name;
        }

        internal string Name { get; }
        public List<EntityObject> Entities { get; } = new List<EntityObject>();
        public Vector3 Origin { get; set; }
    }
}

namespace netDxf.Header
{
    /// <summary>
    /// $PDMODE values.
    /// </summary>
    public enum PointShape
    {
        CircleCross = 35
    }

    public class HeaderVariables
    {
        public PointShape PdMode { get; set; }
        public double PdSize { get; set; }
    }
}
