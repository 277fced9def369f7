/*
 * Draws the model's beams into a DXF document as closed outlines with solid hatches, and can also
 * build rotated name and description texts for each beam. Each model element is passed to its own
 * Visit overload, and only the Beam overload produces output. Points are moved from model to DXF
 * coordinates by subtracting ModelOrigin and adding DxfOrigin, so both should be set before
 * visiting. Outlines and hatches go straight into the document, while label texts are only
 * appended to the list the caller supplies.
 */
using System;
using System.Collections.Generic;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Validators;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using Point = System.Windows.Point;
using CalvaRex.Common;
using CalvaRex.Drawer.Localization.Properties;

namespace ModelExport
{
    internal class DxfExportBeamVisitor : IModelVisitor
    {
        /// <summary>
        /// Receives the outline and hatch entities directly.
        /// </summary>
        private readonly DxfDocument document;
        /// <summary>
        /// Label MText entities are collected here for the caller rather than added to the
        /// document.
        /// </summary>
        private List<EntityObject> textEntities;
        /// <summary>
        /// Each visitor instance creates its own layers; PrintBeam picks the steel or timber pair
        /// from the beam's section type.
        /// </summary>
        private readonly Layer timberBeamsLayer = new Layer(Strings.DxfTimberBeams) { IsVisible = true, Linetype = Linetype.Continuous, Color = AciColor.FromCadIndex(38) };
        private readonly Layer timberBeamHatchesLayer = new Layer(Strings.DxfTimberBeamHatches) { IsVisible = true, Linetype = Linetype.Continuous, Color = AciColor.FromCadIndex(42) };
        private readonly Layer steelBeamsLayer = new Layer(Strings.DxfSteelBeams) { IsVisible = true, Linetype = Linetype.Continuous, Color = AciColor.FromCadIndex(160) };
        private readonly Layer steelBeamHatchesLayer = new Layer(Strings.DxfSteelBeamHatches) { IsVisible = true, Linetype = Linetype.Continuous, Color = AciColor.FromCadIndex(4) };
        private readonly Layer beamNamesLayer = new Layer(Strings.DxfBeamNames) { IsVisible = true, Linetype = Linetype.Continuous, Color = AciColor.FromCadIndex(7) };
        private readonly Layer beamDescriptionsLayer = new Layer(Strings.DxfBeamDescriptions) { IsVisible = true, Linetype = Linetype.Continuous, Color = AciColor.FromCadIndex(7) };

        public Point DxfOrigin { get; set; }

        public Point ModelOrigin { get; set; }

        /// <summary>
        /// Used as the height of both label texts; the constructor sets it to 0.2 m.
        /// </summary>
        public double TextHeight { get; set; }

        public bool PrintLabels { get; set; }

        public DxfExportBeamVisitor(DxfDocument document, List<EntityObject> textEntities)
        {
            this.document = document;
            this.textEntities = textEntities;
            TextHeight = 0.2; //200mm
        }

        /// <summary>
        /// Drops Z and shifts the point, e.g. model (5, 3, 1) with ModelOrigin (2, 1) and DxfOrigin
        /// (100, 200) gives (103, 202).
        /// </summary>
        private Point PointModelToDxf(System.Windows.Media.Media3D.Point3D p)
        {
            return new Point(p.X - ModelOrigin.X + DxfOrigin.X, p.Y - ModelOrigin.Y + DxfOrigin.Y);
        }

        public void Visit(Beam beam)
        {
            // Hidden beams get no outline, no hatch and no labels.
            if (!beam.ShowInDxf)
            {
                return;
            }

            // PrintBeam and AddLabel both treat this width as millimetres and convert it to
            // metres; a section that is neither circular nor linear is handled as steel.
            double width;
            if (beam.LinearSection is CircularSection)
            {
                width = (beam.LinearSection as CircularSection).Diameter;
            }
            else if (beam.LinearSection is LinearSection)
            {
                width = (beam.LinearSection as LinearSection).Base;
            }
            else
            {
                width = (beam.LinearSection as SteelLinearSection).Profile.ProfileBase;
            }
            
            PrintBeam(beam, width);
            if (PrintLabels)
            {
                AddLabel(beam, width);
            }
        }

