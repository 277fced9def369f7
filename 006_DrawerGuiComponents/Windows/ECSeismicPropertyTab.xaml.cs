using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The seismic data by the Eurocode, for loads entered by hand.
    /// </summary>
    public partial class ECSeismicPropertyTab
    {
        public ECSeismicPropertyTab()
        {
            InitializeComponent();
        }

        public static void ShowInWindow(DrawerViewModel viewModel) =>
            DialogWindow.WithCommands(new ECSeismicPropertyTab(), new SeismicPropertiesViewModel(viewModel.ModelProject, viewModel), Strings.SeismicWindowTitle).ShowDialog();
    }
}
