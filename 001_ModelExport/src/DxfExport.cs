/*
 * Exports a structural Project as a DXF drawing with netDxf. WriteToStream finds the plan extents
 * and a sorted list of storey heights. It then draws three columns of per-storey plan cells:
 * vertical structures with hold-downs and a wall table, then beams, then floors. A fourth column
 * holds thread elevation views, and every cell gets a frame and a label. The element visitors
 * share the instance's textEntities and connections lists and the modelMinX field, all reset or
 * recomputed at the start of each WriteToStream call; textEntities is added to the document only
 * after all drawing. Finally the active viewport is fitted to the drawn polylines and the document
 * is saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using CalvaRex.Common;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Localization.Properties;
using netDxf;
using netDxf.Entities;
using System.Collections.Generic;
using Point = System.Windows.Point;

namespace ModelExport
{
    public class DxfExport
    {
        /// <summary>
        /// Shared with the hold-down visitor in PrintSection1 and with every thread view writer.
        /// WriteToStream runs the plan sections before DrawThreadView, so the thread writers
        /// receive the list after the plan sections have run.
        /// </summary>
        private List<IConnectorDescriptor> connections = new List<IConnectorDescriptor>();
        /// <summary>
        /// Handed to the visitors and thread view writers instead of the document. WriteToStream
        /// adds its entries to the document after everything else is drawn, so they come last in
        /// the entity list.
        /// </summary>
        private List<EntityObject> textEntities = new List<EntityObject>();
        /// <summary>
        /// Added to each plan section's model origin before the visitors are built, so every plan
        /// drawing is shifted by this fixed amount.
        /// </summary>
        private Point modelOffset = new Point(-0.22, 0.14);
        /// <summary>
        /// FileMode.Create overwrites an existing file, and the using block closes the stream after
        /// the document is saved.
        /// </summary>
        public void WriteToFile(Project model, string path)
        {
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                this.WriteToStream(model, fileStream);
            }
        }
        /// <summary>
        /// Smallest X among floor points, beam ends and wall Point2 values. It is set in
        /// WriteToStream and passed to each thread view writer, so it only holds a valid value
        /// during an export.
        /// </summary>
        private double modelMinX;

        /// <summary>
        /// Absolute tolerance of 0.1 model units. For example, 2.75 and 2.84 count as equal, but
        /// 2.75 and 2.86 do not.
        /// </summary>
        private Boolean Equal(double one, double two)
        {
            return Math.Abs(one - two) < 0.1;
        }

        /// <summary>
        /// Clearing the two shared lists first lets one instance export several documents without
        /// carrying over entities. Min, Max and First in this method and the sections throw on a
        /// model with no floors, beams or walls, or with no visible element on a storey level.
        /// </summary>
        public void WriteToStream(Project model, Stream stream)
        {
            var dxf = new DxfDocument();
            connections.Clear();
            textEntities.Clear();
            Rect modelRect = GetModelRect(model);
            Rect borderRect = BorderRect(modelRect, 1.5);
            modelMinX = model.Elements.OfType<Floor>()
                .SelectMany(f => f.Points)
                .Concat(model.Elements.OfType<Beam>().SelectMany(i => new List<System.Windows.Media.Media3D.Point3D> {i.Point1, i.Point2}))
                .Concat(model.Elements.OfType<Wall>().Select(w => w.Point2))
                .Min(i => i.X);
            // Storey heights are wall origin Z values truncated toward zero onto a 0.1 grid, so
            // 2.87 and 2.81 both become 2.8; the quotient is rounded to 6 decimals first, so that
            // 2.9 / 0.1 = 28.999... stays 2.9. The array is ascending, and PrintSection2 and
            // PrintSection3 rely on that when they read zLevels[floorNumber] as the next storey
            // up.
            double[] zLevels = model.Elements
                .Where(el => el is Wall)
                .Select(w => (int)Math.Round(w.Origin.Z / 0.1, 6) * 0.1)
                .OrderBy(z => z)
                .Distinct()
                .ToArray();

            // Each section's signature takes rows before cols, so these two values arrive swapped.
            // Inside the sections, rows is 1 and cols is the storey count. Because floorNumber % 1
            // is always 0, every storey starts a new cell one cellHeight lower, stacking the
            // storeys vertically with the lowest one at the top.
            int cols = 1;
            int rows = zLevels.Length;
            // The extra unit leaves a gap between neighbouring frames. Example: a 10 × 6 plan
            // gives a 13 × 9 border (margin 1.5) and cells of 14 × 10.
            double cellWidth = borderRect.Width + 1;
            double cellHeight = borderRect.Height + 1;

            // The sections start at X = 0, 2·cellWidth and 4·cellWidth, leaving an empty cell
            // between columns. The thread column below starts at 3·cellWidth·(cols+1), which is
            // 6·cellWidth here.
            PrintSection1(model, dxf, modelRect, borderRect, zLevels, cols, rows, cellWidth, cellHeight);
            PrintSection2(model, dxf, modelRect, borderRect, zLevels, cols, rows, cellWidth, cellHeight);
            PrintSection3(model, dxf, modelRect, borderRect, zLevels, cols, rows, cellWidth, cellHeight);
            
            Point threadsOrigin = new Point(3 * cellWidth * (cols+1), -0.5);
            DrawThreadView(model, dxf, threadsOrigin, zLevels, cellHeight);

            // Added after all geometry, including the thread views, because the visitors and
            // writers fill this list while they draw.
            textEntities.ForEach(i => dxf.AddEntity(i));

            // A lazy query that is enumerated four times. Max and Min throw if the document
            // contains no lightweight polylines.
            var points = dxf.LwPolylines.SelectMany(i => i.Vertexes);
            var maxX = points.Select(i => i.Position.X).Max();
            var minX = points.Select(i => i.Position.X).Min();
            var maxY = points.Select(i => i.Position.Y).Max();
            var minY = points.Select(i => i.Position.Y).Min();
            
            // X is a weighted mean that leans 1:0.3 toward the left edge. Example: minX 0 and maxX
            // 130 give (0 + 39) / 1.3 = 30. Y is the plain midpoint.
            dxf.VPorts["*Active"].ViewCenter = new Vector2(
                (minX + maxX * 0.3) / 1.3, 
                (minY + maxY) / 2);
            // Half the drawing's width is used as the visible height.
            dxf.VPorts["*Active"].ViewHeight = (maxX - minX) * 0.5;
            dxf.Save(stream);
        }

        /// <summary>
        /// Lays out one column per thread group (near X, near Y, other). Each column has a heading,
        /// and inside it the threads are stacked downward one cell apart.
        /// </summary>
        private void DrawThreadView(Project model, DxfDocument dxf, Point origin, double[] zLevels, double plansHeight)
        {
            double threadHeight = 1;
            // The top of the elevation is one unit above the highest floor point. Max throws if
            // the model has no floors.
            threadHeight += model.Elements.Where(el => el is Floor).Select(f => ((Floor)f).Points.Select(p => p.Z).Max()).Max();
            // Uses a 1-unit margin here, while the plan cells use 1.5.
            Rect modelRect = GetModelThreadRect(model, threadHeight);
            Rect borderRect = BorderRect(modelRect, 1);
            double cellWidth = borderRect.Width + 1;
            double cellHeight = borderRect.Height + 1;

            // The Y shift is the full height of the stacked plan cells (plansHeight × storey
            // count) minus one thread cell.
            origin = Point2DHelper.ShiftY(origin, plansHeight * zLevels.Count() - cellHeight);
			
			// Only used to list the threads. Its DxfOrigin and ModelOrigin use the same values
			// given to the per-thread writers.
			var export = new DxfExportThreads(dxf) {
				DxfOrigin = origin,
				ModelOrigin = modelRect.TopLeft
			};
			var threads = export.GetThreads(model);
            var parallelToXThread = new List<Thread>();
            var parallelToYThread = new List<Thread>();
            var otherThreads = new List<Thread>();

            // Angles within ±3° of an axis direction count as parallel to it. Math.Abs folds
            // negative angles, so −178° becomes 178° and falls in the X group, and −90° joins the
            // Y group.
            double threshold = 3;
            parallelToXThread = threads.FindAll(i =>
                {
                    var angle = Math.Abs(Point3DHelper.ToDegrees(i.Segment.Angle));
                    return (angle >= 0 - threshold && angle <= 0 + threshold) ||
                        (angle >= 180 - threshold && angle <= 180 + threshold);
                });
            parallelToYThread = threads.FindAll(i =>
                {
                    var angle = Math.Abs(Point3DHelper.ToDegrees(i.Segment.Angle));
                    return (angle >= 90 - threshold && angle <= 90 + threshold) ||
                        (angle >= 270 - threshold && angle <= 270 + threshold);
                });
            // Threads matching neither band. The two bands cannot overlap, so each thread lands in
            // exactly one group.
            otherThreads = threads.Except(parallelToXThread).Except(parallelToYThread).ToList();

            // origin is a System.Windows.Point value, so DrawThreadViews changing its copy's Y
            // leaves this origin unchanged. Each group therefore starts at the same height, and
            // only X advances. An empty group gets no heading and uses no column.
            if (parallelToXThread.Count > 0)
            {
                dxf.AddEntity(new Text(string.Format(Strings.DxfThreadsParallelToAxis, "X"),
                    new Vector2(origin.X + 0.1, origin.Y + cellHeight - 1.5), 0.3d) { Style = DxfExportHelper.TextStyle });
                DrawThreadViews(parallelToXThread, borderRect, origin, dxf, model, modelRect, cellHeight);
                origin.X += cellWidth;
            }
            if (parallelToYThread.Count > 0)
            {
                dxf.AddEntity(new Text(string.Format(Strings.DxfThreadsParallelToAxis, "Y"),
                    new Vector2(origin.X + 0.1, origin.Y + cellHeight - 1.5), 0.3d) { Style = DxfExportHelper.TextStyle });
                DrawThreadViews(parallelToYThread, borderRect, origin, dxf, model, modelRect, cellHeight);
                origin.X += cellWidth;
            }
            if (otherThreads.Count > 0)
            {
                dxf.AddEntity(new Text(string.Format(Strings.DxfOtherThreads),
                    new Vector2(origin.X + 0.1, origin.Y + cellHeight - 1.5), 0.3d) { Style = DxfExportHelper.TextStyle });
                DrawThreadViews(otherThreads, borderRect, origin, dxf, model, modelRect, cellHeight);
            }
        }

        /// <summary>
        /// For each thread, draws a framed cell with the thread's name, then the thread's elevation
        /// in it. Each next thread is placed one cellHeight lower.
        /// </summary>
        private void DrawThreadViews(List<Thread> threads, Rect rect, Point origin, DxfDocument dxf, Project model, Rect modelRect, double cellHeight)
        {
            foreach (var thread in threads)
            {
                var newRect = rect;
                newRect.Offset(origin.X, origin.Y);
                DrawThreadRect(dxf, newRect, thread.Name);

                // Each writer gets the shared connections and textEntities lists, and modelMinX
                // from the current export.
                var threadsWriter = new DxfExportThreadsViewWriter(dxf, model, thread, connections, textEntities)
                {
                    DxfOrigin = origin,
                    ModelOrigin = modelRect.TopLeft,
                    ModelMinX = modelMinX
                };
                threadsWriter.DrawThreadsView();
                origin.Y -= cellHeight;
            }
        }

        /// <summary>
        /// Draws one framed plan per storey, top to bottom in ascending height order. Each plan
        /// shows walls and pillars at the level in the layer colour, and those passing through it
        /// in blue. Hold-down connections follow, then a legend and a wall table below the last
        /// storey.
        /// </summary>
        private void PrintSection1(Project model, DxfDocument dxf, Rect modelRect, Rect rect, double[] zLevels, int rows, int cols, double cellWidth, double cellHeight)
        {
            Point modelOrigin = modelRect.TopLeft;
            // modelRect.TopLeft is the smallest X and Y of the plan, moved by modelOffset.
            modelOrigin.Offset(modelOffset.X, modelOffset.Y);
            var wallWriter = new DxfExportWallVisitor(dxf, textEntities)
            {
                ModelOrigin = modelOrigin,
                NameLabels = true,
            };
            var labelWriter = new DxfExportWallLabelVisitor(dxf, textEntities)
            {
                ModelOrigin = modelOrigin
            };
            var hdConnectionWriter = new DxfExportHoldDownVisitor(dxf, connections)
            {
                ModelOrigin = modelOrigin
            };
            var tableExport = new DxfExportWallTable(dxf) { ModelOrigin = modelOrigin };

            // With cols equal to the storey count, the first storey's cell sits highest at Y =
            // cellHeight·(storeys−1). The heading is placed 1.5 below the cell's top.
            Point dxfOrigin = new Point(0, cellHeight * (cols - 1));
            var text = new Text(
                string.Format("{0} - {1}", Strings.DxfPlansView.ToUpper(), Strings.DxfVerticalStructuresAndConnections.ToUpper()),
                new Vector2(dxfOrigin.X + 0.1, dxfOrigin.Y + cellHeight - 1.5), 0.3)
            { Style = DxfExportHelper.TextStyle };
            dxf.AddEntity(text);

            int floorNumber = 1;
            foreach (var zLevel in zLevels)
            {
                var threadsWriter = new DxfExportThreads(dxf)
                {
                    DxfOrigin = dxfOrigin,
                    ModelOrigin = modelOrigin
                };
                threadsWriter.DrawThreads(model);

                // At-level pillars have Point2.Z within 0.1 of the level. Crossing pillars have
                // Point2.Z more than 0.1 below it and Point1.Z more than 0.1 above it. Except
                // drops any pillar already drawn as at-level.
                var topLevelPillars =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Pillar>().Where(p => Equal(p.Point2.Z, zLevel)).ToArray();
                var bottomLevelPillars =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Pillar>()
                        .Where(p => p.Point2.Z < zLevel - 0.1 && p.Point1.Z > zLevel + 0.1).Except(topLevelPillars);
                // At-level walls have Point1.Z within 0.1 of the level. Crossing walls start more
                // than 0.1 below it and reach more than 0.1 above it using their average height.
                var topLevelWalls =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Wall>().Where(p => Equal(p.Point1.Z, zLevel)).ToArray();
                var bottomLevelWalls =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Wall>().Where(
                        p => p.Point1.Z < zLevel - 0.1 && p.Point1.Z + p.GetWallAverageHeight() > zLevel + 0.1)
                        .Except(topLevelWalls);

                Rect rectWithOffset = rect;
                rectWithOffset.Offset(dxfOrigin.X, dxfOrigin.Y);
                // The frame label shows the ZLevel of the first visible element matching the
                // snapped level, not the snapped value itself. First throws if no visible element
                // matches.
                double rectLevel = model.Elements.Where(e => e.ShowInDxf).Where(p => Equal(p.ZLevel, zLevel)).First().ZLevel;
                // Storeys are labelled from zero, so the lowest one is storey 0.
                DrawRect(dxf, rectWithOffset, rectLevel, floorNumber - 1);

                wallWriter.DxfOrigin = dxfOrigin;
                labelWriter.DxfOrigin = dxfOrigin;
                hdConnectionWriter.DxfOrigin = dxfOrigin;

                // The same visitor serves both groups, so Color must be set before each group is
                // drawn.
                wallWriter.Color = AciColor.ByLayer;
                topLevelWalls.ForEach(w =>
                {
                    w.Accept(wallWriter);
                    w.Accept(labelWriter);
                });
                topLevelPillars.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                wallWriter.Color = AciColor.Blue;
                bottomLevelWalls.ForEach(w =>
                {
                    w.Accept(wallWriter);
                    w.Accept(labelWriter);
                });
                bottomLevelPillars.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                // Only at-level walls whose Origin.Z also matches the level go to the hold-down
                // visitor.
                topLevelWalls.Where(l => Equal(l.Origin.Z, zLevel)).ForEach(l => l.Accept(hdConnectionWriter));

                dxfOrigin.X += cellWidth;
                if (floorNumber % rows == 0)
                {
                    dxfOrigin.X = 0;
                    dxfOrigin.Y -= cellHeight;
                }
                floorNumber++;
            }
            // After the loop Y is −cellHeight. Since rows is 1 this test always holds, putting Y
            // back to 0, which is the last storey's cell. Then 2 is subtracted, placing the legend
            // and table 0.5 below that cell's frame, whose bottom edge is at −1.5.
            dxfOrigin.X = 0;
            if ((floorNumber - 1) % rows == 0)
            {
                dxfOrigin.Y += cellHeight;
            }
            dxfOrigin.Y -= 2;
            hdConnectionWriter.PrintLegend(dxfOrigin);
            tableExport.PrintWallTable(model, dxfOrigin);
        }

        /// <summary>
        /// Beam plans, one per storey. Crossing walls are grey, at-level walls blue, then labelled
        /// beams and all pillars are drawn on top.
        /// </summary>
        private void PrintSection2(Project model, DxfDocument dxf, Rect modelRect, Rect rect, double[] zLevels, int rows, int cols, double cellWidth, double cellHeight)
        {
            Point modelOrigin = modelRect.TopLeft;
            modelOrigin.Offset(modelOffset.X, modelOffset.Y);
            var wallWriter = new DxfExportWallVisitor(dxf, textEntities)
            {
                ModelOrigin = modelOrigin,
                MaterialLabels = false
            };
            var beamWriter = new DxfExportBeamVisitor(dxf, textEntities)
            {
                ModelOrigin = modelOrigin,
                PrintLabels = true
            };

            // rows is 1 here, so this column starts two cell widths to the right.
            Point dxfOrigin = new Point(cellWidth * (rows + 1), cellHeight * (cols - 1));
            var text = new Text(
                string.Format("{0} - {1}", Strings.DxfPlansView.ToUpper(), Strings.DxfBeams.ToUpper()),
                new Vector2(dxfOrigin.X + 0.1, dxfOrigin.Y + cellHeight - 1.5), 0.3)
            { Style = DxfExportHelper.TextStyle };
            dxf.AddEntity(text);

            int floorNumber = 1;
            foreach (var zLevel in zLevels)
            {
                var threadsWriter = new DxfExportThreads(dxf)
                {
                    DxfOrigin = dxfOrigin,
                    ModelOrigin = modelOrigin
                };
                threadsWriter.DrawThreads(model);

                var topLevelPillars =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Pillar>().Where(p => Equal(p.Point2.Z, zLevel)).ToArray();
                var bottomLevelPillars =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Pillar>()
                        .Where(p => p.Point2.Z < zLevel - 0.1 && p.Point1.Z > zLevel + 0.1).Except(topLevelPillars);
                var topLevelWalls =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Wall>().Where(p => Equal(p.Point1.Z, zLevel)).ToArray();
                var bottomLevelWalls =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Wall>().Where(
                        p => p.Point1.Z < zLevel - 0.1 && p.Point1.Z + p.GetWallAverageHeight() > zLevel + 0.1)
                        .Except(topLevelWalls);
                // Beams belong to a storey when their lower end is from 0.15 above it up to 0.15
                // above the next storey. The top storey has no upper limit. Example: for levels 0
                // and 2.8, storey 0 takes lower ends in [0.15, 2.95).
                var nextLevel = zLevels.Length > floorNumber ? zLevels[floorNumber] + 0.15 : double.PositiveInfinity;
                var beams =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Beam>()
                        .Where(b => 
                            {
                                var z = Math.Min(b.Point1.Z, b.Point2.Z);
                                return z >= zLevel + 0.15 && z < nextLevel;
                            }).ToArray();

                Rect rectWithOffset = rect;
                rectWithOffset.Offset(dxfOrigin.X, dxfOrigin.Y);
                double rectLevel = model.Elements.Where(e => e.ShowInDxf).Where(p => Equal(p.ZLevel, zLevel)).First().ZLevel;
                DrawRect(dxf, rectWithOffset, rectLevel, floorNumber - 1);

                wallWriter.DxfOrigin = dxfOrigin;
                beamWriter.DxfOrigin = dxfOrigin;

                wallWriter.Color = AciColor.LightGray;
                bottomLevelWalls.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                wallWriter.Color = AciColor.Blue;
                topLevelWalls.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                beams.ForEach(b =>
                {
                    b.Accept(beamWriter);
                });

                bottomLevelPillars.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                topLevelPillars.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                dxfOrigin.X += cellWidth;
                // Always true with rows of 1, so X returns to the column start and the next storey
                // goes one cell lower.
                if (floorNumber % rows == 0)
                {
                    dxfOrigin.X = cellWidth * (rows + 1);
                    dxfOrigin.Y -= cellHeight;
                }
                floorNumber++;
            }
        }

        /// <summary>
        /// Floor plans, one per storey. Walls are drawn as in the beam plans, then floors,
        /// unlabelled beams and pillars on top.
        /// </summary>
        private void PrintSection3(Project model, DxfDocument dxf, Rect modelRect, Rect rect, double[] zLevels, int rows, int cols, double cellWidth, double cellHeight)
        {
            Point modelOrigin = modelRect.TopLeft;
            modelOrigin.Offset(modelOffset.X, modelOffset.Y);
            var wallWriter = new DxfExportWallVisitor(dxf, textEntities)
            {
                ModelOrigin = modelOrigin,
                MaterialLabels = false
            };
            var floorWriter = new DxfExportFloorVisitor(dxf, textEntities)
            {
                ModelOrigin = modelOrigin
            };
            var beamWriter = new DxfExportBeamVisitor(dxf, textEntities)
            {
                ModelOrigin = modelOrigin,
                PrintLabels = false
            };

            // With rows of 1 this is 4·cellWidth, two cells right of the beam column.
            Point dxfOrigin = new Point(2 * cellWidth * (rows + 1), cellHeight * (cols - 1));
            var text = new Text(
                string.Format("{0} - {1}", Strings.DxfPlansView.ToUpper(), Strings.DxfFloors.ToUpper()),
                new Vector2(dxfOrigin.X + 0.1, dxfOrigin.Y + cellHeight - 1.5), 0.3)
            { Style = DxfExportHelper.TextStyle };
            dxf.AddEntity(text);

            int floorNumber = 1;
            foreach (var zLevel in zLevels)
            {
                var threadsWriter = new DxfExportThreads(dxf)
                {
                    DxfOrigin = dxfOrigin,
                    ModelOrigin = modelOrigin
                };
                threadsWriter.DrawThreads(model);

                var topLevelPillars =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Pillar>().Where(p => Equal(p.Point2.Z, zLevel)).ToArray();
                var bottomLevelPillars =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Pillar>()
                        .Where(p => p.Point2.Z < zLevel - 0.1 && p.Point1.Z > zLevel + 0.1).Except(topLevelPillars);
                var topLevelWalls =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Wall>().Where(p => Equal(p.Point1.Z, zLevel)).ToArray();
                var bottomLevelWalls =
                    model.Elements.Where(e => e.ShowInDxf).OfType<Wall>().Where(
                        p => p.Point1.Z < zLevel - 0.1 && p.Point1.Z + p.GetWallAverageHeight() > zLevel + 0.1)
                        .Except(topLevelWalls);
                var nextLevel = zLevels.Length > floorNumber ? zLevels[floorNumber] + 0.15 : double.PositiveInfinity;
                // Floors use the same height band as beams, measured by their lowest point.
                var floors = model.Elements.Where(e => e.ShowInDxf).OfType<Floor>()
                        .Where(f => 
                            {
                                var z = f.Points.Min(p => p.Z);
                                return z >= zLevel + 0.15 && z < nextLevel;
                            }).ToArray();
                var beams = model.Elements.Where(e => e.ShowInDxf).OfType<Beam>().Where(b =>
                {
                        var z = Math.Min(b.Point1.Z, b.Point2.Z);
                        return z >= zLevel + 0.15 && z < nextLevel;
                }).ToArray();

                Rect rectWithOffset = rect;
                rectWithOffset.Offset(dxfOrigin.X, dxfOrigin.Y);
                double rectLevel = model.Elements.Where(e => e.ShowInDxf).Where(p => Equal(p.ZLevel, zLevel)).First().ZLevel;
                DrawRect(dxf, rectWithOffset, rectLevel, floorNumber - 1);

                floorWriter.DxfOrigin = dxfOrigin;

                wallWriter.DxfOrigin = dxfOrigin;

                wallWriter.Color = AciColor.LightGray;
                bottomLevelWalls.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                wallWriter.Color = AciColor.Blue;
                topLevelWalls.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                floors.ForEach(f =>
                {
                    f.Accept(floorWriter);
                });

                beamWriter.DxfOrigin = dxfOrigin;

                beams.ForEach(b =>
                {
                    b.Accept(beamWriter);
                });

                topLevelPillars.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                bottomLevelPillars.ForEach(w =>
                {
                    w.Accept(wallWriter);
                });

                dxfOrigin.X += cellWidth;
                if (floorNumber % rows == 0)
                {
                    dxfOrigin.X = 2 * cellWidth * (rows + 1);
                    dxfOrigin.Y -= cellHeight;
                }
                floorNumber++;
            }
        }

        /// <summary>
        /// The frame is a closed four-vertex polyline. These vertices are among those WriteToStream
        /// later reads to fit the viewport.
        /// </summary>
        private void DrawRect(DxfDocument dxf, Rect rect, double zLevel, int floorNumber)
		{
            var rectBuilder = new List<LwPolylineVertex>();
            rectBuilder.Add(new LwPolylineVertex(rect.TopLeft.X, rect.TopLeft.Y, 0));
            rectBuilder.Add(new LwPolylineVertex(rect.TopRight.X, rect.TopRight.Y, 0));
            rectBuilder.Add(new LwPolylineVertex(rect.BottomRight.X, rect.BottomRight.Y, 0));
            rectBuilder.Add(new LwPolylineVertex(rect.BottomLeft.X, rect.BottomLeft.Y, 0));

			var borderPolyline = new LwPolyline(rectBuilder, true);
			dxf.AddEntity(borderPolyline);

			// Labels the storey with its zero-based number and height, 0.1 inside the frame's
			// top-left corner.
			var levelText = string.Format(Strings.DxfLevelDescription, floorNumber, zLevel);
			var text = new Text(levelText, new Vector2(rect.TopLeft.X + .1, rect.TopLeft.Y+.1), .2) { Style = DxfExportHelper.TextStyle };
			dxf.AddEntity(text);
		}

        /// <summary>
        /// Builds the same closed frame as DrawRect, labelled with the thread name instead of a
        /// storey.
        /// </summary>
        private void DrawThreadRect(DxfDocument dxf, Rect rect, string threadName)
        {
            var rectBuilder = new List<LwPolylineVertex>();
            rectBuilder.Add(new LwPolylineVertex(rect.TopLeft.X, rect.TopLeft.Y, 0));
            rectBuilder.Add(new LwPolylineVertex(rect.TopRight.X, rect.TopRight.Y, 0));
            rectBuilder.Add(new LwPolylineVertex(rect.BottomRight.X, rect.BottomRight.Y, 0));
            rectBuilder.Add(new LwPolylineVertex(rect.BottomLeft.X, rect.BottomLeft.Y, 0));

            var borderPolyline = new LwPolyline(rectBuilder, true);
            dxf.AddEntity(borderPolyline);

            var threadDescription = string.Format(Strings.DxfThreadDescription, threadName);
            var text = new Text(threadDescription, new Vector2(rect.TopLeft.X + .1, rect.TopLeft.Y + .1), .2) { Style = DxfExportHelper.TextStyle };
            dxf.AddEntity(text);
        }

        /// <summary>
        /// Keeps only the size of original: the result always sits at (−size, −size) and grows by
        /// size on every side. Callers then offset it to a cell origin. Example: a 10 × 6 rectangle
        /// with size 1.5 gives (−1.5, −1.5, 13, 9).
        /// </summary>
        public static Rect BorderRect(Rect original, double size)
        {
            return new Rect(-size, -size, original.Width + 2 * size, original.Height + 2 * size);
        }

        /// <summary>
        /// Plan bounding box in X and Y over floor points, beam ends and wall Point2 values, padded
        /// by 0.2. With no such points the width is negative infinity, which the Rect constructor
        /// rejects.
        /// </summary>
        public static Rect GetModelRect(Project model)
        {
            double maxY = double.NegativeInfinity;
            double minX = double.PositiveInfinity;
            double minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;

            foreach (var point in model.Elements.OfType<Floor>().SelectMany(f => f.Points).
                Concat(model.Elements.OfType<Beam>().SelectMany(i => new List<System.Windows.Media.Media3D.Point3D> { i.Point1, i.Point2 })).
                Concat(model.Elements.OfType<Wall>().Select(w => w.Point2)))
            {
                if (point.X < minX)
                {
                    minX = point.X;
                }
                if (point.X > maxX)
                {
                    maxX = point.X;
                }
                if (point.Y < minY)
                {
                    minY = point.Y;
                }
                if (point.Y > maxY)
                {
                    maxY = point.Y;
                }
            }
            return new Rect(minX, minY, maxX - minX + 0.2, maxY - minY + 0.2);
        }

        public static Rect GetModelThreadRect(Project model, double height)
        {
            Rect modelRect = GetModelRect(model);
            // The width is the plan's diagonal plus 2.5, so a thread in any direction fits.
            // Example: a 6 × 8 plan gives 10 + 2.5 = 12.5. The rectangle's top is the plan's
            // Bottom, meaning maxY plus its padding.
            return new Rect(modelRect.Left, modelRect.Bottom, Math.Sqrt(Math.Pow(modelRect.Width, 2) + Math.Pow(modelRect.Height, 2)) + 2.5, height);
        }

        /// <summary>
        /// Returns the four corners of GetModelRect.
        /// </summary>
        public static IEnumerable<Point> getEdgePoints(Project model)
        {
            List<Point> points = new List<Point>();
            Rect modelRect = GetModelRect(model);
            points.Add(modelRect.BottomLeft);
            points.Add(modelRect.BottomRight);
            points.Add(modelRect.TopLeft);
            points.Add(modelRect.TopRight);
            return points;
        }


        /// <summary>
        /// The caller owns the returned MemoryStream.
        /// </summary>
        public Stream WriteToStream(Project model)
        {
            var stream = new MemoryStream();
            WriteToStream(model, stream);
            // Rewinds to the start so the caller can read the whole document.
            stream.Position = 0;
            return stream;
        }
    }
}
