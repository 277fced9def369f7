using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CalvaRex.Drawer.Model.Validators
{
    /// <summary>
    /// Severity, in increasing order: the Compute tab runs the analysis below Warning (what the
    /// optimizer or the user must still settle).
    /// </summary>
    public enum MessageType
    {
        Normal,
        Warning,
        Error,
        Critic,
        UnknowError
    }

    /// <summary>
    /// Checks that every element can be read and analysed: a section and a non-degenerate
    /// geometry. ToString gives the report.
    /// </summary>
    public class ConsistencyValidator
    {
        private readonly StringBuilder report = new StringBuilder();

        public MessageType Validate(Project project)
        {
            report.Clear();
            foreach (var problem in GeometryValidatorProxy.Instance.GetProblems(project).Where(p => p.Level == MessageType.Critic))
                report.AppendLine($"{problem.Element.Name}: {problem.Message}");
            return report.Length > 0 ? MessageType.Error : MessageType.Normal;
        }

        public override string ToString() => report.ToString();
    }

    /// <summary>
    /// Whether a project can be optimized and analysed. The project's annotation gets each
    /// element's level and message and the worst level: Critic for what cannot be analysed, Error
    /// (with horizontal analysis) for a storey whose walls cannot take horizontal loads, Warning
    /// for what rests on nothing and for walls without the connections the optimizer chooses.
    /// </summary>
    public class OptimizerValidator
    {
        public bool HorizontalAnalysis { get; set; }

        public MessageType Validate(Project project)
        {
            var annotation = new Annotation();
            MessageType worst;
            try
            {
                var problems = GeometryValidatorProxy.Instance.GetProblems(project).ToList();
                problems.AddRange(project.Elements.OfType<Wall>().Where(w => w.TractionConnection == null || w.ShearConnection == null)
                    .Select(w => ((BaseElement)w, MessageType.Warning, "connections missing")));
                if (HorizontalAnalysis)
                    foreach (var storey in project.Elements.OfType<Wall>().GroupBy(w => Math.Round(w.Point1.Z / BaseElement.Tolerance)))
                        if (storey.Count() < 3 || !storey.Any(a => storey.Any(b => Math.Abs(Math.Sin(a.Angle - b.Angle)) > 0.17)))
                            problems.AddRange(storey.Select(w => ((BaseElement)w, MessageType.Error, "the storey's walls cannot take horizontal loads: fewer than 3, or all parallel")));
                foreach (var element in problems.GroupBy(p => p.Element))
                {
                    annotation.SetValue(element.Key, AnnotationPaths.ErrorLevel, element.Max(p => p.Level));
                    annotation.SetValue(element.Key, AnnotationPaths.Message, string.Join("; ", element.Select(p => p.Message)));
                }
                worst = problems.Select(p => p.Level).DefaultIfEmpty(MessageType.Normal).Max();
            }
            catch (Exception e)
            {
                annotation.SetValue(project, AnnotationPaths.Message, e.Message);
                worst = MessageType.UnknowError;
            }
            annotation.SetValue(project, AnnotationPaths.ErrorLevel, worst);
            project.Annotation = annotation;
            return worst;
        }
    }

    /// <summary>
    /// Holds the geometry checks of the model being edited, computed again when the project or its
    /// content (edited in place by the definitions) changed, or after ForceRecomputation.
    /// </summary>
    public class GeometryValidatorProxy
    {
        private Project checkedProject;
        private string checkedContent;
        private List<(BaseElement Element, MessageType Level, string Message)> problems;

        public static GeometryValidatorProxy Instance { get; } = new GeometryValidatorProxy();

        public void ForceRecomputation()
        {
            lock (this)
                checkedProject = null;
        }

        internal IEnumerable<(BaseElement Element, MessageType Level, string Message)> GetProblems(Project project)
        {
            lock (this)
            {
                var content = ModelCopy.ToJson(project);
                if (checkedProject != project || checkedContent != content)
                {
                    problems = Check(project).ToList();
                    checkedProject = project;
                    checkedContent = content;
                }
                return problems.ToList();
            }
        }

        private static IEnumerable<(BaseElement, MessageType, string)> Check(Project project)
        {
            var ground = project.Elements.Where(e => !(e is LoadArea || e is FloorLinearLoad)).Select(e => e.ZLevel).DefaultIfEmpty(0).Min();
            foreach (var element in project.Elements)
            {
                var error = element is Wall w ? (w.WallSection == null ? "section missing" : w.Length == 0 || w.Height <= 0 ? "zero length or height" : null)
                    : element is Pillar p ? (p.LinearSection == null ? "section missing" : p.Height <= 0 ? "top not above bottom" : null)
                    : element is Beam b ? (b.LinearSection == null ? "section missing" : b.Length == 0 ? "zero length" : null)
                    : element is Floor f ? (f.FloorSection == null ? "section missing" : f.Points.Count < 3 || f.GetFloorNormal().Z < 1e-3 ? "fewer than 3 points or vertical" : null)
                    : null;
                if (error != null)
                    yield return (element, MessageType.Critic, error);
                else if ((element is Wall || element is Pillar || element is Beam || element is Floor) && element.ZLevel > ground + BaseElement.Tolerance && element.TreeNodes[0].DownLinks.Count == 0)
                    yield return (element, MessageType.Warning, "rests on nothing");
            }
        }
    }
}
