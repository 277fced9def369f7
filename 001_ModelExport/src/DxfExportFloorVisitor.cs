/*
 * Draws the floors of a model into a netDxf document as a visitor that acts only on Floor
 * elements. Visit(Floor) moves the floor outline from model to DXF coordinates. It adds the
 * outline as a closed polyline on a layer chosen by the section type. Then, by section type, it
 * draws hatched beam rectangles with labels, or a solid hatch with a direction arrow. Geometry
 * goes straight into the document, while every MText is appended to the shared textEntities list.
 * DxfOrigin and ModelOrigin are read on every placement, so they are to be set before visiting.
 */
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using CalvaRex.Drawer.Model.Validators;
using Line = CalvaRex.Common.Line;
using Point = System.Windows.Point;

namespace ModelExport
{
    internal class DxfExportFloorVisitor : IModelVisitor
    {
        private readonly DxfDocument document;
        /// <summary>
        /// Collects every MText this visitor creates; it is the list handed to the constructor, so
        /// texts land there and not in the document.
        /// </summary>
        private List<EntityObject> textEntities;

        private readonly Layer floorXlamLayer = new Layer(Strings.DxfFloorsCLT)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(38)
        };

        private readonly Layer floorXlamHatchesLayer = new Layer(Strings.DxfFloorHatchesCLT)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(41)
        };

        private readonly Layer floorBeamsLayer = new Layer(Strings.DxfFloorsBeams)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(38)
        };

        private readonly Layer floorBeamsHatchesLayer = new Layer(Strings.DxfFloorHatchesBeams)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(33)
        };

        private readonly Layer floorSolidLayer = new Layer(Strings.DxfFloorsSolid)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(38)
        };

        private readonly Layer floorSolidHatchesLayer = new Layer(Strings.DxfFloorHatchesSolid)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(41)
        };

        /// <summary>
        /// Full names and full descriptions go on hidden layers, while the compact descriptions
        /// layer is visible.
        /// </summary>
        private readonly Layer floorNamesLayer = new Layer(Strings.DxfFloorNamesPlans)
        {
            IsVisible = false,
            Color = AciColor.FromCadIndex(7)
        };

        private readonly Layer floorDescriptionsLayer = new Layer(Strings.DxfFloorDescriptions)
        {
            IsVisible = false,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(7)
        };

        private readonly Layer floorCompactDescriptionsLayer = new Layer(Strings.DxfFloorCompactDescriptions)
        {
            IsVisible = true,
            Linetype = Linetype.Continuous,
            Color = AciColor.FromCadIndex(7)
        };

        /// <summary>
        /// Fraction of an arrow's segment drawn as shaft from each end; with 0.25 the middle half
        /// of the segment stays empty.
        /// </summary>
        private readonly double arrowLength = 0.25;
        /// <summary>
        /// Colour of the solid hatch laid over Xlam floors.
        /// </summary>
        private AciColor floorColor = AciColor.FromCadIndex(41);

        public DxfExportFloorVisitor(DxfDocument document, List<EntityObject> textEntities)
        {
            this.document = document;
            this.textEntities = textEntities;
            // Default text height in drawing units; it also sets the vertical offsets of the floor
            // texts.
            TextHeight = 0.2;
        }

        public Point DxfOrigin { get; set; }
        public Point ModelOrigin { get; set; }
        public AciColor Color { get; set; }
        public double TextHeight { get; set; }

        /// <summary>
        /// Pure translation with Z dropped: model (5,3) with ModelOrigin (2,1) and DxfOrigin
        /// (100,200) maps to (103,202).
        /// </summary>
        private Point PointModelToDxf(Point3D p)
        {
            return new Point(p.X - ModelOrigin.X + DxfOrigin.X, p.Y - ModelOrigin.Y + DxfOrigin.Y);
        }

        /// <summary>
        /// Only floors are drawn; this and the other element visits are left empty.
        /// </summary>
        public void Visit(Beam beam)
        {
        }

        public void Visit(Floor floor)
        {
            // Floors flagged as hidden from DXF add nothing, neither geometry nor text.
            if (!floor.ShowInDxf)
                return;

            // The projection is lazy, so each Min and Max below enumerates the points again; an
            // empty point list makes Min throw.
            IEnumerable<Point> ptsDxf = floor.Points.Select(p => PointModelToDxf(p));

            List<LwPolylineVertex> vertexes = ptsDxf.Select(p => new LwPolylineVertex(p.X, p.Y)).ToList();
            double xMin = ptsDxf.Min(i => i.X);
            double xMax = ptsDxf.Max(i => i.X);
            double yMin = ptsDxf.Min(i => i.Y);
            double yMax = ptsDxf.Max(i => i.Y);

            // Centre of the bounding box, not the centroid: points (0,0), (4,0), (4,2) give (2,1).
            Point centerDxf = new Point(xMin + ((xMax - xMin) / 2), yMin + (yMax - yMin) / 2);
            LwPolyline outline;

            // Laminar sections are tested before beam sections, and any other section falls to the
            // Xlam branch, whose casts throw for a type that is not Xlam.
            if (floor.FloorSection is FloorSectionLaminar laminar)
            {
                outline = new LwPolyline(vertexes, true //adiacent points are connected by a straight segment
                    )
                { Color = AciColor.ByLayer, Layer = floorSolidLayer };

                // Verbatim string, so \A0 reaches the DXF as the MText code for bottom alignment.
                string descr = $@"\A0{laminar.Material.LocalizedShortName} {laminar.Base}x{laminar.Height}";

                // The section width is converted by Constants.MmToMeter before the beams are
                // enumerated over the floor.
                foreach (Segment beam in floor.EnumerateFloorBeams(floor.FloorSection.Width * Constants.MmToMeter))
                {
                    // beam.Width is multiplied by 1000 because PrintBeam scales its width by
                    // Constants.MmToMeter; the segment is converted to DXF points before AddArrow,
                    // which draws coordinates as given.
                    PrintBeam(beam, beam.Width * 1000.0, floorSolidLayer, floorSolidHatchesLayer);
                    AddArrow(new Segment(Point3DHelper.FromPoint(PointModelToDxf(beam.Point1)), Point3DHelper.FromPoint(PointModelToDxf(beam.Point2))), floorSolidLayer);
                    AddFoorBeamLabel(beam, laminar.Base, laminar, descr, true);
                }

                // The compact description hangs from half a text height above the box centre
                // (TopCenter attachment), wrapping at 90% of the box width.
                textEntities.Add(new MText(descr, new Vector2(centerDxf.X, centerDxf.Y + (TextHeight * 0.5)), TextHeight, (xMax - xMin) * 0.9) { Style = DxfExportHelper.TextStyle, Layer = floorCompactDescriptionsLayer, AttachmentPoint = MTextAttachmentPoint.TopCenter });
            }
            else if (floor.FloorSection is FloorSectionBeams beamsFloor)
            {
                outline = new LwPolyline(vertexes, true //adiacent points are connected by a straight segment
                    )
                { Color = AciColor.ByLayer, Layer = floorBeamsLayer };

                string descr = $@"\A0{beamsFloor.Material.LocalizedShortName} {beamsFloor.Base}x{beamsFloor.Height}";

                foreach (Segment beam in floor.EnumerateFloorBeams(floor.FloorSection.Width * Constants.MmToMeter))
                {
                    // Rectangles use the section base as width, and labels are pushed beside each
                    // beam, unlike the laminar case, which centres them and adds arrows.
                    PrintBeam(beam, beamsFloor.Base, floorBeamsLayer, floorBeamsHatchesLayer);
                    AddFoorBeamLabel(beam, beamsFloor.Base, beamsFloor, descr, false);
                }

                // Only the compact text carries the spacing; the beam labels above used the text
                // without it.
                descr = $@"\A0{beamsFloor.Material.LocalizedShortName} {beamsFloor.Base}x{beamsFloor.Height} i={beamsFloor.Spacing}mm";
                textEntities.Add(new MText(descr, new Vector2(centerDxf.X, centerDxf.Y + (TextHeight * 0.5)), TextHeight, (xMax - xMin) * 0.9) { Style = DxfExportHelper.TextStyle, Layer = floorCompactDescriptionsLayer, AttachmentPoint = MTextAttachmentPoint.TopCenter });
            }
            else
            {
                outline = new LwPolyline(vertexes, true //adiacent points are connected by a straight segment
                    )
                { Color = AciColor.ByLayer, Layer = floorXlamLayer };
                // The hatch uses the outline polyline as its boundary; the outline itself is added
                // to the document after the branch.
                Hatch hatch = new Hatch(HatchPattern.Solid, new List<HatchBoundaryPath> { new HatchBoundaryPath(new List<EntityObject> { outline }) }, false) { Color = floorColor, Layer = floorXlamHatchesLayer };
                // Pattern angle follows the floor direction, turned by 90 degrees unless the outer
                // layer is vertical.
                hatch.Pattern.Angle = floor.Direction + (XlamProperties.IsExternalVertical((IXlamSection)floor.FloorSection) ? 0 : 90);
                hatch.Pattern.Scale = 3;
                document.AddEntity(hatch);

                FloorSectionXlam xlamSection = (FloorSectionXlam)floor.FloorSection;

                string descr = $@"{xlamSection.Xlam.Name}\P{Strings.Thick} {xlamSection.Xlam.LayersTotalThickness} {xlamSection.Xlam.LayersNumber} s\P{xlamSection.Xlam.LayersText.Replace(" ", "")}";

                //find angle description center point:
                double directionAngle = floor.Direction + (XlamProperties.IsExternalVertical((IXlamSection)floor.FloorSection) ? 0 : 90);
                // A line through the box centre at the same angle is cut by the outline; the
                // longest cut becomes the arrow, and First throws if the line misses the outline.
                Line baseline = new Line(Point3DHelper.FromPoint(centerDxf), Point3DHelper.ToRadians(directionAngle));
                List<Point3D> outlinePoints = ptsDxf.Select(p => Point3DHelper.ToZetaZero(Point3DHelper.FromPoint(p))).ToList();
                Segment arrowSegment = baseline.GetIntersections2D(outlinePoints).OrderByDescending(i => i.Length).First();
                AddArrow(arrowSegment, floorXlamLayer);

                // Texts are re-centred on the arrow, which also moves the floor name placed after
                // the branch.
                centerDxf = new Point(arrowSegment.GetCenter().X, arrowSegment.GetCenter().Y);

                // The same description goes to both the hidden full-description layer and the
                // visible compact layer.
                textEntities.Add(new MText(descr, new Vector2(centerDxf.X, centerDxf.Y + (TextHeight * 0.5)), TextHeight, (xMax - xMin) * 0.9) { Style = DxfExportHelper.TextStyle, Layer = floorDescriptionsLayer, AttachmentPoint = MTextAttachmentPoint.TopCenter });
                textEntities.Add(new MText(descr, new Vector2(centerDxf.X, centerDxf.Y + (TextHeight * 0.5)), TextHeight, (xMax - xMin) * 0.9) { Style = DxfExportHelper.TextStyle, Layer = floorCompactDescriptionsLayer, AttachmentPoint = MTextAttachmentPoint.TopCenter });
            };

            document.AddEntity(outline);

            // The floor name sits above the description: with BottomCenter attachment and
            // TextHeight 0.2 its bottom is at centre+0.3, above the description top at centre+0.1.
            textEntities.Add(new MText(floor.Name, new Vector2(centerDxf.X, centerDxf.Y + (TextHeight * 1.5)), TextHeight, (xMax - xMin) * 0.9) { Style = DxfExportHelper.TextStyle, Layer = floorNamesLayer, AttachmentPoint = MTextAttachmentPoint.BottomCenter });
        }

        /// <summary>
        /// Draws a two-headed arrow along the segment as two open three-point polylines, one at
        /// each end, in the segment's own coordinates with no conversion.
        /// </summary>
        private void AddArrow(Segment segment, Layer layer)
        {
            // Extend receives minus a tenth of the length; the heads are drawn at the ends of this
            // base line.
            Segment baseLine = segment.Extend(-segment.Length * 0.1);

            // Barb angle is 30 degrees from the segment direction, the complement of 150.
            double sideAngleDegree = 180 - 150;
            Point3D c = segment.GetCenter();
            Line line = new Line(c, segment.Angle);
            line.AddAngle(Point3DHelper.ToRadians(sideAngleDegree));
            Segment sideDirStart = line.ToSegment(1.0, baseLine.Point1);

            // Both barb lines get the same rotation; one is placed at each end of the base line.
            Line line2 = new Line(c, segment.Angle);
            line2.AddAngle(Point3DHelper.ToRadians(sideAngleDegree));
            Segment sideDirEnd = line2.ToSegment(1.0, baseLine.Point2);

            // Each shaft ends a quarter of the way in from its end: for (0,0) to (4,0), top is
            // (1,0) and bottom is (3,0).
            Point3D top = segment.Point1 + ((segment.Point2 - segment.Point1) * arrowLength);
            Point3D bottom = segment.Point2 + ((segment.Point1 - segment.Point2) * arrowLength);

            // Barb tip, head at the base line start, then the shaft end.
            document.AddEntity(new LwPolyline(new List<Vector2>{
                    new Vector2(sideDirStart.Point2.X,  sideDirStart.Point2.Y),
                    new Vector2(baseLine.Point1.X,  baseLine.Point1.Y),
                    new Vector2(top.X, top.Y)},
                false) { Color = AciColor.ByLayer, Layer = layer });

            document.AddEntity(new LwPolyline(new List<Vector2>{
                new Vector2(bottom.X, bottom.Y),
                new Vector2(baseLine.Point2.X,  baseLine.Point2.Y),
                new Vector2(sideDirEnd.Point1.X,  sideDirEnd.Point1.Y) 
                },
                false) { Color = AciColor.ByLayer, Layer = layer });
        }

        /// <summary>
        /// Draws a beam as a closed rectangle of the given width in mm, split across the axis by
        /// the ratio of its side half widths, with a solid hatch on the hatches layer.
        /// </summary>
        private void PrintBeam(Segment beam, double width, Layer layer, Layer hatchesLayer)
        {
            // Only the XY direction is kept; (dy, -dx) below is its clockwise perpendicular.
            Vector3D direction = new Vector3D(beam.Direction.X, beam.Direction.Y, 0);
            direction.Normalize();
            // Share of the width on the positive perpendicular side: Sx 0.1 and Dx 0.3 give 0.25,
            // so a quarter lies on that side and three quarters on the other; a non-positive sum
            // falls back to centring.
            double alignment = beam.SxHalfWidth + beam.DxHalfWidth > 0 ? beam.SxHalfWidth / (beam.SxHalfWidth + beam.DxHalfWidth) : 0.5;
            // p1 and p4 get positive factors and p2 and p3 negative ones, so p1 to p4 trace the
            // rectangle without crossing.
            Point p1 = PointModelToDxf(Point3DHelper.Add(beam.Point1, (alignment * width * Constants.MmToMeter), new Vector3D(direction.Y, -direction.X, 0)));
            Point p2 = PointModelToDxf(Point3DHelper.Add(beam.Point1, -(1 - alignment) * width * Constants.MmToMeter, new Vector3D(direction.Y, -direction.X, 0)));
            Point p3 = PointModelToDxf(Point3DHelper.Add(beam.Point2, -(1 - alignment) * width * Constants.MmToMeter, new Vector3D(direction.Y, -direction.X, 0)));
            Point p4 = PointModelToDxf(Point3DHelper.Add(beam.Point2, alignment * width * Constants.MmToMeter, new Vector3D(direction.Y, -direction.X, 0)));

            LwPolyline lwPolyline = new LwPolyline(new List<LwPolylineVertex>{
                    new LwPolylineVertex(p1.X, p1.Y),
                    new LwPolylineVertex(p2.X, p2.Y),
                    new LwPolylineVertex(p3.X, p3.Y),
                    new LwPolylineVertex(p4.X, p4.Y),
                },
                true) { Color = AciColor.ByLayer, Layer = layer }; // adiacent points are connected by a straight segment
            // The hatch is added before the polyline that bounds it.
            Hatch hatch = new Hatch(HatchPattern.Solid, new List<HatchBoundaryPath> { new HatchBoundaryPath(new List<EntityObject> { lwPolyline }) }, false) { Color = AciColor.ByLayer, Layer = hatchesLayer };
            document.AddEntity(hatch);

            document.AddEntity(lwPolyline);

        }

        /// <summary>
        /// Places a beam label as rotated MText along the beam, kept readable, either centred on
        /// the beam or pushed beside it.
        /// </summary>
        private void AddFoorBeamLabel(Segment beam, double beamWidth, FloorSectionBeams section, string label, bool atCenter)
        {
            // The end with the larger Y starts the direction (Point2 on ties), so direction.Y is
            // never positive.
            Point3D startPoint = beam.Point1.Y > beam.Point2.Y ? beam.Point1 : beam.Point2;
            Point3D endPoint = beam.Point1.Y > beam.Point2.Y ? beam.Point2 : beam.Point1;
            startPoint = Point3DHelper.ToZetaZero(startPoint);
            Vector3D direction = Point3DHelper.ToZetaZero(endPoint) - startPoint;
            double length = direction.Length;
            direction.Normalize();

            Vector3D cross = new Vector3D(-direction.Y, direction.X, direction.Z);
            // AngleBetween returns 0 to 180 degrees; negating it for downward directions gives a
            // signed angle in -180 to 0.
            double angle = Vector3D.AngleBetween(direction, new Vector3D(1, 0, 0));
            if (direction.Y < 0)
                angle = -angle;

            // Leftward beams are turned by 180 so text is not upside down: direction (-1,-1)/√2
            // gives -135, then 45, and the side offset flips with it.
            if (direction.X < 0)
            {
                cross.Negate();
                angle += 180;
            }

            // A vertical beam gives -90 for direction (0,-1); it is turned to 90 so the text reads
            // bottom to top, flipping the offset side too.
            if (angle > -90.001 && angle < -89.999)
            {
                cross.Negate();
                angle += 180;
            }

            Point3D center = Point3D.Add(startPoint, direction * length / 2);
            MTextAttachmentPoint mTextAttachmentPoint;
            if (!atCenter)
            {
                // Side label: shifted 0.07 along the perpendicular and anchored at its bottom, so
                // it sits beside the beam.
                center = Point3D.Add(center, cross * 0.07);
                mTextAttachmentPoint = MTextAttachmentPoint.BottomCenter;
            }
            else
            {
                mTextAttachmentPoint = MTextAttachmentPoint.MiddleCenter;
            }

            Point centerDxf = PointModelToDxf(center);
            // Wrap width is 90% of the beam length, and labels go on the hidden full-description
            // layer.
            textEntities.Add(new MText(label, new Vector2(centerDxf.X, centerDxf.Y), TextHeight, length * 0.9) { Style = DxfExportHelper.TextStyle, Color = AciColor.ByLayer, Layer = floorDescriptionsLayer, AttachmentPoint = mTextAttachmentPoint, Rotation = angle });
        }

        public void Visit(Project project)
        {
        }

        public void Visit(Foundation foundation)
        {
        }

        public void Visit(LoadArea loadArea)
        {
        }

        public void Visit(FloorLinearLoad linearLoad)
        {
        }

        public void Visit(Pillar pillar)
        {
        }

        public void Visit(Wall wall)
        {
        }
    }
}
