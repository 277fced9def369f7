/*
 * Reads an IFC file into a Project of walls, beams, pillars and floors by reducing each
 * tessellated shape to a simplified element. ReadFromFile loads the model into a temporary xBIM
 * database and builds its triangulated geometry. It sets the UnitConversion field from the metre
 * unit's prefix before any shape is decoded, because ReadVertices scales every coordinate by it.
 * Each shape is decoded by ReadVertices and then reduced by a method chosen from the IFC type of
 * its instances: wall midline points, two beam axis ends, or a floor outline. The Create methods
 * check those points, add elements to the project, and the project is finally passed to
 * ModelAutoAligner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using CalvaRex.Drawer.Model.Data;
using CalvaRex.Network;
using Xbim.Common.Geometry;
using Xbim.Common.XbimExtensions;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.IO;
using Xbim.ModelGeometry.Scene;
using XbimGeometry.Interfaces;

namespace ModelExport
{
    public class IfcImport
    {
        /// <summary>
        /// Scale from the file's length unit to metres, shared with ReadVertices; a value of 1
        /// means the coordinates are already in metres.
        /// </summary>
        private double UnitConversion = 1;

        public Project ReadFromFile(string inputFile)
        {
            var project = new Project();
            // Each file starts again from plain metres; only its own prefix changes that.
            UnitConversion = 1;

            var m = new XbimModel();
            // The temporary file serves as the xBIM database path and is removed in the finally
            // block.
            var database = Path.GetTempFileName();
            try
            {
                // If the import fails, an empty project is returned, and the finally block still
                // cleans up.
                if (!m.CreateFrom(inputFile, database, null, true, false))
                    return project;

                var m3D = new Xbim3DModelContext(m, "model", "body");

                // The geometry context must be created before ShapeGeometries and ShapeInstancesOf
                // can yield anything.
                m3D.CreateContext(XbimGeometryType.PolyhedronBinary, null, false);

                // First() throws when the file has no unit assignment or no metre unit. That
                // exception is outside the per-shape catch, so it leaves ReadFromFile after
                // cleanup.
                var firstAssignment = m.Instances.OfType<IfcUnitAssignment>().First();
                var meter = firstAssignment.Units.OfType<IfcSIUnit>().First(u => u.Name == IfcSIUnitName.METRE);

                // With no prefix the factor stays 1. For example, KILO makes a stored 2.5 become
                // 2500 m in ReadVertices.
                if (meter.Prefix.HasValue)
                {
                    switch (meter.Prefix.Value)
                    {
                        case IfcSIPrefix.KILO:
                            UnitConversion = 1000.0;
                            break;
                        case IfcSIPrefix.HECTO:
                            UnitConversion = 100.0;
                            break;
                        case IfcSIPrefix.DECA:
                            UnitConversion = 10.0;
                            break;
                        case IfcSIPrefix.DECI:
                            UnitConversion = 0.1;
                            break;
                        case IfcSIPrefix.CENTI:
                            UnitConversion = 0.01;
                            break;
                        case IfcSIPrefix.MILLI:
                            UnitConversion = Constants.MmToMeter;
                            break;
                        default:
                            // Any other prefix aborts the whole import.
                            throw new ArgumentOutOfRangeException();
                    }

                }

                // Types are tested in a fixed order: wall, then beam/column/member, then slab,
                // then roof. The first kind with a matching instance takes the shape, and
                // `continue` keeps it from being read twice.
                foreach (var shapeGeom in m3D.ShapeGeometries())
                {
                    // Any exception is swallowed per shape, so a shape that cannot be reduced is
                    // skipped without stopping the rest.
                    try
                    {
                        // Only the first wall instance is used, so a geometry shared by several
                        // walls yields one element, placed with that instance's transformation.
                        var shapeInstanceInWall = m3D.ShapeInstancesOf(shapeGeom).FirstOrDefault(i => typeof(IfcWall).IsAssignableFrom(IfcMetaData.GetType(i.IfcTypeId)));
                        if (shapeInstanceInWall != null)
                        {
                            var result = ReadVertices(((IXbimShapeGeometryData)shapeGeom).ShapeData, shapeInstanceInWall.Transformation);
                            if (result != null)
                            {
                                // Wall geometry is reduced to midline points by pairing each
                                // vertex with its nearest neighbour across the thickness.
                                var vertices = GetWallPoints(result.Item1);

                                CreateWall(project, vertices, GetLabel(m, shapeInstanceInWall.IfcProductLabel));
                            }

                            continue;
                        }

                        var shapeInstanceInBeam = m3D.ShapeInstancesOf(shapeGeom)
                            .FirstOrDefault(i => typeof(IfcBeam).IsAssignableFrom(IfcMetaData.GetType(i.IfcTypeId)) ||
                                                 typeof(IfcColumn).IsAssignableFrom(IfcMetaData.GetType(i.IfcTypeId)) ||
                                                 typeof(IfcMember).IsAssignableFrom(IfcMetaData.GetType(i.IfcTypeId)));

                        if (shapeInstanceInBeam != null)
                        {
                            var result = ReadVertices(((IXbimShapeGeometryData)shapeGeom).ShapeData, shapeInstanceInBeam.Transformation);
                            if (result != null)
                            {
                                // Beams, columns and members become two axis end points.
                                // CreateBeam later decides whether they form a beam or a pillar.
                                var vertices = ClusterOnTwoClasses(result.Item1);

                                CreateBeam(project, vertices, GetLabel(m, shapeInstanceInBeam.IfcProductLabel));
                            }

                            continue;
                        }

                        var shapeInstanceInSlab = m3D.ShapeInstancesOf(shapeGeom).FirstOrDefault(i => typeof(IfcSlab).IsAssignableFrom(IfcMetaData.GetType(i.IfcTypeId)));
                        if (shapeInstanceInSlab != null)
                        {
                            var result = ReadVertices(((IXbimShapeGeometryData)shapeGeom).ShapeData, shapeInstanceInSlab.Transformation);
                            if (result != null)
                            {
                                // Slabs need the triangle indices as well, because their outline
                                // is traced through the triangle mesh.
                                var vertices = GetFloorPoints(result.Item1, result.Item2);

                                CreateFloor(project, vertices, GetLabel(m, shapeInstanceInSlab.IfcProductLabel));
                            }

                            continue;
                        }

                        var shapeInstanceInRoof = m3D.ShapeInstancesOf(shapeGeom).FirstOrDefault(i => typeof(IfcRoof).IsAssignableFrom(IfcMetaData.GetType(i.IfcTypeId)));
                        if (shapeInstanceInRoof != null)
                        {
                            var result = ReadVertices(((IXbimShapeGeometryData)shapeGeom).ShapeData, shapeInstanceInRoof.Transformation);
                            if (result != null)
                            {
                                // Roofs are built as floors too; CreateFloor flags a non-level
                                // outline as a roof.
                                var vertices = GetFloorPoints(result.Item1, result.Item2);

                                CreateFloor(project, vertices, GetLabel(m, shapeInstanceInRoof.IfcProductLabel));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Alignment runs once, after every element has been added.
                new ModelAutoAligner().Run(project);

                return project;
            }
            finally
            {
                // Closed on every path, then its temporary database and the .jfm file beside it
                // are deleted, as the export does.
                m.Close();
                m.Dispose();
                File.Delete(database);
                File.Delete(Path.ChangeExtension(database, "jfm"));
            }
        }

        /// <summary>
        /// Returns an empty string when the label is not an IfcObject, and null when the object has
        /// no Name.
        /// </summary>
        private string GetLabel(XbimModel model, int ifcProductLabel)
        {
            var product = model.InstancesLocal[ifcProductLabel] as IfcObject;
            if (product != null)
                return product.Name.HasValue ? (string)product.Name.Value : null;
            return string.Empty;
        }

        private Floor CreateFloor(Project project, List<Point3D> vertices, string label)
        {
            // A polygon needs at least three corners, and it must be planar to become a floor.
            if (vertices == null || vertices.Count < 3)
                return null;

            if (!Point3DHelper.CheckCoplanarity(vertices))
                return null;           

            // Points are rounded before the level test, so tiny differences in Z do not mark a
            // flat slab as a roof.
            vertices = vertices.Select(p => p.RoundToStandardPrecision()).ToList();
            // Any corner at a height different from the first marks a sloped surface. For example,
            // Zs of 3, 3 and 3.5 give IsARoof = true.
            var isRoof = vertices.Any(v => v.Z != vertices[0].Z);

            var floor = new Floor
            {
                Name = label,
                Owner = project,
                Points = vertices,
                FloorSection = DataRoot.Instance.Templates.FloorSections.First(),
                IsARoof = isRoof
            };

            project.Elements.Add(floor);
            return floor;
        }

        private BaseElement CreateBeam(Project project, Point3D[] vertices, string label)
        {
            // If both ends lie within 0.01 of each other in X and in Y, the axis counts as
            // vertical.
            const double Epsilon = 1e-2;

            // The input must be exactly the two cluster centres from ClusterOnTwoClasses.
            if (vertices == null || vertices.Length != 2)
                return null;

            if (Math.Abs(vertices[0].X - vertices[1].X) < Epsilon && Math.Abs(vertices[0].Y - vertices[1].Y) < Epsilon)
            {
                // For a pillar, Point1 is always the top and Point2 the bottom, whatever order the
                // ends came in. Both ends take the X and Y of the first end.
                var zMin = Math.Min(vertices[0].Z, vertices[1].Z);
                var zMax = Math.Max(vertices[0].Z, vertices[1].Z);

                var prop = new Pillar
                {
                    Name = label,
                    Owner = project,
                    LinearSection = DataRoot.Instance.Templates.LinearSections.First(),

                    Point1 = new Point3D(vertices[0].X, vertices[0].Y, zMax).RoundToStandardPrecision(), 
                    Point2 = new Point3D(vertices[0].X, vertices[0].Y, zMin).RoundToStandardPrecision()
                };
                project.Elements.Add(prop);

                return prop;
            }

            // Any other axis direction, including a sloped one, becomes a beam with its ends in
            // the given order.
            var beam = new Beam
            {
                Name = label,
                Owner = project,
                LinearSection = DataRoot.Instance.Templates.LinearSections.First(),

                Point1 = vertices[0].RoundToStandardPrecision(),
                Point2 = vertices[1].RoundToStandardPrecision()
            };

            project.Elements.Add(beam);

            return beam;

        }

        private Wall CreateWall(Project project, List<Point3D> vertices, string name)
        {
            try
            {
                if (vertices == null)
                    return null;

                // Tolerance used both for "at the base height" and for "directly above a base
                // point".
                const double EPSILON = 0.001;      

                // The lowest Z found defines the wall base.
                var baseZ = vertices.Select(p => p.Z).Min();

                var basePoints = vertices.Where(p => Math.Abs(p.Z - baseZ) < EPSILON).ToArray();
                Point3D p1, p2;
                // With more than two base points, they are ordered along the base direction and
                // the two extremes are kept. Fewer than two means no base line can be formed.
                if (basePoints.Length == 2)
                {
                    p1 = basePoints[0];
                    p2 = basePoints[1];
                }
                else if (basePoints.Length > 2)
                {
                    // For example, base points at x = 0, 4, 1 and 3 in any order sort to 0, 1, 3,
                    // 4, giving p1 at x = 0 and p2 at x = 4.
                    var newPoints = basePoints.SortAlongVector(basePoints[0] - basePoints[1]).ToArray();
                    p1 = newPoints[0];
                    p2 = newPoints[newPoints.Length - 1];
                }
                else
                {
                    return null;
                }

                // A base shorter than 5 cm is rejected.
                if ((p1 - p2).Length < 0.05)
                    return null;


                // p3 and p4 are the first vertices found straight above p1 and p2. Point3D is a
                // struct, so "not found" shows up as the all-zero default.
                var p3 = vertices.FirstOrDefault(p => (Math.Abs(p.X - p1.X) < EPSILON) && (Math.Abs(p.Y - p1.Y) < EPSILON) && (p.Z > p1.Z));
                var p4 = vertices.FirstOrDefault(p => (Math.Abs(p.X - p2.X) < EPSILON) && (Math.Abs(p.Y - p2.Y) < EPSILON) && (p.Z > p2.Z));

                // If only one top corner exists, its height is copied to the other side. If
                // neither exists, a height of 0.2 is used. For example, p1.Z = 0 with p4.Z = 2.7
                // gives p3.Z = 2.7.
                if (p3 == default(Point3D))                
                    p3 = p1.Add(p4 != default(Point3D) ? p4.Z - p1.Z : 0.2, Dimension3D.Z);
                if (p4 == default(Point3D))
                    p4 = p2.Add(p3.Z - p1.Z, Dimension3D.Z);

                p3 = p3.RoundToStandardPrecision();
                p4 = p4.RoundToStandardPrecision();

                // A wall is treated as shaped (Extended) when it has more than four vertices or
                // its two top corners differ in height.
                var extended = vertices.Count > 4 || p3.Z != p4.Z;

                var wall = new Wall
                {
                    Name = name,
                    TractionConnection = DataRoot.Instance.Templates.TractionConnections.First(c => c.InterFloor == (p1.Z > 0.5)),
                    ShearConnection = DataRoot.Instance.Templates.ShearConnections.First(c => c.InterFloor == (p1.Z > 0.5)),
                    Point1 = p1.RoundToStandardPrecision(),
                    Point2 = p2.RoundToStandardPrecision(),
                    Point3 = p3,
                    Point4 = p4,                    
                    Extended = extended,
                    PrimaryElement = true,
                    Owner = project
                };

                if (extended)
                {
                    // All vertices not at base height are candidate top points and are ordered
                    // relative to the base ends.
                    var top = vertices.Where(v => v.Z != p1.Z).SortWallTopPoints(p1, p2);
                    // If no ordering is returned and the top is level, the wall falls back to a
                    // plain rectangle.
                    if (top == null && p3.Z == p4.Z)
                    {
                        wall.Extended = false;
                    }
                    else
                    {
                        // If no ordering is returned, the top is given as p4 then p3.
                        wall.ExtendedTopPoints = top?.Select(p => p.RoundToStandardPrecision()).ToList() ?? new List<Point3D> { p4.RoundToStandardPrecision(), p3.RoundToStandardPrecision() };
                    }

                }

                project.Elements.Add(wall);

                return wall;
            }
            catch (Exception e)
            {                
                // Any failure while building the wall drops only this wall.
                return null;
            }
        }


        /// <summary>
        /// Collapses the two faces of a thin solid into one middle layer. Each unvisited vertex is
        /// paired with its nearest unvisited vertex, and the pair's average is emitted. For
        /// example, (0,0,0) and (0,0.2,0) become (0,0.1,0).
        /// </summary>
        private static List<Point3D> GetWallPoints(List<Point3D> vertices)
        {
            if (vertices == null)
                return null;

            var results = new List<Point3D>();

            // The set holds point values, not indices, so a duplicate of a vertex already paired
            // is skipped as well.
            var visitedVertices = new HashSet<Point3D>();
            for (int i = 0; i < vertices.Count; i++)
            {
                if (visitedVertices.Contains(vertices[i]))
                    continue;

                var closest = -1;
                var closestDist = double.MaxValue;
                for (int j = 0; j < vertices.Count; j++)
                {
                    if (i == j || visitedVertices.Contains(vertices[j])) continue;

                    var value = (vertices[i] - vertices[j]).Length;
                    if (value < closestDist)
                    {
                        closestDist = value;
                        closest = j;
                    }
                }

                visitedVertices.Add(vertices[i]);
                visitedVertices.Add(vertices[closest]);

                results.Add(Point3DHelper.Average(vertices[i], vertices[closest]));
            }

            return results;
        }

        /// <summary>
        /// Traces the outline of a slab. Its two faces are first merged as in GetWallPoints, while
        /// each original index is mapped to its merged point. The boundary is then walked over the
        /// original triangle edges.
        /// </summary>
        private List<Point3D> GetFloorPoints(List<Point3D> vertices, List<int> triangleIndexes)
        {         
            var result = new List<Point3D>();

            // Both vertices of a pair map to the same merged index. Indices skipped as duplicates
            // keep 0.
            var oldToNewVertices = new int[vertices.Count];

            var visitedVertices = new HashSet<Point3D>();
            for (int i = 0; i < vertices.Count; i++)
            {
                if (visitedVertices.Contains(vertices[i]))
                    continue;

                var closest = -1;
                var closestDist = double.MaxValue;
                for (int j = 0; j < vertices.Count; j++)
                {
                    if (i == j || visitedVertices.Contains(vertices[j])) continue;

                    var value = (vertices[i] - vertices[j]).Length;
                    if (value < closestDist)
                    {
                        closestDist = value;
                        closest = j;
                    }
                }

                visitedVertices.Add(vertices[i]);
                visitedVertices.Add(vertices[closest]);

                oldToNewVertices[i] = result.Count;
                oldToNewVertices[closest] = result.Count;
                result.Add(Point3DHelper.Average(vertices[i], vertices[closest]));
            }
            

            var triangleNetwork = new UndirectedGraph<int>(true);
            // Steps over triangles three indices at a time. A trailing partial triangle is
            // ignored.
            for (int i = 0; i < triangleIndexes.Count - 2; i += 3)
            {
                var t1 = oldToNewVertices[triangleIndexes[i]];
                var t2 = oldToNewVertices[triangleIndexes[i + 1]];
                var t3 = oldToNewVertices[triangleIndexes[i + 2]];

                // A triangle whose corners merge into fewer than three points joins the two faces,
                // as the side faces do, so it is left out. The graph keeps the original indices.
                if (t1 != t2 && t1 != t3 && t2 != t3)
                {
                    triangleNetwork.AddConnection(triangleIndexes[i], triangleIndexes[i + 1]);
                    triangleNetwork.AddConnection(triangleIndexes[i + 1], triangleIndexes[i + 2]);
                    triangleNetwork.AddConnection(triangleIndexes[i + 2], triangleIndexes[i]);
                }

            }

            // The nodes returned by DFS are taken as the set for one face of the slab.
            var oneFaceNodes = triangleNetwork.DFS().ToArray();

            var perimeter = new List<int>();

            var lastNode = oneFaceNodes[0];
            var adjacentNodeIndex = -1;
            do
            {
                perimeter.Add(lastNode);

                var adjacents = triangleNetwork.GetAdjacentNodes(lastNode).ToArray();
                // Each kept triangle adds its three edges, so an edge shared by two triangles is
                // added twice. Following only edges with one connection keeps the walk on the
                // outline. Visited nodes and nodes outside the face are excluded.
                adjacentNodeIndex = adjacents.FirstIndex(o => !perimeter.Contains(o) && oneFaceNodes.Contains(o) && triangleNetwork.GetNumberOfConnections(lastNode, o) == 1);

                // The walk stops when there is no next outline edge, even if the loop has not
                // closed.
                if (adjacentNodeIndex == -1)
                    break;

                lastNode = adjacents[adjacentNodeIndex];

            } while (lastNode != oneFaceNodes[0]);

            // Original indices are turned back into the merged mid-layer points.
            return perimeter.Select(p => result[oldToNewVertices[p]]).ToList();
        }

        /// <summary>
        /// Reduces a beam-like solid to its two axis ends. The farthest pair of vertices anchors
        /// two groups, each vertex joins the group of the nearer anchor, and the centroid of each
        /// group is returned.
        /// </summary>
        private Point3D[] ClusterOnTwoClasses(List<Point3D> vertices)
        {
            //Формируем точки для разрезания

            //Находим наиболее удаленые точки
            double max = 0.0;
            int index1 = -1;
            int index2 = -1;
            // This checks every pair, so the cost grows with the square of the vertex count.
            for (int i = 0; i < vertices.Count - 1; i++)
            {
                for (int j = i + 1; j < vertices.Count; j++)
                {
                    var curLength = Point3DHelper.DistanceTo(vertices[i], vertices[j]);
                    if (curLength > max)
                    {
                        max = curLength;
                        index1 = i;
                        index2 = j;
                    }
                }
            }

            //Группируем точки относительно двух самых удаленных
            var x1 = 0.0;
            var y1 = 0.0;
            var z1 = 0.0;
            var x2 = 0.0;
            var y2 = 0.0;
            var z2 = 0.0;
            var count1 = 0;
            var count2 = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                // Ties go to the second group. For example, for a box of 4 m along X with a 0.2 m
                // square section, the x = 0 corners group together and give (0,0.1,0.1), and the x
                // = 4 corners give (4,0.1,0.1).
                if (Point3DHelper.DistanceTo(vertices[index1], vertices[i]) <
                    Point3DHelper.DistanceTo(vertices[index2], vertices[i]))
                {
                    count1++;
                    x1 += vertices[i].X;
                    y1 += vertices[i].Y;
                    z1 += vertices[i].Z;
                }
                else
                {
                    count2++;
                    x2 += vertices[i].X;
                    y2 += vertices[i].Y;
                    z2 += vertices[i].Z;
                }
            }

            return new[]
            {
                new Point3D(x1 / count1, y1 / count1, z1 / count1),
                new Point3D(x2 / count2, y2 / count2, z2 / count2)
            };
        }

        /// <summary>
        /// Decodes an xBIM binary mesh into transformed vertices in metres and a flat index list,
        /// with three entries per triangle. Normals are read only to advance the stream.
        /// </summary>
        public Tuple<List<Point3D>, List<int>> ReadVertices(byte[] mesh, XbimMatrix3D? tr = null)
        {
            var rotateTransform3D = new RotateTransform3D();
            Matrix3D? matrix = null;

            if (tr != null)
            {
                // The rotation part is kept separately, for normals only. An identity rotation
                // disables it.
                var rotate = tr.Value.GetRotationQuaternion();
                var q = new Quaternion(rotate.X, rotate.Y, rotate.Z, rotate.W);
                if (!q.IsIdentity)
                {
                    rotateTransform3D.Rotation = new QuaternionRotation3D(q);
                }
                else
                    rotateTransform3D = null;

                // In WPF's Matrix3D the offsets are in the fourth row, so the translation is
                // applied together with the rotation and scale.
                matrix = new Matrix3D(tr.Value.M11, tr.Value.M12, tr.Value.M13, tr.Value.M14, tr.Value.M21, tr.Value.M22, tr.Value.M23, tr.Value.M24,
                    tr.Value.M31, tr.Value.M32, tr.Value.M33, tr.Value.M34, tr.Value.OffsetX, tr.Value.OffsetY, tr.Value.OffsetZ, tr.Value.M44);
            }

            using (var inMs = new MemoryStream(mesh))
            using (var br = new BinaryReader(inMs))
            {
                // The format byte and the triangle count only need to be consumed; the triangle
                // count just sizes the index list.
                byte formatByte = br.ReadByte();
                var vertexCount = br.ReadInt32(); //number of vertices in the file
                int triangleCount = br.ReadInt32();
                var vertices = new List<Point3D>(vertexCount);
                var triangles = new List<int>(triangleCount * 3);

                for (int i = 0; i < vertexCount; i++) //read the vertices
                {
                    var x = br.ReadSingle();
                    var y = br.ReadSingle();
                    var z = br.ReadSingle();

                    var point = new Point3D(x, y, z);
                    if (matrix.HasValue)
                    {
                        point = matrix.Value.Transform(point);
                    }
                    // Scaling happens after the placement transform, so translations are converted
                    // too.
                    vertices.Add(new Point3D(point.X * UnitConversion, point.Y * UnitConversion, point.Z * UnitConversion));
                }

                var fCount = br.ReadInt32();
                for (int i = 0; i < fCount; i++)
                {
                    // The sign encodes the face type. A positive count means a planar face with
                    // one shared normal, a negative count means one normal after each index, and
                    // zero means an empty face.
                    int faceTriangleCount = br.ReadInt32();
                    if (faceTriangleCount == 0)
                        continue;
                    bool isPlanar = faceTriangleCount > 0;
                    faceTriangleCount = Math.Abs(faceTriangleCount);
                    if (isPlanar)
                    {
                        // The rotated normal is not stored; reading it keeps the stream aligned.
                        var n = br.ReadPackedNormal().Normal;
                        var normal = new Vector3D(n.X, n.Y, n.Z);
                        if (rotateTransform3D != null)
                        {
                            normal = rotateTransform3D.Transform(normal);
                        }

                        for (int tt = 0; tt < faceTriangleCount; tt++)
                        {
                            for (int ins = 0; ins < 3; ins++)
                            {
                                var index = ReadIndex(br, vertexCount);
                                triangles.Add(index);
                            }
                        }
                    }
                    else
                    {
                        for (int tt = 0; tt < faceTriangleCount; tt++)
                        {
                            for (int ins = 0; ins < 3; ins++)
                            {
                                var index = ReadIndex(br, vertexCount);
                                // Per-vertex normals follow each index and must be read before the
                                // next index.
                                var n = br.ReadPackedNormal().Normal;

                                triangles.Add(index);
                            }
                        }
                    }
                }

                return Tuple.Create(vertices, triangles);
            }
        }

        /// <summary>
        /// The index width depends on the vertex count. For example, 200 vertices use one byte, 300
        /// use a ushort, and 70000 use a uint.
        /// </summary>
        private static int ReadIndex(BinaryReader br, int maxVertexCount)
        {
            if (maxVertexCount <= byte.MaxValue)
                return br.ReadByte();
            if (maxVertexCount <= ushort.MaxValue)
                return br.ReadUInt16();
            return (int)br.ReadUInt32();
        }
        
        private void Accept(IfcProduct element)
        {
            {
                var wall = element as IfcWallStandardCase;
                if (wall != null)
                {
                    Visit(wall);
                    return;
                }
            }

            Console.WriteLine("Not visited node: {0} - {1}", element.GetType().Name, element.Name);
        }

        private void Visit(IfcWallStandardCase wall)
        {
            var object3D = new Wall();
            object3D.Name = wall.Name.HasValue ? (string)wall.Name.Value : null;
        }
    }
}
