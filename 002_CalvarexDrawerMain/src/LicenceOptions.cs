using System;

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// The optional parts of the program that a licence unlocks.
    /// </summary>
    [Flags]
    public enum LicenceOptions
    {
        None = 0,
        BillOfQuantities = 1,
        SeismicClassification = 2,
        Fire = 4,
        FoundationExport = 8
    }
}
