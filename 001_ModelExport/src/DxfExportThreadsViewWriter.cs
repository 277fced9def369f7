/*
 * Cuts a project's walls, pillars, beams, floors and connectors with the vertical plane of one
 * thread, and writes the resulting section view into a netDxf document. DrawThreadsView drives
 * everything. It first builds the connector blocks and layers, then computes where floors cross
 * the plane into floorIntersections, and then draws walls, crossing walls, pillars, beams, floors,
 * connectors and level markers in that order. Walls, floors and level markers all read
 * floorIntersections. Every model point passes through PointModelToDxf, which drops it onto the
 * thread plane and maps distance along the thread to DXF X and elevation to DXF Y. Section sizes
 * come in millimetres and are divided by 1000 to match the metre coordinates; most text goes to
 * the caller's textEntities list rather than the document.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Color = netDxf.AciColor;
using CalvaRex.Common;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using CalvaRex.Drawer.Model.Data;
using CalvaRex.Drawer.Model.Validators;
using Line = CalvaRex.Common.Line;
using Point = System.Windows.Point;
using Vector2 = netDxf.Vector2;


namespace ModelExport
{
    /// <summary>
    /// One writer serves one thread: the thread, project, target document, connector descriptors
    /// and text list are fixed at construction, and the layers and blocks below are owned by the
    /// instance.
    /// </summary>
    public class DxfExportThreadsViewWriter
    {
        /// <summary>
        /// Each layer gets a localized name from Strings and a fixed CAD colour index; the drawing
        /// code picks a layer by material (timber or steel) and by role (outline or hatch).
        /// </summary>
        private readonly Layer timberBeamsLayer = new Layer(Strings.DxfTimberBeams) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(38) };

        private readonly Layer timberBeamHatchesLayer = new Layer(Strings.DxfTimberBeamHatches) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(42) };

        private readonly Layer steelBeamsLayer = new Layer(Strings.DxfSteelBeams) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(160) };

        private readonly Layer steelBeamHatchesLayer = new Layer(Strings.DxfSteelBeamHatches) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(4) };

        private readonly Layer woodPillarsLayer = new Layer(Strings.DxfTimberColumns) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(38) };

        private readonly Layer steelPillarsLayer = new Layer(Strings.DxfSteelColumns) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(160) };

        /// <summary>
        /// Both pillar hatch layers use a dashed linetype, unlike the continuous pillar outline
        /// layers.
        /// </summary>
        private readonly Layer woodPillarsHatchesLayer = new Layer(Strings.DxfTimberCoumnHatches) { IsVisible = true, Linetype = Linetype.Dashed, Color = Color.FromCadIndex(31) };

        private readonly Layer steelPillarsHatchesLayer = new Layer(Strings.DxfSteelColumnHatches) { IsVisible = true, Linetype = Linetype.Dashed, Color = Color.FromCadIndex(4) };

        private readonly Layer wallNamesLayer = new Layer(Strings.DxfWallNames) { IsVisible = true, Color = Color.FromCadIndex(7) };

        private readonly Layer wallsXlamLayer = new Layer(Strings.DxfXlamWalls) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(7) };

        private readonly Layer wallsFwLayer = new Layer(Strings.DxfFrameworkWalls) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(7) };

        /// <summary>
        /// Crossing walls drawn by DrawIntersectingWalls land on this layer and on
        /// outOfPlaneWallNamesLayer, which are both created hidden, so they appear only once a user
        /// turns them on.
        /// </summary>
        private readonly Layer outOfPlaneWallsLayer = new Layer(Strings.DxfOutOfPlaneWalls) { IsVisible = false, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(9) };

        private readonly Layer outOfPlaneWallNamesLayer = new Layer(Strings.DxfOutOfPlaneWallNames) { IsVisible = false, Color = Color.FromCadIndex(7) };

        private readonly Layer framePanelsLayer = new Layer(Strings.DxfSheetingBoards) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(84) };

        /// <summary>
        /// Layer for the names of the pillars.
        /// </summary>
        private readonly Layer pillarNamesLayer = new Layer(Strings.DxfColumnNames) { IsVisible = true };

        /// <summary>
        /// Layer for the names of the beams.
        /// </summary>
        private readonly Layer beamNamesLayer = new Layer(Strings.DxfBeamNames) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(7) };

        /// <summary>
        /// The three floor layers are chosen by GetFloorLayer from the floor's section type, and
        /// the same layer is reused for the joist cross-sections drawn inside beam floors.
        /// </summary>
        private readonly Layer floorXlamLayer = new Layer(Strings.DxfFloorsCLT) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(38) };

        private readonly Layer floorBeamsLayer = new Layer(Strings.DxfFloorsBeams) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(38) };

        private readonly Layer floorSolidLayer = new Layer(Strings.DxfFloorsSolid) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(38) };

        private readonly Layer floorNamesLayer = new Layer(Strings.DxfFloorNamesElevations) { IsVisible = true, Linetype = Linetype.Continuous, Color = Color.FromCadIndex(7) };

        /// <summary>
        /// Used in DrawXlamWall as a fraction of the base segment rather than a distance: 0.4 puts
        /// each arrow shaft's inner end 40% of the way in from its end of the segment.
        /// </summary>
        private readonly double arrowLength = 0.4;

        /// <summary>
        /// Height of beam, pillar, floor and crossing-wall names; wall names and connector labels
        /// use their own fixed heights (0.2 and 0.1).
        /// </summary>
        public double TextHeight { get; set; } = 0.2;
        private readonly DxfDocument document;
        private readonly Project project;
        private readonly Thread thread;
        /// <summary>
        /// Configured in the constructor and used for pillar hatches; DrawHeights also passes it to
        /// a Hatch but then replaces the pattern with Solid.
        /// </summary>
        private netDxf.Entities.HatchPattern pillarPattern;
        /// <summary>
        /// Filled by GetFloors at the start of DrawThreadsView, so every later draw step depends on
        /// it; DrawFloors rounds its point lists in place before DrawHeights reads them.
        /// </summary>
        private Dictionary<Floor, List<Point3D>> floorIntersections;
        /// <summary>
        /// Supplied by the caller and only appended to here; most labels end up in this list
        /// instead of the document.
        /// </summary>
        private List<EntityObject> textEntities;
        /// <summary>
        /// Searched by GetConnectionLayer. Each primary wall's traction and shear connection needs
        /// an equal descriptor in this list, otherwise Find yields null and reading its Layer
        /// throws.
        /// </summary>
        private readonly List<IConnectorDescriptor> connections;

        /// <summary>
        /// The origin of the Dxf file considering the measures of the printer paper.
        /// 
        /// </summary>
        public System.Windows.Point DxfOrigin { get; set; }

        /// <summary>
        /// The origin of the model containing the min values of x and y coords.
        /// </summary>
        public System.Windows.Point ModelOrigin { get; set; }

        /// <summary>
        /// Added to every DXF X in PointModelToDxf, together with the DxfOrigin and ModelOrigin
        /// shift.
        /// </summary>
        public double ModelMinX { get; set; }

        /// <summary>
        /// Keeps references to the document, project, thread, connector list and text list; all
        /// drawing output is written into the document and textEntities passed here.
        /// </summary>
        public DxfExportThreadsViewWriter(DxfDocument document, Project project, Thread thread, List<IConnectorDescriptor> connections, List<EntityObject> textEntities)
        {
            this.document = document;
            this.project = project;
            this.thread = thread;
            this.connections = connections;
            this.textEntities = textEntities;

            // Net pattern turned 45 degrees at half scale, giving the pillar cross-hatch.
            pillarPattern = HatchPattern.Net;
            pillarPattern.Scale = 0.5;
            pillarPattern.Angle = 45;
        }
        /// <summary>
        /// Blocks are built first because DrawConnections inserts them, and GetFloors runs before
        /// the draw steps because walls, floors and heights all read floorIntersections.
        /// </summary>
        public void DrawThreadsView()
        {
            InitializeHoldDownVisualization();
            InitializeShearConnectionVisualization();

            // Progress output naming the thread being drawn.
            Console.WriteLine("\nThread " + thread.Name);

            floorIntersections = GetFloors();

            DrawWalls();

            DrawIntersectingWalls();

            DrawPillars();

            DrawBeams();

            DrawFloors();

            DrawConnections();

            DrawHeights();
        }

        /// <summary>
        /// Draws one level marker for each distinct elevation of the floor intersection points,
        /// plus elevation 0. Each marker is a dash-dot lead, a double-triangle symbol and a "+Z"
        /// label, placed one unit to the right of the rightmost floor point.
        /// </summary>
        private void DrawHeights()
        {
            // Reads the point lists after DrawFloors has rounded them to 3 decimals, so equal
            // elevations compare exactly.
            var floorPoints = floorIntersections.SelectMany((i) => i.Value);

            // Elevation 0 is always present, so a thread with no floors still gets a ground-level
            // marker; only the Y of each stored point is used later.
            var heights = new Dictionary<double, Point>
            {
                { 0, PointModelToDxf(new Point3D(0, 0, 0)) },
            };

            // Starting at 0 keeps the markers at DXF X of at least 1 even when every floor point
            // lies at negative X.
            var xMax = 0.0;

            floorPoints.ForEach((i) =>
            {
                var p = PointModelToDxf(i);
                xMax = Math.Max(p.X, xMax);

                // Keyed by model Z: the first point found at an elevation supplies its DXF Y, and
                // later points at the same Z are ignored.
                if(!heights.ContainsKey(i.Z))
                {
                    heights.Add(i.Z, p);
                }
            });

            // Marker dimensions in drawing units: lungInizialeLinea is the lead length,
            // altezzaFreccia the triangle height, base1Freccia the triangle half-width, and
            // base2Freccia the shelf length beyond the right triangle.
            var lungInizialeLinea = 1.0;
            var altezzaFreccia = 0.185;
            var base1Freccia = 0.228;
            var base2Freccia = 0.7;

            foreach (var height in heights)
            {
                var x = xMax + 1;
                var y = height.Value.Y;

                // Dash-dot lead running from x to x + 1 exactly at the level's Y.
                document.AddEntity(new LwPolyline(new List<Vector2>
                {
                    new Vector2(x, y),
                    new Vector2(x + lungInizialeLinea, y),
                }, false) { Linetype = Linetype.DashDot, LinetypeScale = 0.5 });

                // Traces two triangles that share a vertical edge at x + 1 and meet at an apex on
                // the level line, then runs the top edge out to the label end. With the values
                // above, the top edge spans from x + 0.772 to x + 2.158 at y + 0.185.
                document.AddEntity(new LwPolyline(new List<Vector2>
                {
                    new Vector2(x + lungInizialeLinea, y),
                    new Vector2(x + lungInizialeLinea - base1Freccia, y + altezzaFreccia),
                    new Vector2(x + lungInizialeLinea, y + altezzaFreccia),
                    new Vector2(x + lungInizialeLinea, y),
                    new Vector2(x + lungInizialeLinea + base1Freccia, y + altezzaFreccia),
                    new Vector2(x + lungInizialeLinea + base1Freccia + base2Freccia, y + altezzaFreccia),
                    new Vector2(x + lungInizialeLinea, y + altezzaFreccia),
                }, false) { Linetype = Linetype.Continuous });

                // Fills only the right-hand triangle (apex, top of the shared edge, top right
                // corner), so the symbol is half solid and half outline.
                document.AddEntity(new Hatch(pillarPattern,
                new List<HatchBoundaryPath>
                    {
                        new HatchBoundaryPath(new List<EntityObject>
                        {
                            new LwPolyline(new List<Vector2>
                            {
                                new Vector2(x + lungInizialeLinea, y),
                                new Vector2(x + lungInizialeLinea, y + altezzaFreccia),
                                new Vector2(x + lungInizialeLinea + base1Freccia, y + altezzaFreccia),
                            }, true),
                        }),
                    },
                    false)
                {
                    // Replaces the pillarPattern handed to the constructor, so this fill is solid.
                    Pattern = HatchPattern.Solid,
                });

                // Right-aligned above the shelf end at fixed height 0.2; an elevation of 3.2
                // prints as "+3.20".
                textEntities.Add(new MText($"+{height.Key:0.00}", new Vector2(x + lungInizialeLinea + base1Freccia + base2Freccia, y + altezzaFreccia), 0.2, 5)
                {
                    AttachmentPoint = MTextAttachmentPoint.BottomRight,
                    Style = DxfExportHelper.TextStyle,
                });
            }
        }

        /// <summary>
        /// Maps a floor section type to its layer. Laminar is tested before Beams, so a section
        /// that matches both types goes to the solid layer.
        /// </summary>
        private Layer GetFloorLayer(Floor f)
        {
            if (f.FloorSection is FloorSectionXlam)
            {
                return floorXlamLayer;
            }
            else if(f.FloorSection is FloorSectionLaminar)
            {
                return floorSolidLayer;
            }
            else if (f.FloorSection is FloorSectionBeams)
            {
                return floorBeamsLayer;
            }
            else
            {
                // Any other section type aborts the floor drawing with ArgumentException.
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// For each floor cut by the thread, sorts its intersection points along DXF X and pairs
        /// them into spans. Each span inside the floor is drawn as a slab rectangle hanging down by
        /// the floor thickness, with a name label. For beam floors whose joists run across the
        /// thread, each joist cut is also drawn as a crossed rectangle.
        /// </summary>
        private void DrawFloors()
        {
            foreach (var el in floorIntersections)
            {
                Floor floor = el.Key;
                var points = el.Value;
                // Rounds in place inside the list owned by floorIntersections, so DrawHeights
                // later sees the rounded values too.
                for (int j = 0; j < points.Count(); j++)
                {
                    points[j] = points[j].Round(3);
                }

                // Section thickness in mm converted to metres; this is 0 for section types
                // getFloorthickness does not handle.
                var floorThickness = getFloorthickness(floor) / 1000;

                // A span is kept only when its midpoint lies inside the floor outline, so a span
                // crossing a gap of a non-convex floor is not drawn.
                foreach (var segment in points.OrderBy(GetDxfX).Pairs(false).Select(t => new Segment(t.Item1, t.Item2)).Where((s) =>
                {
                    var mid = s.Point1 + ((s.Point2 - s.Point1) / 2d);
                    return Point3DHelper.IsPointInsidePolygon3D(floor.Points, mid, true);
                }))
                {
                    // p1 and p4 sit at the intersection height and p2 and p3 lie one thickness
                    // below them, so the intersection line is the slab's top face.
                    Point p1 = PointModelToDxf(segment.Point1);
                    Point p2 = Point2DHelper.ShiftY(PointModelToDxf(segment.Point1), -floorThickness);
                    Point p3 = Point2DHelper.ShiftY(PointModelToDxf(segment.Point2), -floorThickness);
                    Point p4 = PointModelToDxf(segment.Point2);

                    var entity = new LwPolyline(new List<Vector2>
                    {
                        p1.ToVector2(),
                        p2.ToVector2(),
                        p3.ToVector2(),
                        p4.ToVector2(),
                    }, true);

                    entity.Layer = GetFloorLayer(floor);

                    document.AddEntity(entity);

                    // The label is positioned from the bottom corners p2 and p3, so it follows the
                    // slab's underside direction.
                    AddFloorBeamLabel(floor, floorThickness, p2, p3);

                    // Laminar sections are excluded explicitly, so only sections matching
                    // FloorSectionBeams and not FloorSectionLaminar get joist cuts.
                    if (floor.FloorSection is FloorSectionBeams section && !(floor.FloorSection is FloorSectionLaminar))
                    {
                        var facingAngle = floor.Direction;
                        var threadAngle = thread.Segment.Angle.ToDegrees();

                        // Directions are taken modulo 180 degrees, so a floor direction of 180
                        // against a thread angle of 0, or 175 against -5, counts as parallel.
                        var angle = Math.Abs(facingAngle - threadAngle) % 180;
                        angle = Math.Min(angle, 180 - angle);

                        // Joist cuts are drawn only when joists run more than 20 degrees off the
                        // thread. For example, a floor direction of 100 against a thread angle of
                        // 10 folds to 90 and is drawn, while 185 against 0 folds to 5 and is
                        // skipped.
                        if (angle > 20)
                        {
                            // Joist spacing is handed over in metres, and each returned segment is
                            // one joist axis.
                            var beamSegments = GeometryHelper.EnumerateFloorBeams(floor, section.Width / 1000);
                            var intersections = new Dictionary<Segment, Point3D>();

                            foreach (var seg in beamSegments)
                            {
                                // The plane is unbounded, so the plan check first limits joists to
                                // those whose footprint actually crosses the thread segment.
                                if(thread.Segment.Intersection2D(seg).HasValue)
                                {
                                    var inter = Point3DHelper.LinePlaneIntersection(seg.ToLine(), thread.Centroid, thread.Normal);
                                    if (inter.HasValue)
                                    {
                                        intersections.Add(seg, inter.Value);
                                    }
                                }
                            }

                            foreach (var seg in intersections) 
                            {
                                // Each joist cut is a rectangle of the section's base and height,
                                // centred horizontally on the intersection and hanging down from
                                // it.
                                var p = PointModelToDxf(seg.Value);

                                //rettangolo della sezione della trave
                                var sectionHeigth = section.Height;
                                var sectionBase = section.Base;

                                // convert mm in m
                                sectionHeigth /= 1000;
                                sectionBase /= 1000;

                                // Corners in order: top-left, top-right, bottom-right,
                                // bottom-left.
                                var entitiesRect = new List<Vector2>
                                {
                                    new Vector2(p.X - sectionBase / 2, p.Y),
                                    new Vector2(p.X + sectionBase / 2, p.Y),
                                    new Vector2(p.X + sectionBase / 2, p.Y - sectionHeigth),
                                    new Vector2(p.X - sectionBase / 2, p.Y - sectionHeigth),
                                };

                                // Visiting the corners 0,1,2,3,0,2,1,3 draws the outline and then
                                // both diagonals, giving a rectangle crossed by an X.
                                var polyline = new LwPolyline(new List<Vector2>
                                {
                                    entitiesRect[0],
                                    entitiesRect[1],
                                    entitiesRect[2],
                                    entitiesRect[3],
                                    entitiesRect[0],
                                    entitiesRect[2],
                                    entitiesRect[1],
                                    entitiesRect[3],
                                });

                                polyline.Layer = GetFloorLayer(floor);

                                document.AddEntity(polyline);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places a floor's name centred along the edge from p2 to p3, rotated to follow it and
        /// pushed sideways by half of thickness + 0.05 plus 0.08. The angle logic turns text that
        /// would read right to left by 180 degrees. Example: p2 (0,0), p3 (4,0), thickness 0.2.
        /// Here highEnd is (4,0) and the direction is (-1,0), so the normal flips to (0,1) and the
        /// angle becomes 360. The centre is (2, 0.205) and the text width is 3.6.
        /// </summary>
        private void AddFloorBeamLabel(Floor floor, double thickness, Point p2, Point p3)
        {
            // The higher-Y corner becomes highEnd; when both corners have the same Y, p3 is taken.
            var highEnd = Point3DHelper.FromPoint(p2.Y > p3.Y ? p2 : p3);
            var lowEnd = Point3DHelper.FromPoint(p2.Y > p3.Y ? p3 : p2);

            var height = thickness + .05;
            var vector = lowEnd - highEnd;
            var length = vector.Length;
            vector.Normalize();
            var normal = new Vector3D(-vector.Y, vector.X, vector.Z);
            // AngleBetween gives an unsigned angle from the +X axis, so it is negated for downward
            // directions to get the signed rotation.
            var angle = Vector3D.AngleBetween(vector, new Vector3D(1, 0, 0));
            if (vector.Y < 0)
            {
                angle = -angle;
            }
            // Leftward directions are rotated half a turn and the offset side is flipped, so the
            // text stays upright and on the same side of the edge.
            if (vector.X < 0)
            {
                normal.Negate();
                angle += 180;
            }

            var centerHeight = highEnd + vector * length / 2 + normal * (height / 2 + .08);

            var textEntity = new MText(floor.Name, new Vector2(centerHeight.X, centerHeight.Y), TextHeight, length * .9)
            {
                Style = DxfExportHelper.TextStyle,
            };
            textEntity.Color = Color.ByLayer;
            textEntity.Layer = floorNamesLayer;
            // BottomCenter anchors the computed point at the middle of the text's bottom edge.
            textEntity.AttachmentPoint = MTextAttachmentPoint.BottomCenter;
            textEntity.Rotation = angle;

            textEntities.Add(textEntity);
        }

        /// <summary>
        /// Sorts visible beams into two groups. Beams roughly parallel to the thread, with an end
        /// within 0.2 of its plane, are drawn lengthwise as filled outlines with a rotated name.
        /// Beams crossing the thread are drawn as filled section rectangles at the point where
        /// their axis pierces the plane.
        /// </summary>
        private void DrawBeams()
        {
            var beamsOnThread = new List<Beam>();

            var beamsInterseca = new Dictionary<Beam, Point3D>();
            
            foreach (var b in project.Elements.OfType<Beam>().Where((b) => b.ShowInDxf).ToList())
            {
                // The absolute angle difference is folded modulo 180 degrees. Below 10 or above
                // 170 counts as parallel; a beam at 185 degrees against a thread at 0 gives 5.
                var diff = Math.Abs(b.Angle - thread.Segment.Angle).ToDegrees() % 180;
                if (diff < 10 || diff > 170)       //il segmento è parallelo a quello del thread
                {
                    var distP1 = b.Point1 - thread.Centroid;
                    // Absolute projection of the end's offset onto thread.Normal, the same plane
                    // distance that PointModelToDxf removes.
                    var dist1 = Math.Abs(distP1.X * thread.Normal.X + distP1.Y * thread.Normal.Y + distP1.Z * thread.Normal.Z);
                    var distP2 = b.Point2 - thread.Centroid;
                    var dist2 = Math.Abs(distP2.X * thread.Normal.X + distP2.Y * thread.Normal.Y + distP2.Z * thread.Normal.Z);
                    // Min means either end being close enough is sufficient. Parallel beams
                    // farther away are not drawn at all, because they never reach the crossing
                    // branch.
                    if (Math.Min(dist1, dist2) < .2)  //se la distanza tra i punti della trave e i piani del thread è minore di 20cm
                    {
                        beamsOnThread.Add(b);
                    }
                }
                else
                {
                    // Non-parallel beams must cross the thread segment in plan and their axis line
                    // must meet the plane; otherwise they are left out.
                    if (thread.Segment.Intersection2D(b.ToSegment()).HasValue)
                    {
                        var intersection = Point3DHelper.LinePlaneIntersection(b.ToSegment().ToLine(), thread.Centroid, thread.Normal);
                        if (intersection.HasValue)
                        {
                            beamsInterseca.Add(b, intersection.Value);
                        }
                    }
                }
            }

            foreach (var item in beamsOnThread)
            {
                // Section height in mm comes from the diameter of circular sections, the Height of
                // a LinearSection, or the profile height otherwise.
                double sectionHeight;
                
                if (item.LinearSection is CircularSection)
                {
                    sectionHeight = ((CircularSection)item.LinearSection).Diameter;
                }
                else
                {
                    // Anything that is neither circular nor LinearSection is treated as a
                    // SteelLinearSection and cast to it.
                    sectionHeight = item.LinearSection is LinearSection ? ((LinearSection)item.LinearSection).Height : ((SteelLinearSection)item.LinearSection).Profile.ProfileHeigth;
                }

                //trave in acciaio
                var isSteel = item.LinearSection is SteelLinearSection;

                //trave linea segment
                var beamSegment = item.ToSegment();

                //normale alla trave nel caso non fosse perpendicolare al piano z=0
                var normal3D = new Vector3D(beamSegment.Direction.X, beamSegment.Direction.Y, 0);
                // Horizontal unit direction of the beam; the offset vector below uses its
                // horizontal perpendicular plus a Z component of 1.
                normal3D.Normalize();

                // Fraction of the section height placed on the SxHalfWidth side. With Sx 0.1 and
                // Dx 0.3 this is 0.25, so a quarter goes one way and three quarters the other. It
                // falls back to an even split when both half-widths are zero.
                double weight = beamSegment.SxHalfWidth + beamSegment.DxHalfWidth > 0 ? beamSegment.SxHalfWidth / (beamSegment.SxHalfWidth + beamSegment.DxHalfWidth) : .5;

                // The H corners are offset by weight × height and the L corners by the remaining
                // share in the opposite sense, converted with Constants.MmToMeter before
                // projection.
                var beamV1H = PointModelToDxf(beamSegment.Point1.Add(weight * sectionHeight * Constants.MmToMeter, new Vector3D(normal3D.Y, -normal3D.X, 1)));
                var beamV1L = PointModelToDxf(beamSegment.Point1.Add(-((1 - weight) * sectionHeight * Constants.MmToMeter), new Vector3D(normal3D.Y, -normal3D.X, 1)));
                var beamV2L = PointModelToDxf(beamSegment.Point2.Add(-((1 - weight) * sectionHeight * Constants.MmToMeter), new Vector3D(normal3D.Y, -normal3D.X, 1)));
                var beamV2H = PointModelToDxf(beamSegment.Point2.Add(weight * sectionHeight * Constants.MmToMeter, new Vector3D(normal3D.Y, -normal3D.X, 1)));

                //trasformo in metri
                sectionHeight /= 1000;

                // The whole outline is lowered by half the section height in DXF.
                var lw = new LwPolyline(new List<Vector2>
                {
                   Point2DHelper.ShiftY(beamV1H, -sectionHeight / 2).ToVector2(),
                   Point2DHelper.ShiftY(beamV1L, -sectionHeight / 2).ToVector2(),
                   Point2DHelper.ShiftY(beamV2L, -sectionHeight / 2).ToVector2(),
                   Point2DHelper.ShiftY(beamV2H, -sectionHeight / 2).ToVector2(),

                }, true);
                lw.Layer = isSteel ? steelBeamsLayer : timberBeamsLayer;

                // The solid fill shares the outline polyline as its boundary, and it is added to
                // the document before the outline.
                var hatch = new Hatch(HatchPattern.Solid, new List<HatchBoundaryPath>
                {
                    new HatchBoundaryPath(new List<EntityObject>
                    {
                        lw
                    })
                }, false);
                hatch.Layer = isSteel ? steelBeamHatchesLayer : timberBeamHatchesLayer;

                document.AddEntity(hatch);
                document.AddEntity(lw);

                // The label follows the unshifted L edge from beamV1L to beamV2L, using the same
                // high-to-low direction and upright-rotation rule as AddFloorBeamLabel, offset by
                // half the height plus 0.02.
                var highEnd = beamV1L.Y > beamV2L.Y ? beamV1L : beamV2L;
                var lowEnd = beamV1L.Y > beamV2L.Y ? beamV2L : beamV1L;

                var direction = lowEnd.FromPoint() - highEnd.FromPoint();
                var width = direction.Length;
                direction.Normalize();
                var normal = new Vector3D(-direction.Y, direction.X, direction.Z);

                var angle = Vector3D.AngleBetween(direction, new Vector3D(1, 0, 0));
                if (direction.Y < 0) angle = -angle;

                if (direction.X < 0)
                {
                    normal.Negate();
                    angle += 180;
                }

                var centerWidth = Point3D.Add(Point3D.Add(highEnd.FromPoint(), direction * width / 2), normal * (sectionHeight / 2 + .02));
                var textEntity = new MText(item.Name, new Vector2(centerWidth.X, centerWidth.Y), TextHeight, width)
                {
                    Style = DxfExportHelper.TextStyle,
                };
                textEntity.Layer = beamNamesLayer;
                textEntity.AttachmentPoint = MTextAttachmentPoint.BottomCenter;
                textEntity.Color = Color.ByLayer;
                textEntity.Rotation = angle;
                textEntities.Add(textEntity);
            }

            // Each crossing beam becomes a filled rectangle centred on its plane intersection and
            // hanging down from it; circular sections use the diameter for both width and height.
            foreach (var el in beamsInterseca)
            {
                var beam = el.Key;
                var intersection = el.Value;
                var p = PointModelToDxf(intersection);

                double sectionHeight;
                double sectionBase;

                if (beam.LinearSection is CircularSection)
                {
                    sectionHeight = ((CircularSection)beam.LinearSection).Diameter;
                    sectionBase = ((CircularSection)beam.LinearSection).Diameter;
                }
                else
                {
                    sectionHeight = beam.LinearSection is LinearSection ? ((LinearSection)beam.LinearSection).Height : ((SteelLinearSection)beam.LinearSection).Profile.ProfileHeigth;
                    // Uses the same fallback as the height: sections that are neither circular nor
                    // LinearSection are read as steel profiles.
                    sectionBase = beam.LinearSection is LinearSection ? ((LinearSection)beam.LinearSection).Base : ((SteelLinearSection)beam.LinearSection).Profile.ProfileBase;
                }

                //trasformo in metri
                sectionHeight /= 1000;
                sectionBase /= 1000;

                //trave in acciaio
                var isSteel = beam.LinearSection is SteelLinearSection;

                var lw = new LwPolyline(new List<Vector2>
                {
                    new Vector2(p.X - sectionBase / 2, p.Y),
                    new Vector2(p.X + sectionBase / 2, p.Y),
                    new Vector2(p.X + sectionBase / 2, p.Y - sectionHeight),
                    new Vector2(p.X - sectionBase / 2, p.Y - sectionHeight),
                }, true)
                {
                    Layer = isSteel ? steelBeamsLayer : timberBeamsLayer
                };

                var hatch = new Hatch(HatchPattern.Solid, new List<HatchBoundaryPath> { new HatchBoundaryPath(new List<EntityObject> { lw }) }, false);
                hatch.Layer = isSteel ? steelBeamHatchesLayer : timberBeamHatchesLayer;
                document.AddEntity(hatch);
                document.AddEntity(lw);

                // The name sits 0.02 above the rectangle's top centre, in a fixed text width of 5.
                var point = Point2DHelper.ToY(p, p.Y + .02);
                var textEntity = new MText(beam.Name, new Vector2(point.X, point.Y), TextHeight, 5)
                {
                    Style = DxfExportHelper.TextStyle,
                };
                textEntity.Layer = beamNamesLayer;
                textEntity.AttachmentPoint = MTextAttachmentPoint.BottomCenter;
                textEntity.Color = Color.ByLayer;
                textEntities.Add(textEntity);
            }
        }

        /// <summary>
        /// Draws each visible pillar whose Point2 lies within 0.2 of the thread plane, inclusive;
        /// Point1 is not tested. Each pillar becomes a hatched quadrilateral from Point1 to Point2,
        /// plus a centred name label.
        /// </summary>
        private void DrawPillars()
        {
            var pillarsOnThread = new List<Pillar>();

            //prendo tutti i pillar
            foreach (var b in project.Elements.OfType<Pillar>().Where((b) => b.ShowInDxf).ToList())
            {
                var distP2 = b.Point2 - thread.Centroid;
                var dist2 = Math.Abs(distP2.X * thread.Normal.X + distP2.Y * thread.Normal.Y + distP2.Z * thread.Normal.Z);
                //se la distanza è < 20 cm allora lo aggiungo alla lista
                if (dist2 <= .2)
                {
                    pillarsOnThread.Add(b);
                }
            }
            foreach (var pillar in pillarsOnThread)
            {
                var maxBase = DxfExportHelper.GetPillarWidth(pillar);
                // The larger of the two widths is used, so the drawn width does not depend on how
                // the section is turned relative to the plane.
                var width = Math.Max(maxBase.Item1, maxBase.Item2);
                var height = pillar.Height;

                var isSteel = pillar.LinearSection is SteelLinearSection;

                // The rectangle is built from the two projected axis ends, so a slanted pillar
                // comes out as a parallelogram rather than an upright rectangle.
                var p1 = PointModelToDxf(pillar.Point1);
                var p2 = PointModelToDxf(pillar.Point2);

                //mi ricavo gli angoli della polilinea che sarà poi trasformate in rettangolo

                var lw = new LwPolyline(new List<Vector2>
                {
                    new Vector2(p2.X - width / 2, p2.Y),
                    new Vector2(p2.X + width / 2, p2.Y),
                    new Vector2(p1.X + width / 2, p1.Y),
                    new Vector2(p1.X - width / 2, p1.Y),
                }, true)
                {
                    Color = Color.ByLayer,
                    Layer = isSteel ? steelPillarsLayer : woodPillarsLayer
                };

                var hatch = new Hatch(pillarPattern, new List<HatchBoundaryPath> { new HatchBoundaryPath(new List<EntityObject> { lw }) }, false)
                {
                    Color = Color.ByLayer,
                    Layer = isSteel ? steelPillarsHatchesLayer : woodPillarsHatchesLayer
                };

                document.AddEntity(hatch);
                document.AddEntity(lw);

                //Aggiungo testo pilastro
                var script = Point2DHelper.ToY(p2, p2.Y + (height / 2) + .2);
                var textEntity = new MText(pillar.Name, new Vector2(script.X, script.Y), TextHeight, 10)
                {
                    Style = DxfExportHelper.TextStyle,
                };
                textEntity.Layer = pillarNamesLayer;
                textEntity.AttachmentPoint = MTextAttachmentPoint.MiddleCenter;
                textEntity.Rotation = 0;
                textEntities.Add(textEntity);
            }
        }

        /// <summary>
        /// Draws walls that are outside this thread but cross its segment in plan, as wall-thick
        /// strips on the hidden out-of-plane layers. Each strip runs from the wall's base up to its
        /// height at the crossing, less the thinnest floor it supports among the floors cut by this
        /// thread.
        /// </summary>
        private void DrawIntersectingWalls()
        {
            var walls = project.Elements.OfType<Wall>().Where((b) => b.ShowInDxf).Where((w) => !thread.Walls.Contains(w)).ToList();

            foreach (var wall in walls)
            {
                var pnt = thread.Segment.Intersection2D(new Segment { Point1 = wall.Point1, Point2 = wall.Point2 });

                if (pnt.HasValue)
                {
                    var min = GetMinFloorThickness(floorIntersections.Keys, wall);

                    var wallWidth = DxfExportHelper.GetWallWidth(wall);

                    // The crossing point is moved to the wall origin's Z, so the strip starts at
                    // the wall's base level.
                    var wallBelow = pnt.Value.ToZ(wall.Origin.Z);

                    // Distance from Point1 to the crossing, used as the position along the wall
                    // for GetPillarHeight; a crossing 1.5 from Point1 asks for the height at 1.5.
                    var wallBelowLength = (wallBelow - wall.Point1).Length;

                    // GetPillarHeight gives millimetres, hence the division by 1000, while the
                    // floor thickness is already in metres.
                    var pillarHeightFloor = WallVerificationHelper.GetPillarHeight(wall, wallBelowLength) / 1000 - min;
                    var floorIntersB = PointModelToDxf(wallBelow);
                    var floorB1 = PointModelToDxf(wallBelow.ToZ(wallBelow.Z + pillarHeightFloor));

                    //mi ricavo gli angoli della polilinea che sarà poi trasformate in rettangolo
                    var lineB1 = new LwPolyline(new List<Vector2>
                    {
                        new Vector2(floorIntersB.X - wallWidth / 2, floorIntersB.Y),
                        new Vector2(floorIntersB.X + wallWidth /2, floorIntersB.Y),
                        new Vector2(floorB1.X  + wallWidth / 2, floorB1.Y),
                        new Vector2(floorB1.X - wallWidth / 2, floorB1.Y),
                    }, true)
                    {
                        Color = Color.ByLayer,
                        Layer = outOfPlaneWallsLayer
                    };
                    document.AddEntity(lineB1);

                    //Aggiungo testo parete
                    var scriptWall = floorIntersB.ToY(floorIntersB.Y + (pillarHeightFloor / 2) - .2);
                    var textEntityWall = new MText(wall.Name, new Vector2(scriptWall.X, scriptWall.Y), TextHeight, 10)
                    {
                        Style = DxfExportHelper.TextStyle,
                    };
                    textEntityWall.Layer = outOfPlaneWallNamesLayer;
                    textEntityWall.AttachmentPoint = MTextAttachmentPoint.MiddleCenter;
                    textEntityWall.Rotation = 0;
                    textEntities.Add(textEntityWall);
                }
            }
        }

        /// <summary>
        /// Draws each thread wall as a closed outline with its name, then adds section-specific
        /// detail. Xlam walls get an orientation arrow and joints, framework walls get framing and
        /// cladding. Top vertices are lowered by the thickness of the thinnest floor the wall
        /// supports, so the outline stops under that floor.
        /// </summary>
        private void DrawWalls()
        {
            var floorKeys = floorIntersections.Keys;

            foreach (var wall in thread.Walls)
            {
                List<Point3D> wallPoints;

                if (!wall.Extended)
                {
                    // Non-extended walls use the order Point1, Point2, Point4, Point3. Later code
                    // treats indices 0 and 1 as the base and index 2 onward as the top.
                    wallPoints = new List<Point3D>
                    {
                        wall.Point1, wall.Point2, wall.Point4, wall.Point3
                    };
                }
                else
                {
                    wallPoints = new List<Point3D>
                    {
                        wall.Point1,
                        wall.Point2,
                    };

                    // Extended walls with stored top points simply append them after the two base
                    // points.
                    if (wall.ExtendedTopPoints.Count > 0)
                    {
                        wallPoints = wallPoints.Concat(wall.ExtendedTopPoints).ToList();
                    }
                    else
                    {
                        var wallUpPoints = new List<Point3D>();

                        // Otherwise the top is sampled every 5 mm walking back from the far end:
                        // height counts half-centimetre steps and is divided by 200 to give
                        // metres. A 3 m wall yields 601 samples from 3.000 down to 0.000.
                        for (double height = wall.Length * 200; height >= 0; height--)
                        {
                            var upHeight = WallVerificationHelper.GetPillarHeight(wall, height / 200d) / 1000;

                            var relativeHeight = wall.Point1.Z + upHeight;

                            var direction = wall.Point2 - wall.Point1;
                            direction /= direction.Length;
                            var center = wall.Point1 + (direction * height / 200d);

                            wallUpPoints.Add(new Point3D(center.X, center.Y, relativeHeight));
                        }

                        wallPoints = wallPoints.Concat(wallUpPoints).ToList();

                        // When the length is not a whole number of steps the last sample misses
                        // Point1. For 3.0025 m the samples end at 0.0025, so one more point is
                        // added at Point1 with Z extrapolated from the final step.
                        if (wallPoints.Last().X != wall.Point1.X || wallPoints.Last().Y != wall.Point1.Y)
                        {
                            var deltaLast = wallPoints.Last().Z - wallPoints[wallPoints.Count - 2].Z;
                            wallPoints.Add(new Point3D(wall.Point1.X, wall.Point1.Y, wallPoints.Last().Z + deltaLast));
                        }
                    }
                }

                var dxfpoints = wallPoints.Select((i) => PointModelToDxf(i)).ToList();

                var thickness = GetMinFloorThickness(floorKeys, wall);

                if (thickness > 0)
                {
                    // The first two base points stay put and every top point moves down by the
                    // floor thickness.
                    dxfpoints = dxfpoints.Take(2).Concat(dxfpoints.Skip(2).Select(point => Point2DHelper.ShiftY(point, -thickness))).ToList();
                }

                document.AddEntity(new LwPolyline(dxfpoints.Select((i) => new Vector2(i.X, i.Y)), true)
                {
                    // Every section that is not Xlam goes on the framework layer.
                    Layer = wall.WallSection is WallSectionXlam ? wallsXlamLayer : wallsFwLayer,
                });

                // Wall height at the middle of the base, less floor thickness, clamped to at least
                // 0.1 so the name never collapses onto the base.
                var pillarHeight = WallVerificationHelper.GetPillarHeight(wall, (wallPoints[1] - wallPoints[0]).Length / 2) / 1000 - thickness;

                if (pillarHeight < .1)
                {
                    pillarHeight = .1;
                }

                // The model midpoint is raised and projected, its DXF height above the base is
                // measured, and the name is centred halfway up. A base at Y 0 with a height of 2.7
                // puts the name at Y 1.35.
                var midTop = wallPoints[0] + ((wallPoints[1] - wallPoints[0]) / 2);
                midTop.Z += pillarHeight;
                var centerHeight = PointModelToDxf(midTop).Y;
                pillarHeight = centerHeight - dxfpoints[0].Y;
                centerHeight -= pillarHeight / 2;
                var centerWidth = (dxfpoints[1].X + dxfpoints[0].X) / 2;
                // Width is signed by the DXF order of the base points; the text width uses at
                // least 2.
                var width = dxfpoints[1].X - dxfpoints[0].X;
                var textEntity = new MText(wall.Name, new Vector2(centerWidth, centerHeight), .2, Math.Max(2, width))
                {
                    Style = DxfExportHelper.TextStyle
                };
                textEntity.Layer = wallNamesLayer;
                textEntity.AttachmentPoint = MTextAttachmentPoint.MiddleCenter;
                textEntities.Add(textEntity);

                var section = wall.WallSection;

                // These centre values are passed on so the Xlam arrow leaves its gap around the
                // wall name.
                if (section is WallSectionXlam xlam)
                {
                    DrawXlamWall(wall, dxfpoints, thickness, pillarHeight, centerHeight, centerWidth, xlam);
                }

                // A section that is neither Xlam nor framework gets only the outline and name.
                if (section is WallSectionFramework frame)
                {
                    DrawFrameworkWall(wall, dxfpoints, thickness, frame);
                }
            }
        }

        /// <summary>
        /// Among the given floors, keeps those listing this wall as a possible support and returns
        /// the smallest section thickness in metres, with 0 passed as the fallback when none match.
        /// </summary>
        private double GetMinFloorThickness(IEnumerable<Floor> floors, Wall wall)
        {
            return floors.Where((f) => GetFloorPossibleSupports(f).Select((i) => i.Item1).OfType<Wall>().Contains(wall)).Select((f) => getFloorthickness(f)).MinOrDefault((a) => a, 0) / 1000;
        }

        /// <summary>
        /// Draws the Xlam panel direction as two arrow halves on the wall's centre, plus dashed
        /// joint lines when the panel is jointed. orientationAngle is 0, 90 or 180: Parallel panels
        /// add 90 and RotateBy90Degrees adds another 90.
        /// </summary>
        private void DrawXlamWall(Wall wall, List<Point> dPoints, double thickness, double midH, double midY, double midX, WallSectionXlam xlam)
        {
            double orientationAngle = (xlam.Xlam.Orientation == XlamOrientation.Parallel ? 90 : 0) + (xlam.RotateBy90Degrees ? 90 : 0);

            // At 90 the base segment runs horizontally across the wall at the name's height; at 0
            // or 180 it runs vertically through the centre over the wall's mid height.
            var baseSegment = orientationAngle % 180 != 0 ?
                new Segment { Point1 = new Point3D(dPoints[0].X, midY, 0), Point2 = new Point3D(dPoints[1].X, midY, 0) } :
                new Segment { Point1 = new Point3D(midX, midY - midH / 2, 0), Point2 = new Point3D(midX, midY + midH / 2, 0) };

            var line = baseSegment.ToLine();
            // Normalized so the rounding tests below see a unit direction.
            line.Direction /= line.Direction.Length;

            Point centroid = new Point(midX, midY);

            // The main shaft, 0.8 times the base segment length, placed at the centroid via
            // ToSegment.
            var cross = line.ToSegment(baseSegment.Length * .8, centroid.FromPoint());



            // Arrow-head strokes are tilted 120 degrees from the orientation, with an extra half
            // turn when a horizontal shaft points to +X or a vertical one points to +Y.
            double angleO = 120;

            if (orientationAngle == 90 && Math.Round(line.Direction.X) == 1)
            {
                angleO += 180;
            }

            if (orientationAngle == 180 && Math.Round(line.Direction.Y) == 1)
            {
                angleO += 180;
            }

            var lineCross1 = new Line(centroid.FromPoint(), orientationAngle.ToRadians());
            lineCross1.AddAngle(angleO.ToRadians());

            // s1 and s2 come from identical lines; they differ only in being anchored at the
            // shaft's two ends, and each is 1 unit long.
            var s1 = lineCross1.ToSegment(1, cross.Point1);

            var lineCross2 = new Line(centroid.FromPoint(), orientationAngle.ToRadians());
            lineCross2.AddAngle(angleO.ToRadians());

            var s2 = lineCross2.ToSegment(1, cross.Point2);

            // With a base from x 0 to x 10, offsetI is at 4 and offsetF at 6. The two shaft halves
            // therefore leave a gap in the middle, where DrawWalls centres the name.
            var offsetI = baseSegment.Point1 + (baseSegment.Point2 - baseSegment.Point1) * arrowLength;
            var offsetF = baseSegment.Point2 + (baseSegment.Point1 - baseSegment.Point2) * arrowLength;

            // First half: head stroke end, then the shaft end, then inward to offsetI.
            var entity = new LwPolyline(new List<Vector2>
            {
                new Vector2(s1.Point2.X, s1.Point2.Y),
                new Vector2(cross.Point1.X, cross.Point1.Y),
                new Vector2(offsetI.X, offsetI.Y)
            }, false);

            entity.Color = Color.ByLayer;
            entity.Layer = wallsXlamLayer;
            document.AddEntity(entity);

            // Second half mirrors the first, running from offsetF out to the other shaft end and
            // its head stroke.
            var entity2 = new LwPolyline(new List<Vector2>
            {
                new Vector2(offsetF.X, offsetF.Y),
                new Vector2(cross.Point2.X, cross.Point2.Y),
                new Vector2(s2.Point1.X, s2.Point1.Y)
            }, false);

            entity2.Color = Color.ByLayer;
            entity2.Layer = wallsXlamLayer;
            document.AddEntity(entity2);

            if (xlam.IsJointed)
            {
                // Joints sit at every whole multiple of PanelBase (in metres) strictly below the
                // wall length. A 5 m wall with 1.25 m panels gets lines at 1.25, 2.5 and 3.75.
                double jointBase = xlam.Joint.PanelBase / 1000;
                double height = jointBase;
                Vector3D direction = wall.Point2 - wall.Point1;
                direction /= direction.Length;
                while (height < wall.Length)
                {
                    var center = wall.Point1 + (direction * height);
                    // Each joint line rises from the base point to the wall height at that
                    // position, less floor thickness.
                    var pillarHeight = WallVerificationHelper.GetPillarHeight(wall, height) / 1000;

                    pillarHeight -= thickness;

                    var relativeHeight = center.Z + pillarHeight;

                    var relativeCenter = new Point3D(center.X, center.Y, relativeHeight);

                    var entity1 = new LwPolyline(new List<Vector2>
                    {
                        PointModelToDxf(center).ToVector2(),
                        PointModelToDxf(relativeCenter).ToVector2(),
                    }, false) { Linetype = Linetype.Dashed, LinetypeScale = 0.5 };

                    entity1.Layer = wallsXlamLayer;
                    document.AddEntity(entity1);
                    height += jointBase;
                }
            }
        }

        /// <summary>
        /// Draws a framework wall's frame inside its outline. It adds a plate line at Htrav above
        /// the base and one Htrav below the top, two end studs at BmontExt from each end, and two
        /// edge lines per internal stud. It then draws the cladding panel lines for one or both
        /// sides. trav, pillarInternalBase and pillarExternalBase are Htrav, BmontInt and BmontExt
        /// in metres.
        /// </summary>
        private void DrawFrameworkWall(Wall wall, List<Point> dPoints, double thickness, WallSectionFramework frame)
        {
            var frameWork = frame.Framework;

            var trav = frameWork.Htrav / 1000;
            var pillarInternalBase = frameWork.BmontInt / 1000;
            var pillarExternalBase = frameWork.BmontExt / 1000;


            // +1 when the wall's first base point lies left of the second in DXF, else -1.
            // Distances measured along the wall from dPoints[0] are multiplied by it so they head
            // toward dPoints[1].
            int ltr = dPoints[0].X < dPoints[1].X ? 1 : -1;

            //traversi
            var entity = new LwPolyline(new List<Vector2>
            {
                new Vector2(dPoints[0].X, dPoints[0].Y + trav),
                new Vector2(dPoints[1].X, dPoints[1].Y + trav),
            }, false);

            entity.Layer = wallsFwLayer;
            document.AddEntity(entity);

            // The end stud runs from Htrav above the base to Htrav below the wall height sampled
            // at its own position, so it follows a sloped top.
            var floorBelowPillarHeightExternal = WallVerificationHelper.GetPillarHeight(wall, pillarExternalBase) / 1000 - thickness;
            var entityExt1 = new LwPolyline(new List<Vector2>
            {
                new Vector2(dPoints[0].X + ltr * pillarExternalBase, dPoints[0].Y + trav),
                new Vector2(dPoints[0].X + ltr * pillarExternalBase, dPoints[0].Y + floorBelowPillarHeightExternal - trav),
            }, false);

            entityExt1.Layer = wallsFwLayer;
            document.AddEntity(entityExt1);

            var floorBelowPillarHeightExternalR = WallVerificationHelper.GetPillarHeight(wall, wall.Length - pillarExternalBase) / 1000 - thickness;
            // The far stud is measured from dPoints[1] but uses dPoints[0].Y as its base level.
            var entityExt2 = new LwPolyline(new List<Vector2>
            {
                new Vector2(dPoints[1].X - ltr * pillarExternalBase, dPoints[0].Y + trav),
                new Vector2(dPoints[1].X - ltr * pillarExternalBase, dPoints[0].Y + floorBelowPillarHeightExternalR - trav),
            }, false);

            entityExt2.Layer = wallsFwLayer;
            document.AddEntity(entityExt2);

            // The top plate follows the top edge: the edge from dPoints[2] to dPoints[3] for plain
            // walls, the stored top points for extended walls, or a thinned copy of the sampled
            // top otherwise.
            if (!wall.Extended)
            {
                var entityExt3 = new LwPolyline(new List<Vector2>
                {
                    new Vector2(dPoints[2].X, dPoints[2].Y - trav),
                    new Vector2(dPoints[3].X, dPoints[3].Y - trav),
                }, false);

                entityExt3.Layer = wallsFwLayer;
                document.AddEntity(entityExt3);
            }
            else if (wall.ExtendedTopPoints.Count > 0)
            {
                //traverso superiore di estensione della parete
                document.AddEntity(new LwPolyline(dPoints.Skip(2).Select((i) => new Vector2(i.X, i.Y - trav)))
                {
                    Layer = wallsFwLayer,
                });
            }
            else
            {
                var wallUpPoints = new List<Point>
                {
                    dPoints[2]
                };

                // Starting at 1000 guarantees the first step differs, so the first sampled point
                // is always kept.
                double deltaY = 1000;

                var precY = dPoints[2].Y;

                var epsilon = .0001;

                // A sample is kept when its Y step differs from the previous step by more than
                // 0.0001, i.e. at each change of slope. For Ys 3.0, 3.0, 3.0, 2.9, 2.8 this keeps
                // the 1st, 2nd and 4th points, and the last point is appended afterwards.
                foreach (var point in dPoints.Skip(3))
                {
                    var currentDelta = point.Y - precY;
                    if (!((currentDelta).EqualsWithDelta(deltaY, epsilon)))
                    {
                        wallUpPoints.Add(point);
                    }

                    deltaY = currentDelta;
                    precY = point.Y;
                }

                wallUpPoints.Add(dPoints.Last());

                document.AddEntity(new LwPolyline(wallUpPoints.Select((i) => new Vector2(i.X, i.Y - trav))) { Layer = wallsFwLayer });
            }


            // Internal stud positions are distances along the wall; each stud is drawn as two
            // lines half a BmontInt either side of its position.
            var pillarPositions = WallVerificationHelper.EnumerateInternalPillarPositions(wall);

            foreach (var item in pillarPositions)
            {
                var floorBelowPillarBaseSI = WallVerificationHelper.GetPillarHeight(wall, item - pillarInternalBase / 2) / 1000 - thickness;  //altezza muro rispetto al pavimento
                var floorBelowPillarBaseDI = WallVerificationHelper.GetPillarHeight(wall, item + pillarInternalBase / 2) / 1000 - thickness;  //altezza muro rispetto al pavimento

                var studEdge1 = new LwPolyline(new List<Vector2>
                {
                    new Vector2(dPoints[0].X + ltr * (item - pillarInternalBase / 2), dPoints[0].Y + trav),
                    new Vector2(dPoints[0].X + ltr * (item - pillarInternalBase / 2), dPoints[0].Y + floorBelowPillarBaseSI - trav),
                }, false);

                studEdge1.Layer = wallsFwLayer;
                document.AddEntity(studEdge1);

                var studEdge2 = new LwPolyline(new List<Vector2>
                {
                    new Vector2(dPoints[0].X + ltr * (item + pillarInternalBase / 2), dPoints[0].Y + trav),
                    new Vector2(dPoints[0].X + ltr * (item + pillarInternalBase / 2), dPoints[0].Y + floorBelowPillarBaseDI - trav),
                }, false);

                studEdge2.Layer = wallsFwLayer;
                document.AddEntity(studEdge2);

            }

            // Side 2 is drawn only when it has different panels; identical or equal-width cladding
            // would lie exactly on side 1's lines.
            DrawPanels(dPoints, frame.Side1.CladdingBase, wall, ltr, thickness);

            if (frame.BothSidesCladding && !frame.BothSidesIdentical && frame.Side1.CladdingBase != frame.Side2.CladdingBase)
            {
                DrawPanels(dPoints, frame.Side2.CladdingBase, wall, ltr, thickness);
            }
        }

        /// <summary>
        /// For every visible floor, walks its closed outline and keeps edges that cross the
        /// vertical plane of some thread wall without being collinear with that wall. It skips
        /// edges within 1 degree of the thread direction and stores where each remaining edge's
        /// line meets the thread plane. Points equal to 3 decimals are stored once, and floors with
        /// no hit are left out of the result.
        /// </summary>
        private Dictionary<Floor, List<Point3D>> GetFloors()
        {
            var dict = new Dictionary<Floor, List<Point3D>>();
            var floors = project.Elements.OfType<Floor>().Where((e) => e.ShowInDxf).ToList();

            foreach (var floor in floors)
            {
                var segments = new List<Segment>();
                for (int i = 0; i < floor.Points.Count - 1; i++)
                {
                    segments.Add(new Segment(floor.Points[i], floor.Points[i + 1]));
                }
                // Closing edge from last to first point; a floor with no points makes Last throw.
                segments.Add(new Segment(floor.Points.Last(), floor.Points.First()));

                foreach (var segment in segments)
                {
                    if (thread.Walls.Any((w) =>
                    {
                        // Each wall's plane is vertical: it passes through Point1, Point2 and a
                        // point 2 above Point1.
                        return segment.IntersectsPlane(Point3DHelper.Normal(w.Point1, w.Point2, w.Point1.Add(2, Dimension3D.Z)), w.Point1).HasValue && !segment.Collinear(new Segment(w.Point1, w.Point2));
                    }))
                    {
                        // Edges running along the thread are skipped; for example, thread 0
                        // against edge 179.5 folds to 179.5 and is not used.
                        var diff = Math.Abs(thread.Segment.Angle.ToDegrees() - segment.Angle.ToDegrees()) % 180;
                        if (!(diff > 1 && diff < 179))
                        {

                            continue;
                        }

                        var intersection = Point3DHelper.LinePlaneIntersection(segment.ToLine(), thread.Centroid, thread.Normal);

                        if (intersection != null)
                        {
                            if (!dict.ContainsKey(floor))
                            {
                                dict.Add(floor, new List<Point3D> { intersection.Value });
                            }
                            else if (!dict[floor].Exists((i) => i.RoundEquals(intersection.Value, 3)))
                            {
                                dict[floor].Add(intersection.Value.Round(3));
                            }
                        }
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Builds one open polyline for a cladding side. It starts at the last outline point, then
        /// for each panel width b below the wall length it adds a base point at b and a point at
        /// the wall height there, and it ends at dPoints[1]. A 3 m wall with 1.25 m panels visits
        /// last, base 1.25, top 1.25, base 2.5, top 2.5, then dPoints[1].
        /// </summary>
        private void DrawPanels(List<Point> dPoints, double bs, Wall wall, int ltr, double thickness)
        {
            //in metri
            bs /= 1000;

            var list = new List<Point>
            {
                dPoints.Last(),
            };

            for (double b = bs; b < wall.Length; b += bs)
            {
                // Panel positions advance from dPoints[0] toward dPoints[1] according to ltr.
                var centerWidth = dPoints[0].X + b * ltr;

                list.Add(dPoints[0].ToX(centerWidth));
                list.Add(new Point(centerWidth, dPoints[0].Y + WallVerificationHelper.GetPillarHeight(wall, b) / 1000 - thickness));
            }

            list.Add(dPoints[1]);

            var entity = new LwPolyline(list.Select(i => i.ToVector2()), false);
            entity.Layer = framePanelsLayer;
            document.AddEntity(entity);
        }

        /// <summary>
        /// Convert a point of the model to the right point in dxf in base of the origin, min x and the plane.
        /// </summary>
        /// <param name="p">The model point</param>
        /// <returns>The right point in dxf</returns>
        private Point PointModelToDxf(Point3D p)
        {
            // Removes the offset along thread.Normal to project p onto the thread plane.
            Vector3D vectorPlaneToPoint = p - thread.Centroid;
            var distancePlaneToPoint = (vectorPlaneToPoint.X * thread.Normal.X) + (vectorPlaneToPoint.Y * thread.Normal.Y) + (vectorPlaneToPoint.Z * thread.Normal.Z);

            var planePoint = p - distancePlaneToPoint * thread.Normal;

            // Reference is flattened to Z 0 so the X coordinate is a plan distance along the plane
            // and elevation goes only into Y.
            var reference = thread.Reference.ToZetaZero();

            Point pointv2 = new Point(Point3DHelper.DistanceTo2D(reference, planePoint), planePoint.Z);

            // Example: a projected point 3 from the reference at Z 2.5, with ModelOrigin.X 1,
            // DxfOrigin (10, 5) and ModelMinX 0, maps to (12, 7.5).
            return new Point((pointv2.X - ModelOrigin.X) + DxfOrigin.X + ModelMinX, pointv2.Y + DxfOrigin.Y);
        }

        /// <summary>
        /// Sort key that orders floor intersection points along the drawing's X axis.
        /// </summary>
        private double GetDxfX(Point3D i)
        {
            return PointModelToDxf(i).X;
        }

        /// <summary>
        /// Gets the thickness of the section of the given floor.
        /// </summary>
        /// <param name="floor"></param>
        private double getFloorthickness(Floor floor)
        {
            // Returns millimetres: Xlam gives the total layer thickness, Laminar and Beams give
            // their Height, and anything else gives 0.
            if (floor.FloorSection is FloorSectionXlam fs)
            {
                return fs.Xlam.LayersTotalThickness;
            }
            else if (floor.FloorSection is FloorSectionLaminar fsl)
            {
                return fsl.Height;
            }
            else if (floor.FloorSection is FloorSectionBeams fsb)
            {
                return fsb.Height;
            }
            return 0;
        }

        /// <summary>
        /// / Get the lines useful for intersection with the floors
        /// </summary>
        /// <param name="floor"></param>
        /// <returns>List of Tuple item 1 is base element and item 2 is the corresponding segment</returns>
        public Tuple<BaseElement, Segment>[] GetFloorPossibleSupports(Floor floor)
        {
            var extentionFactor = 1.02;
            var extentionMin = 0.0;

            var floorPoints = floor.Points;

            // Math.Max(0, 0.01 × 1.02) gives the fixed extension of 0.0102 applied to each
            // segment.
            Func<Segment, Segment> extend = (s) => s.Extend(Math.Max(extentionMin, 0.01 * extentionFactor));

            var listAll = project.Elements.OfType<Wall>().Where((w) => !(w.Extended)).Select(w => Tuple.Create(w, w.ToUpperSegment()));

            //Aggiungo i punti di estensione per ogni muro che ce l'ha

            var extensionWall2 = project.Elements.OfType<Wall>().Where((w) => w.ExtendedTopPoints.Count > 0).SelectMany((w) => w.ExtendedTopPoints.Pairs(false).Select((p) => Tuple.Create(w, new Segment { Point1 = p.Item1, Point2 = p.Item2 })));

            var result = listAll.Concat(extensionWall2).SelectMany((t) => (floorPoints.GetIntersection3D(t.Item2).Select((line) => Tuple.Create<BaseElement, Segment>(t.Item1, extend(line)))));

            var zFloor = floorPoints.Select(p => p.ToZetaZero()).ToList();

            var floorNormal = floorPoints.Normal();

            var extendWall = project.Elements.OfType<Wall>().Where((w) => w.Extended && w.ExtendedTopPoints.Count == 0);

            // Only segments lying above the wall's base at both ends are kept, before other
            // floors' use is filtered out.
            var result2 = extendWall
                .SelectMany((w) => zFloor.GetIntersection2D(w.ToZetaZeroSegment()).Select((s) => GeometryHelper.ProjectSegmentAlongZOnPlane(floorPoints[0], floorNormal, s))
                .Where(s => s.Point1.Z > w.Point1.Z && s.Point2.Z > w.Point2.Z).SelectMany((s) => GeometryHelper.FilterSegmentUsedByOtherFloors(project, floor, s, w.Point1.Z)).Select((s) => Tuple.Create<BaseElement, Segment>(w, extend(s))));

            //union removing all same elements from second collection
            return result.Union(result2).ToArray();
        }

        /// <summary>
        /// Creates the dashed shear layer and the "AngleBracket" block: a triangle scaled by
        /// shearScale with corners (0,0), (0.39,0), (0.195,0.338). Its origin is set at (0.195,
        /// 0.169), the middle of its width and half its height.
        /// </summary>
        private void InitializeShearConnectionVisualization()
        {
            shearLayer = new Layer(Strings.DxfShearConnections) { IsVisible = true, Linetype = Linetype.Dashed };

            var lwPolyline = new LwPolyline(new List<LwPolylineVertex>
            {
                new LwPolylineVertex( 0, 0, 0),
                new LwPolylineVertex( 0.3*shearScale*2, 0, 0),
                new LwPolylineVertex( 0.3*shearScale, 0.52*shearScale, 0),
            }, true);
            lwPolyline.Layer = shearLayer;
            // ByBlock lets each Insert's colour and layer carry through to the triangle.
            lwPolyline.Color = Color.ByBlock;

            angleBlock = new Block("AngleBracket");
            angleBlock.Entities.Add(lwPolyline);
            angleBlock.Origin = new Vector3(.3 * shearScale, .26 * shearScale, 0);
        }

        /// <summary>
        /// Creates the dashed traction layer and the "HoldDown" block, a circle of radius 0.1 at
        /// the origin with a solid fill.
        /// </summary>
        private void InitializeHoldDownVisualization()
        {
            holdDownLayer = new Layer(Strings.DxfTractionConnections) { IsVisible = true, Linetype = Linetype.Dashed };

            var circle = new Circle(new Vector2(0, 0), .1);
            circle.Layer = holdDownLayer;
            circle.Color = Color.ByBlock;

            var hatch = new Hatch(new HatchPattern("SOLID"), new List<HatchBoundaryPath> { new HatchBoundaryPath(new List<EntityObject> { circle }) }, false);

            hatch.Color = Color.ByBlock;
            hatch.Layer = holdDownLayer;

            hdBlock = new Block("HoldDown");
            hdBlock.Entities.Add(hatch);
            hdBlock.Entities.Add(circle);
        }

        private Block angleBlock;

        private Block hdBlock;

        private Layer holdDownLayer;

        private Layer shearLayer;

        private double shearScale = 0.65;

        /// <summary>
        /// Disegno i connettori
        /// </summary>
        public void DrawConnections()
        {
            foreach (var element in thread.Walls)
            {
                if (element.PrimaryElement)
                {
                    PrintHoldDown(element, GetConnectionLayer(element.TractionConnection));
                    PrintShearConnection(element, GetConnectionLayer(element.ShearConnection));
                }
            }
        }

        /// <summary>
        /// Retrieve the layer used to represent the given hold down connector.
        /// </summary>
        /// <param name="connection">The holdown connection entity.</param>
        /// <returns></returns>
        private Layer GetConnectionLayer(TractionConnection connection)
        {
            var descriptor = new TractionConnectorDescriptor(connection);

            // Matching relies on the descriptors' Equals; without a match the result is null and
            // reading Layer throws.
            return connections.Find((IConnectorDescriptor c) => c.Equals(descriptor)).Layer;
        }

        /// <summary>
        /// Retrieve the layer used to represent the given shear connector.
        /// </summary>
        /// <param name="connection">The shear connection entity.</param>
        /// <returns></returns>
        private Layer GetConnectionLayer(ShearConnection connection)
        {
            var descriptor = new ShearConnectorDescriptor(connection);

            return connections.Find((IConnectorDescriptor c) => c.Equals(descriptor)).Layer;
        }

        /// <summary>
        /// Disegna la connessione a taglio corrispondente.
        /// </summary>
        /// <param name="wall">Il muro di cui è necessario disegnare la connessione a taglio</param>
        private void PrintShearConnection(Wall wall, Layer layer)
        {
            //mi ricavo la direzione
            var highEnd = wall.Point1.Y > wall.Point2.Y ? wall.Point1 : wall.Point2;
            var lowEnd = wall.Point1.Y > wall.Point2.Y ? wall.Point2 : wall.Point1;

            var direction = lowEnd - highEnd;

            var width = direction.Length;
            direction.Normalize();

            var centerWidth = Point3D.Add(highEnd, direction * width / 2);

            var point2 = Point2DHelper.ShiftY(PointModelToDxf(centerWidth), -0.169);

            var entity = new Insert(angleBlock, new Vector2(point2.X, point2.Y));
            entity.Color = Color.ByLayer;
            entity.Layer = layer;
            document.AddEntity(entity);

            //disegno la connessione a taglio
            int number = ConnectorProperties.GetShearConnectorNumber(wall);

            // With connectors on both sides the count is split per side, so 8 prints as "2x4".
            var val = ConnectorProperties.AreShearConnectorOnBothSides(wall) ? $"2x{number / 2}" : $"{number}";

            // The label lies 0.25 below the midpoint, inside the triangle's height span.
            var script = Point2DHelper.ShiftY(PointModelToDxf(centerWidth), -0.25);

            var textEntity = new MText(val, new Vector2(script.X, script.Y), .1, 3)
            {
                Style = DxfExportHelper.TextStyle
            };
            textEntity.Layer = layer;
            textEntity.AttachmentPoint = MTextAttachmentPoint.MiddleCenter;
            textEntity.Color = Color.ByLayer;

            textEntities.Add(textEntity);
        }

        /// <summary>
        /// Disegna la connessione di anchoraggio corrispondente.
        /// </summary>
        /// <param name="wall">Il muro di cui è necessario disegnare la connessione di anchoraggio</param>
        private void PrintHoldDown(Wall wall, Layer layer)
        {
            // Places a hold-down symbol 0.2 in from each wall end along the wall direction,
            // rotated to the wall, and labels both with the anchor count. These labels go straight
            // into the document, not into textEntities.
            var p1 = wall.Point1;
            var p2 = wall.Point2;

            Vector3D direction = p2 - p1;
            direction.Normalize();

            Vector3D normal = new Vector3D(-direction.Y, direction.X, direction.Z);

            // Same signed angle and half-turn rule as the label placement elsewhere, applied to
            // the block rotation.
            double angle = Vector3D.AngleBetween(direction, new Vector3D(1, 0, 0));
            if (direction.Y < 0) angle = -angle;

            if (direction.X < 0)
            {
                normal.Negate();
                angle += 180;
            }

            var startInsertPoint = PointModelToDxf(Point3D.Add(p1, direction * .2));
            var endInsertPoint = PointModelToDxf(Point3D.Add(p2, -direction * .2));

            var entity = new Insert(hdBlock, new Vector2(startInsertPoint.X, startInsertPoint.Y));
            entity.Color = Color.ByLayer;
            entity.Rotation = angle;
            entity.Layer = layer;
            document.AddEntity(entity);

            var entity1 = new Insert(hdBlock, new Vector2(endInsertPoint.X, endInsertPoint.Y));
            entity1.Color = Color.ByLayer;
            entity1.Rotation = angle;
            entity1.Layer = layer;
            document.AddEntity(entity1);

            // The label uses the same point as the start insert, so the count is centred on the
            // symbol.
            var startTextPoint = PointModelToDxf(Point3D.Add(p1, direction * .2));

            var textEntity = new MText(ConnectionHelper.GetTractionAnchorsNumber(wall.TractionConnection).ToString(), new Vector2(startTextPoint.X, startTextPoint.Y), .1, 3)
            {
                Style = DxfExportHelper.TextStyle,
            };
            textEntity.Layer = layer;
            textEntity.AttachmentPoint = MTextAttachmentPoint.MiddleCenter;
            textEntity.Color = Color.Default;
            // Added straight to the document with Color.Default, while the other labels in this
            // writer are collected in textEntities.
            document.AddEntity(textEntity);


            var endTextPoint = PointModelToDxf(Point3D.Add(p2, -direction * .2));

            var textEntity2 = new MText(ConnectionHelper.GetTractionAnchorsNumber(wall.TractionConnection).ToString(), new Vector2(endTextPoint.X, endTextPoint.Y), .1, 3)
            {
                Style = DxfExportHelper.TextStyle,
            };
            textEntity2.Layer = layer;
            textEntity2.AttachmentPoint = MTextAttachmentPoint.MiddleCenter;
            textEntity2.Color = Color.Default;
            document.AddEntity(textEntity2);
        }
    }
}
