/*
 * Ribbon tab code-behind with one command per catalog: wood, cladding, XLAM, connectors, traction
 * and shear connection elements, anchors, steel and slots. Each command is created on first read
 * and cached. When run, it opens a modal CatalogTabContainer that pairs a tab view with a new
 * catalog view model. All handlers but the XLAM one do nothing unless the tab's DataContext is a
 * DrawerViewModel. Those catalogs that take the project receive it through their DrawerViewModel
 * property.
 */
using System.Windows.Input;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.GuiComponents;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.ViewModel;
using CalvaRex.Drawer.ViewModel.Catalog;

namespace Calvarex.Drawer.Main
{
    public partial class RibbonTabCatalog
    {
        public RibbonTabCatalog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backing field for lazy creation: the ?? in the getter builds the RelayCommand once, so
        /// every binding gets the same instance. The other command fields follow the same pattern.
        /// </summary>
        ICommand woodCommand;
        public ICommand WoodCommand { get { return woodCommand ?? (woodCommand = new RelayCommand(param => ShowWood())); } }

        private void ShowWood()
        {
            // The DrawerViewModel check only decides whether the window opens. The wood catalog
            // view model is not given the project.
            if (!(DataContext is DrawerViewModel))
                return;

            // ShowDialog blocks until the catalog window closes, and the container is not kept
            // afterwards.
            new CatalogTabContainer
            {
                EmbeddedContent = new WoodTab(),
                DataContext = new WoodCatalogViewModel(),
                Title = Strings.WoodWindowTitle,
            }.ShowDialog();
        }

        ICommand claddingCommand;
        public ICommand CladdingCommand { get { return claddingCommand ?? (claddingCommand = new RelayCommand(param => ShowCladding())); } }

        private void ShowCladding()
        {
            if (!(DataContext is DrawerViewModel))
                return;

            new CatalogTabContainer
            {
                // Thickness input is turned off in the cladding catalog opened from here.
                EmbeddedContent = new CladdingMaterialsTab(),
                DataContext = new CladdingCatalogViewModel { AskForThickness = false },
                Title = Strings.CladdingWindowTitle,
            }.ShowDialog();
        }

        ICommand xlamCommand;
        /// <summary>
        /// Unlike the other commands, this one opens even without a DrawerViewModel, in which case
        /// the catalog's DrawerViewModel property is set to null.
        /// </summary>
        public ICommand XlamCommand { get { return xlamCommand ?? (xlamCommand = new RelayCommand(param =>
        {
            var xlamTab = new XlamTab();
            new CatalogTabContainer
            {
                EmbeddedContent = xlamTab,
                DataContext = new XlamCatalogViewModel { IsSelectionEnabled = false, DrawerViewModel = DataContext as DrawerViewModel },
                Title = Strings.XlamWindowTitle,
            }.ShowDialog();
        })); }
        }

        ICommand connectorCommand;
        public ICommand ConnectorCommand { get { return connectorCommand ?? (connectorCommand = new RelayCommand(param => ShowConnector())); } }

        private void ShowConnector()
        {
            // The project view model is passed on, and selection is disabled in the catalog.
            var vm = DataContext as DrawerViewModel;
            if (vm == null)
                return;

            new CatalogTabContainer
            {
                EmbeddedContent = new ConnectorsTab(),
                DataContext = new ConnectorCatalogViewModel { IsSelectionEnabled = false, DrawerViewModel = vm },
                Title = Strings.ConnectorWindowTitle,
            }.ShowDialog();
        }

        ICommand tractionConnectionElementsCommand;
        public ICommand TractionConnectionElementsCommand { get { return tractionConnectionElementsCommand ?? (tractionConnectionElementsCommand = new RelayCommand(param => ShowTractionConnectionElements())); } }

