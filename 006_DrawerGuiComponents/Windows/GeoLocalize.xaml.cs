using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The site of the building, from which the wind and snow loads are taken, and its seismic
    /// data.
    /// </summary>
    public partial class GeoLocalize
    {
        public GeoLocalize()
        {
            InitializeComponent();
        }

        public static void ShowInWindow(GeoLocalizeViewModel viewModel) => DialogWindow.WithCommands(new GeoLocalize(), viewModel, "Site").ShowDialog();
    }
}
