using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;
using CalvaRex.Common;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using Point = System.Windows.Point;
using Line = CalvaRex.Common.Line;
using TextAlignment = netDxf.Entities.TextAlignment;

namespace ModelExport
{
    /// <summary>
    /// The class for exporting the thread information
    /// </summary>
    public class DxfExportThreads
    {
        /// <summary>
        /// The point matching ModelOrigin on the drawing
        /// </summary>
        public Point DxfOrigin { get; set; }

        /// <summary>
        /// The point matching DxfOrigin on the model
        /// </summary>
        public Point ModelOrigin { get; set; }

        private DxfDocument document { get; set; }

        private Project project;

        private Block labelBlock;
        private Layer threadsLayer;

        /// <summary>
        /// Constructor
        /// </summary>
        public DxfExportThreads(DxfDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// Draws the thread labels leaders
        /// </summary>
        public void DrawThreads(Project project)
        {
            // The layer and label block must exist before drawing. The list overload relies on
            // them and never creates them.
            InitializeThreadLabels();
            DrawThreads(GetThreads(project));
        }

        /// <summary>
        /// Generates a list of thread markers and embed them into the model
        /// </summary>
        public List<Thread> GetThreads(Project project)
        {
            // save project
            this.project = project;

            // clusterize walls
            HierarchicalClustering<ElementsCluster> clustering = new HierarchicalClustering<ElementsCluster>();
            // Only visible walls are clustered, with .3 passed as the clustering threshold. Each
            // resulting cluster becomes one grid line.
            clustering.Run(project.Elements.Where(e => e.ShowInDxf).OfType<Wall>().Select(w => new ElementsCluster(w)).ToList(), .3);

            // trace threads
            List<Segment> l = new List<Segment>();
            Dictionary<Segment, ElementsCluster> clusters = new Dictionary<Segment, ElementsCluster>();

            foreach (ElementsCluster cluster in clustering.Clusters)
            {
                // t is perpendicular to the cluster normal, so each line runs along the walls
                // through their centroid.
                Vector n = new Vector(cluster.Normal.X, cluster.Normal.Y);
                Vector t = new Vector(-n.Y, n.X);
                Point p = new Point(cluster.Centroid.X, cluster.Centroid.Y);

                // The line is clipped against the model rectangle. The corner list repeats
                // BottomLeft to close the outline.
                Rect rect = DxfExport.GetModelRect(project);

                Line line = new Line(Point3DHelper.FromPoint(p), new System.Windows.Media.Media3D.Vector3D(t.X, t.Y, 0));

                List<System.Windows.Media.Media3D.Point3D> pointsRect = new List<System.Windows.Media.Media3D.Point3D>();
                pointsRect.Add(Point3DHelper.FromPoint(rect.BottomLeft));
                pointsRect.Add(Point3DHelper.FromPoint(rect.BottomRight));
                pointsRect.Add(Point3DHelper.FromPoint(rect.TopRight));
                pointsRect.Add(Point3DHelper.FromPoint(rect.TopLeft));
                pointsRect.Add(Point3DHelper.FromPoint(rect.BottomLeft));
                foreach (Segment s in line.GetIntersections2D(pointsRect))
                {
                    // save markers
                    l.Add(s);
                    // Every segment keeps a link back to its cluster so the Thread can copy its
                    // normal, centroid and walls.
                    clusters.Add(s, cluster);
                }
            }

            // With no visible walls there are no threads, and the Min/Max below would throw on an
            // empty sequence.
            if (l.Count == 0)
                return new List<Thread>();

            // calculate the extents of the threads
            double leftMost = l.Select(s => s.Point1.X).Concat(l.Select(s => s.Point2.X)).Min();
            double rightMost = l.Select(s => s.Point1.X).Concat(l.Select(s => s.Point2.X)).Max();
            double bottomMost = l.Select(s => s.Point1.Y).Concat(l.Select(s => s.Point2.Y)).Min();
            double topMost = l.Select(s => s.Point1.Y).Concat(l.Select(s => s.Point2.Y)).Max();

            // map the reference for the name of each thread, the corner of the worksheet
            Dictionary<Segment, System.Windows.Media.Media3D.Point3D> reference = new Dictionary<Segment, System.Windows.Media.Media3D.Point3D>();
            // The reference end is where the marker goes. The left edge is preferred, then top,
            // then right, and otherwise the lower endpoint.
            foreach (Segment s in l)
            {
                // corners
                // bottom left
                if (s.Point1.X == leftMost && s.Point1.Y == bottomMost
                    && s.Point2.X == leftMost && s.Point2.Y == topMost)
                {
                    reference.Add(s, s.Point2);
                    continue;
                }
                if (s.Point2.X == leftMost && s.Point2.Y == bottomMost
                    && s.Point1.X == leftMost && s.Point1.Y == topMost)
                {
                    reference.Add(s, s.Point1);
                    continue;
                }

                // edges
                if (s.Point1.X == leftMost)
                {
                    reference.Add(s, s.Point1);
                }
                else if (s.Point2.X == leftMost)
                {
                    reference.Add(s, s.Point2);
                }
                else if (s.Point1.Y == topMost)
                {
                    reference.Add(s, s.Point1);
                }
                else if (s.Point2.Y == topMost)
                {
                    reference.Add(s, s.Point2);
                }
                else if (s.Point1.X == rightMost)
                {
                    reference.Add(s, s.Point1);
                }
                else if (s.Point2.X == rightMost)
                {
                    reference.Add(s, s.Point2);
                }
                else if (s.Point1.Y <= s.Point2.Y)
                {
                    reference.Add(s, s.Point1);
                }
                else
                {
                    reference.Add(s, s.Point2);
                }
            }

            // sort threads by their reference
            l = l.OrderBy(s => reference[s].X).ThenBy(s => reference[s].Y).ToList();

            // name threads
            List<Thread> result = new List<Thread>();
            for (int i = 0; i < l.Count; i++)
            {
                Segment s = l[i];

                System.Windows.Media.Media3D.Vector3D toReference;
                // toReference is the unit direction from the far end toward the reference end. A
                // zero-length segment divides by zero and gives NaN.
                if (reference[s] == s.Point1)
                {
                    toReference = s.Point1 - s.Point2;
                }
                else
                {
                    toReference = s.Point2 - s.Point1;
                }
                toReference = toReference / toReference.Length;

                result.Add(new Thread(
                    name: IndexToColumn(i),
                    segment: s,
                    reference: reference[s],
                    toReference: toReference,
                    cluster: clusters[s]));
            }
            return result;
        }

        /// <summary>
        /// Draws the provided threads
        /// </summary>
        public void DrawThreads(List<Thread> threads)
        {
            foreach (Thread thread in threads)
            {
                Segment s = thread.Segment;
                System.Windows.Media.Media3D.Point3D p1;
                System.Windows.Media.Media3D.Point3D p2;
                if (thread.Reference.Equals(s.Point1))
                {
                    p1 = s.Point1;
                    p2 = s.Point2;
                }
                else
                {
                    p1 = s.Point2;
                    p2 = s.Point1;
                }

                // Pushes the reference end .2 further outward before converting to drawing
                // coordinates.
                p1 += thread.ToReference * .2;

                Point q1 = PointModelToDxf(p1);
                Point q2 = PointModelToDxf(p2);

                // add direction ticks
                Vector v = q2 - q1;
                v = v / v.Length;
                q1 += v * -.5;
                q2 += v * .5;

                LwPolyline lp = new LwPolyline(
                    new List<LwPolylineVertex>
                    {
                        new LwPolylineVertex(q1.X, q1.Y),
                        new LwPolylineVertex(q2.X, q2.Y)
                    },
                    false)
                {
                    Linetype = Linetype.DashDot,
                    Color = AciColor.ByLayer,
                    Layer = threadsLayer,
                };
                document.AddEntity(lp);

                // add markers
                System.Windows.Media.Media3D.Point3D f = Point3DHelper.FromPoint(q1);

                // The marker centre sits .3 beyond the extended end along ToReference. With circle
                // radius .2 and text height 0.1, the marker stays clear of the line end.
                double offset = .3;

                f += thread.ToReference * offset;
                document.AddEntity(new Insert(labelBlock, new netDxf.Vector2(f.X, f.Y))
                {
                    Layer = threadsLayer,
                    Color = AciColor.ByLayer
                });
                document.AddEntity(new Text(thread.Name, new netDxf.Vector2(f.X, f.Y), 0.1)
                {
                    Layer = threadsLayer,
                    Alignment = TextAlignment.MiddleCenter
                });
            }
        }

        private System.Windows.Point PointModelToDxf(System.Windows.Media.Media3D.Point3D p)
            => new System.Windows.Point(p.X - ModelOrigin.X + DxfOrigin.X, p.Y - ModelOrigin.Y + DxfOrigin.Y);

        #region Thread markers

        /// <summary>
        /// Defines the aspect of thread labels
        /// </summary>
        private void InitializeThreadLabels()
        {
            // All thread lines, markers and names share this layer and inherit its colour by
            // layer.
            threadsLayer = new Layer(Strings.DxfStaticLines) { Color = AciColor.FromCadIndex(0xFD) };

            // the thread label (established-in-3D-modelling canonical case is a circle)
            Circle c = new Circle(new netDxf.Vector2(0, 0), .2)
            {
                Layer = threadsLayer,
                Color = AciColor.ByLayer
            };
            // One block definition is shared by every marker Insert. Calling DrawThreads(Project)
            // again creates a new layer and block.
            labelBlock = new Block("ThreadLabel");
            labelBlock.Entities.Add(c);
        }

        /// <summary>
        /// From 0 to "Z", then carries over
        /// AA, AB, AC, AD, ...
        /// </summary>
        public static string IndexToColumn(int index)
        {
            // The index is zero-based: 0 maps to "A" and 25 to "Z". int.MaxValue overflows to a
            // negative value here and throws below.
            index++;

            if (index <= 0)
            {
                throw new IndexOutOfRangeException("index must be a positive number");
            }

            if (index <= ColumnBase)
                return Digits[index - 1].ToString();

            // Digits fill from the right. --current makes this bijective base 26, so there is no
            // zero digit. Example: index 26 becomes 27, giving 'A' with 1 carried, then 'A', so
            // "AA".
            var sb = new StringBuilder().Append(' ', DigitMax);
            var current = index;
            var offset = DigitMax;

            while (current > 0)
            {
                sb[--offset] = Digits[--current % ColumnBase];
                current /= ColumnBase;
            }

            return sb.ToString(offset, DigitMax - offset);
        }

        /// <summary>
        /// 26 letters, A through Z.
        /// </summary>
        private const int ColumnBase = 'Z' - 'A' + 1;
        private const int DigitMax = 7; // ceil(log26(Int32.Max))
        private const string Digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        #endregion
    }

