using System.Windows;
using CalvaRex.Common.Gui;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The analysis settings of the DrawerViewModel; the fire one shows when ShowFire is Visible.
    /// </summary>
    public partial class SettingsWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        public Property<Visibility> ShowFire { get; } = new Property<Visibility>(nameof(ShowFire), Visibility.Collapsed);
    }
}
