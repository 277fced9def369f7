using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// Logique d'interaction pour RibbonTabVerification.xaml
    /// </summary>
    public partial class RibbonTabVerification : RibbonTab
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the RibbonTabVerification class.
        /// </summary>
        public RibbonTabVerification()
        {
            InitializeComponent();

            this.Loaded += RibbonTabVerificationLoaded;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        private void RibbonTabVerificationLoaded(object sender, RoutedEventArgs e)
        {
            //Load and add the button to check wall loads
            foreach (WallLoadsView loadView in Enum.GetValues(typeof(WallLoadsView)))
            {
                // Each item carries its enum value as the CommandParameter, one item per value, in
                // the order Enum.GetValues returns them (sorted by value).
                RibbonMenuItem menuItem = new RibbonMenuItem() { CommandParameter = loadView };
                SplitButtonWallLoads.Items.Add(menuItem);
            }

            //Load and add the button to check pillar loads
            foreach (PillarLoadsView loadView in Enum.GetValues(typeof(PillarLoadsView)))
            {
                RibbonMenuItem menuItem = new RibbonMenuItem() { CommandParameter = loadView };
                SplitButtonPillarLoads.Items.Add(menuItem);
            }

            //Load and add the button to check floor loads
            foreach (FloorLoadsView loadView in Enum.GetValues(typeof(FloorLoadsView)))
            {
                RibbonMenuItem menuItem = new RibbonMenuItem() { CommandParameter = loadView };
                SplitButtonFloorLoads.Items.Add(menuItem);
            }

            //Load and add the button to check beam loads
            foreach (BeamLoadsView loadView in Enum.GetValues(typeof(BeamLoadsView)))
            {
                RibbonMenuItem menuItem = new RibbonMenuItem() { CommandParameter = loadView };
                SplitButtonBeamLoads.Items.Add(menuItem);
            }

            //Load and add the button to check verification
            foreach (VerificationView verificationView in Enum.GetValues(typeof(VerificationView)))
            {
                RibbonMenuItem menuItem = new RibbonMenuItem() { CommandParameter = verificationView };
                SplitButtonVerification.Items.Add(menuItem);
            }

            //Load and add the button to check pillar verification
            foreach (PillarVerificationView verificationView in Enum.GetValues(typeof(PillarVerificationView)))
            {
                RibbonMenuItem menuItem = new RibbonMenuItem() { CommandParameter = verificationView };
                SplitButtonPillarVerification.Items.Add(menuItem);
            }

            //Load and add the button to check floor verification
            foreach (FloorVerificationView verificationView in Enum.GetValues(typeof(FloorVerificationView)))
            {
                RibbonMenuItem menuItem = new RibbonMenuItem() { CommandParameter = verificationView };
                SplitButtonFloorVerification.Items.Add(menuItem);
            }

            //Load and add the button to check beam verification
            foreach (BeamVerificationView verificationView in Enum.GetValues(typeof(BeamVerificationView)))
            {
                RibbonMenuItem menuItem = new RibbonMenuItem() { CommandParameter = verificationView };
                SplitButtonBeamVerification.Items.Add(menuItem);
            }

            // Unsubscribing keeps the menus from being filled again, since WPF can raise Loaded
            // more than once, for example when the tab re-enters the visual tree, and each run
            // would add a second set of items.
            this.Loaded -= RibbonTabVerificationLoaded;
        }

        /// <summary>
        /// Open analysis' details in a separate window.
        /// </summary>
        private void DetailsClick(object sender, RoutedEventArgs e)
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            // Without a DrawerViewModel as DataContext there is nothing to show, so the click does
            // nothing.
            if (viewModel == null)
                return;

            Annotation savedAnnotation = viewModel.ModelProject.Annotation;
            // The project's annotation is temporarily replaced by the analysis annotation so the
            // details window shows the analysis.
            viewModel.ModelProject.Annotation = viewModel.Analysis.Annotation;

            //Open window
            CalvaRex.Drawer.GuiComponents.AnalysisDetails.ShowInWindow(viewModel);

            // The project's own annotation is put back as soon as ShowInWindow returns.
            viewModel.ModelProject.Annotation = savedAnnotation;
        }
        #endregion
    }
}
