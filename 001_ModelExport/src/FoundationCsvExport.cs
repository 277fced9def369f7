/*
 * Exports foundation nodes and elements as two CSV files. WriteToStream runs the visitor and
 * writes each node to geometry.csv with its Id and the names and lengths of the elements on it. At
 * the same time it records the node coordinate strings, pillars and walls in instance lists.
 * WriteElementsToStream then finds each element's nodes in those lists to write elements.csv, so
 * it must run second; on its own it writes only a header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Media.Media3D;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Localization;
using CalvaRex.Common;

namespace ModelExport
{
    public class FoundationCsvExport
    {
        private readonly FoundationExportConfig config;

        /// <summary>
        /// The coordinate string of node n sits at index n-1, because both are added in the same
        /// InsertPoint call. The lists are never cleared, so a second run on the same instance adds
        /// to them.
        /// </summary>
        private List<string> points = new List<string>();
        private List<(Wall Wall, Point3D Node1, Point3D Node2)> walls = new List<(Wall, Point3D, Point3D)>();
        private List<(Pillar Pillar, Point3D Node)> pillars = new List<(Pillar, Point3D)>();

        public FoundationCsvExport(FoundationExportConfig config)
        {
            this.config = config;
        }

        public void WriteToFile(Project model)
        {
            using (FileStream fs = new FileStream(Path.Combine(config.OutputPath, "geometry.csv"), FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                WriteToStream(model, fs);
            }

            using (FileStream fs = new FileStream(Path.Combine(config.OutputPath, "elements.csv"), FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                WriteElementsToStream(model, fs);
            }
        }

        public static string ElementLength(BaseElement element)
        {
            // Walls give their length, rounded and written in the OS default culture; any other
            // element gives "0".
            return element is Wall wall ? Convert.ToString(Point3DHelper.RoundToStandardPrecision(wall.Length), LanguageManager.DefaultOSCulture) : "0";
        }

        public void WriteElementsToStream(Project model, Stream stream)
        {
            using (StreamWriter sw = new StreamWriter(stream))
            {
                sw.WriteLine(FoundationExportHelper.EncodeToCsvRow("Name", "Id1", "Id2"));

                foreach (var (p, node) in pillars)
                {
                    // The lookup uses the DXF coordinates the nodes are stored in; a miss gives Id 0.
                    int id1 = points.IndexOf(string.Format("{0},{1},{2}", node.X, node.Y, node.Z)) + 1;
                    // Pillar rows carry only one Id cell.
                    sw.WriteLine(FoundationExportHelper.EncodeToCsvRow(p.Name, id1.ToString()));
                }

                foreach (var (w, node1, node2) in walls)
                {
                    // IndexOf takes the first matching string, which is the node's own Id, since
                    // each node string is added once per run.
                    int id1 = points.IndexOf(string.Format("{0},{1},{2}", node1.X, node1.Y, node1.Z)) + 1;
                    int id2 = points.IndexOf(string.Format("{0},{1},{2}", node2.X, node2.Y, node2.Z)) + 1;
                    sw.WriteLine(FoundationExportHelper.EncodeToCsvRow(w.Name, id1.ToString(), id2.ToString()));
                }
            }
        }

        public void WriteToStream(Project model, Stream stream)
        {
            int ndx = 1;

            using (StreamWriter sw = new StreamWriter(stream))
            {
                sw.WriteLine(FoundationExportHelper.EncodeToCsvRow("Id", "Element", "Length", "X", "Y", "Z"));

                ExportPointInFundationVisitor visitor = new ExportPointInFundationVisitor(model, config)
                {
                    InsertPoint = (Point3D p, List<Tuple<BaseElement, double, double>> l) =>
                    {
                        points.Add(string.Format("{0},{1},{2}", p.X, p.Y, p.Z));
                        // The names and lengths of all elements on a node are joined with " | ".
                        // For example, wall W1 of length 3.5 with pillar P1 gives "W1 | P1" and
                        // "3.5 | 0", in visit order.
                        sw.WriteLine(FoundationExportHelper.EncodeToCsvRow(ndx++, l.Aggregate(string.Empty, (acc, t) => string.IsNullOrEmpty(acc) ? t.Item1.Name : string.Format("{0} | {1}", acc, t.Item1.Name)),
                            l.Aggregate(string.Empty, (acc, t) => string.IsNullOrEmpty(acc) ? ElementLength(t.Item1) : string.Format("{0} | {1}", acc, ElementLength(t.Item1))), p.X, p.Y, p.Z));
                    },
                    InsertPillar = (Point3D p, Pillar e) => pillars.Add((e, p)),
                    InsertWall = (Point3D p1, Point3D p2, Wall e) => walls.Add((e, p1, p2)),
                };

                visitor.Run();
            }
        }

        public Stream WriteToStream(Project model)
        {
            MemoryStream ms = new MemoryStream();
            WriteToStream(model, ms);
            // The writer has closed ms; its bytes go to a new stream that reads from the start.
            return new MemoryStream(ms.ToArray());
        }
    }
}
