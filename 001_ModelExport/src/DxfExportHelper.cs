/*
 * Static helpers for the DXF export: converting a WPF point to a netDxf Vector2, pillar and wall
 * section widths read by section type and divided by 1000, trimming a norm suffix from a name, and
 * one shared Arial text style.
 */
using netDxf;
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Validators;
using Point = System.Windows.Point;

namespace ModelExport
{
    public static class DxfExportHelper
    {
        public static Vector2 ToVector2(this Point point)
        {
            return new Vector2(point.X, point.Y);
        }


        /// <summary>
        /// Returns base and height; a round section gives its diameter twice, and a section that is
        /// neither steel nor circular must be a LinearSection or the cast throws.
        /// </summary>
        public static Tuple<double, double> GetPillarWidth(Pillar pillar)
        {
            if (pillar.LinearSection is SteelLinearSection steel)
            {
                return Tuple.Create(steel.Profile.ProfileBase / 1000, steel.Profile.ProfileHeigth / 1000);
            }
            else if (pillar.LinearSection is CircularSection circular)
            {
                return Tuple.Create(circular.Diameter / 1000, circular.Diameter / 1000);
            }

            LinearSection linear = (LinearSection)pillar.LinearSection;
            return Tuple.Create(linear.Base / 1000, linear.Height / 1000);
        }

        public static double GetWallWidth(Wall wall)
        {
            if (wall.WallSection is WallSectionFramework framework)
            {
                return framework.Framework.FrameworkDepth / 1000;
            }

            // Any wall section not of framework type is cast to Xlam and uses its total layer
            // thickness.
            return ((WallSectionXlam)wall.WallSection).Xlam.LayersTotalThickness / 1000;
        }

        /// <summary>
        /// Cuts at the last "- EN", else at the last " EN": "C24 - EN 338" becomes "C24 " and
        /// "GL24h EN 14080" becomes "GL24h"; a match at index 0 or no match leaves the string
        /// whole.
        /// </summary>
        public static string TrimNorm(this string s)
        {
            int idx = -1;

            idx = s.LastIndexOf("- EN");

            if (idx == -1)
                idx = s.LastIndexOf(" EN");

            if (idx > 0)
                return s.Substring(0, idx);

            return s;
        }

        /// <summary>
        /// Shared by every MText that DxfExportFloorVisitor creates.
        /// </summary>
        public static netDxf.Tables.TextStyle TextStyle = new netDxf.Tables.TextStyle("Arial", netDxf.Tables.FontStyle.None);
    }
}
