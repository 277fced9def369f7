/*
 * Writes a CSV of foundation actions: a header row, a units row, then one row per node and load
 * combination with the summed forces and moments of the elements meeting there. A visitor reports
 * each node with its (element, start, stop) tuples, and GetSollecitations turns the stored
 * analysis results into forces for each one. Walls split their shear by angle and stretch, and
 * their moment becomes moments or extra vertical forces.
 */
using CalvaRex.Common;
using CalvaRex.Drawer.Localization;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using CalvaRex.Drawer.Model.Algorithm.LoadsCombinations;
using CalvaRex.Drawer.ViewModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;

namespace ModelExport
{
    public class FoundationSollecitationCsvExport
    {
        private readonly FoundationExportConfig config;

        public FoundationSollecitationCsvExport(FoundationExportConfig config)
        {
            this.config = config;
        }

        public void WriteToFile(DrawerViewModel vm)
        {
            using (FileStream fs = new FileStream(Path.Combine(config.OutputPath, "actions.csv"), FileMode.Create, FileAccess.Write, FileShare.Write))
             {  
                WriteToStream(vm, fs);
            }
        }

        /// <summary>
        /// Disposing the writer also closes stream. ndx numbers the nodes, and combinationNumber
        /// counts across all categories and starts again at 1 for each node.
        /// </summary>
        public void WriteToStream(DrawerViewModel vm, Stream stream)
        {
            int ndx = 1;
            using (StreamWriter sw = new StreamWriter(stream))
            {
                sw.WriteLine(FoundationExportHelper.EncodeToCsvRow("Id", "Element", "Length", "X", "Y", "Z", "LoadCombination", "CombinationNumber",
                    "Fx", "Fy", "Fz", "Mxx", "Myy", "Mzz"));
                sw.WriteLine(FoundationExportHelper.EncodeToCsvRow("", "", Strings.UOMMeter, config.DistanceFactorLabel, config.DistanceFactorLabel, config.DistanceFactorLabel, "", "",
                    config.ForceFactorLabel, config.ForceFactorLabel, config.ForceFactorLabel,
                    config.MomentumFactorLabel, config.MomentumFactorLabel, config.MomentumFactorLabel));
                int combinationNumber = 1;
                new ExportPointInFundationVisitor(vm.ModelProject, config)
                {
                    // Runs once for each node the visitor reports and writes one row for each
                    // combination of each configured category, in SortingIndex order.
                    InsertPoint = (p, elems) =>
                    {
                        foreach (var combinationCategory in config.CombinationCategories)
                        {
                            foreach (var combination in vm.Analysis.Annotation.GetValue<IEnumerable<LoadCombinationDescriptor>>(vm.ModelProject, combinationCategory.Label).OrderBy(d => d.SortingIndex))
                            {
                                SollecitationExport total = new SollecitationExport();
                                elems.ForEach(el =>
                                {
                                    // The node arrives in export units, so dividing by
                                    // DistanceFactor brings it back to model units for measuring
                                    // along the wall.
                                    var queryPt = new Point3D(p.X / config.DistanceFactor, p.Y / config.DistanceFactor, p.Z / config.DistanceFactor);
                                   
                                    total.AddSollecitation(GetSollecitations(el, queryPt, vm, combinationCategory, combination.Name));
                                });

                                sw.WriteLine(FoundationExportHelper.EncodeToCsvRow(
                                    ndx,
                                    elems.Aggregate(string.Empty, (acc, t) => string.IsNullOrEmpty(acc) ? t.Item1.Name : $"{acc} | {t.Item1.Name}"),
                                    elems.Aggregate(string.Empty, (acc, t) => string.IsNullOrEmpty(acc) ? FoundationCsvExport.ElementLength(t.Item1) : $"{acc} | {FoundationCsvExport.ElementLength(t.Item1)}"),
                                    p.X,
                                    p.Y,
                                    p.Z,
                                    combination.Name,
                                    combinationNumber,
                                    total.Fx * config.ForceFactor,
                                    total.Fy * config.ForceFactor,
                                    total.Fz * config.ForceFactor,
                                    total.Mx * config.MomentumFactor,
                                    total.My * config.MomentumFactor,
                                    total.Mz * config.MomentumFactor
                                ));
                                combinationNumber++;
                            }
                        }
                        // Runs after all combinations of the node, so the next node gets the next
                        // Id.
                        ndx++;
                        combinationNumber = 1;
                    }
                }.Run();
            }
        }

