using System;

namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// Permanent (non-structural) and variable loads: kN/m on walls and lines, kN/m² on floors
    /// and load areas; the category gives the variable load's factors.
    /// </summary>
    public class Loads
    {
        public double Permanent { get; set; }

        public double Variable { get; set; }

        public LoadCategory Category { get; set; }
    }

    /// <summary>
    /// Deflection limits as fractions of the span: L/Instantaneous and L/Final.
    /// </summary>
    public class DeformationLimits
    {
        public double Instantaneous { get; set; } = 300;

        public double Final { get; set; } = 250;
    }

    /// <summary>
    /// Limits of the floor vibration check: the deflection (mm) under a 1 kN point load and the
    /// velocity parameter b.
    /// </summary>
    public class VibrationLimits
    {
        public double Deflection { get; set; } = 1.5;

        public double B { get; set; } = 100;
    }

    /// <summary>
    /// The fire resistance required (minutes) and the number of faces the fire reaches.
    /// </summary>
    public class FireExposure
    {
        public int Minutes { get; set; } = 30;

        public int ExposedSides { get; set; } = 1;
    }

    public enum FireProtectionType
    {
        GypsumTypeA,
        GypsumTypeF,
        WoodPanel,
        RockWool
    }

    /// <summary>
    /// The boards protecting an element from fire; thickness in millimetres.
    /// </summary>
    public class FireProtection
    {
        public FireProtectionType Type { get; set; }

        public double Thickness { get; set; } = 12.5;

        /// <summary>
        /// EN 1995-1-2 3.4.3.3 start of charring (min) behind the boards: 2.8 hp - 14 for gypsum,
        /// hp / β0 - 4 for wood panels (β0 = 0.9 mm/min), 0.07 (hp - 20) √ρ for rock wool (ρ = 26 kg/m³).
        /// </summary>
        public double CharringStart() => Math.Max(0, Type == FireProtectionType.WoodPanel ? Thickness / 0.9 - 4
            : Type == FireProtectionType.RockWool ? 0.07 * (Thickness - 20) * Math.Sqrt(26) : 2.8 * Thickness - 14);
    }
}
