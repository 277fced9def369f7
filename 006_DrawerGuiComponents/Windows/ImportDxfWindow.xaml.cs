using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Data;
using CalvaRex.Drawer.ViewModel;
using Microsoft.Win32;
using netDxf;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Adds walls drawn in a DXF file to the project of the DrawerViewModel: on OK, Model is that
    /// project with the new walls and Applyed is true.
    /// </summary>
    public partial class ImportDxfWindow
    {
        public ImportDxfWindow()
        {
            InitializeComponent();
        }

        public bool Applyed { get; private set; }

        public Project Model { get; private set; }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "AutoCAD DXF (*.dxf)|*.dxf" };
            if (dialog.ShowDialog() == true)
                file.Text = dialog.FileName;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (!double.TryParse(level.Text, out var z) || !double.TryParse(height.Text, out var h) || h <= 0)
            {
                MessageBox.Show(Strings.InvalidField, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            List<(Vector2 Start, Vector2 End)> segments;
            try
            {
                segments = DxfWallImport.Segments(DxfDocument.Load(file.Text)).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Model = ((DrawerViewModel)DataContext).ModelProject;
            int count = Model.Elements.OfType<Wall>().Count();
            // The next W number no element of the project bears.
            var names = new HashSet<string>(Model.Elements.Select(e => e.Name));
            string NextName() => "W" + (count = Enumerable.Range(count + 1, int.MaxValue - count - 1).First(i => names.Add("W" + i)));
            // Connections as the IFC import gives them: walls above 0.5 m stand on a floor.
            Model.Elements.AddRange(segments.Select(s => new Wall
            {
                Name = NextName(),
                Point1 = new Point3D(s.Start.X, s.Start.Y, z),
                Point2 = new Point3D(s.End.X, s.End.Y, z),
                Point3 = new Point3D(s.Start.X, s.Start.Y, z + h),
                Point4 = new Point3D(s.End.X, s.End.Y, z + h),
                TractionConnection = DataRoot.Instance.Templates.TractionConnections.First(c => c.InterFloor == (z > 0.5)),
                ShearConnection = DataRoot.Instance.Templates.ShearConnections.First(c => c.InterFloor == (z > 0.5)),
                Owner = Model
            }));
            Applyed = true;
            Close();
        }
    }

    /// <summary>
    /// The DXF import rule: each LINE is a wall, each LWPOLYLINE a wall per side (a closed one
    /// also from its last vertex back to the first); sides of no length are left out.
    /// </summary>
    public static class DxfWallImport
    {
        public static IEnumerable<(Vector2 Start, Vector2 End)> Segments(DxfDocument document) =>
            document.Lines.Select(l => (new Vector2(l.StartPoint.X, l.StartPoint.Y), new Vector2(l.EndPoint.X, l.EndPoint.Y)))
                .Concat(document.LwPolylines.SelectMany(p => p.Vertexes.Select(v => v.Position)
                    .Zip(p.Vertexes.Skip(1).Concat(p.Vertexes.Take(p.Closed ? 1 : 0)).Select(v => v.Position), (a, b) => (a, b))))
                .Where(s => s.Item1.X != s.Item2.X || s.Item1.Y != s.Item2.Y);
    }
}
