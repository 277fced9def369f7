using System.Windows;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The norm of a new project, on its DrawerViewModel: it decides whether the loads come from
    /// the site. Closing without OK keeps the project's choice.
    /// </summary>
    public partial class SelectNormWindow
    {
        public SelectNormWindow()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (DrawerViewModel)DataContext;
            viewModel.ModelProject.NormAndCoefficients.AutomaticLoads = automatic.IsChecked == true;
            viewModel.Storyboard.AddAction(Title, viewModel.ModelProject);
            Close();
        }
    }
}
