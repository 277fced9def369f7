/*
 * On OK, replaces the project's ProjectInfo with a new one built from the customer and company
 * boxes, records the change in the storyboard under the window's title, refreshes the view and
 * closes.
 */
using System.Windows;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Customer and building company of the project, on its DrawerViewModel.
    /// </summary>
    public partial class ProjectInfoWindow
    {
        public ProjectInfoWindow()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (DrawerViewModel)DataContext;
            viewModel.ModelProject.ProjectInfo = new ProjectInfo { Customer = customer.Text, BuildingCompany = company.Text };
            // This runs after the assignment, so AddAction receives the project with the new info
            // already set.
            viewModel.Storyboard.AddAction(Title, viewModel.ModelProject);
            viewModel.UpdateAspect();
            Close();
        }
    }
}