        /// <summary>
        /// Only walls and pillars are handled, and any other element throws ArgumentException. The
        /// combination must be one of the stored keys for the category, or First throws.
        /// </summary>
        public SollecitationExport GetSollecitations(Tuple<BaseElement, double, double> el, Point3D point, DrawerViewModel vm, CombinationEntry combinationCategory, string combination)
        {
            SollecitationExport es = new SollecitationExport();
            if (el.Item1 is Wall wall)
            {
                Sollecitations sollecitazioni = vm.Analysis.Annotation.GetValue<ConcurrentDictionary<string, WallInfo>>(el.Item1, combinationCategory.Label)
                                                                                                    .First(c => c.Key == combination).Value.Sollecitations;

                double sign = ComputeMomentumSign(vm, combinationCategory, combination, wall);

                // Shear and moment are stored as absolute values; the movement sign and the
                // horizontal factor give their direction and scale.
                double T = sign * sollecitazioni.TotalShearOnPlaneAbs * combinationCategory.HorizontalFactor;
                double M = sign * sollecitazioni.TotalMomentumOnPlaneAbs * combinationCategory.HorizontalFactor;

                // The axial load summed over the node's stretch is negated and scaled by the
                // vertical factor.
                es.Fz = - GetPartialWeightSum(el.Item1, sollecitazioni.PunctualAxialLoad, el.Item2, el.Item3) * combinationCategory.VerticalFactor;
                // The shear splits along the wall by its angle and is shared by stretch, so a
                // stretch of 0.5 on a wall of 2.5 takes a fifth of it.
                es.Fx = Math.Cos(wall.Angle) * T * (el.Item3 - el.Item2) / wall.Length;
                es.Fy = Math.Sin(wall.Angle) * T * (el.Item3 - el.Item2) / wall.Length;


                if (config.OneNodePerElement)
                {
                    // With one node, the moment stays a moment whose vector is perpendicular to
                    // the wall in plan.
                    es.Mx = -Math.Sin(wall.Angle) * M;
                    es.My = Math.Cos(wall.Angle) * M;
                }
                else
                {
                    // With several nodes, the moment becomes linear vertical forces about the wall
                    // centre, and Mx and My stay zero. Example: Length 2 and spacing 1 give
                    // offsets 0, 1 and 2, whose squared distances from the centre sum to 2, so the
                    // end nodes get +M/2 and -M/2.
                    double distance = (point - wall.Point1).Length;
                    double average = wall.Length / 2;
                    es.Fz = es.Fz - ((distance - average) * M) /
                        wall.GetWallBasePointsOffset(config).Sum(p => Point3DHelper.Square(p - wall.Length / 2));
                }
                es.M = M;
                es.V = T;
                es.A = wall.Angle;
            }
            else if (el.Item1 is Pillar pilastro)
            {
                Sollecitations sollecitazioni = vm.Analysis.Annotation.GetValue<ConcurrentDictionary<string, PillarInfo>>(el.Item1, combinationCategory.Label)
                                                                                                    .First(c => c.Key == combination).Value.Sollecitations;
                // A pillar gives only a vertical force, taken from its first axial load value.
                es.Fz = -GetPartialWeightSum(el.Item1, sollecitazioni.PunctualAxialLoad,  el.Item2, el.Item3) * combinationCategory.VerticalFactor;
            }
            else
            {
                throw new ArgumentException();
            }
            // Values smaller than 1e-10 in size are written as exact zero.
            if (Point3DHelper.Abs(es.Fx) < 0.0000000001) es.Fx = 0;
            if (Point3DHelper.Abs(es.Fy) < 0.0000000001) es.Fy = 0;
            if (Point3DHelper.Abs(es.Fz) < 0.0000000001) es.Fz = 0;
            if (Point3DHelper.Abs(es.Mx) < 0.0000000001) es.Mx = 0;
            if (Point3DHelper.Abs(es.My) < 0.0000000001) es.My = 0;
            
            return es;
        }

