/*
 * Draws hold-down and shear connector symbols for walls into a DXF document and gives each
 * distinct connection its own colored layer. The constructor builds two reusable blocks, a filled
 * circle and a small triangle. Of the visit methods, only Visit(Wall) draws anything: it places
 * two hold-down inserts with anchor counts near the wall ends and one bracket with a connector
 * count at the wall midpoint. Layers are registered in the caller's connections list, so equal
 * connections on different walls share a layer. PrintLegend walks that list, so it only lists
 * layers registered by walls visited before it is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using Point = System.Windows.Point;

namespace ModelExport
{
    class DxfExportHoldDownVisitor : IModelVisitor
    {
        private readonly DxfDocument document;
        /// <summary>
        /// The constructor replaces this with the caller's list. Its order sets the legend order,
        /// and its length at each insertion picks the layer color.
        /// </summary>
        private readonly List<IConnectorDescriptor> connections = new List<IConnectorDescriptor>();

        /// <summary>
        /// Both blocks are built once in the constructor and reused by every wall insert and legend
        /// entry.
        /// </summary>
        private Block hdBlock;
        private Block angleBlock;

        /// <summary>
        /// Scales the bracket triangle, its block origin and the sideways offsets of the bracket
        /// and its label.
        /// </summary>
        private double shearScale = 0.65;

        /// <summary>
        /// These are ACI indexes used in registration order, cycling through 25 entries. The 26th
        /// registered connection reuses the first color.
        /// </summary>
        private static readonly short[] ColorIndexes =
        {
            1, 2,3,4,5,6, 30, 190, 240,8, 11, 41, 91, 121,161,201,241, 16, 46,96,126,166,206,246,9,
        };

        public DxfExportHoldDownVisitor(DxfDocument document, List<IConnectorDescriptor> connections)
        {
            this.document = document;
            this.connections = connections;
            // The blocks must exist before any Visit or PrintLegend call. Both initializers read
            // only shearScale, which is already set by its field initializer.
            InitializeHoldDownVisualization();
            InitializeShearConnectionVisualization();
        }

        private void InitializeShearConnectionVisualization()
        {
            // With a scale of 0.65 the vertices are (0,0), (0.39,0) and (0.195,0.338), which is
            // close to an equilateral triangle with sides of 0.39.
            var lines = new LwPolyline(new List<LwPolylineVertex>()
            {
                new LwPolylineVertex(0, 0, 0),
                new LwPolylineVertex(0.6 * shearScale, 0, 0),
                new LwPolylineVertex(0.3 * shearScale, 0.52 * shearScale, 0),
            }, closed: true)
            {
                Color = AciColor.ByLayer
            };
            angleBlock = new Block("AngleBracket");
            angleBlock.Entities.Add(lines);
            // The origin (0.195, 0.169) lies at mid-width and half-height, so the insert point and
            // the rotation center fall inside the triangle.
            angleBlock.Origin = new Vector3(0.3 * shearScale, 0.26*shearScale, 0);
        }

        private void InitializeHoldDownVisualization()
        {
            // This one circle serves as both the hatch boundary and the visible outline of the
            // hold-down symbol.
            Circle circle = new Circle(new Vector2(0, 0), 0.1)
            {
                Color = AciColor.ByLayer
            };

            List<HatchBoundaryPath> list = new List<HatchBoundaryPath>
            {
                new HatchBoundaryPath(new List<EntityObject> {circle})
            };

            Hatch hatch = new Hatch(new HatchPattern("SOLID"), list, false)
            {
                Color = AciColor.ByLayer
            };

            hdBlock = new Block("HoldDown");
            hdBlock.Entities.Add(hatch);
            hdBlock.Entities.Add(circle);
        }

        /// <summary>
        /// The mapping is a pure translation that drops Z. For example, a model point (5,3) with
        /// ModelOrigin (2,1) and DxfOrigin (100,0) maps to (103,2).
        /// </summary>
        public Point DxfOrigin { get; set; }
        public Point ModelOrigin { get; set; }

        private Point PointModelToDxf(Point3D p)
        {
            return new Point(p.X - ModelOrigin.X + DxfOrigin.X, p.Y - ModelOrigin.Y + DxfOrigin.Y);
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

        public void Visit(Pillar pillar)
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

        public void Visit(Wall wall)
        {
            // Walls that are hidden or not primary get no connector symbols.
            if (!wall.ShowInDxf || !wall.PrimaryElement) return;
            // The layers are resolved first so that every insert and label for this wall lands on
            // its connection's layer.
            Layer hdLayer = GetConnectionLayer(wall.TractionConnection);
            PrintHoldDown(wall, hdLayer);
            Layer shearLayer = GetConnectionLayer(wall.ShearConnection);
            PrintShearConnection(wall, shearLayer);
        }

        private void PrintShearConnection(Wall wall, Layer layer)
        {
            // startPoint is the end with the larger Y; v1 therefore points toward smaller Y, which
            // fixes which side the bracket is offset to.
            Point3D startPoint = wall.Point1.Y > wall.Point2.Y ? wall.Point1 : wall.Point2;
            Point3D endPoint = wall.Point1.Y > wall.Point2.Y ? wall.Point2 : wall.Point1;
            // d is a small gap between the wall line and the bracket.
            double d = 0.01;
            Vector3D v1 = endPoint - startPoint;
            double l = v1.Length;
            v1.Normalize();
            // v2 is v1 turned 90 degrees counterclockwise in the XY plane and serves as the
            // sideways offset direction.
            Vector3D v2 = new Vector3D(-v1.Y, v1.X, v1.Z);

            //calculating angle for block rotation
            double angle = Vector3D.AngleBetween(v1, new Vector3D(1, 0, 0));
            // AngleBetween is unsigned and lies between 0 and 180. Taking the sign from v1.Y makes
            // it a signed direction angle.
            if (v1.Y < 0) angle = -angle;
            // A wall that runs toward negative X gets a 180 degree turn so that the bracket and
            // text are not drawn upside down. v2 flips with it so the offset side follows the
            // drawn orientation.
            if (v1.X < 0)
            {
                v2.Negate();
                angle += 180;
            }
            // Because v1 runs toward smaller Y, a vertical wall gives v1 = (0,-1,0) and an angle
            // of -90. That angle is flipped to 90 so that vertical labels read bottom to top. The
            // small tolerance absorbs floating-point error.
            if (angle > -90.001 && angle < -89.999)
            {
                v2.Negate();
                angle += 180;
            }

            // This is the midpoint of the wall.
            Point3D p1 = Point3D.Add(startPoint, (v1 * l / 2));
            // The bracket is shifted along -v2 by half the gap plus 0.169, which is half the
            // scaled triangle height.
            p1 = Point3D.Add(p1, (v2 * (-d / 2 - 0.26 * shearScale)));
            Point ob = PointModelToDxf(p1);
            document.AddEntity(new Insert(angleBlock, new Vector2(ob.X, ob.Y)) { Color = AciColor.ByLayer, Rotation = angle, Layer = layer });
            int nv = ConnectorProperties.GetShearConnectorNumber(wall);
            // For a wall with connectors on both sides, the label shows the count per side using
            // integer division. For example, nv = 7 gives "2x3".
            string text = ConnectorProperties.AreShearConnectorOnBothSides(wall)
                ? string.Format("2x{0}", (nv / 2))
                : nv.ToString();
            // The label is pushed a further 0.078 along -v2 so that it sits beside the bracket.
            p1 = Point3D.Add(p1, (v2 * -0.12 * shearScale));
            ob = PointModelToDxf(p1);
            document.AddEntity(new MText(text, new Vector2(ob.X, ob.Y), 0.1, 3)
            {
                Style = DxfExportHelper.TextStyle,
                Layer = layer,
                AttachmentPoint = MTextAttachmentPoint.Middle,
                Rotation = angle,
                Color = AciColor.ByLayer
            });
        }

        private void PrintHoldDown(Wall wall, Layer layer)
        {
            Point3D p1 = wall.Point1;
            Point3D p2 = wall.Point2;

            Vector3D v1 = p2 - p1;
            v1.Normalize();
            // The direction runs from Point1 to Point2 as stored. Unlike the shear case, this code
            // adds no special case for vertical walls.
            Vector3D v2 = new Vector3D(-v1.Y, v1.X, v1.Z);
            //calculating angle for block rotation
            double angle = Vector3D.AngleBetween(v1, new Vector3D(1, 0, 0));
            if (v1.Y < 0) angle = -angle;
            if (v1.X < 0)
            {
                v2.Negate();
                angle += 180;
            }

            // The hold-downs are inset 0.20 from each wall end along the wall direction.
            Point ob = PointModelToDxf(Point3D.Add(p1, v1 * 0.20));
            document.AddEntity(new Insert(hdBlock, new Vector2(ob.X, ob.Y)) { Color = AciColor.ByLayer, Rotation = angle, Layer = layer });

            Point oe = PointModelToDxf(Point3D.Add(p2, -v1 * 0.20));
            document.AddEntity(new Insert(hdBlock, new Vector2(oe.X, oe.Y)) { Color = AciColor.ByLayer, Rotation = angle, Layer = layer });

            // Each anchor count is centered on its circle and has no rotation. It uses
            // AciColor.Default rather than the layer color.
            document.AddEntity(new MText(ConnectionHelper.GetTractionAnchorsNumber(wall.TractionConnection).ToString(),
                new Vector2(ob.X, ob.Y), 0.1, 3)
            {
                Style = DxfExportHelper.TextStyle,
                Layer = layer,
                AttachmentPoint = MTextAttachmentPoint.Middle,
                Color = AciColor.Default
            });
            document.AddEntity(new MText(ConnectionHelper.GetTractionAnchorsNumber(wall.TractionConnection).ToString(),
                new Vector2(oe.X, oe.Y), 0.1, 3)
            {
                Style = DxfExportHelper.TextStyle,
                Layer = layer,
                AttachmentPoint = MTextAttachmentPoint.Middle,
                Color = AciColor.Default
            });
        }

        private Layer GetConnectionLayer(TractionConnection connection)
        {
            // Contains and Find both rely on the descriptor's Equals to recognize a connection
            // that is already registered.
            var descriptor = new TractionConnectorDescriptor(connection);
            if (!connections.Contains(descriptor))
            {
                connections.Add(descriptor);
                // The name suffix counts only traction descriptors, so the third traction
                // connection gets suffix 3. The color index counts every descriptor. For example,
                // after 2 traction and 1 shear connection, a new traction connection takes
                // ColorIndexes[3].
                descriptor.Layer = new Layer(string.Format("{0} {1}", Strings.DxfTractionConnections,
                                        connections.OfType<TractionConnectorDescriptor>().Count()))
                {
                    IsVisible = true,
                    Color = AciColor.FromCadIndex(ColorIndexes[(connections.Count - 1) % ColorIndexes.Length])
                };
            }
            // This returns the stored descriptor's Layer, set when it was first added. The freshly
            // built equal descriptor keeps no layer when it is a duplicate.
            return connections.Find(c => c.Equals(descriptor)).Layer;
        }

        private Layer GetConnectionLayer(ShearConnection connection)
        {
            // This mirrors the traction overload, but numbers shear layers separately by counting
            // shear descriptors.
            var descriptor = new ShearConnectorDescriptor(connection);
            if (!connections.Contains(descriptor))
            {
                connections.Add(descriptor);
                descriptor.Layer = new Layer(string.Format("{0} {1}", Strings.DxfShearConnections,
                                        connections.OfType<ShearConnectorDescriptor>().Count()))
                {
                    IsVisible = true,
                    Color = AciColor.FromCadIndex(ColorIndexes[(connections.Count - 1) % ColorIndexes.Length])
                };
            }
            return connections.Find(c => c.Equals(descriptor)).Layer;
        }

        public void PrintLegend(Point origin)
        {
            // Entries follow registration order and are placed 6 units apart to the right of the
            // given origin.
            foreach (IConnectorDescriptor descr in connections)
            {
                PrintDescriptor(origin, descr);
                origin = new Point(origin.X + 6, origin.Y);
            }
        }

        private void PrintDescriptor(Point point, IConnectorDescriptor descriptor)
        {
            // Shear entries show two bracket samples labeled "n" and "2xn", matching the
            // single-side and both-sides labels drawn by PrintShearConnection.
            if (descriptor is ShearConnectorDescriptor)
            {
                document.AddEntity(new Insert(angleBlock, new Vector2(point.X, point.Y + 0.05)) { Layer = descriptor.Layer, Color = AciColor.ByLayer });
                document.AddEntity(new MText("n", new Vector2(point.X + 0.03, point.Y - 0.1 * shearScale + 0.01), 0.1, 5)
                {
                    Layer = descriptor.Layer,
                    Style = DxfExportHelper.TextStyle,
                    AttachmentPoint = MTextAttachmentPoint.Middle,
                    Color = AciColor.ByLayer
                });
                document.AddEntity(new Insert(angleBlock, new Vector2(point.X + 0.8, point.Y + 0.05)) { Layer = descriptor.Layer, Color = AciColor.ByLayer });
                document.AddEntity(new MText("2xn", new Vector2(point.X + 0.83, point.Y - 0.1 * shearScale + 0.01), 0.1, 5)
                {
                    Layer = descriptor.Layer,
                    Style = DxfExportHelper.TextStyle,
                    AttachmentPoint = MTextAttachmentPoint.Middle,
                    Color = AciColor.ByLayer
                });
                document.AddEntity(new MText(Strings.DxfLegend1, new Vector2(point.X - 0.2, point.Y - 0.3), 0.06, 5.4)
                {
                    Layer = descriptor.Layer,
                    Style = DxfExportHelper.TextStyle,
                    AttachmentPoint = MTextAttachmentPoint.TopLeft,
                    Color = AciColor.Default
                });
            }
            else
            {
                // Hold-down entries show one circle with "n", matching the anchor count drawn on
                // each hold-down.
                document.AddEntity(new Insert(hdBlock, new Vector2(point.X, point.Y)) { Layer = descriptor.Layer, Color = AciColor.ByLayer });
                document.AddEntity(new MText("n", new Vector2(point.X + 0.01, point.Y + 0.04), 0.1, 3)
                {
                    Layer = descriptor.Layer,
                    Style = DxfExportHelper.TextStyle,
                    AttachmentPoint = MTextAttachmentPoint.Middle,
                    Color = AciColor.Default
                });
                document.AddEntity(new MText(Strings.DxfAnchorsNumber, new Vector2(point.X - 0.2, point.Y - 0.3), 0.06, 5.4)
                {
                    Layer = descriptor.Layer,
                    Style = DxfExportHelper.TextStyle,
                    AttachmentPoint = MTextAttachmentPoint.TopLeft,
                    Color = AciColor.Default
                });
            }
            // The title and description are stacked below both kinds of entry at fixed offsets
            // from the entry point.
            document.AddEntity(new MText(descriptor.Title, new Vector2(point.X - 0.2, point.Y - 0.7), 0.2, 5.4)
            {
                Layer = descriptor.Layer,
                Style = DxfExportHelper.TextStyle,
                AttachmentPoint = MTextAttachmentPoint.TopLeft,
                Color = AciColor.Default
            });
            document.AddEntity(new MText(descriptor.Description, new Vector2(point.X - 0.2, point.Y - 1.3), 0.1, 5.4)
            {
                Layer = descriptor.Layer,
                Style = DxfExportHelper.TextStyle,
                AttachmentPoint = MTextAttachmentPoint.TopLeft,
                Color = AciColor.Default
            });
        }
    }
}
