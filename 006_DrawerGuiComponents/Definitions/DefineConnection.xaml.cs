/*
 * A definition window for the connections of walls. Load fills the shear and traction panels with
 * drafts read from the selected walls, falling back to the first template of each kind, and Apply
 * writes those same draft objects back. The static ClearAll methods reset every wall in the
 * project rather than only the selection.
 */
using System.Linq;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Data;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Sets the shear and traction connections of the selected walls.
    /// </summary>
    public partial class DefineConnection
    {
        public DefineConnection()
        {
            InitializeComponent();
        }

        protected override void Load()
        {
            shear.DataContext = Draft(e => (e as Wall)?.ShearConnection, DataRoot.Instance.Templates.ShearConnections.First());
            traction.DataContext = Draft(e => (e as Wall)?.TractionConnection, DataRoot.Instance.Templates.TractionConnections.First());
        }

        protected override void Apply()
        {
            // The DataContexts set in Load are read back here; each instance is given to every
            // selected wall.
            var shearConnection = (Model.ShearConnection)shear.DataContext;
            var tractionConnection = (Model.TractionConnection)traction.DataContext;
            Apply(Strings.ConnectionWindowTitle, e =>
            {
                if (e is Wall w)
                {
                    w.ShearConnection = shearConnection;
                    w.TractionConnection = tractionConnection;
                }
            });
        }

        /// <summary>
        /// Every wall takes the connection imported walls take: the interfloor one above 0.5 m.
        /// </summary>
        public static void ClearAllShear(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.ConnectionWindowTitle, e =>
        {
            if (e is Wall w)
                w.ShearConnection = DataRoot.Instance.Templates.ShearConnections.First(c => c.InterFloor == (w.Point1.Z > 0.5));
        });

        public static void ClearAllTraction(DrawerViewModel viewModel) => viewModel.Definition.ApplyToAll(Strings.ConnectionWindowTitle, e =>
        {
            if (e is Wall w)
                w.TractionConnection = DataRoot.Instance.Templates.TractionConnections.First(c => c.InterFloor == (w.Point1.Z > 0.5));
        });
    }
}
