/*
 * Collects the foundation export settings in one FoundationExportConfig and writes four outputs to
 * a folder. The config is bound to form at construction with the unit labels m, kN and kNm.
 * Whenever the window's DataContext changes, the combination categories of the DrawerViewModel are
 * copied into the config. Export copies the folder text into the config, creates the folder and
 * runs the DXF, CSV, sollecitation and combinations writers in that order. It closes only if none
 * of them throws; otherwise the message is shown and the window stays open with its settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.ViewModel;
using Microsoft.Win32;
using ModelExport;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Writes the foundation files of the DrawerViewModel's project with the settings filled in.
    /// </summary>
    public partial class ExportFoundationWindow
    {
        /// <summary>
        /// A single config lives as long as the window, so values edited in the form survive a
        /// failed export and each category refresh.
        /// </summary>
        private readonly FoundationExportConfig config = new FoundationExportConfig
        {
            DistanceFactorLabel = "m",
            ForceFactorLabel = "kN",
            MomentumFactorLabel = "kNm"
        };

        public ExportFoundationWindow()
        {
            InitializeComponent();
            form.DataContext = config;
            // Only a default: Browse may replace it, and Export reads the text.
            folder.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // The view model is not known in the constructor, so the categories are filled on each
            // DataContext change. A DataContext that is not a DrawerViewModel makes the cast in
            // FillCategories throw, and null leads to a NullReferenceException on .Analysis.
            DataContextChanged += (s, e) => FillCategories();
        }

        /// <summary>
        /// The categories the last analysis computed; another label would find no results.
        /// </summary>
        private void FillCategories()
        {
            // Pairs whose second item is null are dropped, and each remaining pair becomes an
            // entry labelled with its first item. For example, (A, results) and (B, null) give a
            // single entry A. The new list replaces any earlier one, including edits made in the
            // form.
            config.CombinationCategories = ((DrawerViewModel)DataContext).Analysis.CombinationCategories.Value
                .Where(c => c.Item2 != null).Select(c => new CombinationEntry { Label = c.Item1 }).ToList();
            // The config object is the same instance, so the DataContext is set to null and back
            // to make every binding in form re-read the new list.
            form.DataContext = null;
            form.DataContext = config;
        }

        /// <summary>
        /// The folder is the one of the file chosen.
        /// </summary>
        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { InitialDirectory = folder.Text, FileName = "geometry.dxf", Filter = "AutoCAD DXF (*.dxf)|*.dxf" };
            // ShowDialog returns bool?, so comparing with true treats both cancel (false) and null
            // as no choice.
            if (dialog.ShowDialog() == true)
                folder.Text = Path.GetDirectoryName(dialog.FileName);
        }

        private void ExportClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (DrawerViewModel)DataContext;
            // Set before the writers are built, because each of them receives this same config.
            config.OutputPath = folder.Text;
            try
            {
                // Does nothing for a folder that already exists and creates missing parent
                // folders; an invalid path throws into the catch below.
                Directory.CreateDirectory(config.OutputPath);
                // If a later writer throws, the files written by the earlier ones stay in the
                // folder.
                new FoundationDxfExport(config).WriteToFile(viewModel.ModelProject);
                new FoundationCsvExport(config).WriteToFile(viewModel.ModelProject);
                new FoundationSollecitationCsvExport(config).WriteToFile(viewModel);
                new FoundationCombinationsExport(config).WriteToFile(viewModel);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                // Returning here skips Close, so the user can change the folder and export again.
                return;
            }
            Close();
        }
    }
}
