/*
 * Draws pillars and walls of a model into a DxfDocument as plan-view outlines with hatches; the
 * other element kinds are visited without output. Each drawn element becomes a closed LwPolyline
 * plus a Hatch bounded by that polyline, both placed on layers picked by material or wall section.
 * Model points are moved into drawing space by PointModelToDxf, so ModelOrigin and DxfOrigin
 * should be set before any Visit call. Pillar labels are not added to the document but appended to
 * the caller's textEntities list. Elements whose ShowInDxf is false are skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using CalvaRex.Common;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using Point = System.Windows.Point;

namespace ModelExport
{
    /// <summary>
    /// Exports elements in the specified Dxf file
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Dispose is undefined for any type, its just an example from MSDN")]
    internal class DxfExportWallVisitor : IModelVisitor
    {
        private readonly DxfDocument document;

        /// <summary>
        /// The point matching ModelOrigin on the drawing
        /// </summary>
        public Point DxfOrigin { get; set; }

        /// <summary>
        /// The point matching DxfOrigin on the model
        /// </summary>
        public Point ModelOrigin { get; set; }

        /// <summary>
        /// Whether to draw wood names
        /// </summary>
        public bool NameLabels { get; set; }

        /// <summary>
        /// Whether to draw wood dimensions
        /// </summary>
        public bool MaterialLabels { get; set; } = true;

        /// <summary>
        /// Text height
        /// </summary>
        public double TextHeight { get; set; } = .2;

        /// <remarks>
        /// Preferably, the general color of the export would be set to Grey,
        /// but under DXF format each layer defines its own color, despite live
        /// DWG apps (i.e. approximately the same, maybe the very same format)
        /// displaying the whole thing as Grey, hence the ByBlock color,
        /// resulting in Grey
        /// </remarks>
        public AciColor Color { get; set; }

        /// <summary>
        /// The caller's list; pillar label MTexts are collected here rather than added to the
        /// document, so the caller decides when and where they are written.
        /// </summary>
        private List<EntityObject> textEntities;

        /// <summary>
        /// Configured once in the constructor and shared by every wall hatch this visitor creates.
        /// </summary>
        private HatchPattern wallPattern;
        private HatchPattern pillarPattern;

        /// <summary>
        /// Every layer is a per-instance field, so each visitor builds its own set of layer
        /// objects.
        /// </summary>
        private readonly Layer pillarNamesLayer = new Layer(Strings.DxfColumnNames) { IsVisible = true };
        private readonly Layer pillarDescriptionsLayer = new Layer(Strings.DxfColumnDescriptions) { IsVisible = true };

        private readonly Layer woodPillarsLayer = new Layer(Strings.DxfTimberColumns)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(38),
        };
        private readonly Layer steelPillarsLayer = new Layer(Strings.DxfSteelColumns)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(160),
        };

        private readonly Layer woodPillarsHatchesLayer = new Layer(Strings.DxfTimberCoumnHatches)
        {
            IsVisible = true,
            Linetype = Linetype.Dashed,
            Color = AciColor.FromCadIndex(51),
        };
        private readonly Layer steelPillarsHatchesLayer = new Layer(Strings.DxfSteelColumnHatches)
        {
            IsVisible = true,
            Linetype = Linetype.Dashed,
            Color = AciColor.FromCadIndex(4),
        };

        private readonly Layer wallsXlamLayer = new Layer(Strings.DxfXlamWalls)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(7),
        };
        private readonly Layer wallHatchesXlamLayer = new Layer(Strings.DxfXlamWallHatches)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.LightGray,
        };

        private readonly Layer wallsFwLayer = new Layer(Strings.DxfFrameworkWalls)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(7),
        };
        private readonly Layer wallHatchesFwLayer = new Layer(Strings.DxfFrameworkWallHatches)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.LightGray,
        };

        /// <summary>
        /// Exports elements in the specified DXF file
        /// </summary>
        public DxfExportWallVisitor(DxfDocument document, List<EntityObject> textEntities)
        {
            this.document = document;
            this.textEntities = textEntities;
            // Both patterns are set to scale .5 at 45 degrees; wall hatches use parallel lines and
            // pillar hatches a net, which tells them apart.
            wallPattern = HatchPattern.Line;
            wallPattern.Scale = .5;
            wallPattern.Angle = 45;

            pillarPattern = HatchPattern.Net;
            pillarPattern.Scale = .5;
            pillarPattern.Angle = 45;
        }

        /// <summary>
        /// A pure translation that drops Z; for example, ModelOrigin (10,5), DxfOrigin (0,0) and
        /// model point (12,7,3) give drawing point (2,2).
        /// </summary>
        private Point PointModelToDxf(System.Windows.Media.Media3D.Point3D p)
            => new Point(p.X - ModelOrigin.X + DxfOrigin.X, p.Y - ModelOrigin.Y + DxfOrigin.Y);

        /// <summary>
        /// Beams, floors, the project, foundations, load areas and floor linear loads add nothing
        /// in this visitor.
        /// </summary>
        public void Visit(Beam beam) { }

        public void Visit(Floor floor) { }

        public void Visit(Project project) { }

        public void Visit(Foundation foundation) { }

        public void Visit(LoadArea loadArea) { }

        public void Visit(FloorLinearLoad linearLoad) { }

        public void Visit(Pillar pillar)
        {
            if (!pillar.ShowInDxf)
                return;

            // Item1 and Item2 size the pillar along X and Y; Item2 also sets how far the labels
            // sit from the pillar.
            Tuple<double, double> size = DxfExportHelper.GetPillarWidth(pillar);
            // Decides both the outline layer and the hatch layer below.
            bool steel = pillar.LinearSection is SteelLinearSection;

            // The four corners take the sign pairs (+,+), (-,+), (-,-), (+,-) around
            // pillar.Point2, so the closed polyline walks the rectangle in order instead of
            // crossing itself.
            Point p1 = PointModelToDxf(Point3DHelper.Add(pillar.Point2, .5, new System.Windows.Media.Media3D.Vector3D(size.Item1, size.Item2, 0)));
            Point p2 = PointModelToDxf(Point3DHelper.Add(pillar.Point2, .5, new System.Windows.Media.Media3D.Vector3D(-size.Item1, size.Item2, 0)));
            Point p3 = PointModelToDxf(Point3DHelper.Add(pillar.Point2, .5, new System.Windows.Media.Media3D.Vector3D(-size.Item1, -size.Item2, 0)));
            Point p4 = PointModelToDxf(Point3DHelper.Add(pillar.Point2, .5, new System.Windows.Media.Media3D.Vector3D(size.Item1, -size.Item2, 0)));

            LwPolyline p = new LwPolyline(
                new List<LwPolylineVertex>
                {
                    new LwPolylineVertex(p1.X, p1.Y),
                    new LwPolylineVertex(p2.X, p2.Y),
                    new LwPolylineVertex(p3.X, p3.Y),
                    new LwPolylineVertex(p4.X, p4.Y)
                },
                true)
            {
                Color = AciColor.ByLayer,
                Layer = steel ? steelPillarsLayer : woodPillarsLayer,
            };

            // The hatch boundary is the outline polyline itself, so fill and outline always match.
            Hatch h = new Hatch(pillarPattern, new List<HatchBoundaryPath>
            {
                new HatchBoundaryPath(new List<EntityObject>
                {
                    p
                })
            }, false)
            {
                Color = AciColor.ByLayer,
                Layer = steel ? steelPillarsHatchesLayer : woodPillarsHatchesLayer,
            };

            // The hatch is added before the outline, so the outline follows the fill in entity
            // order.
            document.AddEntity(h);
            document.AddEntity(p);

            Double textOffset = size.Item2;

            // The material label is anchored above the pillar by half of Item2 plus a 0.02 gap;
            // BottomCenter attachment makes the text grow upward, away from the pillar.
            if (MaterialLabels)
            {
                System.Windows.Media.Media3D.Point3D t1 = Point3DHelper.Add(pillar.Point2, textOffset / 2 + 0.02, Dimension3D.Y);
                Point t = PointModelToDxf(t1);

                string name;
                if (pillar.LinearSection is SteelLinearSection section)
                {
                    // The \A0 prefix is an MText inline code setting bottom alignment. Only the
                    // part of the steel name before the first '-' is kept and spaces are removed;
                    // for example, "S275 - JR" with profile "HEA 200" gives "\A0S275 HEA200".
                    name = $@"\A0{section.Steel.Name.Split(new[] { '-' })[0].Replace(" ", "")} {section.Profile.Name.Replace(" ", "")}";
                }
                else if (pillar.LinearSection is CircularSection circular)
                {
                    name = $@"\A0{circular.Material.LocalizedShortName} ⌀{circular.Diameter}";
                }
                else
                {
                    // Any section that is neither steel nor circular must be a LinearSection;
                    // otherwise this cast throws InvalidCastException.
                    LinearSection linear = (LinearSection)pillar.LinearSection;
                    name = $@"\A0{linear.Material.LocalizedShortName} {linear.Base}x{linear.Height}";
                }

                // The 10 is the MText rectangle width.
                textEntities.Add(new MText(name, new netDxf.Vector2(t.X, t.Y), TextHeight, 10)
                {
                    // dimensions
                    Style = DxfExportHelper.TextStyle,
                    Layer = pillarDescriptionsLayer,
                    AttachmentPoint = MTextAttachmentPoint.BottomCenter,
                    Rotation = 0
                });
            }

            // Mirrors the material label below the pillar with TopCenter attachment, so both
            // labels keep the same 0.02 gap from the outline.
            if (NameLabels)
            {
                System.Windows.Media.Media3D.Point3D t2 = Point3DHelper.Add(pillar.Point2, -textOffset / 2 - 0.02, Dimension3D.Y);
                Point t = PointModelToDxf(t2);

                textEntities.Add(new MText(pillar.Name, new netDxf.Vector2(t.X, t.Y), TextHeight, 10)
                {
                    Style = DxfExportHelper.TextStyle,
                    Layer = pillarNamesLayer,
                    AttachmentPoint = MTextAttachmentPoint.TopCenter,
                    Rotation = 0
                });
            }
        }

        public void Visit(Wall wall)
        {
            if (!wall.ShowInDxf)
                return;
            System.Windows.Media.Media3D.Point3D a = wall.Point1;
            System.Windows.Media.Media3D.Point3D b = wall.Point2;
            // The full wall thickness; half of it is put on each side of the axis from Point1 to
            // Point2.
            double width = DxfExportHelper.GetWallWidth(wall);

            System.Windows.Media.Media3D.Vector3D v = b - a;
            // Rotates the axis 90 degrees in the XY plane. For example, a=(0,0), b=(4,0) gives
            // v=(4,0), vn=(0,4) and, after normalizing, (0,1); Point1 and Point2 must differ in X
            // or Y, or vn is zero and the corners are not finite.
            System.Windows.Media.Media3D.Vector3D vn = new System.Windows.Media.Media3D.Vector3D(-v.Y, v.X, v.Z);
            vn.Normalize();

            // With width .2 the example gives wp1=(0,.1), wp2=(0,-.1), wp3=(4,.1), wp4=(4,-.1)
            // before translation.
            Point wp1 = PointModelToDxf(System.Windows.Media.Media3D.Point3D.Add(a, vn * width / 2));
            Point wp2 = PointModelToDxf(System.Windows.Media.Media3D.Point3D.Add(a, -vn * width / 2));
            Point wp3 = PointModelToDxf(System.Windows.Media.Media3D.Point3D.Add(b, vn * width / 2));
            Point wp4 = PointModelToDxf(System.Windows.Media.Media3D.Point3D.Add(b, -vn * width / 2));

            // Vertices go wp1, wp2, wp4, wp3 so the closed outline follows the rectangle; the
            // order wp1..wp4 would draw a crossed bow-tie.
            LwPolyline p = new LwPolyline(
                new List<LwPolylineVertex>
                {
                    new LwPolylineVertex(wp1.X, wp1.Y),
                    new LwPolylineVertex(wp2.X, wp2.Y),
                    new LwPolylineVertex(wp4.X, wp4.Y),
                    new LwPolylineVertex(wp3.X, wp3.Y)
                },
                true)
            {
                // Any section other than WallSectionXlam falls onto the framework layers.
                Layer = wall.WallSection is WallSectionXlam ? wallsXlamLayer : wallsFwLayer,
            };

            Hatch h = new Hatch(wallPattern, new List<HatchBoundaryPath>
            {
                new HatchBoundaryPath(new List<EntityObject>
                {
                    p
                })
            }, false)
            {
                // Only the hatch takes the visitor's Color; the outline keeps its default color.
                Layer = wall.WallSection is WallSectionXlam ? wallHatchesXlamLayer : wallHatchesFwLayer,
                Color = Color,
            };

            document.AddEntity(h);
            document.AddEntity(p);
        }
    }
}
