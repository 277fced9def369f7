/*
 * Supplies the catalogue window and its tabs. CatalogTabContainer is a localized window with a
 * fixed size of 800 by 600, whose EmbeddedContent reads and writes its Content. Each tab class
 * only builds itself from its XAML in the constructor.
 */
using CalvaRex.Common.Gui;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The window of a catalogue: it shows EmbeddedContent, one of the tabs below, which lists
    /// the items of the catalogue view model set as DataContext.
    /// </summary>
    public class CatalogTabContainer : LocalizedWindow
    {
        public CatalogTabContainer()
        {
            Width = 800;
            Height = 600;
        }

        public object EmbeddedContent
        {
            get { return Content; }
            // Content is the window's own property, so setting this replaces whatever the window
            // showed before.
            set { Content = value; }
        }
    }

    public partial class WoodTab
    {
        public WoodTab()
        {
            // InitializeComponent must run before any of the tab's named elements are used.
            InitializeComponent();
        }
    }

    public partial class CladdingMaterialsTab
    {
        public CladdingMaterialsTab()
        {
            InitializeComponent();
        }
    }

    public partial class XlamTab
    {
        public XlamTab()
        {
            InitializeComponent();
        }
    }

    public partial class ConnectorsTab
    {
        public ConnectorsTab()
        {
            InitializeComponent();
        }
    }

    public partial class ConnectionElementsTab
    {
        public ConnectionElementsTab()
        {
            InitializeComponent();
        }
    }

    public partial class AnchorsTab
    {
        public AnchorsTab()
        {
            InitializeComponent();
        }
    }

    public partial class SteelTab
    {
        public SteelTab()
        {
            InitializeComponent();
        }
    }

    public partial class SlotTab
    {
        public SlotTab()
        {
            InitializeComponent();
        }
    }
}
