/*
 * Code-behind for a combo box whose drop-down holds a data grid of load combinations. The grid
 * keeps its first two columns and rebuilds the rest from the grid's view model each time a binding
 * target updates, and once when the grid loads. Picking an item closes the drop-down.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
    public partial class CombinationComboBox
    {
        public CombinationComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the drop-down as soon as an item is picked, so one selection ends the
        /// interaction.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = false;
        }

        private void FrameworkElement_OnTargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // The grid is looked up by the name "grid" inside the control template, so nothing is
            // found before the template has been applied, and the handler returns early.
            var grid = (DataGrid)Template.FindName("grid", this);
            if (grid == null)
                return;
              
            // The view model comes from the grid's own DataContext, not the control's, and may be
            // null. The old columns are still cleared below in that case.
            var vm = grid.DataContext as DrawerViewModel;

            // ToArray takes a snapshot so columns can be removed while iterating. The first two
            // columns are kept, and all earlier generated columns go, so repeated updates don't
            // stack duplicate columns.
            foreach (var col in grid.Columns.Skip(2).ToArray())
                grid.Columns.Remove(col);

            // With no view model, a disposed one, or the Envelopes category selected, the grid is
            // left with only the two kept columns.
            if (vm != null && !vm.Disposed && vm.Analysis.SelectedCombinationCategory.Value != Strings.Envelopes)
            {
                grid.Columns.Add(new DataGridTextColumn { Header = Strings.VariableLoadDuration, Binding = new System.Windows.Data.Binding("LoadDurationString") });

                var loadNames = vm.Analysis.GetLoadNames();
                
                // Each load name gets a column bound to the same index of the row's
                // LoadCombination. For example, names [G, Q] give columns bound to
                // LoadCombination[0] and LoadCombination[1], so the name order must match the
                // value order in each row.
                for (var idx = 0; idx < loadNames.Length; idx++)
                   grid.Columns.Add(new DataGridTextColumn { Header = loadNames[idx], Binding = new System.Windows.Data.Binding("LoadCombination[" + idx.ToString() + "]") });
            }
        }

        /// <summary>
        /// Passing null event args is harmless because the handler reads neither argument.
        /// </summary>
        private void Grid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The datacontext may not be properly initialized so the first time we need to do this
            FrameworkElement_OnTargetUpdated(this, null);
        }

    }
}