    /// <summary>
    /// A line on a drawing associated with a cluster of walls
    /// </summary>
    public class Thread : ElementsCluster
    {
        /// <summary>
        /// The E.G.: "Thread A"
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The actual span
        /// </summary>
        public Segment Segment { get; set; }

        /// <summary>
        /// One edge of the segment in which the name should be placed
        /// </summary>
        public System.Windows.Media.Media3D.Point3D Reference { get; set; }

        /// <summary>
        /// The vector to move from Segment to Reference
        /// </summary>
        public System.Windows.Media.Media3D.Vector3D ToReference { get; set; }

        /// <summary>
        /// A tool to visually identify a thread in the drawing
        /// </summary>
        /// <param name="name">Thread name</param>
        /// <param name="segment">Two-dimensional segment</param>
        /// <param name="reference">The edge of the segment where the name should be placed</param>
        /// <param name="toReference">The unit vector from the center of the segment and its nearest edge</param>
        /// <param name="cluster">The walls it references</param>
        public Thread(string name, Segment segment, System.Windows.Media.Media3D.Point3D reference, System.Windows.Media.Media3D.Vector3D toReference, ElementsCluster cluster)
        {
            Name = name;
            Segment = segment;
            Reference = reference;
            ToReference = toReference;
            // The cluster's normal, centroid and walls are copied so a Thread can stand in for its
            // cluster.
            Normal = cluster.Normal;
            Centroid = cluster.Centroid;
            Walls = cluster.Walls;
        }
    }
}
