/*
 * Constructs the ribbon tab and, through InitializeComponent, loads the components declared in its
 * markup.
 */
namespace Calvarex.Drawer.Main
{
    public partial class RibbonTabTools
    {
        public RibbonTabTools()
            : base()
        {
            this.InitializeComponent();
        }
    }
}
