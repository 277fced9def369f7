using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using ModelExport;
using Xunit;

namespace Drawer.Tests.Export
{
    public class DxfLegendTests
    {
        private static ShearConnectorDescriptor Strap(bool interFloor) => new ShearConnectorDescriptor(new ShearConnection
        {
            InterFloor = interFloor,
            ShearAnchorType = ShearAnchorType.RolledStrapTie,
            ShearRolledStrapTieInConnection = new RolledStrapTieInConnection
            {
                RolledStrapTie = new CatalogItem { LocalizedName = "Strap" },
                Nail = new RingNailConnector { LocalizedName = "Nail" },
                ConnectorPerRow = 5,
                ConnectorRowsCount = 2
            }
        });

        [Fact]
        public void ConnectionsWithTheSameTextShareOneLegendEntryTitledByTheirStorey()
        {
            // The plans give one legend entry and layer to each distinct descriptor.
            var upper = Strap(true);
            Assert.Equal(upper, Strap(true));
            Assert.NotEqual(upper, Strap(false));
            Assert.Equal(Strings.DxfInterfloorRolledStrapTie, upper.Title);
            Assert.Equal(Strings.DxfBaseRolledStrapTie, Strap(false).Title);
            Assert.EndsWith(string.Format(Strings.DxfRolledStrapTieDescription, 10, "Nail", Strings.DxfSub), upper.Description);
        }
    }
}
