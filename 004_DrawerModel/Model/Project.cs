using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// The building model: its elements and the project data.
    /// </summary>
    public class Project
    {
        /// <summary>
        /// Version of the project files this program writes; newer files are refused.
        /// </summary>
        public static int FileCurrentVersion => 1;

        public int FileVersion { get; set; } = FileCurrentVersion;

        public List<BaseElement> Elements { get; } = new List<BaseElement>();

        public ProjectInfo ProjectInfo { get; set; } = new ProjectInfo();

        public NormAndCoefficients NormAndCoefficients { get; set; } = new NormAndCoefficients();

        public SeismicInfo SeismicInfo { get; set; } = new SeismicInfo();

        public SeismicModel SeismicModel { get; } = new SeismicModel();

        /// <summary>
        /// Results of the last analysis.
        /// </summary>
        public Annotation Annotation { get; set; }

        public NameHelper NameHelper => new NameHelper(this);

        /// <summary>
        /// Visits the project, then each element.
        /// </summary>
        public void Accept(IModelVisitor visitor)
        {
            visitor.Visit(this);
            foreach (var element in Elements)
                element.Accept(visitor);
        }
    }

    public class ProjectInfo
    {
        public string Customer { get; set; }

        public string BuildingCompany { get; set; }
    }

    public class NormAndCoefficients
    {
        /// <summary>
        /// The site: degrees and metres above sea level.
        /// </summary>
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        /// <summary>
        /// True when the loads come from the site (geolocalized) rather than from the user.
        /// </summary>
        public bool AutomaticLoads { get; set; }
    }

    public class SeismicInfo
    {
        public int UsageClass { get; set; } = 2;

        public double? AttenuationSLO { get; set; }

        public double? AttenuationSLD { get; set; }

        public double? AttenuationSLV { get; set; }
    }

    /// <summary>
    /// The storeys of the seismic analysis.
    /// </summary>
    public class SeismicModel
    {
        public List<Level> Levels { get; } = new List<Level>();
    }

    public class Level
    {
        public List<Wall> Walls { get; } = new List<Wall>();

        public List<Floor> Floors { get; } = new List<Floor>();

        public Centroid Centroid { get; set; }
    }

    public class Centroid
    {
        public Point3D Point { get; set; }
    }

    /// <summary>
    /// Names the elements by kind and order: W1, W2..., P1..., B1..., F1...
    /// </summary>
    public class NameHelper
    {
        private static readonly Dictionary<Type, string> prefixes = new Dictionary<Type, string>
        {
            { typeof(Wall), "W" }, { typeof(Pillar), "P" }, { typeof(Beam), "B" }, { typeof(Floor), "F" },
            { typeof(Foundation), "FD" }, { typeof(LoadArea), "LA" }, { typeof(FloorLinearLoad), "LL" }
        };

        private readonly Project project;

        public NameHelper(Project project)
        {
            this.project = project;
        }

        /// <summary>
        /// Renames every element, hidden ones included.
        /// </summary>
        public void RenameAllElement()
        {
            foreach (var group in project.Elements.GroupBy(e => e.GetType()))
            {
                int i = 1;
                foreach (var element in group)
                    element.Name = prefixes[group.Key] + i++;
            }
        }
    }

    /// <summary>
    /// Analysis results stored by element and path.
    /// </summary>
    public class Annotation
    {
        private readonly Dictionary<Tuple<object, string>, object> values = new Dictionary<Tuple<object, string>, object>();

        public bool TryGetValue<T>(object element, out T value, string path)
        {
            var found = values.TryGetValue(Tuple.Create(element, path), out var stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }

        /// <summary>
        /// The element's results by path.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> GetValues(object element) =>
            values.Where(v => Equals(v.Key.Item1, element)).Select(v => new KeyValuePair<string, object>(v.Key.Item2, v.Value));

        public T GetValue<T>(object element, string path) => (T)values[Tuple.Create(element, path)];
    }

    public static class AnnotationPaths
    {
        /// <summary>
        /// The project's worst verification level, a Validators.MessageType.
        /// </summary>
        public const string ErrorLevel = "ErrorLevel";
    }

    public enum WallLoadsView { Unselected, Avg, Max, Min, Sum, QvVer0, QvVer1, QvVerPercent }

    public enum PillarLoadsView { Unselected }

    public enum FloorLoadsView { Unselected, Q, Qavg, Max, Min, Avg, Sum }

    public enum BeamLoadsView { Unselected, Q, Qavg, QvVer0, QvVer1, QvVerPercent }
}
