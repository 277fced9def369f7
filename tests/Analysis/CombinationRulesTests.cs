/*
 * Checks the load combinations that CombinationRules.Build produces from eight load cases against
 * hand-derived coefficient vectors. Build returns the combinations keyed by check category, and
 * each combination holds one coefficient per load case in input order: indices 0–1 are G1 and G2,
 * 2 is residential, 3 is snow, 4–5 are wind and 6–7 are seismic. The helper rounds every
 * coefficient to nine decimals, so that products such as 1.5·0.6 compare exactly with 0.9.
 */
using System;
using System.Linq;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm.LoadsCombinations;
using Xunit;

namespace Drawer.Tests.Analysis
{
    public class CombinationRulesTests
    {
        /// <summary>
        /// Every expected vector below is indexed by position in this array, so adding or
        /// reordering a case shifts all of them.
        /// </summary>
        private static readonly LoadCase[] Loads =
        {
            new LoadCase("G1", LoadKind.Permanent, LoadDuration.Permanent), new LoadCase("G2", LoadKind.Permanent, LoadDuration.Permanent),
            LoadCase.Of(LoadCategory.Residential), LoadCase.Of(LoadCategory.Snow), LoadCase.Wind("Wx"), LoadCase.Wind("Wy"),
            new LoadCase("Ex", LoadKind.Seismic, LoadDuration.Instantaneous), new LoadCase("Ey", LoadKind.Seismic, LoadDuration.Instantaneous)
        };

        /// <summary>
        /// Passes 1.35 and 1.5 as the permanent and variable partial factors; the category must
        /// exist in the result, or the dictionary indexer throws.
        /// </summary>
        private static double[][] Build(string category, bool fire = false) =>
            CombinationRules.Build(Loads, 1.35, 1.5, fire)[category].Select(c => c.Coefficients.Select(v => Math.Round(v, 9)).ToArray()).ToArray();

        [Fact]
        public void UltimateLeadsEachVariableLoadWithTheOthersAtPsi0()
        {
            var uls = Build(AnnotationPaths.UltimateCheck);
            // 1.35 G + 1.5 Q + 1.5·0.5 S + 1.5·0.6 Wx
            Assert.Contains(uls, c => c.SequenceEqual(new[] { 1.35, 1.35, 1.5, 0.75, 0.9, 0, 0, 0 }));
            // snow leading, wind Wy accompanying
            Assert.Contains(uls, c => c.SequenceEqual(new[] { 1.35, 1.35, 1.05, 1.5, 0, 0.9, 0, 0 }));
            // permanent loads alone, and favourable permanent loads under leading wind
            Assert.Contains(uls, c => c.SequenceEqual(new[] { 1.35, 1.35, 0, 0, 0, 0, 0, 0 }));
            // Favourable permanent loads drop to factor 1 when wind leads at 1.5 and no other
            // variable load accompanies it.
            Assert.Contains(uls, c => c.SequenceEqual(new[] { 1, 1, 0, 0, 1.5, 0, 0, 0 }));
            // No ultimate combination carries both wind directions at once, and Ex (index 6) is
            // always 0 here because seismic cases belong to their own category.
            Assert.All(uls, c => Assert.True(c[4] == 0 || c[5] == 0));
            Assert.All(uls, c => Assert.Equal(0, c[6]));
        }

        [Fact]
        public void ServiceAndSeismicCombinationsUsePsiFactors()
        {
            Assert.Contains(Build(AnnotationPaths.CharacteristicCheck), c => c.SequenceEqual(new[] { 1, 1, 1, 0.5, 0.6, 0, 0, 0 }));
            // Quasi-permanent yields exactly one combination: permanent loads at 1 and residential
            // at 0.3, with snow and wind dropped to 0.
            Assert.Equal(new[] { 1, 1, 0.3, 0, 0, 0, 0, 0 }, Build(AnnotationPaths.QuasiPermanentCheck).Single());
            var seismic = Build(AnnotationPaths.SeismicCheck);
            // Four seismic combinations; the one checked has Ey leading at 1, Ex at −0.3 and
            // residential at 0.3.
            Assert.Equal(4, seismic.Length);
            Assert.Contains(seismic, c => c.SequenceEqual(new[] { 1, 1, 0.3, 0, 0, 0, -0.3, 1 }));
            // The fire category appears only when the fire flag is true, with residential at 0.5
            // and snow and wind at 0.
            Assert.Contains(Build(AnnotationPaths.FireCheck, true), c => c.SequenceEqual(new[] { 1, 1, 0.5, 0, 0, 0, 0, 0 }));
        }

        [Fact]
        public void DescriptorsAreNamedSortedAndTakeTheShortestDuration()
        {
            // With only G1, G2 and residential, no seismic case exists and fire is off, so neither
            // of those categories is produced.
            var combinations = CombinationRules.Build(Loads.Take(3).ToList(), 1.35, 1.5, false);
            Assert.False(combinations.ContainsKey(AnnotationPaths.SeismicCheck));
            Assert.False(combinations.ContainsKey(AnnotationPaths.FireCheck));
            var uls = combinations[AnnotationPaths.UltimateCheck];
            Assert.Equal(new[] { "ULS1", "ULS2" }, uls.Select(c => c.Name));
            Assert.Equal(new[] { 0, 1 }, uls.Select(c => c.SortingIndex));
            // A combination takes the shortest duration among its loads: permanent loads alone
            // give Permanent, and adding residential gives MediumTerm.
            Assert.Equal(new[] { LoadDuration.Permanent, LoadDuration.MediumTerm }, uls.Select(c => c.Duration).ToArray());
            Assert.Equal(new[] { "G1", "G2", "Q Residential" }, uls[1].LoadNames);
        }
    }
}
