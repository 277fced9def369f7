/*
 * Ribbon tab code-behind whose commands export or open reports for the DrawerViewModel in
 * DataContext. The DXF, IFC and foundation exports first check for elements hidden from that
 * output. The user can cancel there, which applies a clustering and stops the export. The DXF
 * commands also require up-to-date analysis annotations and at least one wall shown in DXF. The
 * print, report, bill-of-quantities and seismic-certification commands open a URL from the
 * localized resources. Most of them first show the NotAvailableInDemo message. Two properties
 * expose licence flags for binding.
 */
using ModelExport;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using CalvaRex.Common;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.GuiComponents;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;
using Localization = CalvaRex.Drawer.Localization;
namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// RibbonTabReport.xaml logica di interazione
    /// </summary>
    public partial class RibbonTabReport
	{
		/// <summary>
		/// Lazily filled backing fields; each command property creates its RelayCommand on first
		/// read and returns the same instance after that.
		/// </summary>
		private ICommand printCommand;
		private ICommand exportReportCommand;
		private ICommand exportDxfCommand;
		private ICommand openDxfCommand;
		private ICommand exportIfcCommand;
		private ICommand exportBaseIfcCommand;
		private ICommand exportFoundationCommand;
		private ICommand exportBoQCommand;
		private ICommand openBoQCommand;
		private ICommand openSeismicCertificationCommand;

		public RibbonTabReport()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Counts floors, walls, pillars and beams that match selector. With none, it returns true
		/// without asking. Otherwise it asks the user, naming the count. If the user chooses the
		/// cancel label, the manager gets clusteringCriteria and the method returns false. Any
		/// other answer returns true. Example: 3 walls with ShowInDxf false and a cancel answer
		/// give false after ApplyProgrammatically runs.
		/// </summary>
		private bool AlertForHideElementsAndProceed(Func<BaseElement, bool> selector, Func<BaseViewModelItem, string> clusteringCriteria)
		{
			var viewModel = (DrawerViewModel)DataContext;

			// Only these four element types are counted, so other elements hidden from the output
			// never trigger the question.
			int hiddenCount = viewModel.ModelProject.Elements.Where(i => i is Floor || i is Wall || i is Pillar || i is Beam).Count(selector);

			if (hiddenCount > 0 &&
				CustomMessageBox.Show(Localization.Properties.Strings.WindowTitle,
					string.Format(Localization.Properties.Strings.QuestionHideElements, hiddenCount),
					new [] { Localization.Properties.Strings.QuestionHideElementsOk, Localization.Properties.Strings.QuestionHideElementsCancel }) == Localization.Properties.Strings.QuestionHideElementsCancel
			)
			{
				viewModel.ClusteringManager.ApplyProgrammatically(clusteringCriteria);
				return false;
			}
			return true;
		}

		private bool ValidAnalysis()
		{
			var viewModel = (DrawerViewModel)DataContext;
			// True when every combination category's second item is null or true; an empty list
			// also gives true.
			return viewModel.Analysis.CombinationCategories.Value.All(cc => !cc.Item2.HasValue || cc.Item2.Value);
		}

		/// <summary>
		/// Returns null when the dialog is cancelled or closed, and callers treat null as a reason
		/// to stop.
		/// </summary>
		private string GetFileNameForSaving(string filter)
		{
			var saveFileDialog = new Microsoft.Win32.SaveFileDialog { Filter = filter };
			if (saveFileDialog.ShowDialog() != true)
				return null;
			return saveFileDialog.FileName;
		}

		private bool CheckAnalisisUpToDate()
		{
			// Stale annotations show a fixed message and return false, so callers stop before any
			// dialog or export.
			if (((DrawerViewModel)DataContext).Analysis.AreAnnotationsUpToDate.Value)
				return true;

			MessageBox.Show("Rieseguire l'analisi prima di procedere con la stampa della relazione", Localization.Properties.Strings.WindowTitle);
			return false;
		}

		/// <summary>
		/// PrintCommand and ExportReportCommand behave alike: an information box, then
		/// DemoReportUrl is opened through Process.Start, and any failure shows GenericError.
		/// </summary>
		public ICommand PrintCommand => printCommand ?? (printCommand = new RelayCommand(_ =>
		{
			MessageBox.Show(Localization.Properties.Strings.NotAvailableInDemo, Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			try
			{
				Process.Start(Localization.Properties.Strings.DemoReportUrl);
			}
			catch (Exception)
			{
				MessageBox.Show(Localization.Properties.Strings.GenericError, Localization.Properties.Strings.WindowTitle);
			}
		}));

		public ICommand ExportReportCommand => exportReportCommand ?? (exportReportCommand = new RelayCommand(_ =>
		{
			MessageBox.Show(Localization.Properties.Strings.NotAvailableInDemo, Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			try
			{
				Process.Start(Localization.Properties.Strings.DemoReportUrl);
			}
			catch (Exception)
			{
				MessageBox.Show(Localization.Properties.Strings.GenericError, Localization.Properties.Strings.WindowTitle);
			}
		}));


		public ICommand ExportDxfCommand => exportDxfCommand ?? (exportDxfCommand = new RelayCommand(_ =>
		{
			// The checks run in order: fresh analysis, the hidden-element question, at least one
			// wall to draw, then the file name. A refused check never reaches the save dialog.
			if (!CheckAnalisisUpToDate())
				return;

			if (!AlertForHideElementsAndProceed(e => !e.ShowInDxf, GeneralClusteringCriteria.ShowInDxf))
				return;

			// At least one Wall must have ShowInDxf set; other element types alone are not enough.
			if (!((DataContext as DrawerViewModel).ModelProject.Elements.OfType<Wall>()).Any(ww => ww.ShowInDxf))
			{
				MessageBox.Show(Localization.Properties.Strings.ErrorDxfNoWall, Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			var fileName = GetFileNameForSaving(@"AutoCAD DXF (Drawing Exchange Format) (*.dxf)|*.dxf");
			if (fileName == null)
				return;

			// The parent window is disabled, with a busy box, during the synchronous write. Every
			// exception is caught below, so the restore steps after the catch blocks always run.
			var parentWin = System.Windows.Window.GetWindow(this);
			parentWin.Cursor = Cursors.Wait;
			parentWin.IsEnabled = false;
			BusyWindow.OpenBox(Localization.Properties.Strings.DxfExportInProgress);
			try
			{
				var viewModel = (DataContext as DrawerViewModel);
				new DxfExport().WriteToFile(viewModel.ModelProject, fileName);
			}
			catch (IOException exc)
			{
				// An IOException's own message is shown; any other exception gets a fixed message.
				MessageBox.Show(exc.Message, Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			catch
			{
				MessageBox.Show("Impossibile scrivere su file", Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			parentWin.Cursor = Cursors.Arrow;
			BusyWindow.CloseBox();
			parentWin.IsEnabled = true;
		}));

		public ICommand OpenDxfCommand => openDxfCommand ?? (openDxfCommand = new RelayCommand(_ =>
		{
			if (!CheckAnalisisUpToDate())
				return;

			if (!AlertForHideElementsAndProceed(e => !e.ShowInDxf, GeneralClusteringCriteria.ShowInDxf))
				return;

			if (!((DataContext as DrawerViewModel).ModelProject.Elements.OfType<Wall>()).Any(ww => ww.ShowInDxf))
			{
				MessageBox.Show(Localization.Properties.Strings.ErrorDxfNoWall, Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// Empty until the temp name is assigned, so an earlier failure shows empty quotes in
			// the error message.
			var tempFile = string.Empty;
			try
			{
				var parentWin = System.Windows.Window.GetWindow(this);
				parentWin.Cursor = Cursors.Wait;
				parentWin.IsEnabled = false;
				BusyWindow.OpenBox(Localization.Properties.Strings.DxfExportInProgress);
				// The drawing goes to a temp file with the dxf extension, and Process.Start then
				// opens it in whatever application the system associates with that extension.
				tempFile = TempFiles.GetTempFileName(System.IO.Path.GetTempPath(), "dxf");
				var viewModel = (DataContext as DrawerViewModel);
				new DxfExport().WriteToFile(viewModel.ModelProject, tempFile);
				parentWin.Cursor = Cursors.Arrow;
				BusyWindow.CloseBox();
				parentWin.IsEnabled = true;
				// Process.Start runs after the UI is restored, so a failure here also lands in the
				// catch, which restores the same state again.
				Process.Start(tempFile);
			}
			catch
			{
				var parentWin = System.Windows.Window.GetWindow(this);
				parentWin.Cursor = Cursors.Arrow;
				BusyWindow.CloseBox();
				parentWin.IsEnabled = true;
				BusyWindow.CloseBox();
				MessageBox.Show($"Impossibile aprire il file '{tempFile}'", Localization.Properties.Strings.WindowTitle);
			}
		}));

		/// <summary>
		/// Both IFC commands share ExportIfc, with detailedView true here and false for the base
		/// export.
		/// </summary>
		public ICommand ExportIfcCommand => exportIfcCommand ?? (exportIfcCommand = new RelayCommand(_ => ExportIfc(true)));
		public ICommand ExportBaseIfcCommand => exportBaseIfcCommand ?? (exportBaseIfcCommand = new RelayCommand(_ => ExportIfc(false)));
		private void ExportIfc(bool detailedView)
		{
			// Unlike DXF, IFC export does not check that the analysis is up to date; only the
			// hidden-element question and the file name guard it.
			if (!AlertForHideElementsAndProceed(e => !e.ShowInIfc, GeneralClusteringCriteria.ShowInIfc))
				return;

			var fileName = GetFileNameForSaving(@"Ifc (*.ifc)|*.ifc");
			if (fileName == null)
				return;

			try
			{
				var viewModel = (DataContext as DrawerViewModel);
				new IfcExport().WriteToFile(viewModel.ModelProject, fileName, detailedView);
			}
			catch (IOException exc)
			{
				MessageBox.Show(exc.Message, Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			catch
			{
				MessageBox.Show("Impossibile scrivere su file", Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		public ICommand ExportFoundationCommand => exportFoundationCommand ?? (exportFoundationCommand = new RelayCommand(_ => ExportFoundation()));
		private void ExportFoundation()
		{
			// After the hidden-element question, the foundation window gets the same DataContext
			// and runs modally.
			if (!AlertForHideElementsAndProceed(e => !e.ShowInFoundation, GeneralClusteringCriteria.ShowInFoundation))
				return;

            var win = new ExportFoundationWindow { DataContext = DataContext };
			win.ShowDialog();
		}

		public ICommand ExportBoQCommand => exportBoQCommand ?? (exportBoQCommand = new RelayCommand(_ =>
		{
			try
			{
				// This command opens DemoBoQUrl directly, while OpenBoQCommand shows the
				// NotAvailableInDemo message first.
				Process.Start(Localization.Properties.Strings.DemoBoQUrl);
			}
			catch (Exception)
			{
				MessageBox.Show(Localization.Properties.Strings.GenericError, Localization.Properties.Strings.WindowTitle);
			}
		}));

		public ICommand OpenBoQCommand => openBoQCommand ?? (openBoQCommand = new RelayCommand(_ =>
		{
			MessageBox.Show(Localization.Properties.Strings.NotAvailableInDemo, Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			try
			{
				Process.Start(Localization.Properties.Strings.DemoBoQUrl);
			}
			catch (Exception)
			{
				MessageBox.Show(Localization.Properties.Strings.GenericError, Localization.Properties.Strings.WindowTitle);
			}
		}));

        public ICommand OpenSeismicCertificationCommand => openSeismicCertificationCommand ?? (openSeismicCertificationCommand = new RelayCommand(_ =>
        {
			// Stale annotations stop the command before the message and the URL.
			if (!CheckAnalisisUpToDate())
				return;

			MessageBox.Show(Localization.Properties.Strings.NotAvailableInDemo, Localization.Properties.Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			try
			{
				Process.Start(Localization.Properties.Strings.DemoClassSismUrl);
			}
			catch (Exception)
			{
				MessageBox.Show(Localization.Properties.Strings.GenericError, Localization.Properties.Strings.WindowTitle);
			}
        }, CanOpenSeismicCertification));

        /// <summary>
        /// Used as the CanExecute test. A null DataContext yields true through the null-conditional
        /// and the ?? fallback; otherwise the command is enabled only when a horizontal analysis
        /// exists.
        /// </summary>
        private bool CanOpenSeismicCertification(object parameter)
        {
            return ((DrawerViewModel)DataContext)?.Analysis.HasHorizontalAnalysis.Value ?? true;
        }

        /// <summary>
        /// Licence flags for binding; bills of quantities depend on the FoundationExport bit, and
        /// seismic classification on its own bit.
        /// </summary>
        public bool EnableBillOfQuantities => (CheckLicence.Options & LicenceOptions.FoundationExport) > 0;
        public bool EnableSeismicClassification => (CheckLicence.Options & LicenceOptions.SeismicClassification) > 0;
    }
}
