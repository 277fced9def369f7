/*
 * Code-behind for a combo box of dynamic modes that only closes its drop-down once an item is
 * selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calvarex.Drawer.Main
{
    public partial class DynamicModesComboBox
    {
        public DynamicModesComboBox()
        {
            InitializeComponent();
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = false;
        }
    }
}
