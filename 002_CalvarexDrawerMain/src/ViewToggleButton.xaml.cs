using System.Windows.Controls;

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// Interaction logic for ViewToggleButton.xaml
    /// </summary>
    public partial class ViewToggleButton : StackPanel
    {
        public ViewToggleButton()
        {
            // The markup declares no children, so the panel starts empty.
            InitializeComponent();
        }
    }
}