        public void Visit(Floor floor)
        {
        }

        private void PrintBeam(Beam beam, double width)
        {
            Segment beamSegment = beam.ToSegment();

            var offset = new System.Windows.Media.Media3D.Vector3D(beamSegment.Direction.X, beamSegment.Direction.Y, 0);
            offset.Normalize();

            // Splits the width between the two sides of the axis in proportion to the half widths,
            // e.g. Sx 0.1 and Dx 0.3 give 0.25, so a quarter of the width lies on one side and
            // three quarters on the other; a sum of zero or less falls back to 0.5 (centred).
            double xOffsetFactor = beamSegment.SxHalfWidth + beamSegment.DxHalfWidth > 0 ? beamSegment.SxHalfWidth / (beamSegment.SxHalfWidth + beamSegment.DxHalfWidth) : 0.5;

            // The offset vector is the direction flattened to XY and rotated clockwise; corners
            // are ordered side A and side B at Point1, then side B and side A at Point2, so the
            // closed polyline traces the rectangle without crossing itself.
            Point leftOffset1 = PointModelToDxf(Point3DHelper.Add(beamSegment.Point1, xOffsetFactor * width * Constants.MmToMeter, new System.Windows.Media.Media3D.Vector3D(offset.Y, -offset.X, 0)));
            Point leftOffset2 = PointModelToDxf(Point3DHelper.Add(beamSegment.Point1, -(1 - xOffsetFactor) * width * Constants.MmToMeter, new System.Windows.Media.Media3D.Vector3D(offset.Y, -offset.X, 0)));
            Point rightOffset2 = PointModelToDxf(Point3DHelper.Add(beamSegment.Point2, -(1 - xOffsetFactor) * width * Constants.MmToMeter, new System.Windows.Media.Media3D.Vector3D(offset.Y, -offset.X, 0)));
            Point rightOffset1 = PointModelToDxf(Point3DHelper.Add(beamSegment.Point2, xOffsetFactor * width * Constants.MmToMeter, new System.Windows.Media.Media3D.Vector3D(offset.Y, -offset.X, 0)));
            bool isSteelBeam = beam.LinearSection is SteelLinearSection;
            var polyline = new LwPolyline(new List<LwPolylineVertex>() { new LwPolylineVertex(leftOffset1.X, leftOffset1.Y), new LwPolylineVertex(leftOffset2.X, leftOffset2.Y), new LwPolylineVertex(rightOffset2.X, rightOffset2.Y), new LwPolylineVertex(rightOffset1.X, rightOffset1.Y) }, true)
            {
                Layer = isSteelBeam ? steelBeamsLayer : timberBeamsLayer
            };
            
            // Create hatch
            var hatch = new Hatch(HatchPattern.Solid, new List<HatchBoundaryPath>() { new HatchBoundaryPath(new List<EntityObject>() { polyline }) }, false)
            {
                Layer = isSteelBeam ? steelBeamHatchesLayer : timberBeamHatchesLayer
            };

            document.AddEntity(hatch);
            document.AddEntity(polyline);
        }

