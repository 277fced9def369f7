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
    /// <summary>
    /// Writes geometry.csv for the nodes and elements.csv for the elements pointing into it;
    /// geometry has to be written first.
    /// </summary>
    public class FoundationCsvExport
    {
        private readonly FoundationExportConfig config;

        /// <summary>
        /// Node keys in the order they were written, so the index plus one equals the Id column.
        /// </summary>
        private List<string> points = new List<string>();
        private List<Wall> walls = new List<Wall>();
        private List<Pillar> pillars = new List<Pillar>();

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
            // Only walls have a length; pillars and other elements report "0".
            return element is Wall wall ? Convert.ToString(Point3DHelper.RoundToStandardPrecision(wall.Length), LanguageManager.DefaultOSCulture) : "0";
        }

        public void WriteElementsToStream(Project model, Stream stream)
        {
            using (StreamWriter sw = new StreamWriter(stream))
            {
                sw.WriteLine(FoundationExportHelper.EncodeToCsvRow("Name", "Id1", "Id2"));

                foreach (Pillar p in pillars)
                {
                    // The lookup uses unconverted model coordinates while nodes are stored in DXF
                    // coordinates, so a match depends on the origins and DistanceFactor; a miss
                    // gives Id 0.
                    int id1 = points.IndexOf(string.Format("{0},{1},{2}", p.Point2.X, p.Point2.Y, p.Point2.Z)) + 1;
                    sw.WriteLine(FoundationExportHelper.EncodeToCsvRow(p.Name, id1.ToString()));
                }

                foreach (Wall w in walls)
                {
                    int id1 = points.IndexOf(string.Format("{0},{1},{2}", w.Point1.X, w.Point1.Y, w.Point1.Z)) + 1;
                    int id2 = points.IndexOf(string.Format("{0},{1},{2}", w.Point2.X, w.Point2.Y, w.Point2.Z)) + 1;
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
                        // Element names and lengths at a shared node are joined with " | " in the
                        // same order.
                        sw.WriteLine(FoundationExportHelper.EncodeToCsvRow(ndx++, l.Aggregate(string.Empty, (acc, t) => string.IsNullOrEmpty(acc) ? t.Item1.Name : string.Format("{0} | {1}", acc, t.Item1.Name)),
                            l.Aggregate(string.Empty, (acc, t) => string.IsNullOrEmpty(acc) ? ElementLength(t.Item1) : string.Format("{0} | {1}", acc, ElementLength(t.Item1))), p.X, p.Y, p.Z));
                    },
                    InsertPillar = (Point3D p, Pillar e) => pillars.Add(e),
                    InsertWall = (Point3D p1, Point3D p2, Wall e) => walls.Add(e),
                };

                visitor.Run();
            }
        }

        public Stream WriteToStream(Project model)
        {
            MemoryStream ms = new MemoryStream();
            WriteToStream(model, ms);
            // Rewound so the caller reads from the start.
            ms.Position = 0;

            return ms;
        }
    }
}
