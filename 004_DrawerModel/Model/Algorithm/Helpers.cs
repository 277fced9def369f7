using System;
using System.Collections.Generic;
using System.Linq;
using CalvaRex.Common;

namespace CalvaRex.Drawer.Model.Algorithm
{
    public static class WallVerificationHelper
    {
        /// <summary>
        /// Abscissae (m from Point1) of the internal studs of a framework wall, one every AvgInter
        /// mm, leaving room for the end studs; none for other walls.
        /// </summary>
        public static IEnumerable<double> EnumerateInternalPillarPositions(Wall wall)
        {
            var framework = (wall.WallSection as WallSectionFramework)?.Framework;
            if (framework == null || framework.AvgInter <= 0)
                yield break;
            var end = wall.Length - (framework.BmontExt + framework.BmontInt) / 2000;
            for (var x = framework.AvgInter / 1000; x < end; x += framework.AvgInter / 1000)
                yield return x;
        }

        /// <summary>
        /// Height (mm) of the wall top above Point1 at the abscissa (m from Point1 along the base).
        /// </summary>
        public static double GetPillarHeight(Wall wall, double abscissa)
        {
            var top = wall.GetRoofPoints().Select(p => Tuple.Create(wall.Point1.DistanceTo2D(p), p.Z)).ToList();
            var z = top[0].Item2;
            foreach (var pair in top.Pairs(false))
                if (abscissa >= pair.Item1.Item1 && pair.Item2.Item1 > pair.Item1.Item1)
                    z = pair.Item1.Item2 + (pair.Item2.Item2 - pair.Item1.Item2) * Math.Min(1, (abscissa - pair.Item1.Item1) / (pair.Item2.Item1 - pair.Item1.Item1));
            return (z - wall.Point1.Z) * 1000;
        }
    }

    public static class ConnectorProperties
    {
        /// <summary>
        /// Shear connectors on the wall: one every ShearConnection.Spacing mm along it (at least
        /// one), on each face when they are on both.
        /// </summary>
        public static int GetShearConnectorNumber(Wall wall)
        {
            var connection = wall.ShearConnection;
            var number = connection.Spacing > 0 ? Math.Max(1, (int)Math.Ceiling(wall.Length * 1000 / connection.Spacing - 1e-9)) : 1;
            return AreShearConnectorOnBothSides(wall) ? 2 * number : number;
        }

        public static bool AreShearConnectorOnBothSides(Wall wall) => wall.ShearConnection.BothSides;
    }

    public static class ConnectionHelper
    {
        /// <summary>
        /// Traction anchors at each end of a wall.
        /// </summary>
        public static int GetTractionAnchorsNumber(TractionConnection connection) => Math.Max(1, connection.AnchorsNumber);
    }

    public static class XlamProperties
    {
        /// <summary>
        /// True when the external layers run vertically on a wall (across the floor direction on a
        /// floor): perpendicular layers, unless the wall panel is turned by 90 degrees.
        /// </summary>
        public static bool IsExternalVertical(IXlamSection section) =>
            (section.Xlam.Orientation == XlamOrientation.Parallel) == (section is WallSectionXlam wall && wall.RotateBy90Degrees);
    }
}
