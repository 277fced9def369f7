using System;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using Xunit;

namespace Drawer.Tests.Analysis
{
    public class StoreyMechanicsTests
    {
        [Fact]
        public void RigidFloorSharesByStiffnessAndTurnsUnderTorsion()
        {
            // Two walls along x at y = ±3 (stiffness 1 and 3), two along y at x = ±4.
            var walls = new (double, double, double, double)[] { (0, -3, 0, 1000), (0, 3, 0, 3000), (-4, 0, Math.PI / 2, 2000), (4, 0, Math.PI / 2, 2000) };
            var u = RigidFloor.Solve(walls, 100, 0, 0, out var shears);
            Assert.Equal(100, shears[0] + shears[1], 6);
            // The stiffer wall takes more, and the floor turns towards the softer side.
            Assert.True(shears[1] > shears[0]);
            Assert.True(Math.Abs(u[2]) > 0);
            Assert.Equal(0, shears[2] + shears[3], 6);

            var symmetric = new (double, double, double, double)[] { (0, -3, 0, 1000), (0, 3, 0, 1000), (-4, 0, Math.PI / 2, 2000), (4, 0, Math.PI / 2, 2000) };
            RigidFloor.Solve(symmetric, 0, 0, 120, out shears);
            // A pure torque: equal and opposite wall pairs, M = Σ V·r.
            Assert.Equal(-shears[0], shears[1], 6);
            Assert.Equal(120, -3 * -shears[0] + 3 * -shears[1] + 4 * shears[3] - 4 * shears[2], 6);
        }

        [Fact]
        public void ShearBuildingModesMatchTheClosedForms()
        {
            var single = ShearBuilding.Modes(new[] { 10.0 }, new[] { 4000.0 });
            Assert.Equal(2 * Math.PI * Math.Sqrt(10 / 4000.0), single[0].Period, 9);
            Assert.Equal(1, single[0].MassRatio, 9);

            // Equal masses m and stiffnesses k: ω² = (3 ∓ √5)/2 · k/m, first shape (1, φ) with φ = 1.618.
            var two = ShearBuilding.Modes(new[] { 1.0, 1.0 }, new[] { 1.0, 1.0 });
            Assert.Equal(2 * Math.PI / Math.Sqrt((3 - Math.Sqrt(5)) / 2), two[0].Period, 6);
            Assert.Equal(1 / 1.6180339887, two[0].Shape[0], 6);
            Assert.Equal(1, two[0].MassRatio + two[1].MassRatio, 9);
        }

        [Fact]
        public void DesignSpectrumFollowsItsBranches()
        {
            // Ground B: S 1.2, TB 0.15, TC 0.5, TD 2; q 2.
            Assert.Equal(0.25 * 1.2 * 2.5 / 2, DesignSpectrum.Sd(0.25, SoilCategory.B, 2, 0.3), 9);
            Assert.Equal(0.25 * 1.2 * 2 / 3, DesignSpectrum.Sd(0.25, SoilCategory.B, 2, 0), 9);
            Assert.Equal(0.25 * 1.2 * 2.5 / 2 * 0.5 / 1, DesignSpectrum.Sd(0.25, SoilCategory.B, 2, 1), 9);
            Assert.Equal(0.2 * 0.25, DesignSpectrum.Sd(0.25, SoilCategory.B, 2, 4), 9);
            Assert.Equal(1.4, DesignSpectrum.Importance(4), 9);
        }
    }
}
