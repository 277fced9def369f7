/*
 * Draws the foundation nodes and elements into a DXF document. The visitor feeds three callbacks:
 * each node becomes a point entity plus a numbered label, and each wall becomes a two-point open
 * polyline plus its name at the midpoint. Each pillar gets only its name, because its node point
 * already marks it. Four layers keep node points, node numbers, element names and wall lines
 * apart. After the walk, the point style and the active view height are set, and then the document
 * is saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using netDxf;
using netDxf.Header;
using netDxf.Tables;

namespace ModelExport
{
    using CalvaRex.Drawer.Localization.Properties;
    using CalvaRex.Drawer.Model;
    using CalvaRex.Common;

    public class FoundationDxfExport
    {
        private readonly FoundationExportConfig config;

        public FoundationDxfExport(FoundationExportConfig config)
        {
            this.config = config;

            // Text scales with the coordinates, so a DistanceFactor of 1000 gives a height of 100.
            TextHeight = 0.1 * config.DistanceFactor;
        }

        public double TextHeight { get; set; }

        public void WriteToFile(Project model)
        {
            using (FileStream fs = new FileStream(Path.Combine(config.OutputPath, "geometry.dxf"), FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                WriteToStream(model, fs);
            }
        }

        private bool Equal(double one, double two)
        {
            return Math.Abs(one - two) < 0.1;
        }

        public void WriteToStream(Project model, Stream stream)
        {
            DxfDocument dxf = new DxfDocument();

            Layer layer = new Layer(Strings.DxfNodesLayer)
            {
                IsVisible = true,
            };

            Layer labels = new Layer(Strings.DxfNodeIdsLayer)
            {
                IsVisible = true,
            };

            Layer elementLabels = new Layer(Strings.DxfElementsLayer)
            {
                IsVisible = true,
            };

            Layer elements = new Layer(Strings.DxfElementsGeometryLayer)
            {
                IsVisible = true,
            };

            // The extent is computed before the walk, from floor points rather than from the
            // exported nodes.
            Rect3D modelRect = GetModelRect(model, config);

            int ndx = 0;
            ExportPointInFundationVisitor visitor = new ExportPointInFundationVisitor(model, config)
            {
                InsertPoint = (Point3D p, List<Tuple<BaseElement, double, double>> _) =>
                {
                    // Numbers count from 1 in the order InsertPoint fires, which is the same
                    // scheme that gives the Id column of geometry.csv for the same model and
                    // config.
                    dxf.AddEntity(new netDxf.Entities.MText((++ndx).ToString(), new netDxf.Vector2(p.X, p.Y), TextHeight, 1)
                    {
                        Style = DxfExportHelper.TextStyle,
                        Layer = labels,
                        AttachmentPoint = netDxf.Entities.MTextAttachmentPoint.BottomCenter,
                        Rotation = 0.0
                    });

                    // The label drops Z, while the point keeps it.
                    dxf.AddEntity(new netDxf.Entities.Point(new Vector3(p.X, p.Y, p.Z)) { Layer = layer });
                },

                InsertWall = (Point3D p1, Point3D p2, Wall w) =>
                {
                    Point3D avg = Point3DHelper.Average(p1, p2);
                    dxf.AddEntity(new netDxf.Entities.MText(w.Name, new netDxf.Vector2(avg.X, avg.Y), TextHeight, 1)
                    {
                        Style = DxfExportHelper.TextStyle,
                        Layer = elementLabels,
                        AttachmentPoint = netDxf.Entities.MTextAttachmentPoint.BottomCenter,
                        Rotation = 0.0
                    });

                    // The line drops Z and is left open, so it is a single segment from p1 to p2.
                    dxf.AddEntity(new netDxf.Entities.LwPolyline(new List<Vector2>()
                    {
                        new netDxf.Vector2(p1.X, p1.Y),
                        new netDxf.Vector2(p2.X, p2.Y),
                    }, false)
                    {
                        Layer = elements,
                    });
                },

                InsertPillar = (Point3D p, Pillar pillar) =>
                {
                    dxf.AddEntity(new netDxf.Entities.MText(pillar.Name, new netDxf.Vector2(p.X, p.Y), TextHeight, 1)
                    {
                        Style = DxfExportHelper.TextStyle,
                        Layer = elementLabels,
                        AttachmentPoint = netDxf.Entities.MTextAttachmentPoint.BottomCenter,
                        Rotation = 0.0
                    });
                },
            };

            visitor.Run();

            // Each node point is shown as a circle with a cross, sized like the text.
            dxf.DrawingVariables.PdMode = PointShape.CircleCross;
            dxf.DrawingVariables.PdSize = 0.1 * config.DistanceFactor;
            // The view shows the model height in plan; with no floor points this is 0.
            dxf.VPorts["*Active"].ViewHeight = modelRect.SizeY;

            dxf.Save(stream);
        }

        /// <summary>
        /// X and Y are scaled by DistanceFactor like the nodes, but without the origin shift. For
        /// example, floors spanning Y 0 to 12 with factor 100 give a SizeY, and so a view height,
        /// of 1200.
        /// </summary>
        private static Rect3D GetModelRect(Project model, FoundationExportConfig config)
        {
            double maxY = double.NegativeInfinity;
            double minX = double.PositiveInfinity;
            double minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;

            // The limits start at opposite infinities, so the first floor point sets all four.
            foreach (Point3D p in model.Elements.OfType<Floor>().SelectMany(f => f.Points))
            {
                if (p.X < minX)
                {
                    minX = p.X;
                }
                if (p.X > maxX)
                {
                    maxX = p.X;
                }
                if (p.Y < minY)
                {
                    minY = p.Y;
                }
                if (p.Y > maxY)
                {
                    maxY = p.Y;
                }
            }

            // The Z size holds the highest foundation level, or 0 when there is none or it is below
            // zero. Without floor points the sizes are 0 too, as Rect3D takes no negative size.
            return new Rect3D(minX * config.DistanceFactor, minY * config.DistanceFactor, 0,
                Math.Max(0, (maxX - minX) * config.DistanceFactor), Math.Max(0, (maxY - minY) * config.DistanceFactor), Math.Max(0, model.Elements.OfType<Foundation>().MaxOrDefault(f => f.ZLevel, 0.0) * config.DistanceFactor));
        }

        public Stream WriteToStream(Project model)
        {
            MemoryStream ms = new MemoryStream();
            WriteToStream(model, ms);
            // Rewinds so the caller reads the DXF from its start.
            ms.Position = 0;

            return ms;
        }
    }
}
