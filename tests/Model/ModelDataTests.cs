/*
 * Checks the data shipped with the model: DataRoot's templates hold wall, floor and linear
 * sections and connections for both storey kinds. XlamProperties decides from orientation and
 * rotation whether a wall's external layers run vertically.
 */
using System.Linq;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using CalvaRex.Drawer.Model.Data;
using Xunit;

namespace Drawer.Tests.Model
{
    public class ModelDataTests
    {
        [Fact]
        public void TemplatesHoldWhatImportedElementsTake()
        {
            // IfcImport takes First() of each list, the connections by InterFloor.
            var t = DataRoot.Instance.Templates;
            Assert.NotEmpty(t.WallSections);
            Assert.NotEmpty(t.FloorSections);
            Assert.NotEmpty(t.LinearSections);
            foreach (var interFloor in new[] { false, true })
            {
                // Both traction and shear templates are needed for each InterFloor value, base and
                // inter-floor.
                Assert.Contains(t.TractionConnections, c => c.InterFloor == interFloor);
                Assert.Contains(t.ShearConnections, c => c.InterFloor == interFloor);
            }
            // Files with older connection elements are refused on opening.
            Assert.All(t.TractionConnections.Concat<Connection>(t.ShearConnections), c => Assert.True(c.Version >= 2709));
        }

        /// <summary>
        /// Perpendicular panels are vertical without rotation; parallel panels become vertical only
        /// when rotated by 90 degrees.
        /// </summary>
        [Theory]
        [InlineData(XlamOrientation.Perpendicular, false, true)]
        [InlineData(XlamOrientation.Parallel, false, false)]
        [InlineData(XlamOrientation.Parallel, true, true)]
        public void WallExternalLayersTurnWithTheOrientationAndTheRotation(XlamOrientation orientation, bool rotated, bool vertical)
        {
            var section = new WallSectionXlam { Xlam = new Xlam { Orientation = orientation }, RotateBy90Degrees = rotated };
            Assert.Equal(vertical, XlamProperties.IsExternalVertical(section));
        }
    }
}
