/*
 * Opens the wind and snow editor as a modal dialog. DialogWindow.WithCommands wraps a new
 * AtmosphericForces with the view model and a fixed title, and ShowDialog blocks until the dialog
 * closes.
 */
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The wind and snow loads.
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
