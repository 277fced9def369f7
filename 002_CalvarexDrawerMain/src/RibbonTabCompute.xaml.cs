/*
 * Drives the compute tab of the ribbon, working on the DrawerViewModel held in this control's
 * DataContext. The optimize commands run the Optimizer on the current model, wrap the result in a
 * new DrawerViewModel and make it the whole window's DataContext. A plain optimization links the
 * two view models through OriginalProject and DerivedProject, while a permanent one disposes the
 * old view model. CanOptimize refuses a view model that already has an OriginalProject, so a
 * derived project cannot be optimized again. The analysis commands disable the window, show a
 * cancellable busy box and run the static verification command, then raise NewAnalysisAvailable.
 */
#region Using-directives

using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Linq;
using Calvarex.Drawer.Main.Properties;
using CalvaRex.Common;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.GuiComponents;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Validators;
using System.Threading.Tasks;
using System.Collections.Generic;
using CalvaRex.Drawer.ViewModel;
using CalvaRex.Drawer.Localization.Properties;
using AnnotationPaths = CalvaRex.Drawer.Model.AnnotationPaths;
using Tab = System.Windows.Controls.TabControl;

#endregion

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// Interaction logic for RibbonTabCompute.xaml
    /// </summary>
    public partial class RibbonTabCompute
    {
        public event EventHandler NewAnalysisAvailable;

        /// <summary>
        /// Backing fields for the command properties below; each getter builds its RelayCommand on
        /// first access and returns the same instance afterwards.
        /// </summary>
        private ICommand modelCommand;

        private ICommand optimizePermanentlyCommand;

        private ICommand runAnalysisCommand;

	    private ICommand connectionComputationCommand;

        /// <summary>
        /// Created lazily by ConnectionComputationIteration with a positive-value validator.
        /// </summary>
        private Property<int> connectionComputationIteration;

	    private int[] connectionComputationIterationValues;

        public RibbonTabCompute()
        {
            InitializeComponent();
        }

	    /// <summary>
	    /// Runs on any click of the AutoOptimize toggle, whichever state it moves to, and optimizes
	    /// only when CanOptimize allows.
	    /// </summary>
	    private void AutoOptimize_OnClick(object sender, RoutedEventArgs e)
	    {
			if (CanOptimize())
				Optimize();
	    }

        public ICommand ModelCommand
        {
            get
            {
                return modelCommand ?? (modelCommand = new RelayCommand(
                    _ =>
                    {
                        Optimize();
                    },
                    _ => CanComputeModel()));
            }
        }

        /// <summary>
        /// While the AutoOptimize toggle is checked, both optimize commands stay disabled, so
        /// optimization is reached only through the toggle's click handler.
        /// </summary>
        private bool CanComputeModel()
        {
			if (AutoOptimize != null && AutoOptimize.IsChecked.HasValue && AutoOptimize.IsChecked.Value)
				return false;

            return CanOptimize();
        }

        /// <summary>
        /// Check enable of compute for currente project
        /// </summary>
        /// <returns></returns>
        public bool CanOptimize()
        {
            DrawerViewModel viewModel = DataContext as DrawerViewModel;
            if (viewModel == null)
                return false;

            // A view model with an OriginalProject is already an optimized copy, so it is not
            // optimized again.
            if (viewModel.OriginalProject != null)
                return false;

            // The allowed level depends on the analysis mode: with HorizontalAnalysis the level
            // must be below Error, otherwise below Critic, comparing in MessageType order.
            var level = GetErrorLevel();

            //select max level valid
	        return level < (DrawerViewModel.HorizontalAnalysis ? MessageType.Error : MessageType.Critic);
        }

        /// <summary>
        /// Compute model with optimization.
        /// </summary>
        public void Optimize()
        {
            DrawerViewModel variable = DataContext as DrawerViewModel;
            if (variable == null)
                return;

            var optimizer = new CalvaRex.Drawer.Model.Algorithm.Optimizer { HorizontalAnalysis = DrawerViewModel.HorizontalAnalysis };
            optimizer.Run(variable.ModelProject);

            // OriginalProject points back to the source view model, and DerivedProject is set on
            // the source below, so the two stay linked.
            var vm = new DrawerViewModel(optimizer.OptimizedModel, null) { OriginalProject = variable};
            vm.ShowName.ProgramSet(variable.ShowName.Value, false);
            // The static and multimodal flags carry over only when HorizontalAnalysis is on;
            // otherwise the new view model starts with both set to false.
            vm.Analysis.ExecuteStaticAnalysis.ProgramSet(DrawerViewModel.HorizontalAnalysis && variable.Analysis.ExecuteStaticAnalysis.Value, false);
            vm.Analysis.ExecuteMultiModalAnalysis.ProgramSet(DrawerViewModel.HorizontalAnalysis && variable.Analysis.ExecuteMultiModalAnalysis.Value, false);

            variable.DerivedProject = vm;
            // Fire analysis stays on only if it was on before and the licence options include the
            // Fire bit.
            vm.FireAnalysis = variable.FireAnalysis && (CheckLicence.Options & LicenceOptions.Fire) != 0;
	        vm.UpdateExpired = CheckLicence.UpdateExpired;

			// The new view model replaces the window's DataContext before its Aspect is set to
			// Kit.
			Window.GetWindow(this).DataContext = vm;
	        vm.Aspect = ViewAspect.Kit;
        }

        /// <summary>
        /// Get error level of current project
        /// </summary>
        /// <returns></returns>
        MessageType GetErrorLevel()
        {
            var viewModel = DataContext as DrawerViewModel;
            // Returns UnknowError when there is no view model, model project or annotation, or
            // when the annotation holds no ErrorLevel entry.
            if (viewModel == null || viewModel.ModelProject == null || viewModel.ModelProject.Annotation == null)
                return MessageType.UnknowError;

            MessageType level;
            if (!viewModel.ModelProject.Annotation.TryGetValue(viewModel.ModelProject, out level, AnnotationPaths.ErrorLevel))
                return MessageType.UnknowError;

            return  level;
        }

        public ICommand OptimizePermanentlyCommand
        {
            get
            {
                return optimizePermanentlyCommand ?? (optimizePermanentlyCommand = new RelayCommand(
                    _ =>
                    {
                        OptimizePermanently();
                    },
                    _ => CanComputeModel()));
            }
        }

        /// <summary>
        /// Compute model with optimization and clear original.
        /// </summary>
        public void OptimizePermanently()
        {
            DrawerViewModel variable = DataContext as DrawerViewModel;
            if (variable == null)
                return;

            var messageResult = MessageBox.Show(Strings.OptimizePermanentlyQuestion, Strings.WindowTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (messageResult == MessageBoxResult.No)
                return;

            var optimizer = new CalvaRex.Drawer.Model.Algorithm.Optimizer { HorizontalAnalysis = DrawerViewModel.HorizontalAnalysis };
            optimizer.Run(variable.ModelProject);

            // Unlike Optimize, the new view model gets no OriginalProject and the old ShowName is
            // not copied, so nothing links back to the replaced project.
            var vm = new DrawerViewModel(optimizer.OptimizedModel, null);

            vm.Analysis.ExecuteStaticAnalysis.ProgramSet(DrawerViewModel.HorizontalAnalysis && variable.Analysis.ExecuteStaticAnalysis.Value, false);
            vm.Analysis.ExecuteMultiModalAnalysis.ProgramSet(DrawerViewModel.HorizontalAnalysis && variable.Analysis.ExecuteMultiModalAnalysis.Value, false);
            vm.FireAnalysis = variable.FireAnalysis && (CheckLicence.Options & LicenceOptions.Fire) != 0;
			vm.UpdateExpired = CheckLicence.UpdateExpired;

            Window.GetWindow(this).DataContext = vm;
            // The old view model is disposed only after the window has switched to the new one.
            variable.Dispose();
            vm.Aspect = ViewAspect.Kit;
        }

        public ICommand RunAnalysisCommand
        {
            get
            {
                return runAnalysisCommand ?? (runAnalysisCommand = new RelayCommand(
                    _ =>
                    {
                        RunAnalysis();
                    },
                    _ => CanRunAnalysis()));
            }
        }

        private bool CanRunAnalysis()
        {
            var viewModel = DataContext as DrawerViewModel;
            // A missing view model, model project, annotation or ErrorLevel entry disables
            // analysis.
            if (viewModel == null || viewModel.ModelProject == null || viewModel.ModelProject.Annotation == null)
                return false;

            MessageType level;
            if (!viewModel.ModelProject.Annotation.TryGetValue(viewModel.ModelProject, out level, AnnotationPaths.ErrorLevel))
                return false;

            var execute = viewModel.Analysis.ExecuteStaticAnalysis.Value
                            || viewModel.Analysis.ExecuteMultiModalAnalysis.Value;

            // Analysis is allowed when the level is below Warning in MessageType order, or when it
            // is Normal and neither static nor modal analysis is selected. In both cases
            // StaticVerifyCommand must also allow execution.
            return (level < MessageType.Warning || (!execute && level == MessageType.Normal))
                        && viewModel.Analysis.StaticVerifyCommand.CanExecute(null);
        }

        /// <summary>
        /// Only projects with AutomaticLoads are checked. For usage class above 1 the SLO
        /// attenuation is tested, otherwise the SLD one, and SLV is always tested. Any of these
        /// with a value other than 1 counts as attenuation. For example, with usage class 2, SLO
        /// null and SLV 0.8, the user is asked. The method returns true only when attenuation is
        /// present and the user answers No.
        /// </summary>
        public static bool StopDueToAttenuation(Project project)
        {
            var hasAttenuation = false;

            if (project.NormAndCoefficients.AutomaticLoads)
            {
                if (project.SeismicInfo.UsageClass > 1) hasAttenuation = project.SeismicInfo.AttenuationSLO.HasValue && project.SeismicInfo.AttenuationSLO.Value != 1;
                else hasAttenuation = project.SeismicInfo.AttenuationSLD.HasValue && project.SeismicInfo.AttenuationSLD.Value != 1;
                hasAttenuation |= project.SeismicInfo.AttenuationSLV.HasValue && project.SeismicInfo.AttenuationSLV.Value != 1;
            }

            return hasAttenuation && MessageBox.Show(Strings.AttenuationAnalysisRunQuestion
                                    , Strings.WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
        }

        private bool RunAnalysis()
        {
            // A message box is shown first, and the analysis runs only after the user dismisses
            // it.
            MessageBox.Show(Strings.DemoWndDescription, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);

            // The busy box's cancel action is wired to this token source, so cancelling there
            // stops the verification through ParallelOptions.
            var source = new System.Threading.CancellationTokenSource();

            var options = new ParallelOptions { CancellationToken = source.Token };

            var window = Window.GetWindow(this);
            window.IsEnabled = false;

            BusyWindow.OpenBox(Strings.WaitForAnalysis, source.Cancel);
            var variable = DataContext as DrawerViewModel;
            try
            {
                //set fire execution
                variable.Analysis.ExecuteFireAnalysis.ProgramSet(variable.FireAnalysis && (CheckLicence.Options & LicenceOptions.Fire) != 0, true);

                variable.Analysis.StaticVerifyCommand.Execute(options);

                //if all runned than save
                if (variable.Analysis.Annotation != null && NewAnalysisAvailable != null)
                    NewAnalysisAvailable(this, null);
            }
            catch (OperationCanceledException)
            {
                // On cancellation the model project is validated again with OptimizerValidator in
                // the current analysis mode.
                var optimizerValidator = new OptimizerValidator { HorizontalAnalysis = DrawerViewModel.HorizontalAnalysis };
                optimizerValidator.Validate(variable.ModelProject);
            }
            finally
            {
                // Runs on success, cancellation or any other exception, so the busy box always
                // closes and the window is re-enabled.
                BusyWindow.CloseBox();
                window.IsEnabled = true;
            }

            // Returns true unless cancellation was requested through the busy box.
            return !options.CancellationToken.IsCancellationRequested;
        }
        
        public ICommand ConnectionComputationCommand
        {
            get
            {
	            return connectionComputationCommand ?? (connectionComputationCommand = new RelayCommand(
                    _ =>
                    {
						this.ComputeConnection();
                    },
                    d => (((DrawerViewModel)this.DataContext)?.Analysis.HasHorizontalAnalysis.Value ?? true) && CanRunAnalysis()));
            }
        }

	    /// <summary>
	    /// Only shows a notice and returns false; no connection is computed.
	    /// </summary>
	    private bool ComputeConnection()
	    {
		    MessageBox.Show(Strings.NotAvailableInDemo, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			return false;
		}

		public Property<int> ConnectionComputationIteration
		{
			get
			{
				// Starts at 1. The validator returns null for positive values and a formatted
				// error for others, so 0 or -3 is rejected.
				return this.connectionComputationIteration ?? (this.connectionComputationIteration = new Property<int>(nameof(ConnectionComputationIteration), 1)
				{
					Validate = v =>
					{
						if (v > 0)
							return null;

						return string.Format(Strings.ErrorGreaterThanX, 0);
					}
				});
			}
		}

		public IEnumerable<int> ConnectionComputationIterationValues
		{
			get
			{
				// The choices 1 to 10 are built once and cached as an array.
				return this.connectionComputationIterationValues ?? (this.connectionComputationIterationValues = Enumerable.Range(1, 10).ToArray());
			}
		}
	}
}
