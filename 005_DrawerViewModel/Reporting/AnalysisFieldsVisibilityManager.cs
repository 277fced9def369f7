using System;
using System.Collections.Generic;

namespace CalvaRex.Drawer.ViewModel.Reporting
{
    /// <summary>
    /// Which analysis results the verification view writes on the elements. Every field starts
    /// shown.
    /// </summary>
    public class AnalysisFieldsVisibilityManager
    {
        private readonly HashSet<Enum> hidden = new HashSet<Enum>();

        public bool ShowVerifications { get; set; } = true;

        public object GetWallInfoVisibility(WallInfoName name) => !hidden.Contains(name);

        public object GetBeamInfoVisibility(BeamInfoName name) => !hidden.Contains(name);

        public object GetFloorInfoVisibility(FloorInfoName name) => !hidden.Contains(name);

        /// <summary>
        /// Shows or hides one field of WallInfoName, BeamInfoName or FloorInfoName.
        /// </summary>
        public void SetVisibility(Enum name, bool visible)
        {
            if (visible)
                hidden.Remove(name);
            else
                hidden.Add(name);
        }
    }

    public enum WallInfoName
    {
        Combined, Flange, AmountX, AmountY, Instantaneous, AmountZ, Verification, Self, LoadAvg, LoadMax, LoadMin, Load,
        QvVer0, QvVer1, QvVerPercent, PillarLoad, PillarCheck, PillarBuckling
    }

    public enum BeamInfoName
    {
        Q, self, Qavg, QvVer0, QvVer1, QvVerPercent, CombinedBeam, InstatneousBeam, LongTermDeflectionBeam, Verification
    }

    public enum FloorInfoName
    {
        Pressure, Q, Qavg, Loads, Combined, Instantaneous, LongTermDeflection, Shear, Verification
    }
}
