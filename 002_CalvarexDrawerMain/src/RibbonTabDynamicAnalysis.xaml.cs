/*
 * Code-behind for a ribbon tab whose detail button opens the analysis modes view for the
 * DrawerViewModel bound as its DataContext.
 */
using System.Windows;
using Ionic.Zip;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// Логика взаимодействия для RibbonTabDynamicAnalysis.xaml
    /// </summary>
    public partial class RibbonTabDynamicAnalysis
    {
        public RibbonTabDynamicAnalysis()
        {
            InitializeComponent();
        }

        private void DetailClick(object sender, RoutedEventArgs e)
        {
            var drawerVM = DataContext as DrawerViewModel;
            // When the DataContext is null or another type, the click does nothing.
            if (drawerVM != null)
                CalvaRex.Drawer.GuiComponents.AnalysisDetails.ShowModes(drawerVM);
        }
    }
}