        /// <summary>
        /// Returns +1 when the floor movement at the wall's top centre is under 90 degrees from
        /// Point1→Point2, and -1 otherwise. A wall on no level, or a floor with no stored movement,
        /// gets +1. The level must have at least one floor.
        /// </summary>
        private static double ComputeMomentumSign(DrawerViewModel vm, CombinationEntry combinationCategory, string combination, Wall wall)
        {
            int levelNdx = vm.ModelProject.SeismicModel.Levels.FirstIndex(l => l.Walls.Contains(wall));
            if (levelNdx < 0)
                return 1;

            var infoFloor = vm.Analysis.Annotation.GetValue<ConcurrentDictionary<string, FloorInfo>>(vm.ModelProject.SeismicModel.Levels[levelNdx].Floors[0], combinationCategory.Label)
                              .First(c => c.Key == combination);
            if (infoFloor.Value.Move == null)
                return 1;

            var level = new LevelShift(infoFloor.Value.Move.Vx, infoFloor.Value.Move.Vy, vm.ModelProject.SeismicModel.Levels[levelNdx].Centroid.Point, infoFloor.Value.Move.M);
            Point3D point = Point3DHelper.Add(Point3DHelper.Average(wall.Point1, wall.Point2), GeometryHelper.GetWallAverageHeight(wall), Dimension3D.Z);
            Vector3D movement = level.GetShiftedPoint(point, 1d) - point;
            return Vector3D.AngleBetween(wall.Point2 - wall.Point1, movement) < 90 ? 1 : -1;
        }


        /// <summary>
        /// weights are values for equal slices of a wall, starting from Point1, and partial slices
        /// count in proportion. Example: 4 slices on a wall of length 2, with start 0.25 and stop
        /// 1.3, give slice positions 0.5 and 2.6, so the sum is 0.5·w0 + w1 + 0.6·w2. A pillar
        /// takes its first value, which must exist, and other element types give 0.
        /// </summary>
        public static double GetPartialWeightSum(BaseElement element, double[] weights, double start, double stop)
        {
            double realStart = 0;
            double realStop = 0;
            if (element is Wall wall)
            {
               
                double L = wall.Length;
               
                realStart = (start / L) * weights.Length;
                realStop = (stop / L) * weights.Length;
                
            }
            else if (element is Pillar)
            {
                realStop = 1;
            }
            double sum = 0;

            // The first slice counts from realStart only when stop lies in a later slice; a shared
            // slice is taken below.
            if ((int)realStart != (int)realStop)
            {
                sum = weights[(int)realStart] * (1 - (realStart - (int)realStart));
            }

            for (int ndx = (int)realStart + 1; ndx < (int)realStop; ndx++)
            {
                sum += weights[ndx];
            }

            // The part of the last slice that is covered: from its start, or from start when both
            // fall in the same slice. A fractional stop of zero reads nothing past the last slice,
            // so stop equal to L does not index out of range.
            double lastOffset = realStop - Math.Max((int)realStop, realStart);
            if (lastOffset != 0)
            {
                sum += weights[(int)realStop] * lastOffset;
            }


            return sum;
        }

        /// <summary>
        /// Returns a new stream at position 0 holding the whole CSV.
        /// </summary>
        public Stream WriteToStream(DrawerViewModel vm)
        {
            var ms = new MemoryStream();
            WriteToStream(vm, ms);
            // The writer has closed ms; its bytes go to a new stream that reads from the start.
            return new MemoryStream(ms.ToArray());
        }

    }
}
