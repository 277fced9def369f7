/*
 * Edits one VibrationLimits draft for the selected floors. Load binds part to a draft taken from
 * the floors' limits, with new VibrationLimits() as the fallback, and Apply stores that same
 * object on every selected floor. ClearAllSection sets every floor's limits to null, and elements
 * that are not floors are skipped.
 */
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the vibration limits of the selected floors.
    /// </summary>
    public partial class DefineVibration
    {
        public DefineVibration()
        {
            InitializeComponent();
        }

        protected override void Load() => part.DataContext = Draft(e => (e as Floor)?.VibrationLimits, new VibrationLimits());

        protected override void Apply()
        {
            var limits = (VibrationLimits)part.DataContext;
            Apply(Strings.VibrationWindowTitle, e =>
            {
                if (e is Floor f)
                    f.VibrationLimits = limits;
            });
        }

        public static void ClearAllSection(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.VibrationWindowTitle, e =>
        {
            if (e is Floor f)
                f.VibrationLimits = null;
        });
    }
}
