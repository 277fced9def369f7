using System.ComponentModel;
using System.Linq;

namespace CalvaRex.Drawer.Model
{
    public class Material
    {
        public string Name { get; set; }

        public string LocalizedName { get; set; }

        public string LocalizedShortName { get; set; }

        /// <summary>
        /// Kind of product, e.g. the board type.
        /// </summary>
        public string Type { get; set; }
    }

    public class Wood : Material
    {
    }

    /// <summary>
    /// Rectangular timber section of a beam or pillar; sizes in millimetres.
    /// </summary>
    public class LinearSection
    {
        public string Name { get; set; }

        public virtual double Base { get; set; }

        public virtual double Height { get; set; }

        public virtual Material Material { get; set; }

        public bool LeftPocket { get; set; }

        public bool RightPocket { get; set; }
    }

    public class CircularSection : LinearSection
    {
        public double Diameter { get; set; }

        public override double Base => Diameter;

        public override double Height => Diameter;
    }

    public class SteelLinearSection : LinearSection
    {
        public SteelProfile Profile { get; set; }

        public SteelGrade Steel { get; set; }

        public override double Base => Profile.ProfileBase;

        public override double Height => Profile.ProfileHeigth;

        /// <summary>
        /// The steel grade, short name before " - EN", for readers that take every section's material.
        /// </summary>
        public override Material Material => new Material { Name = Steel.Name, LocalizedName = Steel.Name, LocalizedShortName = Steel.Name.Split('-')[0].Trim() };
    }

    public class SteelProfile
    {
        public string Name { get; set; }

        public double ProfileBase { get; set; }

        public double ProfileHeigth { get; set; }

        /// <summary>
        /// kg/m.
        /// </summary>
        public double Weigth { get; set; }
    }

    public class SteelGrade
    {
        public string Name { get; set; }
    }

    public abstract class FloorSection
    {
        public string Name { get; set; }

        /// <summary>
        /// Width (mm) of the strip each joist or laminar element covers.
        /// </summary>
        public abstract double Width { get; }
    }

    /// <summary>
    /// Joists of Base x Height mm at Spacing mm.
    /// </summary>
    public class FloorSectionBeams : FloorSection
    {
        public double Base { get; set; }

        public double Height { get; set; }

        public double Spacing { get; set; }

        public Material Material { get; set; }

        public override double Width => Spacing;
    }

    /// <summary>
    /// Laminar elements of Base x Height mm laid side by side.
    /// </summary>
    public class FloorSectionLaminar : FloorSectionBeams
    {
        public override double Width => Base;
    }

    public class FloorSectionXlam : FloorSection, IXlamSection
    {
        public Xlam Xlam { get; set; }

        public Material Material { get; set; }

        /// <summary>
        /// Xlam floors are whole panels, not strips.
        /// </summary>
        public override double Width => 0;
    }

    public interface IXlamSection
    {
        Xlam Xlam { get; }
    }

    public enum XlamOrientation
    {
        /// <summary>
        /// External layers across the panel length.
        /// </summary>
        Perpendicular,
        /// <summary>
        /// External layers along the panel length.
        /// </summary>
        Parallel
    }

    /// <summary>
    /// A cross-laminated panel; layer thicknesses in millimetres, outer layers first and last.
    /// </summary>
    public class Xlam
    {
        public string Name { get; set; }

        public string Producer { get; set; }

        public double[] Layers { get; set; }

        public XlamOrientation Orientation { get; set; }

        public double LayersTotalThickness => Layers.Sum();

        public int LayersNumber => Layers.Length;

        public string LayersText => string.Join(" - ", Layers);
    }

    public abstract class WallSection
    {
        public string Name { get; set; }
    }

    public class WallSectionXlam : WallSection, IXlamSection
    {
        public Xlam Xlam { get; set; }

        public Material Material { get; set; }

        /// <summary>
        /// The panel joint; null for a wall made of one panel.
        /// </summary>
        public XlamJoint Joint { get; set; }

        public XlamJointType JointType { get; set; }

        public bool IsJointed => Joint != null;

        public bool RotateBy90Degrees { get; set; }
    }

    public enum XlamJointType
    {
        [Description("Single with overlap")]
        SingleWithOverlap,
        [Description("Coplanar double")]
        CoplanarDouble,
        [Description("Staggered double")]
        StaggeredDouble,
        [Description("Tongue and groove")]
        TongueAndGroove
    }

    public class XlamJoint
    {
        /// <summary>
        /// Panel width along the wall, mm.
        /// </summary>
        public double PanelBase { get; set; }
    }

    public class XlamJointWithConnectors : XlamJoint
    {
        public Connector Connector { get; set; }

        /// <summary>
        /// Connector spacing along the joint, mm.
        /// </summary>
        public double Spacing { get; set; }
    }

    public class XlamJointWithBoard : XlamJointWithConnectors
    {
        public Material BoardMaterial { get; set; }

        public double BoardThickness { get; set; }
    }

    public class WallSectionFramework : WallSection
    {
        public WallFramework Framework { get; set; }

        public CladdingSide Side1 { get; set; }

        public CladdingSide Side2 { get; set; }

        public bool BothSidesCladding { get; set; }

        public bool BothSidesIdentical { get; set; }
    }

    /// <summary>
    /// Studs and plates of a framework wall; sizes in millimetres.
    /// </summary>
    public class WallFramework
    {
        public double FrameworkDepth { get; set; }

        public Material FrameworkMaterial { get; set; }

        public double BmontInt { get; set; }

        public double BmontExt { get; set; }

        /// <summary>
        /// Stud spacing.
        /// </summary>
        public double AvgInter { get; set; }

        /// <summary>
        /// Top and bottom plate height.
        /// </summary>
        public double Htrav { get; set; }
    }

    /// <summary>
    /// The boards on one side of a framework wall; sizes in millimetres.
    /// </summary>
    public class CladdingSide
    {
        public Material CladdingMaterial { get; set; }

        public double CladdingDepth { get; set; }

        public double CladdingBase { get; set; }

        public double ConnectorInterAx { get; set; }

        public Connector Connector { get; set; }
    }
}
