using System;
using System.Windows;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Applies a criterion to the ClusteringManager and lists the groups it makes.
    /// </summary>
    public partial class ClusterSettings
    {
        public ClusterSettings()
        {
            InitializeComponent();
        }

        private void ApplyClick(object sender, RoutedEventArgs e) =>
            ((ClusteringManager)DataContext).ApplyProgrammatically(((FrameworkElement)criteria.SelectedItem).Tag as Func<BaseViewModelItem, string>);
    }
}
