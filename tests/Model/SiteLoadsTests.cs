using CalvaRex.Drawer.Model;
using Xunit;

namespace Drawer.Tests.Model
{
    public class SiteLoadsTests
    {
        // Zone 3 at 300 m: vb 27 m/s; zone 1 at 1200 m: 25 (1 + 0.4 (1200/1000 - 1)) = 27 m/s. Both
        // category IV (B at 20 km; D above 750 m in zone 1), z 10 m: qr 0.4556 kN/m², ce
        // 0.22² ln(10/0.3) (7 + ln(10/0.3)) = 1.7832, p = 0.4556 1.7832 1.2 = 0.9749 kN/m².
        // Roof snow 0.8 qsk: II at 300 m 0.8 0.85 (1 + (300/481)²) = 0.9445; I-Alpine at 1200 m 0.8 1.39 (1 + (1200/728)²) = 4.1334.
        [Theory]
        [InlineData(3, RoughnessClass.B, 20, 300, 2, 0.94451)]
        [InlineData(1, RoughnessClass.D, 50, 1200, 0, 4.13338)]
        public void SiteGivesNtcWindPressureAndSnowLoad(int windZone, RoughnessClass roughness, double coastDistance, double altitude, int snowZone, double snowLoad)
        {
            var norm = new NormAndCoefficients { WindZone = windZone, Roughness = roughness, CoastDistance = coastDistance, Altitude = altitude, SnowZone = snowZone, BuildingHeight = 10 };
            norm.SetSiteLoads();
            Assert.Equal(0.97493, norm.WindPressure, 3);
            Assert.Equal(snowLoad, norm.SnowLoad, 3);
        }
    }
}
