using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace CalvaRex.Drawer.Model.Data
{
    /// <summary>
    /// The catalogue data, read once from the embedded Catalogue.json.
    /// </summary>
    public class DataRoot
    {
        private static readonly Lazy<DataRoot> instance = new Lazy<DataRoot>(() =>
        {
            using (var reader = new StreamReader(typeof(DataRoot).Assembly.GetManifestResourceStream("CalvaRex.Drawer.Model.Data.Catalogue.json")))
                return JsonConvert.DeserializeObject<DataRoot>(reader.ReadToEnd(), Serializer.Settings);
        });

        public static DataRoot Instance => instance.Value;

        /// <summary>
        /// Default sections and connections of new elements.
        /// </summary>
        public Templates Templates { get; set; }

        public AtmosphericInfo AtmosphericInfo { get; set; }
    }

    public class Templates
    {
        public List<WallSection> WallSections { get; set; }

        public List<FloorSection> FloorSections { get; set; }

        public List<LinearSection> LinearSections { get; set; }

        public List<TractionConnection> TractionConnections { get; set; }

        public List<ShearConnection> ShearConnections { get; set; }
    }

    public class AtmosphericInfo
    {
        /// <summary>
        /// Bounds of the wind exposure bands: distances from the coast (km), then altitudes (m).
        /// </summary>
        public double[] CoastDistances { get; set; }
    }
}