        private void ShowTractionConnectionElements()
        {
            var vm = DataContext as DrawerViewModel;
            if (vm == null)
                return;

            new CatalogTabContainer
            {
                // Shares ConnectionElementsTab with the shear command. These flags show the
                // hold-down, traction plate, pull strap tie and traction Radicsol families and
                // hide the shear families.
                EmbeddedContent = new ConnectionElementsTab(),
                DataContext = new ConnectionElementsCatalogViewModel
                {
                    IsSelectionEnabled = false,
                    ShowHoldDown = true,
                    ShowHoldDownWithGap = true,
                    ShowDoubleHoldDown = true,
                    ShowTractionPlate = true,
                    ShowPullRolledStrapTies = true,
                    ShowShearRolledStrapTies = false,
                    ShowAngleBracketWoodConcrete = false,
                    ShowAngleBracketWoodWood = false,
                    ShowGroundShearPlate = false,
                    ShowTractionRadicsol = true,
                    ShowShearRadicsol = false,
                    ShowAirtech = false,
                    DrawerViewModel = vm,
                },
                Title = Strings.ConnectionElementsWindowTitle,
            }.ShowDialog();
        }

        ICommand shearConnectionElementsCommand;
        public ICommand ShearConnectionElementsCommand { get { return shearConnectionElementsCommand ?? (shearConnectionElementsCommand = new RelayCommand(param => ShowShearConnectionElements())); } }
        
        private void ShowShearConnectionElements()
        {
            var vm = DataContext as DrawerViewModel;
            if (vm == null)
                return;

            new CatalogTabContainer
            {
                // Every Show flag here is the inverse of the traction command's setting, so the
                // two views of ConnectionElementsTab list disjoint families.
                EmbeddedContent = new ConnectionElementsTab(),
                DataContext = new ConnectionElementsCatalogViewModel
                {
                    IsSelectionEnabled = false,
                    ShowHoldDown = false,
                    ShowHoldDownWithGap = false,
                    ShowDoubleHoldDown = false,
                    ShowTractionPlate = false,
                    ShowPullRolledStrapTies = false,
                    ShowShearRolledStrapTies = true,
                    ShowAngleBracketWoodConcrete = true,
                    ShowAngleBracketWoodWood = true,
                    ShowGroundShearPlate = true,
                    ShowTractionRadicsol = false,
                    ShowShearRadicsol = true,
                    ShowAirtech = true,
                    DrawerViewModel = vm,
                },
                Title = Strings.ConnectionElementsWindowTitle,
            }.ShowDialog();
        }

        ICommand anchorsCommand;
        public ICommand AnchorsCommand { get { return anchorsCommand ?? (anchorsCommand = new RelayCommand(param => ShowAnchors())); } }

        private void ShowAnchors()
        {
            var vm = DataContext as DrawerViewModel;
            if (vm == null)
                return;

            new CatalogTabContainer
            {
                // Same pattern as the connector catalog: the project is passed on, with selection
                // disabled.
                EmbeddedContent = new AnchorsTab(),
                DataContext = new AnchorsCatalogViewModel { IsSelectionEnabled = false, DrawerViewModel = vm },
                Title = Strings.AnchorsWindowTitle,
            }.ShowDialog();
        }

        ICommand steelCommand;
        public ICommand SteelCommand { get { return steelCommand ?? (steelCommand = new RelayCommand(param => ShowSteel())); } }

        private void ShowSteel()
        {
            if (!(DataContext is DrawerViewModel))
                return;

            new CatalogTabContainer
            {
                // The steel catalog gets neither the project nor selection; the DrawerViewModel
                // check only gates opening.
                EmbeddedContent = new SteelTab(),
                DataContext = new SteelCatalogViewModel { IsSelectionEnabled = false },
                Title = Strings.SteelProfileWindowTitle,
            }.ShowDialog();
        }

        ICommand slotCommand;
        public ICommand SlotCommand { get { return slotCommand ?? (slotCommand = new RelayCommand(param => ShowSlot())); } }

        private void ShowSlot()
        {
            var vm = DataContext as DrawerViewModel;
            if (vm == null)
                return;

            new CatalogTabContainer
            {
                // The slot catalog is the only one here opened with selection enabled.
                EmbeddedContent = new SlotTab(),
                DataContext = new SlotCatalogViewModel { IsSelectionEnabled = true, DrawerViewModel = vm },
                Title = Strings.SlotProfileWindowTitle,
            }.ShowDialog();
        }
    }
}
