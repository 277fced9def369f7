using System.Windows;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The wind by the Eurocode, for loads entered by hand.
    /// </summary>
    public partial class ECWind
    {
        public ECWind()
        {
            InitializeComponent();
        }

        public static Window GetWindow(EcWindViewModel viewModel) => DialogWindow.WithCommands(new ECWind(), viewModel, "Wind");

        public static void ShowInWindow(EcWindViewModel viewModel) => GetWindow(viewModel).ShowDialog();
    }
}
