using System.Text;

namespace CalvaRex.Drawer.Model.Validators
{
    /// <summary>
    /// Severity, in increasing order.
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
    /// Checks that every element has what the program reads: a section, connections and a
    /// non-degenerate geometry. ToString gives the report.
    /// </summary>
    public class ConsistencyValidator
    {
        private readonly StringBuilder report = new StringBuilder();

        public MessageType Validate(Project project)
        {
            report.Clear();
            foreach (var element in project.Elements)
            {
                var error = element is Wall w ? (w.WallSection == null || w.TractionConnection == null || w.ShearConnection == null ? "section or connection missing" : w.Length == 0 ? "zero length" : null)
                    : element is Pillar p ? (p.LinearSection == null ? "section missing" : p.Height <= 0 ? "top not above bottom" : null)
                    : element is Beam b ? (b.LinearSection == null ? "section missing" : b.Length == 0 ? "zero length" : null)
                    : element is Floor f ? (f.FloorSection == null ? "section missing" : f.Points.Count < 3 ? "fewer than 3 points" : null)
                    : null;
                if (error != null)
                    report.AppendLine($"{element.Name}: {error}");
            }
            return report.Length > 0 ? MessageType.Error : MessageType.Normal;
        }

        public override string ToString() => report.ToString();
    }

    /// <summary>
    /// Whether a project can be optimized.
    /// </summary>
    public class OptimizerValidator
    {
        public bool HorizontalAnalysis { get; set; }

        public MessageType Validate(Project project) => new ConsistencyValidator().Validate(project);
    }

    /// <summary>
    /// Holds the geometry checks of the model being edited.
    /// </summary>
    public class GeometryValidatorProxy
    {
        public static GeometryValidatorProxy Instance { get; } = new GeometryValidatorProxy();

        public void ForceRecomputation()
        {
        }
    }
}
