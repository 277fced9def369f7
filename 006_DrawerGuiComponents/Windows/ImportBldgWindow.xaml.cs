using System;
using System.IO;
using System.Windows;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;
using Microsoft.Win32;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Adds the elements of a project file to the project of the DrawerViewModel: on OK, Model is
    /// that project with the new elements and Applyed is true.
    /// </summary>
    public partial class ImportBldgWindow
    {
        public ImportBldgWindow()
        {
            InitializeComponent();
        }

        public bool Applyed { get; private set; }

        public Project Model { get; private set; }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Project (*.bldg)|*.bldg" };
            if (dialog.ShowDialog() == true)
                file.Text = dialog.FileName;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (DrawerViewModel)DataContext;
            Project read;
            try
            {
                read = Serializer.Read(file.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                // Read locks the file it reads: the lock goes back to the open project's file.
                FileLocker.Release();
                if (File.Exists(viewModel.FilePath.Value))
                    FileLocker.Lock(viewModel.FilePath.Value);
            }

            Model = viewModel.ModelProject;
            read.Elements.ForEach(element => element.Owner = Model);
            Model.Elements.AddRange(read.Elements);
            Applyed = true;
            Close();
        }
    }
}
