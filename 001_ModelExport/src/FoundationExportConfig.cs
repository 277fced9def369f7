/*
 * Holds the options the foundation exporters read: the output folder, the factor that scales
 * exported coordinates, text height and point size, and the combination categories written to
 * combinations.csv.
 */
using System.Collections.Generic;

namespace ModelExport
{
    public class FoundationExportConfig
    {
        public string OutputPath { get; set; }

        public bool OneNodePerElement { get; set; }

        public bool ExportNonFoundationElements { get; set; }

        public bool ExportFoundationElements { get; set; } = true;

        public double NodeSpacing { get; set; } = 0.25;

        /// <summary>
        /// Multiplies every exported coordinate after the origin shift, and also scales the DXF
        /// text height and point size.
        /// </summary>
        public double DistanceFactor { get; set; } = 1;

        public double ForceFactor { get; set; } = 1;

        public double MomentumFactor { get; set; } = 1;

        public string DistanceFactorLabel { get; set; }

        public string ForceFactorLabel { get; set; }

        public string MomentumFactorLabel { get; set; }

        public List<CombinationEntry> CombinationCategories { get; set; } = new List<CombinationEntry>();
    }

    public class CombinationEntry
    {
        /// <summary>
        /// Picks which annotated combinations are read and, with "Check" removed, fills the
        /// Category column.
        /// </summary>
        public string Label { get; set; }

        public double VerticalFactor { get; set; } = 1.0;

        public double HorizontalFactor { get; set; } = 1.0;
    }
}
