/*
 * Edits a Loads draft taken only from floors and load areas, or a new Loads when none applies, and
 * on Apply gives it to the selected floors and load areas; ClearAllSection sets the loads of every
 * such element in the project to null.
 */
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the loads of the selected floors and load areas.
    /// </summary>
    public partial class DefineFloorLoad
    {
        public DefineFloorLoad()
        {
            InitializeComponent();
        }

        protected override void Load() => part.DataContext = Draft(e => (e is Floor || e is LoadArea) ? e.Loads : null, new Loads());

        protected override void Apply()
        {
            var loads = (Loads)part.DataContext;
            Apply(Strings.FloorLoadWindowTitle, e =>
            {
                if ((e is Floor || e is LoadArea))
                    e.Loads = loads;
            });
        }

        public static void ClearAllSection(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.FloorLoadWindowTitle, e =>
        {
            if ((e is Floor || e is LoadArea))
                e.Loads = null;
        });
    }
}
