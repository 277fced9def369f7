/*
 * Edits a Loads draft taken only from linear loads, or a new Loads otherwise, and on Apply gives
 * that one object to every selected linear load; ClearAllSection sets the loads of every linear
 * load in the project to null.
 */
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the loads of the selected linear loads.
    /// </summary>
    public partial class DefineLinearLoad
    {
        public DefineLinearLoad()
        {
            InitializeComponent();
        }

        protected override void Load() => part.DataContext = Draft(e => e is FloorLinearLoad ? e.Loads : null, new Loads());

        protected override void Apply()
        {
            // The Loads read here is the draft set in Load.
            var loads = (Loads)part.DataContext;
            Apply(Strings.LinearLoadWindowTitle, e =>
            {
                if (e is FloorLinearLoad)
                    e.Loads = loads;
            });
        }

        public static void ClearAllSection(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.LinearLoadWindowTitle, e =>
        {
            if (e is FloorLinearLoad)
                e.Loads = null;
        });
    }
}
