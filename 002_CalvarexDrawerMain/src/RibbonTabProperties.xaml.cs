/*
 * Ribbon tab code-behind whose commands open property dialogs for the DrawerViewModel held in
 * DataContext. Each command is built once, on first read of its property, and wraps a private
 * handler. Every handler returns without doing anything when DataContext is not a DrawerViewModel.
 * The seismic command picks one of two dialogs from the project's AutomaticLoads flag. The NTC
 * dialog ties its window's life to the view model's ExitStateDefined value.
 */
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.GuiComponents;
using CalvaRex.Drawer.ViewModel;
using Localization = CalvaRex.Drawer.Localization;
using GuiComponents = CalvaRex.Drawer.GuiComponents;

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// RibbonTabProperties.xaml logica di interazione
    /// </summary>
    public partial class RibbonTabProperties
    {
        /// <summary>
        /// Backing fields for the commands below; each stays null until its property is first read,
        /// and from then on the same RelayCommand instance is returned.
        /// </summary>
        private ICommand seismicCommand;
        private ICommand geoLocalizationCommand;
        private ICommand atmosphericForcesCommand;
        private ICommand eCWindCommand;
        private ICommand projectInformationsCommand;
        private ICommand settingsCommand;

        public RibbonTabProperties()
        {
            InitializeComponent();
        }

        public ICommand SeismicCommand => seismicCommand ?? (seismicCommand = new RelayCommand(_ => ShowSeismicProperties()));
        private void ShowSeismicProperties()
        {
            // The pattern match also fails on a null DataContext, so the command does nothing
            // before a project is bound.
            if (!(DataContext is DrawerViewModel project))
                return;

            // AutomaticLoads true opens the NTC dialog built here; false hands the project to the
            // EC tab's own window helper.
            if (project.ModelProject.NormAndCoefficients.AutomaticLoads)
                ShowNtcSeismicProperties(project);
            else
                ShowEcSeismicProperties(project);
        }

        private void ShowEcSeismicProperties(DrawerViewModel project)
        {
            ECSeismicPropertyTab.ShowInWindow(project);
        }

        private void ShowNtcSeismicProperties(DrawerViewModel project)
        {
            var vm = new SeismicPropertiesViewModel(project.ModelProject, project);
            // Starting from false lets the Closing handler tell a dialog the view model ended from
            // one the user closed.
            vm.ExitStateDefined.Value = false;

            var tab = new SeismicPropertyTab();
            var seismicWin = new LocalizedWindow
            {
                DataContext = vm,
                Content = tab,
                Title = Localization.Properties.Strings.SeismicWindowTitle,
                Width = 1200,
                Height = 600,
                ResizeMode = System.Windows.ResizeMode.CanMinimize,
                WindowStyle = System.Windows.WindowStyle.ToolWindow
            };
            // A resource reference, not a fixed brush, so the background follows the system
            // control colour if it changes.
            seismicWin.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, System.Windows.SystemColors.ControlBrushKey);
            // Any change of ExitStateDefined closes the window, so the view model can end the
            // dialog from its own commands.
            vm.ExitStateDefined.Changed = (_) => seismicWin.Close();
            seismicWin.Closing += (s, e) =>
            {
                vm.ExitStateDefined.Changed = _ => { };      //  potrebbero capitare loop di chiusure
                // A window closed from its title bar leaves Value false, so CancelCommand runs in
                // that case.
                if (!vm.ExitStateDefined.Value)
                    vm.CancelCommand.Execute(null);
            };

            // Refresh must come before ShowDialog, which blocks until the window closes.
            vm.Refresh();
            seismicWin.ShowDialog();
        }

        public ICommand GeoLocalizationCommand => geoLocalizationCommand ?? (geoLocalizationCommand = new RelayCommand(_ => GeoLocalize()));
        private void GeoLocalize()
        {
            if (!(DataContext is DrawerViewModel project))
                return;

            // Highlighting is cleared before the geolocalization window opens.
            project.ClearHighLight();
            GuiComponents.GeoLocalize.ShowInWindow(new GeoLocalizeViewModel(project));
        }

        public ICommand AtmosphericForcesCommand => atmosphericForcesCommand ?? (atmosphericForcesCommand = new RelayCommand(_ => AtmosphericForces()));
        private void AtmosphericForces()
        {
            if (!(DataContext is DrawerViewModel project))
                return;

            GuiComponents.AtmosphericForces.ShowInWindow(new AtmosphericForcesViewModel(project));
        }

        public ICommand ECWindCommand => eCWindCommand ?? (eCWindCommand = new RelayCommand(_ => ECWind()));
        private void ECWind()
        {
            if (!(DataContext is DrawerViewModel project))
                return;

            GuiComponents.ECWind.ShowInWindow(new EcWindViewModel(project));
        }

        public ICommand ProjectInformationsCommand => projectInformationsCommand ?? (projectInformationsCommand = new RelayCommand(_ => ShowProjectInformations()));
        private void ShowProjectInformations()
        {
            if (!(DataContext is DrawerViewModel project))
                return;

            var infoBox = new ProjectInfoWindow { DataContext = project };
            infoBox.ShowDialog();
        }

        public ICommand SettingsCommand => settingsCommand ?? (settingsCommand = new RelayCommand(_ => ShowSettings()));
        private void ShowSettings()
        {
            if (!(DataContext is DrawerViewModel project))
                return;

            SettingsWindow win = new SettingsWindow
            {
                DataContext = project
            };
            // The Fire options are visible only when the licence has the Fire bit set; otherwise
            // they are collapsed.
            win.ShowFire.ProgramSet((CheckLicence.Options & LicenceOptions.Fire) > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed, true);
            win.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, System.Windows.SystemColors.ControlBrushKey);
            win.ShowDialog();
        }
    }
}
