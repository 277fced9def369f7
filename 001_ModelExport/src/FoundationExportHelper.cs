/*
 * Places nodes along a wall with the stretch each one stands for, gives the same positions as
 * distances from the wall's first end, builds CSV rows in the OS culture, and decides from the
 * config and an element's links whether it is exported. Both wall methods step the same way, so
 * their positions line up.
 */
using CalvaRex.Common;
using CalvaRex.Drawer.Localization;
using CalvaRex.Drawer.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace ModelExport
{
    public static class FoundationExportHelper
    {

        /// <summary>
        /// Yields (node, start, stop), where start and stop are distances from Point1 that bound
        /// the stretch the node carries. Together the stretches cover 0 to Length without gaps, and
        /// a single node carries the whole wall.
        /// </summary>
        public static IEnumerable<Tuple<Point3D, double, double>> GetWallBasePoints(this Wall wall, FoundationExportConfig config)
        {
            if (config.OneNodePerElement)
            {
                yield return Tuple.Create(Point3DHelper.Average(wall.Point1, wall.Point2), 0d, wall.Length);
                yield break;
            }

            Vector3D direction = wall.Point2 - wall.Point1;
            direction.Normalize();

            double start = 0;
            double offsetNext = 0;
            double offset = 0;

            // Nodes go every NodeSpacing, which must be positive for the loop to end, and a node
            // within 0.05 of the end gives way to Point2. Each stretch ends halfway to the next
            // node, capped halfway to the end. Example: Length 2.5 and spacing 1 give stretches 0
            // to 0.5, 0.5 to 1.5, 1.5 to 2.25 and 2.25 to 2.5.
            while (offset < wall.Length - 0.05)
            {
                offsetNext = Math.Min(offset + config.NodeSpacing / 2, (offset + wall.Length) / 2);

                yield return Tuple.Create(Point3DHelper.Add(wall.Point1, offset, direction),
                     start,
                     offsetNext);
                start = offsetNext;
                offset += config.NodeSpacing;
            }
            yield return Tuple.Create(wall.Point2, start, wall.Length);
        }//GetWallBasePoints

        /// <summary>
        /// Yields the node offsets from Point1, for example 0, 1, 2 and 2.5 for the example above,
        /// or only Length/2 with one node.
        /// </summary>
        public static IEnumerable<double> GetWallBasePointsOffset(this Wall wall, FoundationExportConfig config)
        {
            if (config.OneNodePerElement)
            {
                yield return wall.Length / 2d;
                yield break;
            }

            Vector3D direction = wall.Point2 - wall.Point1;
            direction.Normalize();

            double offset = 0;

            while (offset < wall.Length - 0.05)
            {
                yield return offset;
                offset += config.NodeSpacing;
            }
            yield return wall.Length;
        }

        /// <summary>
        /// Each value is formatted in the OS culture, a null becomes an empty field, and a field
        /// containing the separator is quoted.
        /// </summary>
        public static string EncodeToCsvRow(params object[] rowData)
        {
            return string.Join(LanguageManager.DefaultOSCulture.TextInfo.ListSeparator, rowData.Select(f =>
            {
                string s = Convert.ToString(f, LanguageManager.DefaultOSCulture);
                if (s.Contains(LanguageManager.DefaultOSCulture.TextInfo.ListSeparator))
                {
                    s = $"\"{s}\"";
                }
                return s;
            }));
        }

        /// <summary>
        /// Reads only TreeNodes[0], which must exist. An element can match both flags, for example
        /// when its first link reaches a foundation and another link does not.
        /// </summary>
        public static bool ExportThisElement(FoundationExportConfig config, BaseElement element)
        {
            if (element.ShowInFoundation == false)
            {
                return false;
            }

            if (config.ExportFoundationElements)
            {
                if (element.TreeNodes[0].DownLinks.Count == 0 || element.TreeNodes[0].DownLinks[0].Down.Element.Type == ConnectionTreeType.Foundation)
                {
                    return true;
                }
            }

            if (config.ExportNonFoundationElements)
            {
                if (element.TreeNodes[0].DownLinks.Any(dl => dl.Down.Element.Type != ConnectionTreeType.Foundation))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
