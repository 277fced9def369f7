/*
 * Checks the charring delay that FireProtection.CharringStart gives per board type and thickness:
 * a 12.5 gypsum type A board gives 21, an 18 wood panel gives 16, and rock wool gives no delay.
 */
using CalvaRex.Drawer.Model;
using Xunit;

namespace Drawer.Tests.Analysis
{
    public class FireProtectionTests
    {
        [Fact]
        public void BoardsDelayTheStartOfCharring()
        {
            Assert.Equal(21, new FireProtection { Type = FireProtectionType.GypsumTypeA, Thickness = 12.5 }.CharringStart(), 9);
            Assert.Equal(16, new FireProtection { Type = FireProtectionType.WoodPanel, Thickness = 18 }.CharringStart(), 9);
            Assert.Equal(0, new FireProtection { Type = FireProtectionType.RockWool, Thickness = 15 }.CharringStart(), 9);
        }
    }
}
