/*
 * Drives the drawing tab of the ribbon, working on the DrawerViewModel in this control's
 * DataContext. The two import commands open a modal window on the current view model. If the user
 * applies it, they record the imported model as a Storyboard action, build a new DrawerViewModel
 * that shares the same Storyboard and make it the window's DataContext. DXF import also highlights
 * the elements that were not in the old model. The other commands write the model to a DXF file,
 * open it from a temp file or rename every element.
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
using CalvaRex.Drawer.ViewModel;
using CalvaRex.Drawer.Localization.Properties;
using System.IO;
using CalvaRex.Drawer.Model.Validators;
using Tab = System.Windows.Controls.TabControl;

#endregion

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// Interaction logic for RibbonTabDraw.xaml
    /// </summary>
    public partial class RibbonTabDraw
    {
        private ICommand importDxfCommand;

        private ICommand importBldgCommand;

        private ICommand exportDxfCommand;

        private ICommand openDxfCommand;

        private ICommand renameAllElementsCommand;

        public RibbonTabDraw()
        {
            InitializeComponent();
        }

        public ICommand ImportDxfCommand
        {
            get
            {
                return importDxfCommand ?? (importDxfCommand = new RelayCommand(
                    _ =>
                    {
                        ShowImportDxf();
                    }));
            }
        }

        private void ShowImportDxf()
        {
            var viewModel = DataContext as DrawerViewModel;
            if (viewModel == null)
                return;

            var wnd = new ImportDxfWindow { DataContext = viewModel };
            wnd.SetResourceReference(BackgroundProperty, SystemColors.ControlBrushKey);
            wnd.ShowDialog();

            // Nothing changes unless the import window reports that it was applied.
            if (wnd.Applyed)
            {
                // The action is recorded on the old view model's Storyboard, which the new view
                // model then reuses, so the history continues across the swap.
                viewModel.Storyboard.AddAction(Strings.ImportDxf, wnd.Model);

                //Create new View Model
                var drawerViewModel = new DrawerViewModel(wnd.Model, viewModel.Storyboard);//attach old to new
                drawerViewModel.FireAnalysis = (CheckLicence.Options & LicenceOptions.Fire) != 0;
				drawerViewModel.UpdateExpired = CheckLicence.UpdateExpired;

				//Set main project at new
				Window.GetWindow(this).DataContext = drawerViewModel;

                // Items of the new view model whose Model is not among the old models count as
                // newly imported. Each one is added to both view models' HighLight collections and
                // flagged as highlighted.
                var oldElements = viewModel.Items.Select(i => i.Model);
                drawerViewModel.Items.Where(i => !oldElements.Contains(i.Model)).ForEach(i =>
                {
                    drawerViewModel.HighLight.Add(i);
                    viewModel.HighLight.Add(i);
                    i.HighLight = true;
                });
            }
        }

        public ICommand ImportBldgCommand
        {
            get
            {
                return importBldgCommand ?? (importBldgCommand = new RelayCommand(
                    _ =>
                    {
                        ShowImportBldg();
                    }));
            }
        }

        private void ShowImportBldg()
        {
            var viewModel = DataContext as DrawerViewModel;
            if (viewModel == null)
                return;

            // Follows the same apply, record and swap sequence as the DXF import, but highlights
            // nothing.
            var window = new ImportBldgWindow { DataContext = viewModel };
            window.SetResourceReference(BackgroundProperty, SystemColors.ControlBrushKey);
            window.ShowDialog();

            if (window.Applyed)
            {
                viewModel.Storyboard.AddAction(Strings.ImportBldg, window.Model);

                //Create new View Model
                var drawerViewModel = new DrawerViewModel(window.Model, viewModel.Storyboard);//attach old to new
                drawerViewModel.FireAnalysis = (CheckLicence.Options & LicenceOptions.Fire) != 0;
				drawerViewModel.UpdateExpired = CheckLicence.UpdateExpired;

				//Set main project at new
				Window.GetWindow(this).DataContext = drawerViewModel;
            }
        }

        /// <summary>
        /// Returns null when the user cancels the dialog, otherwise the chosen path; the filter
        /// uses the dialog's "description|pattern" format.
        /// </summary>
        private string GetFileNameForSaving(string filter)
        {
            var sfd = new SaveFileDialog { Filter = filter };

            return sfd.ShowDialog().Value ? sfd.FileName : null;
        }

        private string GetFileNameForReading(string filter)
        {
            var ofd = new OpenFileDialog { Filter = filter };

            return ofd.ShowDialog().Value ? ofd.FileName : null;
        }

        public ICommand ExportDxfCommand
        {
            get
            {
                return exportDxfCommand ?? (exportDxfCommand = new RelayCommand(
                    _ =>
                    {
                        var filename = GetFileNameForSaving(@"AutoCAD DXF (Drawing Exchange Format) (*.dxf)|*.dxf");
                        if (filename == null)
                            return;

                        try
                        {
                            var viewModel = (DrawerViewModel)DataContext;
                            // Any failure is reported by message box. An IOException shows its own
                            // message, and every other exception shows a fixed text.
                            new ModelExport.DxfExport().WriteToFile(viewModel.ModelProject, filename);
                        }
                        catch (IOException ex)
                        {
                            MessageBox.Show(ex.Message, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Impossibile scrivere su file", Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                    }));
            }
        }

        public ICommand OpenDxfCommand
        {
            get
            {
                return openDxfCommand ?? (openDxfCommand = new RelayCommand(
                    _ =>
                    {
                        string path = string.Empty;

                        try
                        {
                            // The model is written to a new temp file with the dxf extension and
                            // passed to Process.Start to open it. If any step fails, the message
                            // shows the path, which is still empty if the temp name was never
                            // obtained.
                            path = TempFiles.GetTempFileName(System.IO.Path.GetTempPath(), "dxf");

                            var viewModel = (DrawerViewModel)DataContext;
                            new ModelExport.DxfExport().WriteToFile(viewModel.ModelProject, path);

                            System.Diagnostics.Process.Start(path);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(string.Format("Impossibile aprire il file '{0}'", path), Strings.WindowTitle);
                        }
                    }));
            }
        }

        public ICommand RenameAllElementsCommand
        {
            get
            {
                return renameAllElementsCommand ?? (renameAllElementsCommand = new RelayCommand(
                    _ =>
                    {
                        // Runs only after the user confirms with Yes.
                        var viewModel = DataContext as DrawerViewModel;
                        if (viewModel == null)
                            return;

                        if (MessageBox.Show(Strings.RenameAllConfirm, Strings.WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                            return;

                        //ricalcola il nome di ogni elemento INCLUSI QUELLI NON VISIBILI SUL PIANO.
                        viewModel.SelectNone();
                        // The selection is cleared before renaming. After renaming, the model is
                        // recorded as a Storyboard action and the view's aspect is refreshed.
                        viewModel.ModelProject.NameHelper.RenameAllElement();
                        viewModel.Storyboard.AddAction(Strings.RenameElements, viewModel.ModelProject);
                        viewModel.UpdateAspect();
                    }));
            }
        }
    }
}
