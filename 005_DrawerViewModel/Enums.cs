namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// What the viewport shows. Aspects above 100 belong to analysis and validation only; leaving
    /// those tabs resets them to the normal aspect.
    /// </summary>
    public enum ViewAspect
    {
        ModelGeometry = 0,
        Console = 1,
        ErrorMessage = 101,
        Kit = 102,
        VerificationGeometry = 103,
        VerificationColoring = 104,
        /// <summary>
        /// The selected dynamic mode's shape: set when the dynamic analysis tab asks for its mode.
        /// </summary>
        DynamicMode = 105
    }

    public enum AnalysisCategoryView
    {
        Forces,
        WrittenAttributes
    }

    /// <summary>
    /// The tooltip names are the settings' names for the same two popups.
    /// </summary>
    public enum HelpPopup
    {
        SnappingHelp,
        InputHelp,
        SnapTooltip = SnappingHelp,
        DynamicInputTooltip = InputHelp
    }

    public enum VerificationView
    {
        Symbol2,
        Symbol3,
        XCombination,
        YCombination,
        ConsumedInstantaneous,
        ConsumedLongTerm,
        VerificationList,
        Unverified
    }

    public enum PillarVerificationView
    {
        Vertical,
        Buckling
    }

    public enum BeamVerificationView
    {
        Combination,
        Instantaneous,
        Longterm,
        Unverified
    }

    public enum FloorVerificationView
    {
        Combination,
        Instantaneous,
        Longterm,
        Shear,
        Vibration,
        Unverified
    }
}

namespace CalvaRex.Drawer.ViewModel.CommandLine
{
    /// <summary>
    /// The command the interpreter is running; None when it waits for input.
    /// </summary>
    public enum Command
    {
        None
    }
}
