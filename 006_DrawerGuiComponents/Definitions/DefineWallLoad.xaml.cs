/*
 * Edits one Loads draft for the selected walls. Although every element has Loads, only walls feed
 * the draft in Load or receive the object in Apply, and all of them receive the same instance.
 * ClearAllSection sets every wall's Loads to null.
 */
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the loads of the selected walls.
    /// </summary>
    public partial class DefineWallLoad
    {
        public DefineWallLoad()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any element that is not a wall gives null, so floors, beams and others never shape the
        /// draft.
        /// </summary>
        protected override void Load() => part.DataContext = Draft(e => e is Wall ? e.Loads : null, new Loads());

        protected override void Apply()
        {
            var loads = (Loads)part.DataContext;
            Apply(Strings.WallLoadWindowTitle, e =>
            {
                if (e is Wall)
                    e.Loads = loads;
            });
        }

        public static void ClearAllSection(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.WallLoadWindowTitle, e =>
        {
            if (e is Wall)
                e.Loads = null;
        });
    }
}
