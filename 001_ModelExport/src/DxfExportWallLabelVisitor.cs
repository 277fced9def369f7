/*
 * Turns each wall flagged ShowInDxf into a rotated MText label on a wall-names layer, centred on
 * the wall and lifted 0.1 off it, and appends it to a caller-supplied list rather than to the
 * document. Model points are shifted by DxfOrigin minus ModelOrigin, so both origins need setting
 * before visiting. Every other element visit does nothing.
 */
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using Point = System.Windows.Point;

namespace ModelExport
{
    internal class DxfExportWallLabelVisitor : IModelVisitor
    {
        private readonly DxfDocument document;
        private readonly Layer layer;
        private readonly Layer pillarLayer;

        private List<EntityObject> textEntities;

        public DxfExportWallLabelVisitor(DxfDocument document, List<EntityObject> textEntities)
        {
            this.document = document;
            this.textEntities = textEntities;
            layer = new Layer(Strings.DxfWallNames) { IsVisible = true };
            pillarLayer = new Layer(Strings.DxfColumnNames) { IsVisible = true };
            TextHeight = 0.2;
        }

        public double TextHeight { get; set; }

        public Point DxfOrigin { get; set; }
        public Point ModelOrigin { get; set; }

        /// <summary>
        /// Translation only, with Z dropped: ModelOrigin (10,5) and DxfOrigin (0,0) map model point
        /// (12,7) to (2,2).
        /// </summary>
        private Point PointModelToDxf(Point3D p)
        {
            return new Point(p.X - ModelOrigin.X + DxfOrigin.X,
                p.Y - ModelOrigin.Y + DxfOrigin.Y);
        }

        public void Visit(Beam beam)
        {
        }

        public void Visit(Floor floor)
        {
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

        public void Visit(FloorLinearLoad actualLinearLoad)
        {
        }

        public void Visit(Pillar pillar)
        {
        }

        public void Visit(Wall wall)
        {
            if (!wall.ShowInDxf)
                return;

            // Orders the endpoints so the direction never points up (Y ≤ 0); with equal Y, Point2
            // becomes the start.
            Point3D point1 = wall.Point1.Y > wall.Point2.Y ? wall.Point1 : wall.Point2;
            Point3D point2 = wall.Point1.Y > wall.Point2.Y ? wall.Point2 : wall.Point1;

            Vector3D vector = point2 - point1;
            double length = vector.Length;
            vector.Normalize();
            Vector3D horizontalNormal = new Vector3D(-vector.Y, vector.X, vector.Z);
            // AngleBetween returns 0 to 180 degrees; the sign flip and the two corrections below
            // fold it into a readable rotation and flip the normal with it, keeping the normal on
            // the text's upper side so the bottom-anchored label clears the wall. Example:
            // direction (-1,-1) gives 135, then -135, then 45 with normal (-0.7,0.7); straight
            // down gives -90, then 90.
            double angle = Vector3D.AngleBetween(vector, new Vector3D(1, 0, 0));

            if (vector.Y < 0)
            {
                angle = -angle;
            }
            if (vector.X < 0)
            {
                horizontalNormal.Negate();
                angle += 180;
            }
            if (angle > -90.001 && angle < -89.999)
            {
                horizontalNormal.Negate();
                angle += 180;
            }

            Point3D textPoint = Point3D.Add(point1, vector * length / 2);
            textPoint = Point3D.Add(textPoint, horizontalNormal * 0.1);
            Point dxfTextPoint = PointModelToDxf(textPoint);
            textEntities.Add(new MText(wall.Name, new Vector2(dxfTextPoint.X, dxfTextPoint.Y), TextHeight, length * 0.9)
            { Style = DxfExportHelper.TextStyle, Layer = layer, AttachmentPoint = MTextAttachmentPoint.BottomCenter, Rotation = angle});
        }
    }
}
