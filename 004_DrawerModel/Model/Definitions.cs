namespace CalvaRex.Drawer.Model
{
    /// <summary>
    /// Permanent (non-structural) and variable loads: kN/m on walls and lines, kN/m² on floors
    /// and load areas.
    /// </summary>
    public class Loads
    {
        public double Permanent { get; set; }

        public double Variable { get; set; }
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
    }
}
