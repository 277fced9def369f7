using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The wind exposure and snow exposure of the site.
    /// </summary>
    public partial class AtmosphericForces
    {
        public AtmosphericForces()
        {
            InitializeComponent();
        }

        public static void ShowInWindow(AtmosphericForcesViewModel viewModel) => DialogWindow.WithCommands(new AtmosphericForces(), viewModel, "Wind and snow").ShowDialog();
    }
}