        private void AddLabel(Beam beam, double beamWidth)
        {
            // The endpoint with the higher Y becomes p1, and on equal Y it is Point2, so the
            // direction p1→p2 never points upward.
            var p1 = (beam.Point1.Y > beam.Point2.Y) ? beam.Point1 : beam.Point2;
            var p2 = (beam.Point1.Y > beam.Point2.Y) ? beam.Point2 : beam.Point1;

            p1 = p1.ToZetaZero();
            var looking = p2.ToZetaZero() - p1;
            double length = looking.Length;
            looking.Normalize();

            // Set the orthogonal unit vector
            var ort = new System.Windows.Media.Media3D.Vector3D(-looking.Y, looking.X, looking.Z);

            // Find the angle between the beam direction and the x axis
            var angle = System.Windows.Media.Media3D.Vector3D.AngleBetween(looking, new System.Windows.Media.Media3D.Vector3D(1, 0, 0));
            // AngleBetween gives an unsigned angle from 0 to 180, so the sign is taken from Y.
            if (looking.Y < 0)
            {
                angle = -angle;
            }
            // Text pointing left is turned half a turn so it reads left to right, e.g. direction
            // (-1, -1)/√2 gives 135, then -135, then 45.
            if (looking.X < 0)
            {
                ort.Negate();
                angle += 180;
            }
            // A vertical beam gives direction (0, -1) and angle -90 here, which is turned to 90 so
            // the text reads bottom to top.
            if (angle > -90.001 && angle < -89.999)
            {
                ort.Negate();
                angle += 180;
            }

            double beamWidthInMeter = beamWidth / 1000;

            // Compute beam descriptions position
            var beamDescriptionsPosition = System.Windows.Media.Media3D.Point3D.Add(p1, looking * length / 2);
            // The description is placed at the beam midpoint, half the width plus 0.02 m along
            // ort, so with BottomCenter it sits just outside the outline on the text's upper side.
            beamDescriptionsPosition = System.Windows.Media.Media3D.Point3D.Add(beamDescriptionsPosition, ort * (beamWidthInMeter / 2 + 0.02));
            var beamDescriptionsPosition2D = PointModelToDxf(beamDescriptionsPosition);

            string beamDescriptionValue;
            if (beam.LinearSection is CircularSection)
            {
                var circularSection = beam.LinearSection as CircularSection;
                // Each description starts with the MText alignment code \A0, followed by the
                // material short name and dimensions.
                beamDescriptionValue = string.Format(@"\A0{0} ⌀{1}", circularSection.Material.LocalizedShortName, circularSection.Diameter);
            }
            else if (beam.LinearSection is LinearSection)
            {
                var linearSection = beam.LinearSection as LinearSection;
                beamDescriptionValue = linearSection.LeftPocket || linearSection.RightPocket ? string.Format(@"\A0{0} {1}x{2} {3}", linearSection.Material.LocalizedShortName, linearSection.Base, linearSection.Height, Strings.LinearSectionDescriptionWithPockets) : string.Format(@"\A0{0} {1}x{2}", linearSection.Material.LocalizedShortName, linearSection.Base, linearSection.Height);
            }
            else
            {
                var steelLinearSection = beam.LinearSection as SteelLinearSection;
                // Cuts the steel name at its first '-' and removes spaces from the steel and
                // profile names, e.g. "S 275-X" becomes "S275".
                beamDescriptionValue = string.Format(@"\A0{0} {1}", steelLinearSection.Steel.Name.Split('-')[0].Replace(" ", ""), steelLinearSection.Profile.Name.Replace(" ", ""));
            }
            // The text box width equals the beam length, so wrapping is tied to the beam span.
            var beamDescription = new MText(beamDescriptionValue, new Vector2(beamDescriptionsPosition2D.X, beamDescriptionsPosition2D.Y), TextHeight, length * 1)
            {
                Style = DxfExportHelper.TextStyle,
                Color = AciColor.ByLayer,
                Layer = beamDescriptionsLayer,
                AttachmentPoint = MTextAttachmentPoint.BottomCenter,
                Rotation = angle
            };
            textEntities.Add(beamDescription);

            // Compute beam names position
            var beamNamesPosition = System.Windows.Media.Media3D.Point3D.Add(p1, looking * length / 2);
            // The name mirrors the description on the other side of the axis, with TopCenter so it
            // extends away from the beam.
            beamNamesPosition = System.Windows.Media.Media3D.Point3D.Add(beamNamesPosition, ort * (-beamWidthInMeter / 2 - 0.02));
            var beamNamesPosition2D = PointModelToDxf(beamNamesPosition);
            var textBeamName = new MText(beam.Name, new Vector2(beamNamesPosition2D.X, beamNamesPosition2D.Y), TextHeight, length * 1)
            {
                Style = DxfExportHelper.TextStyle,
                Color = AciColor.ByLayer,
                Layer = beamNamesLayer,
                AttachmentPoint = MTextAttachmentPoint.TopCenter,
                Rotation = angle
            };
            textEntities.Add(textBeamName);
        }

        /// <summary>
        /// The remaining element types produce nothing in this export.
        /// </summary>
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
