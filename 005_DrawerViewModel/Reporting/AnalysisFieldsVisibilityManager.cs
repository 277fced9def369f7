using System;
using System.Collections.Generic;
using System.Linq;
using CalvaRex.Drawer.Model;

namespace CalvaRex.Drawer.ViewModel.Reporting
{
    /// <summary>
    /// Which analysis results the verification view writes on the elements. Every field starts
    /// shown; the Verification tab's selection shows its own alone.
    /// </summary>
    public class AnalysisFieldsVisibilityManager
    {
        private static readonly Enum[] Fields = new[] { typeof(WallInfoName), typeof(BeamInfoName), typeof(FloorInfoName) }.SelectMany(t => Enum.GetValues(t).Cast<Enum>()).ToArray();

        private readonly HashSet<Enum> hidden = new HashSet<Enum>();

        public bool ShowVerifications { get; set; } = true;

        /// <summary>
        /// Shows the field of the selected *LoadsView or *VerificationView alone; a wall's
        /// Unverified shows the verifications.
        /// </summary>
        public void Show(Enum view)
        {
            hidden.UnionWith(Fields);
            ShowVerifications = view is VerificationView v && v == VerificationView.Unverified;
            if (!ShowVerifications)
                hidden.Remove(FieldOf(view));
        }

        /// <summary>
        /// The field of a *LoadsView or *VerificationView, paired as ShowVerificationConverter
        /// pairs them: each view enum runs in order over its fields (floor loads Max to Sum all on
        /// Loads).
        /// </summary>
        public static Enum FieldOf(Enum view)
        {
            var i = Convert.ToInt32(view);
            return view is VerificationView ? (WallInfoName)i : view is WallLoadsView ? WallInfoName.Self + i : view is PillarLoadsView ? WallInfoName.PillarLoad
                : view is PillarVerificationView ? WallInfoName.PillarCheck + i : view is BeamLoadsView ? BeamInfoName.self + i : view is BeamVerificationView ? BeamInfoName.CombinedBeam + i
                : view is FloorLoadsView ? FloorInfoName.Pressure + Math.Min(i, 3) : (Enum)(FloorInfoName.Combined + i);
        }

        public object GetWallInfoVisibility(WallInfoName name) => !hidden.Contains(name);

        public object GetBeamInfoVisibility(BeamInfoName name) => !hidden.Contains(name);

        public object GetFloorInfoVisibility(FloorInfoName name) => !hidden.Contains(name);
    }

    public enum WallInfoName
    {
        Combined, Flange, AmountX, AmountY, Instantaneous, AmountZ, Verification, Self, LoadAvg, LoadMax, LoadMin, Load,
        QvVer0, QvVer1, QvVerPercent, PillarLoad, PillarCheck, PillarBuckling
    }

    public enum BeamInfoName
    {
        self, Q, Qavg, QvVer0, QvVer1, QvVerPercent, CombinedBeam, InstatneousBeam, LongTermDeflectionBeam, Verification
    }

    public enum FloorInfoName
    {
        Pressure, Q, Qavg, Loads, Combined, Instantaneous, LongTermDeflection, Shear, Vibration, Verification
    }
}
