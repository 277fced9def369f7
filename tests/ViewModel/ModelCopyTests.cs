using System.Linq;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Data;
using CalvaRex.Drawer.ViewModel;
using Xunit;

namespace Drawer.Tests.ViewModel
{
    public class ModelCopyTests
    {
        [Fact]
        public void ACopyOfASectionHeldByItsBaseClassKeepsItsKindAndContent()
        {
            // The definition dialogs edit such copies of the selected elements' sections.
            WallSection section = DataRoot.Instance.Templates.WallSections.OfType<WallSectionFramework>().First();
            var copy = ModelCopy.Copy(section);
            Assert.IsType<WallSectionFramework>(copy);
            Assert.NotSame(section, copy);
            Assert.Equal(ModelCopy.ToJson(section), ModelCopy.ToJson(copy));
        }
    }
}
