using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The points of the view model's elements, listed again whenever they change, and the level
    /// suggested for new input, which the user can edit.
    /// </summary>
    public partial class PointViewer : UserControl
    {
        public PointViewer()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is DrawerViewModel old)
                old.Points.CollectionChanged -= PointsChanged;
            if (e.NewValue is DrawerViewModel viewModel)
                viewModel.Points.CollectionChanged += PointsChanged;
            PointsChanged(null, null);
        }

        private void PointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            list.ItemsSource = (DataContext as DrawerViewModel)?.Points.Points;
        }
    }
}
