using System.ComponentModel;
using System.Windows.Controls;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
    public partial class MainWindow
    {
        /// <summary>
        /// The view model raises Aspect when its view changes, also after each recorded action
        /// (UpdateAspect): the undo and redo lists are read again, and the bottom tabs follow the
        /// aspect, the error message aspect showing the errors tab.
        /// </summary>
        private void DrawerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DrawerViewModel.Aspect))
            {
                return;
            }

            this.undoButton.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.UpdateTarget();
            this.redoButton.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.UpdateTarget();
            this.SelectTabItem(((DrawerViewModel)sender).Aspect == ViewAspect.ErrorMessage ? this.errorTab : this.searchTabCtrl.SelectedItem as TabItem ?? this.consoleTab);
        }
    }
}
