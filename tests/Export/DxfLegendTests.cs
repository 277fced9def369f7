/*
 * Checks how DXF export groups connections for its legend. ShearConnectorDescriptor equality and
 * title depend on whether the connection is inter-floor, and DxfExportHoldDownVisitor gives every
 * distinct connection its own layer. StrapConnection builds a rolled strap tie connection whose
 * connectors per row vary the descriptor's text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using ModelExport;
using netDxf;
using netDxf.Tables;
using Xunit;

namespace Drawer.Tests.Export
{
    public class DxfLegendTests
    {
        /// <summary>
        /// Always five connectors per row, so descriptors differ only by storey.
        /// </summary>
        private static ShearConnectorDescriptor Strap(bool interFloor) => new ShearConnectorDescriptor(StrapConnection(interFloor, 5));

        private static ShearConnection StrapConnection(bool interFloor, int connectorPerRow) => new ShearConnection
        {
            InterFloor = interFloor,
            ShearAnchorType = ShearAnchorType.RolledStrapTie,
            ShearRolledStrapTieInConnection = new RolledStrapTieInConnection
            {
                RolledStrapTie = new CatalogItem { LocalizedName = "Strap" },
                Nail = new RingNailConnector { LocalizedName = "Nail" },
                ConnectorPerRow = connectorPerRow,
                ConnectorRowsCount = 2
            }
        };

        [Fact]
        public void ConnectionsWithTheSameTextShareOneLegendEntryTitledByTheirStorey()
        {
            // The plans give one legend entry and layer to each distinct descriptor.
            var upper = Strap(true);
            Assert.Equal(upper, Strap(true));
            Assert.NotEqual(upper, Strap(false));
            Assert.Equal(Strings.DxfInterfloorRolledStrapTie, upper.Title);
            Assert.Equal(Strings.DxfBaseRolledStrapTie, Strap(false).Title);
            // The count 10 is 5 connectors per row times 2 rows, followed by the nail name and the
            // DxfSub text.
            Assert.EndsWith(string.Format(Strings.DxfRolledStrapTieDescription, 10, "Nail", Strings.DxfSub), upper.Description);
        }

        [Fact]
        public void MoreConnectionsThanColoursEachGetALayer()
        {
            // The plans give each distinct connection its own layer; the 25 colours repeat.
            var connections = new List<IConnectorDescriptor>();
            var visitor = new DxfExportHoldDownVisitor(new DxfDocument(), connections);
            // GetConnectionLayer is non-public, so it is found by reflection, with the
            // ShearConnection parameter type picking the overload.
            var layerOf = typeof(DxfExportHoldDownVisitor).GetMethod("GetConnectionLayer", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(ShearConnection) }, null);
            // Connectors per row from 1 to 26 give 26 distinct descriptors, one more than the 25
            // colours.
            var layers = Enumerable.Range(1, 26).Select(perRow => (Layer)layerOf.Invoke(visitor, new object[] { StrapConnection(true, perRow) })).ToList();
            // Each layer request records its descriptor in the list passed to the visitor.
            Assert.Equal(26, connections.Count);
            // All 26 layers are distinct although the colours repeat.
            Assert.Equal(26, layers.Distinct().Count());
        }
    }
}
