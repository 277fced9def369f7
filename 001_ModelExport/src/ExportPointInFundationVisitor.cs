/*
 * Walks a project and turns its pillars and walls into export nodes in DXF coordinates.
 * Project.Accept calls the Visit overloads, and only the pillar and wall ones act. Each adds its
 * points to a dictionary keyed by the converted point, so elements meeting at exactly the same
 * point share one node. InsertPillar and InsertWall fire during the walk, while InsertPoint fires
 * once per node after it, from Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using CalvaRex.Drawer.Model;
using CalvaRex.Common;

namespace ModelExport
{
    class ExportPointInFundationVisitor : IModelVisitor
    {
        private readonly Project project;
        private readonly FoundationExportConfig config;

        public Action<Point3D, List<Tuple<BaseElement, double, double>>> InsertPoint { get; set; }
        public Action<Point3D, Point3D, Wall> InsertWall { get; set; }
        public Action<Point3D, Pillar> InsertPillar { get; set; }

        /// <summary>
        /// Key equality is exact on X, Y and Z, so points that differ by any rounding stay separate
        /// nodes. Each entry holds the element and two numbers: 0 and 0 for a pillar, and the
        /// values from GetWallBasePoints for a wall.
        /// </summary>
        private readonly Dictionary<Point3D, List<Tuple<BaseElement, double, double>>> points = new Dictionary<Point3D, List<Tuple<BaseElement, double, double>>>();

        public ExportPointInFundationVisitor(Project project, FoundationExportConfig config)
        {
            this.project = project;
            this.config = config;
        }

        public void Run()
        {
            // Callbacks and origins must be set before this call, since the walk already uses
            // them.
            project.Accept(this);

            foreach (var p in points)
            {
                InsertPoint?.Invoke(p.Key, p.Value);
            }
        }

        public Point3D DxfOrigin { get; set; }

        public Point3D ModelOrigin { get; set; }

        /// <summary>
        /// Shifts from ModelOrigin to DxfOrigin in model units, then scales. For example, X 5 with
        /// ModelOrigin 2, DxfOrigin 1 and factor 100 gives (5-2+1)*100 = 400. With both origins at
        /// their default, only the scaling applies.
        /// </summary>
        public Point3D PointModelToDxf(Point3D p)
        {
            return new Point3D(
                    (p.X - ModelOrigin.X + DxfOrigin.X) * config.DistanceFactor,
                    (p.Y - ModelOrigin.Y + DxfOrigin.Y) * config.DistanceFactor,
                    (p.Z - ModelOrigin.Z + DxfOrigin.Z) * config.DistanceFactor);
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

        public void Visit(FloorLinearLoad linearLoad)
        {
        }

        public void Visit(Pillar pillar)
        {
            // Elements the helper rejects add no node and raise no callback.
            if (!FoundationExportHelper.ExportThisElement(config, pillar))
            {
                return;
            }

            // A pillar gives a single node, at its Point2.
            Point3D p = pillar.Point2;
            Point3D n = PointModelToDxf(p);
            Tuple<BaseElement, double, double> t = Tuple.Create((BaseElement)pillar, 0.0, 0.0);

            if (!points.ContainsKey(n))
            {
                points.Add(n, new List<Tuple<BaseElement, double, double>>() { t });
            }
            else
            {
                points[n].Add(t);
            }

            InsertPillar?.Invoke(PointModelToDxf(pillar.Point2), pillar);
        }

        public void Visit(Wall wall)
        {
            if (!FoundationExportHelper.ExportThisElement(config, wall))
            {
                return;
            }

            // Base points are converted before they become keys, so they merge with pillar nodes
            // at the same converted point.
            foreach (var t in FoundationExportHelper.GetWallBasePoints(wall, config).Select(t => Tuple.Create(PointModelToDxf(t.Item1), t.Item2, t.Item3)))
            {
                Tuple<BaseElement, double, double> entry = Tuple.Create((BaseElement)wall, t.Item2, t.Item3);
                if (!points.ContainsKey(t.Item1))
                {
                    points.Add(t.Item1, new List<Tuple<BaseElement, double, double>>() { entry });
                }
                else
                {
                    points[t.Item1].Add(entry);
                }
            }

            // The wall's own ends go to the callback, not its base points.
            InsertWall?.Invoke(PointModelToDxf(wall.Point1), PointModelToDxf(wall.Point2), wall);
        }
    }
}
