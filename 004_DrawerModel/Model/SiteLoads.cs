using System;
using System.Linq;

namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// Terrain roughness classes of NTC 2018 Tab. 3.3.III: A urban, B suburban, industrial or
    /// wooded, C scattered obstacles, D open country.
    /// </summary>
    public enum RoughnessClass { A, B, C, D }

    /// <summary>
    /// Wind and snow loads of a site by the Italian NTC 2018, §3.3 and §3.4.
    /// </summary>
    public static class SiteLoads
    {
        // Tab. 3.3.I by wind zone 1 to 9: vb0 (m/s), a0 (m), ks.
        private static readonly double[,] Zones = { { 25, 1000, .40 }, { 25, 750, .45 }, { 27, 500, .37 }, { 28, 500, .36 }, { 28, 750, .40 }, { 28, 500, .36 }, { 28, 1000, .54 }, { 30, 1500, .50 }, { 31, 500, .32 } };

        // Tab. 3.3.II by exposure category I to V: kr, z0 (m), zmin (m).
        private static readonly double[,] Exposures = { { .17, .01, 2 }, { .19, .05, 4 }, { .20, .10, 5 }, { .22, .30, 8 }, { .23, .70, 12 } };

        // Fig. 3.3.2, zones 1 to 5: category by roughness class and band (up to 2, 10, 30 km from
        // the coast, beyond 30 km or 500 m, above 750 m); 0 marks the chart's notes.
        private static readonly int[,] Categories = { { 4, 4, 5, 5, 5 }, { 3, 3, 4, 4, 4 }, { 0, 3, 3, 4, 4 }, { 2, 2, 2, 3, 0 } };

        // §3.4.2 by snow zone I-Alpine, I-Mediterranean, II, III: qsk up to 200 m, factor and
        // reference altitude above.
        private static readonly double[,] Snow = { { 1.5, 1.39, 728 }, { 1.5, 1.35, 602 }, { 1, .85, 481 }, { .6, .51, 481 } };

        /// <summary>
        /// Category 1 to 5 (I to V); bands are the catalogue's coast distances (km) then
        /// altitudes (m) of the chart. Zone 9 (islands, open sea) is always I.
        /// </summary>
        public static int WindExposureCategory(int zone, RoughnessClass roughness, double coastDistance, double altitude, double[] bands)
        {
            if (zone == 9)
                return 1;
            int band = Math.Max(bands.Take(3).Count(b => coastDistance > b), altitude > bands[4] ? 4 : altitude > bands[3] ? 3 : 0);
            int category = Categories[(int)roughness, band];
            return category > 0 ? category : roughness == RoughnessClass.C ? (zone == 5 ? 3 : 2) : (zone == 1 ? 4 : 3);
        }

        /// <summary>
        /// Net pressure (kN/m²) on the facades at the given height: qr ce cp with a 50 year return
        /// period, ct = cd = 1 and cp 1.2 (windward +0.8, leeward -0.4).
        /// </summary>
        public static double WindPressure(int zone, int category, double altitude, double height)
        {
            double a0 = Zones[zone - 1, 1], ca = altitude > a0 ? 1 + Zones[zone - 1, 2] * (altitude / a0 - 1) : 1;
            double vb = Zones[zone - 1, 0] * ca, qr = 0.5 * 1.25 * vb * vb / 1000;
            double kr = Exposures[category - 1, 0], lnz = Math.Log(Math.Max(height, Exposures[category - 1, 2]) / Exposures[category - 1, 1]);
            return qr * kr * kr * lnz * (7 + lnz) * 1.2;
        }

        /// <summary>
        /// qsk (kN/m²) of the snow zone (0 I-Alpine, 1 I-Mediterranean, 2 II, 3 III) at the altitude (m).
        /// </summary>
        public static double GroundSnowLoad(int zone, double altitude) =>
            altitude <= 200 ? Snow[zone, 0] : Snow[zone, 1] * (1 + Math.Pow(altitude / Snow[zone, 2], 2));
    }
}
