/*
 * Checks AnalysisFieldsVisibilityManager: each Show call selects one analysis view, making its
 * field visible and hiding the field of the previous view, while ShowVerifications turns on only
 * for the general verification view.
 */
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;
using CalvaRex.Drawer.ViewModel.Reporting;
using Xunit;

namespace Drawer.Tests.ViewModel
{
    public class AnalysisFieldsVisibilityManagerTests
    {
        [Fact]
        public void TheSelectedViewShowsItsFieldAlone()
        {
            var manager = new AnalysisFieldsVisibilityManager();
            manager.Show(WallLoadsView.Max);
            // Visibility comes back as a boolean compared against true or false, not through
            // Assert.True.
            Assert.Equal(true, manager.GetWallInfoVisibility(WallInfoName.LoadMax));
            Assert.Equal(false, manager.GetWallInfoVisibility(WallInfoName.LoadAvg));
            Assert.False(manager.ShowVerifications);

            manager.Show(FloorLoadsView.Sum);
            Assert.Equal(true, manager.GetFloorInfoVisibility(FloorInfoName.Loads));
            // Showing the floor view hides the wall field shown before.
            Assert.Equal(false, manager.GetWallInfoVisibility(WallInfoName.LoadMax));

            manager.Show(BeamVerificationView.Unverified);
            Assert.Equal(true, manager.GetBeamInfoVisibility(BeamInfoName.Verification));

            manager.Show(VerificationView.Unverified);
            Assert.True(manager.ShowVerifications);
            // Under the verification view even the wall's own field is hidden.
            Assert.Equal(false, manager.GetWallInfoVisibility(WallInfoName.Self));
        }
    }
}
