/*
 * Builds catalogue view models from the shipped data and checks their contents: the slot catalogue
 * holds only AirtechProfile items, the connection elements catalogue with hold-downs and both
 * angle-bracket kinds shown repeats no code, and no anchor code appears among the connectors.
 */
using System.Linq;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel.Catalog;
using Xunit;

namespace Drawer.Tests.ViewModel
{
    public class CatalogViewModelTests
    {
        [Fact]
        public void CataloguesListEachItemOnceAndOfTheirKind()
        {
            var profiles = new SlotCatalogViewModel().Items;
            Assert.NotEmpty(profiles);
            Assert.All(profiles, p => Assert.IsType<AirtechProfile>(p));
            var elements = new ConnectionElementsCatalogViewModel { ShowHoldDown = true, ShowAngleBracketWoodConcrete = true, ShowAngleBracketWoodWood = true }.Items.Cast<CatalogItem>();
            // Comparing the distinct codes with all codes in order fails on any duplicate.
            Assert.Equal(elements.Select(i => i.Code).Distinct(), elements.Select(i => i.Code));
            // No anchor is a nail or screw of the connectors catalogue.
            var connectors = new ConnectorCatalogViewModel().Items.Cast<CatalogItem>().Select(c => c.Code).ToList();
            Assert.DoesNotContain(new AnchorsCatalogViewModel().Items.Cast<CatalogItem>(), a => connectors.Contains(a.Code));
        }
    }
}
