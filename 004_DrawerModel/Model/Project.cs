using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Newtonsoft.Json;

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

        /// <summary>
        /// The storeys of the last analysis; not part of the project's content.
        /// </summary>
        [JsonIgnore]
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
        /// The site's altitude, metres above sea level.
        /// </summary>
        public double Altitude { get; set; }

        /// <summary>
        /// The site's NTC 2018 inputs: wind zone 1 to 9, snow zone (0 I-Alpine, 1 I-Mediterranean,
        /// 2 II, 3 III), distance from the coast (km) and height of the building (m).
        /// </summary>
        public int WindZone { get; set; } = 3;

        public int SnowZone { get; set; } = 2;

        public RoughnessClass Roughness { get; set; } = RoughnessClass.B;

        public double CoastDistance { get; set; } = 50;

        public double BuildingHeight { get; set; } = 10;

        /// <summary>
        /// True when the loads come from the site (geolocalized) rather than from the user.
        /// </summary>
        public bool AutomaticLoads { get; set; }

        /// <summary>
        /// EN 1990 partial factors of the permanent and variable loads.
        /// </summary>
        public double GammaG { get; set; } = 1.35;

        public double GammaQ { get; set; } = 1.5;

        /// <summary>
        /// Net wind pressure on the facades, kN/m²; 0 leaves the wind out.
        /// </summary>
        public double WindPressure { get; set; } = 0.8;

        /// <summary>
        /// Snow on the roofs, kN/m² on plan.
        /// </summary>
        public double SnowLoad { get; set; } = 1.2;

        /// <summary>
        /// Fire resistance the elements must keep, minutes.
        /// </summary>
        public double FireResistance { get; set; } = 30;

        /// <summary>
        /// Wind pressure and snow load from the site; the roof takes 0.8 of the ground snow
        /// (NTC 2018 §3.4.3: slopes up to 30°, CE = Ct = 1).
        /// </summary>
        public void SetSiteLoads()
        {
            var category = SiteLoads.WindExposureCategory(WindZone, Roughness, CoastDistance, Altitude, Data.DataRoot.Instance.AtmosphericInfo.CoastDistances);
            WindPressure = SiteLoads.WindPressure(WindZone, category, Altitude, BuildingHeight);
            SnowLoad = 0.8 * SiteLoads.GroundSnowLoad(SnowZone, Altitude);
        }
    }

    /// <summary>
    /// EN 1998-1 ground types.
    /// </summary>
    public enum SoilCategory { A, B, C, D, E }

    public class SeismicInfo
    {
        public int UsageClass { get; set; } = 2;

        public double? AttenuationSLO { get; set; }

        public double? AttenuationSLD { get; set; }

        public double? AttenuationSLV { get; set; }

        /// <summary>
        /// Reference peak ground acceleration, in g; 0 leaves the earthquake out.
        /// </summary>
        public double Ag { get; set; } = 0.15;

        public SoilCategory Soil { get; set; } = SoilCategory.B;

        public double BehaviourFactor { get; set; } = 2;
    }

    /// <summary>
    /// The storeys of the seismic analysis.
    /// </summary>
    public class SeismicModel
    {
        public List<Level> Levels { get; } = new List<Level>();
    }

    /// <summary>
    /// A storey: its walls and the floors they carry, which move together about the centroid of
    /// the storey's seismic mass.
    /// </summary>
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
    /// Analysis and validation results, stored by key (the project or an element) and path.
    /// </summary>
    public class Annotation
    {
        private readonly ConcurrentDictionary<Tuple<object, string>, object> values = new ConcurrentDictionary<Tuple<object, string>, object>();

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

        public void SetValue(object element, string path, object value) => values[Tuple.Create(element, path)] = value;
    }

    public static class AnnotationPaths
    {
        /// <summary>
        /// A Validators.MessageType: the element's, or the project's worst.
        /// </summary>
        public const string ErrorLevel = "ErrorLevel";

        /// <summary>
        /// The text of the element's problems.
        /// </summary>
        public const string Message = "Message";

        /// <summary>
        /// The checks an element passed, as the view model's *VerificationView values.
        /// </summary>
        public const string Verifications = "Verifications";

        /// <summary>
        /// The checks an element failed, as Verifications; a check in neither was not made.
        /// </summary>
        public const string Failed = "Failed";

        /// <summary>
        /// Under a floor, its VibrationInfo.
        /// </summary>
        public const string VibrationCheck = "VibrationCheck";

        /// <summary>
        /// Combination categories: under the project, its LoadCombinationDescriptors; under a wall,
        /// pillar, beam or floor, its WallInfo, PillarInfo, BeamInfo or FloorInfo by combination name.
        /// </summary>
        public const string UltimateCheck = "UltimateCheck";

        public const string CharacteristicCheck = "CharacteristicCheck";

        public const string QuasiPermanentCheck = "QuasiPermanentCheck";

        public const string SeismicCheck = "SeismicCheck";

        public const string FireCheck = "FireCheck";

        public static readonly string[] Categories = { UltimateCheck, CharacteristicCheck, QuasiPermanentCheck, SeismicCheck, FireCheck };
    }

    public enum WallLoadsView { Unselected, Avg, Max, Min, Sum, QvVer0, QvVer1, QvVerPercent }

    public enum PillarLoadsView { Unselected }

    public enum FloorLoadsView { Unselected, Q, Qavg, Max, Min, Avg, Sum }

    public enum BeamLoadsView { Unselected, Q, Qavg, QvVer0, QvVer1, QvVerPercent }
}
