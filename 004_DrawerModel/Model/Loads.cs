using System.Collections.Generic;
using System.Linq;
using CalvaRex.Drawer.Model.Algorithm.LoadsCombinations;

namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// Use of a floor (EN 1991-1-1 categories); a roof's variable load is the snow.
    /// </summary>
    public enum LoadCategory
    {
        Residential,
        Office,
        Congregation,
        Shopping,
        Storage,
        Snow
    }

}

namespace CalvaRex.Drawer.Model.Algorithm.LoadsCombinations
{
    /// <summary>
    /// EN 1995 load-duration classes, longest first.
    /// </summary>
    public enum LoadDuration
    {
        Permanent,
        LongTerm,
        MediumTerm,
        ShortTerm,
        Instantaneous
    }

    public enum LoadKind
    {
        Permanent,
        Variable,
        /// <summary>
        /// Horizontal variable load; two wind loads never act together.
        /// </summary>
        Wind,
        Seismic
    }

    /// <summary>
    /// A load of the project as the combinations see it: no geometry, only its kind, duration and
    /// combination factors ψ0, ψ1, ψ2.
    /// </summary>
    public class LoadCase
    {
        public LoadCase(string name, LoadKind kind, LoadDuration duration, double psi0 = 1, double psi1 = 1, double psi2 = 1)
        {
            Name = name;
            Kind = kind;
            Duration = duration;
            Psi0 = psi0;
            Psi1 = psi1;
            Psi2 = psi2;
        }

        public string Name { get; }

        public LoadKind Kind { get; }

        public LoadDuration Duration { get; }

        public double Psi0 { get; }

        public double Psi1 { get; }

        public double Psi2 { get; }

        /// <summary>
        /// EN 1990 Table A1.1 factors and EN 1995 durations of the floor categories.
        /// </summary>
        public static LoadCase Of(LoadCategory category)
        {
            switch (category)
            {
                case LoadCategory.Residential:
                case LoadCategory.Office: return new LoadCase("Q " + category, LoadKind.Variable, LoadDuration.MediumTerm, 0.7, 0.5, 0.3);
                case LoadCategory.Congregation:
                case LoadCategory.Shopping: return new LoadCase("Q " + category, LoadKind.Variable, LoadDuration.MediumTerm, 0.7, 0.7, 0.6);
                case LoadCategory.Storage: return new LoadCase("Q " + category, LoadKind.Variable, LoadDuration.LongTerm, 1, 0.9, 0.8);
                default: return new LoadCase(category.ToString(), LoadKind.Variable, LoadDuration.ShortTerm, 0.5, 0.2, 0);
            }
        }

        public static LoadCase Wind(string name) => new LoadCase(name, LoadKind.Wind, LoadDuration.Instantaneous, 0.6, 0.2, 0);
    }

    /// <summary>
    /// The EN 1990 combinations of a set of loads, by category (the AnnotationPaths labels):
    /// ultimate (6.10) γG G + γQ Q1 + γQ ψ0 Qi, and 1.0 G + γQ W when wind leads;
    /// characteristic (6.14b) G + Q1 + ψ0 Qi; quasi-permanent (6.16b) G + ψ2 Qi;
    /// seismic (6.12b) G + ψ2 Qi + E, E = ±Ex ± 0.3 Ey or ±0.3 Ex ± Ey;
    /// fire (6.11b) G + ψ1 Q1 + ψ2 Qi. At most one wind load acts in a combination.
    /// </summary>
    public static class CombinationRules
    {
        public static Dictionary<string, LoadCombinationDescriptor[]> Build(IList<LoadCase> loads, double gammaG, double gammaQ, bool fire)
        {
            var names = loads.Select(l => l.Name).ToArray();
            var verticals = loads.Where(l => l.Kind == LoadKind.Variable).ToList();
            var winds = loads.Where(l => l.Kind == LoadKind.Wind).ToList();
            var seismic = loads.Where(l => l.Kind == LoadKind.Seismic).ToList();
            var sets = winds.Count == 0 ? new[] { verticals } : winds.Select(w => verticals.Concat(new[] { w }).ToList()).ToArray();

            double[] Combination(double g, IEnumerable<(LoadCase Load, double Factor)> variables)
            {
                var c = loads.Select(l => l.Kind == LoadKind.Permanent ? g : 0).ToArray();
                foreach (var (load, factor) in variables)
                    c[loads.IndexOf(load)] += factor;
                return c;
            }

            IEnumerable<double[]> Leading(double g, double q, bool favourable) => new[] { Combination(g, new (LoadCase, double)[0]) }
                .Concat(sets.SelectMany(set => set.Select(lead => Combination(g, set.Select(l => (l, l == lead ? q : q * l.Psi0))))
                    .Concat(set.Where(l => favourable && l.Kind == LoadKind.Wind).Select(w => Combination(1, new[] { (w, q) })))));

            var quasiPermanent = Combination(1, verticals.Select(l => (l, l.Psi2)).ToList());
            var result = new Dictionary<string, IEnumerable<double[]>>
            {
                [AnnotationPaths.UltimateCheck] = Leading(gammaG, gammaQ, true),
                [AnnotationPaths.CharacteristicCheck] = Leading(1, 1, false),
                [AnnotationPaths.QuasiPermanentCheck] = new[] { quasiPermanent }
            };
            if (seismic.Count == 2)
                result[AnnotationPaths.SeismicCheck] = new[] { (1.0, 0.3), (1.0, -0.3), (0.3, 1.0), (-0.3, 1.0) }
                    .Select(e => quasiPermanent.Select((c, i) => i == loads.IndexOf(seismic[0]) ? e.Item1 : i == loads.IndexOf(seismic[1]) ? e.Item2 : c).ToArray());
            if (fire)
                result[AnnotationPaths.FireCheck] = verticals.Count == 0 ? new[] { quasiPermanent }
                    : verticals.Select(lead => Combination(1, verticals.Select(l => (l, l == lead ? l.Psi1 : l.Psi2))));

            var prefixes = new Dictionary<string, string>
            {
                [AnnotationPaths.UltimateCheck] = "ULS", [AnnotationPaths.CharacteristicCheck] = "CHR", [AnnotationPaths.QuasiPermanentCheck] = "QP",
                [AnnotationPaths.SeismicCheck] = "EQ", [AnnotationPaths.FireCheck] = "FIRE"
            };
            return result.ToDictionary(r => r.Key, r => r.Value
                .GroupBy(c => string.Join(";", c.Select(v => v.ToString("R")))).Select(g => g.First())
                .Select((c, i) => new LoadCombinationDescriptor
                {
                    Name = prefixes[r.Key] + (i + 1),
                    SortingIndex = i,
                    LoadNames = names,
                    Coefficients = c,
                    Duration = loads.Where((l, j) => c[j] != 0).Select(l => l.Duration).DefaultIfEmpty(LoadDuration.Permanent).Max()
                }).ToArray());
        }
    }
}
