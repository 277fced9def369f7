using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using CalvaRex.Drawer.Model.Algorithm.LoadsCombinations;
using CalvaRex.Drawer.Model.Validators;
using CalvaRex.Drawer.ViewModel.Reporting;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// The analysis of a view model's project: what to run, the last results (Annotation) and
    /// how they are shown. Besides the model's results, each element gets its ErrorLevel (Error
    /// when a check fails), its passed and failed checks (AnnotationPaths.Verifications and
    /// Failed, as *VerificationView values) and the values the views write, under the *InfoName
    /// names.
    /// </summary>
    public class AnalysisViewModel
    {
        private static readonly string[] Ultimate = { AnnotationPaths.UltimateCheck, AnnotationPaths.SeismicCheck, AnnotationPaths.FireCheck };
        private readonly DrawerViewModel owner;
        private string[] loadNames = new string[0];
        private int analysedHash;
        private Dictionary<string, LoadCombinationDescriptor[]> combinations = new Dictionary<string, LoadCombinationDescriptor[]>();

        public AnalysisViewModel(DrawerViewModel owner)
        {
            this.owner = owner;
            StaticVerifyCommand = new RelayCommand(p => Run(p as ParallelOptions ?? new ParallelOptions()), _ => !IsComputing);
            SelectedCombinationCategory.Changed = _ => ShowCombinations();
            SelectedDynamicMode.Changed = mode =>
            {
                // The combo box clears its choice while its list is replaced: nothing to show then.
                if (mode != null)
                    owner.Aspect = ViewAspect.DynamicMode;
            };
            SelectViewCommand = new RelayCommand(view =>
            {
                FieldsVisibility.Show((Enum)view);
                SelectedView.Value = (Enum)view;
                owner.Aspect = ViewAspect.VerificationColoring;
            });
        }

        public Property<bool> HasAnnotations { get; } = new Property<bool>(nameof(HasAnnotations));

        public Property<bool> AreAnnotationsUpToDate { get; } = new Property<bool>(nameof(AreAnnotationsUpToDate));

        public Property<bool> HasHorizontalAnalysis { get; } = new Property<bool>(nameof(HasHorizontalAnalysis));

        /// <summary>
        /// Horizontal loads by the lateral force method.
        /// </summary>
        public Property<bool> ExecuteStaticAnalysis { get; } = new Property<bool>(nameof(ExecuteStaticAnalysis));

        /// <summary>
        /// Horizontal loads by the modes of the storeys; it takes precedence over the static one.
        /// </summary>
        public Property<bool> ExecuteMultiModalAnalysis { get; } = new Property<bool>(nameof(ExecuteMultiModalAnalysis));

        public Property<bool> ExecuteFireAnalysis { get; } = new Property<bool>(nameof(ExecuteFireAnalysis));

        /// <summary>
        /// Runs the analysis; the parameter, ParallelOptions or null, carries the cancellation.
        /// </summary>
        public ICommand StaticVerifyCommand { get; }

        public bool IsComputing { get; private set; }

        public Property<AnalysisCategoryView> View { get; } = new Property<AnalysisCategoryView>(nameof(View), AnalysisCategoryView.Forces);

        /// <summary>
        /// The modes the dynamic analysis tab lists.
        /// </summary>
        public Property<IEnumerable<DynamicMode>> DynamicModes { get; } = new Property<IEnumerable<DynamicMode>>(nameof(DynamicModes), new DynamicMode[0]);

        /// <summary>
        /// The mode the dynamic tab shows; choosing one (or the tab asking for it again) shows its
        /// shape (ViewAspect.DynamicMode).
        /// </summary>
        public Property<DynamicMode> SelectedDynamicMode { get; } = new Property<DynamicMode>(nameof(SelectedDynamicMode));

        /// <summary>
        /// The *LoadsView or *VerificationView the Verification tab selected; null for none.
        /// </summary>
        public Property<Enum> SelectedView { get; } = new Property<Enum>(nameof(SelectedView));

        /// <summary>
        /// Selects the view, its parameter, and shows the elements coloured by it.
        /// </summary>
        public ICommand SelectViewCommand { get; }

        /// <summary>
        /// The fields of the selected view.
        /// </summary>
        public AnalysisFieldsVisibilityManager FieldsVisibility { get; } = new AnalysisFieldsVisibilityManager();

        /// <summary>
        /// Each category label and whether all its checks passed; null when it was not computed.
        /// </summary>
        public Property<IEnumerable<Tuple<string, bool?>>> CombinationCategories { get; } =
            new Property<IEnumerable<Tuple<string, bool?>>>(nameof(CombinationCategories), new Tuple<string, bool?>[0]);

        /// <summary>
        /// A category label, or Strings.Envelopes for the worst of all.
        /// </summary>
        public Property<string> SelectedCombinationCategory { get; } = new Property<string>(nameof(SelectedCombinationCategory), Strings.Envelopes);

        /// <summary>
        /// The combinations of the selected category, all of them for the envelopes.
        /// </summary>
        public Property<IEnumerable<LoadCombinationDescriptor>> Combinations { get; } =
            new Property<IEnumerable<LoadCombinationDescriptor>>(nameof(Combinations), new LoadCombinationDescriptor[0]);

        public Annotation Annotation { get; private set; }

        /// <summary>
        /// The loads of the combinations, in the order of their coefficients.
        /// </summary>
        public string[] GetLoadNames() => loadNames;

        /// <summary>
        /// Shows the results again, coloured by their checks.
        /// </summary>
        public void RestoreView()
        {
            owner.Aspect = ViewAspect.VerificationColoring;
            View.ForcePropertyChanged();
        }

        /// <summary>
        /// After opening a file: results are not stored with the project, so the analysis starts
        /// empty and the project's own annotation (its validation) is made again.
        /// </summary>
        public void ReloadAnalysisAnnotation()
        {
            Annotation = null;
            combinations = new Dictionary<string, LoadCombinationDescriptor[]>();
            ShowCombinations();
            HasAnnotations.ProgramSet(false);
            AreAnnotationsUpToDate.ProgramSet(false);
            new OptimizerValidator { HorizontalAnalysis = DrawerViewModel.HorizontalAnalysis }.Validate(owner.ModelProject);
        }

        /// <summary>
        /// The results stay up to date while the project's content is the one analysed.
        /// </summary>
        internal void CheckUpToDate() => AreAnnotationsUpToDate.ProgramSet(HasAnnotations.Value && owner.GetHashCode() == analysedHash);

        private void Run(ParallelOptions options)
        {
            IsComputing = true;
            try
            {
                var method = ExecuteMultiModalAnalysis.Value ? SeismicMethod.MultiModal : ExecuteStaticAnalysis.Value ? SeismicMethod.LateralForce : SeismicMethod.None;
                var analysis = new StructuralAnalysis(owner.ModelProject, method, ExecuteFireAnalysis.Value);
                analysis.Run(options);
                var failed = new ConcurrentDictionary<string, bool>();
                Parallel.ForEach(owner.ModelProject.Elements, options, e => WriteChecks(analysis, e, failed));
                analysis.Annotation.SetValue(owner.ModelProject, AnnotationPaths.ErrorLevel, failed.IsEmpty ? MessageType.Normal : MessageType.Error);

                Annotation = analysis.Annotation;
                loadNames = analysis.LoadNames;
                combinations = analysis.Combinations;
                ShowCombinations();
                DynamicModes.ProgramSet(analysis.Modes);
                SelectedDynamicMode.ProgramSet(analysis.Modes.FirstOrDefault(), false);
                // Envelopes, the worst of all categories, stays selectable beside them.
                CombinationCategories.ProgramSet(new[] { Tuple.Create(Strings.Envelopes, (bool?)null) }.Concat(AnnotationPaths.Categories
                    .Select(c => Tuple.Create(c, analysis.Combinations.ContainsKey(c) ? !failed.ContainsKey(c) : (bool?)null))).ToList());
                HasHorizontalAnalysis.ProgramSet(method != SeismicMethod.None);
                HasAnnotations.ProgramSet(true);
                analysedHash = owner.GetHashCode();
                AreAnnotationsUpToDate.ProgramSet(true);
            }
            finally
            {
                IsComputing = false;
            }
        }

        private void ShowCombinations() => Combinations.ProgramSet(combinations
            .Where(c => c.Key == SelectedCombinationCategory.Value || SelectedCombinationCategory.Value == Strings.Envelopes).SelectMany(c => c.Value).ToList());

        private static IEnumerable<(string Category, LoadCombinationDescriptor Combination, T Info)> Results<T>(StructuralAnalysis analysis, BaseElement element) =>
            analysis.Combinations.SelectMany(c => c.Value.Select(d => (c.Key, d, analysis.Annotation.GetValue<ConcurrentDictionary<string, T>>(element, c.Key)[d.Name])));

        /// <summary>
        /// Share of a combination's horizontal loads along the axis ("x" or "y").
        /// </summary>
        private static double Along(LoadCombinationDescriptor d, string axis) =>
            d.LoadNames.Select((n, i) => n == "E" + axis || n == "W" + axis ? Math.Abs(d.Coefficients[i]) : 0).Sum();

        private static double Max<T>(IEnumerable<T> items, Func<T, double> value) => items.Select(value).DefaultIfEmpty(0).Max();

        /// <summary>
        /// Checks of one element: ultimate, seismic and fire combinations give the usage ratios
        /// (passed at most 1); characteristic ones the instantaneous deflection, and with the
        /// quasi-permanent ones the final deflection u_char + kdef u_qp.
        /// </summary>
        private static void WriteChecks(StructuralAnalysis analysis, BaseElement element, ConcurrentDictionary<string, bool> failed)
        {
            var annotation = analysis.Annotation;
            var values = new Dictionary<Enum, double>();
            var passed = new List<Enum>();
            var failedViews = new List<Enum>();
            var failedIn = new List<string>();
            void Check(Enum view, IEnumerable<string> failing)
            {
                var categories = failing.ToList();
                (categories.Count == 0 ? passed : failedViews).Add(view);
                failedIn.AddRange(categories);
            }

            IEnumerable<string> Failing<T>(IEnumerable<(string Category, LoadCombinationDescriptor, T Info)> results, Func<T, double> ratio) =>
                results.Where(r => !(ratio(r.Info) <= 1)).Select(r => r.Category);

            if (element is Wall wall)
            {
                var results = Results<WallInfo>(analysis, wall).Where(r => Ultimate.Contains(r.Category)).ToList();
                double Ratio(WallInfo i) => new[] { i.TractionRatio, i.ShearRatio, i.CompressionRatio, i.BucklingRatio }.Max();
                var loadsPerMetre = results.Select(r => r.Info.Sollecitations.PunctualAxialLoad.Select(p => p / (wall.Length / r.Info.Sollecitations.PunctualAxialLoad.Length)).ToArray()).ToList();
                var x = results.Where(r => Along(r.Combination, "x") > Along(r.Combination, "y")).ToList();
                var y = results.Where(r => Along(r.Combination, "y") > Along(r.Combination, "x")).ToList();
                var shortTerm = results.Where(r => r.Combination.Duration >= LoadDuration.ShortTerm).ToList();
                var longTerm = results.Where(r => r.Combination.Duration < LoadDuration.ShortTerm).ToList();
                if (x.Count > 0)
                    Check(VerificationView.XCombination, Failing(x, Ratio));
                if (y.Count > 0)
                    Check(VerificationView.YCombination, Failing(y, Ratio));
                Check(VerificationView.ConsumedInstantaneous, Failing(shortTerm, Ratio));
                Check(VerificationView.ConsumedLongTerm, Failing(longTerm, Ratio));
                values[WallInfoName.Combined] = Max(results, r => Ratio(r.Info));
                values[WallInfoName.Flange] = Max(results, r => r.Info.Sollecitations.PunctualAxialLoad.Sum() / 2 + r.Info.Sollecitations.TotalMomentumOnPlaneAbs / wall.Length);
                values[WallInfoName.AmountX] = Max(x, r => r.Info.Sollecitations.TotalShearOnPlaneAbs);
                values[WallInfoName.AmountY] = Max(y, r => r.Info.Sollecitations.TotalShearOnPlaneAbs);
                values[WallInfoName.Instantaneous] = Max(shortTerm, r => Ratio(r.Info));
                values[WallInfoName.AmountZ] = Max(results, r => r.Info.Traction);
                values[WallInfoName.Self] = StructuralAnalysis.SelfWeight(wall);
                values[WallInfoName.LoadAvg] = Max(loadsPerMetre, l => l.Average());
                values[WallInfoName.LoadMax] = Max(loadsPerMetre, l => l.Max());
                values[WallInfoName.LoadMin] = loadsPerMetre.Select(l => l.Min()).DefaultIfEmpty(0).Min();
                values[WallInfoName.Load] = Max(results, r => r.Info.Sollecitations.PunctualAxialLoad.Sum());
                values[WallInfoName.QvVer0] = Max(shortTerm, r => r.Info.CompressionRatio);
                values[WallInfoName.QvVer1] = Max(longTerm, r => r.Info.CompressionRatio);
                values[WallInfoName.QvVerPercent] = 100 * Max(results, r => r.Info.CompressionRatio);
                values[WallInfoName.PillarLoad] = values[WallInfoName.LoadMax] * ((wall.WallSection as WallSectionFramework)?.Framework?.AvgInter / 1000 ?? 1);
                values[WallInfoName.PillarCheck] = Max(results, r => r.Info.CompressionRatio);
                values[WallInfoName.PillarBuckling] = Max(results, r => r.Info.BucklingRatio);
                values[WallInfoName.Verification] = failedIn.Count == 0 ? 1 : 0;
            }
            else if (element is Pillar pillar)
            {
                var results = Results<PillarInfo>(analysis, pillar).Where(r => Ultimate.Contains(r.Category)).ToList();
                Check(PillarVerificationView.Vertical, Failing(results, i => i.CompressionRatio));
                Check(PillarVerificationView.Buckling, Failing(results, i => i.BucklingRatio));
                values[WallInfoName.PillarLoad] = Max(results, r => r.Info.Sollecitations.PunctualAxialLoad[0]);
            }
            else if (element is Beam || element is Floor)
            {
                var results = element is Beam ? Results<BendingInfo>(analysis, element).ToList() : Results<FloorInfo>(analysis, element).Select(r => (r.Category, r.Combination, Info: (BendingInfo)r.Info)).ToList();
                var ultimate = results.Where(r => Ultimate.Contains(r.Category)).ToList();
                var limits = (element as Beam)?.DeformationLimits ?? (element as Floor)?.DeformationLimits ?? new DeformationLimits();
                var instant = Max(results.Where(r => r.Category == AnnotationPaths.CharacteristicCheck), r => r.Info.RelativeDeflection) * limits.Instantaneous;
                var final = (Max(results.Where(r => r.Category == AnnotationPaths.CharacteristicCheck), r => r.Info.RelativeDeflection)
                    + StructuralAnalysis.Kdef * Max(results.Where(r => r.Category == AnnotationPaths.QuasiPermanentCheck), r => r.Info.RelativeDeflection)) * limits.Final;
                var combined = Max(ultimate, r => Math.Max(r.Info.BendingRatio, r.Info.ShearRatio));
                var instantFailing = instant <= 1 ? new string[0] : new[] { AnnotationPaths.CharacteristicCheck };
                var finalFailing = final <= 1 ? new string[0] : new[] { AnnotationPaths.QuasiPermanentCheck };
                if (element is Beam beam)
                {
                    Check(BeamVerificationView.Combination, Failing(ultimate, i => Math.Max(i.BendingRatio, i.ShearRatio)));
                    Check(BeamVerificationView.Instantaneous, instantFailing);
                    Check(BeamVerificationView.Longterm, finalFailing);
                    values[BeamInfoName.Q] = Max(ultimate, r => r.Info.LineLoad);
                    values[BeamInfoName.self] = StructuralAnalysis.SelfWeight(beam) / beam.Length;
                    values[BeamInfoName.Qavg] = ultimate.Select(r => r.Info.LineLoad).DefaultIfEmpty(0).Average();
                    values[BeamInfoName.QvVer0] = values[BeamInfoName.InstatneousBeam] = instant;
                    values[BeamInfoName.QvVer1] = values[BeamInfoName.LongTermDeflectionBeam] = final;
                    values[BeamInfoName.QvVerPercent] = 100 * Math.Max(instant, final);
                    values[BeamInfoName.CombinedBeam] = combined;
                    values[BeamInfoName.Verification] = failedIn.Count == 0 ? 1 : 0;
                }
                else
                {
                    var floor = (Floor)element;
                    Check(FloorVerificationView.Combination, Failing(ultimate, i => i.BendingRatio));
                    Check(FloorVerificationView.Shear, Failing(ultimate, i => i.ShearRatio));
                    Check(FloorVerificationView.Instantaneous, instantFailing);
                    Check(FloorVerificationView.Longterm, finalFailing);
                    if (annotation.TryGetValue(floor, out VibrationInfo vibration, AnnotationPaths.VibrationCheck))
                        Check(FloorVerificationView.Vibration, vibration.Ratio <= 1 ? new string[0] : new[] { AnnotationPaths.VibrationCheck });
                    var load = StructuralAnalysis.LoadsOf(floor);
                    values[FloorInfoName.Pressure] = Max(ultimate, r => r.Info.LineLoad);
                    values[FloorInfoName.Q] = load.Variable;
                    values[FloorInfoName.Qavg] = ultimate.Select(r => r.Info.LineLoad).DefaultIfEmpty(0).Average();
                    values[FloorInfoName.Loads] = load.Permanent + values[FloorInfoName.Q];
                    values[FloorInfoName.Combined] = combined;
                    values[FloorInfoName.Instantaneous] = instant;
                    values[FloorInfoName.LongTermDeflection] = final;
                    values[FloorInfoName.Shear] = Max(ultimate, r => r.Info.ShearRatio);
                    values[FloorInfoName.Verification] = failedIn.Count == 0 ? 1 : 0;
                }
            }
            else
                return;

            // The views that are no single check (a wall's combined ratio, flange, list, the
            // unverified elements) pass when all of the element's checks pass, and fail otherwise.
            (failedIn.Count == 0 ? passed : failedViews).AddRange(element is Wall ? new Enum[] { VerificationView.Symbol2, VerificationView.Symbol3, VerificationView.VerificationList, VerificationView.Unverified }
                    : element is Beam ? new Enum[] { BeamVerificationView.Unverified } : element is Floor ? new Enum[] { FloorVerificationView.Unverified } : new Enum[0]);
            foreach (var value in values)
                annotation.SetValue(element, value.Key.ToString(), value.Value);
            object Typed(List<Enum> views) => element is Wall ? (object)views.Cast<VerificationView>().ToArray()
                : element is Pillar ? views.Cast<PillarVerificationView>().ToArray() : element is Beam ? (object)views.Cast<BeamVerificationView>().ToArray() : views.Cast<FloorVerificationView>().ToArray();
            annotation.SetValue(element, AnnotationPaths.Verifications, Typed(passed));
            annotation.SetValue(element, AnnotationPaths.Failed, Typed(failedViews));
            annotation.SetValue(element, AnnotationPaths.ErrorLevel, failedIn.Count == 0 ? MessageType.Normal : MessageType.Error);
            failedIn.ForEach(c => failed[c] = true);
        }
    }
}
