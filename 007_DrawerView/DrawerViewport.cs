using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Validators;
using CalvaRex.Drawer.ViewModel;
using CalvaRex.Drawer.ViewModel.Reporting;
using HelixToolkit.Wpf;
using ModelExport;

namespace CalvaRex.Drawer.View
{
    /// <summary>
    /// Shows the solids of the elements of its DrawerViewModel (the DataContext), with what the
    /// View tab's toggles add (names, joists, wall details, xlam directions, points). It draws
    /// them again when the aspect or a toggle changes, and paints them again when the highlight or
    /// the clusters change: highlighted items stand out, clusters take a colour each, the
    /// verification colouring shows the checks the Verification tab selects (and the values of its
    /// loads views), the error aspect the validation's problems, the other analysis aspects show
    /// the model in grey (the kit one with each wall's connections, the dynamic one displaced by
    /// the selected mode) and the others colour it by kind of element.
    /// </summary>
    public class DrawerViewport : HelixViewport3D
    {
        private static readonly Color HighLightColor = Colors.OrangeRed;

        /// <summary>
        /// Displacement (m) drawn for a mode's largest storey displacement.
        /// </summary>
        private const double ModeScale = 1;

        private static readonly Color[] ClusterColors =
        {
            Colors.SteelBlue, Colors.Gold, Colors.SeaGreen, Colors.Orchid, Colors.Peru, Colors.Turquoise, Colors.Crimson, Colors.OliveDrab
        };

        /// <summary>
        /// The elements that take the keyboard focus back, the last on top.
        /// </summary>
        public readonly Stack<UIElement> focusOwner = new Stack<UIElement>();

        public DrawerViewport()
        {
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Looks at the model from above its south-east corner, all of it in view.
        /// </summary>
        public void SetDefaultCamera()
        {
            Camera.LookDirection = new Vector3D(-1, 1, -1);
            Camera.UpDirection = new Vector3D(0, 0, 1);
            ZoomToFit();
        }

        /// <summary>
        /// Keeps the look direction and moves the camera so that the sphere round the model fits
        /// in the narrower side of the view.
        /// </summary>
        public void ZoomToFit()
        {
            var bounds = Rect3D.Empty;
            foreach (var visual in Children.OfType<ItemVisual>())
                bounds.Union(visual.Content.Bounds);
            if (bounds.IsEmpty)
                return;
            var diagonal = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
            var halfAngle = Math.Atan(Math.Tan(((Camera as PerspectiveCamera)?.FieldOfView ?? 45) * Math.PI / 360)
                * (ActualWidth > ActualHeight && ActualHeight > 0 ? ActualHeight / ActualWidth : 1));
            var look = Camera.LookDirection;
            look *= Math.Max(diagonal.Length / 2, 1) / Math.Sin(halfAngle) / look.Length;
            Camera.Position = bounds.Location + diagonal / 2 - look;
            Camera.LookDirection = look;
        }

        /// <summary>
        /// The item whose solid is under the point (relative to the Viewport), or null.
        /// </summary>
        internal BaseViewModelItem FindItem(Point position) =>
            ((VisualTreeHelper.HitTest(Viewport, position) as RayHitTestResult)?.VisualHit as ItemVisual)?.Item;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is DrawerViewModel old)
            {
                old.PropertyChanged -= Redraw;
                Toggles(old).ForEach(t => t.PropertyChanged -= Redraw);
                old.HighLight.CollectionChanged -= Paint;
                old.ClusteringManager.PropertyChanged -= Paint;
            }
            if (e.NewValue is DrawerViewModel viewModel)
            {
                viewModel.PropertyChanged += Redraw;
                Toggles(viewModel).ForEach(t => t.PropertyChanged += Redraw);
                viewModel.HighLight.CollectionChanged += Paint;
                viewModel.ClusteringManager.PropertyChanged += Paint;
            }
            Redraw(null, null);
            // A view model following another (undo, redo, a derived project) keeps the camera.
            if (e.OldValue == null)
                SetDefaultCamera();
        }

        private void Redraw(object sender, PropertyChangedEventArgs e)
        {
            // A toggle tells its Value and then its HasError: the first is enough.
            if (e?.PropertyName == nameof(Property<bool>.HasError))
                return;
            Children.Clear();
            if (!(DataContext is DrawerViewModel viewModel))
                return;
            Children.Add(new ModelVisual3D
            {
                Content = new Model3DGroup
                {
                    Children =
                    {
                        new AmbientLight(Color.FromRgb(80, 80, 80)),
                        new DirectionalLight(Colors.White, new Vector3D(-1, -2, -3)),
                        new DirectionalLight(Color.FromRgb(100, 100, 100), new Vector3D(1, 2, 1))
                    }
                }
            });
            var mode = viewModel.Aspect == ViewAspect.DynamicMode ? viewModel.Analysis.SelectedDynamicMode.Value : null;
            var levels = viewModel.ModelProject.SeismicModel.Levels;
            foreach (var item in viewModel.Items)
            {
                var mesh = Solids.Build(item.Model);
                if (mesh == null)
                    continue;
                var visual = new ItemVisual { Item = item, Content = new GeometryModel3D { Geometry = mesh } };
                var details = new Model3DGroup();
                var bounds = mesh.Bounds;
                void Add(Geometry3D geometry, Color color)
                {
                    if (geometry != null)
                        details.Children.Add(new GeometryModel3D(geometry, new DiffuseMaterial(new SolidColorBrush(color))));
                }
                Add(Solids.Details(item.Model, viewModel.ShowFloorBeams.Value, viewModel.ShowWallDetails.Value), Colors.DimGray);
                if (viewModel.ShowXLAMDirection.Value)
                    Add(Solids.XlamArrow(item.Model), Colors.Blue);
                // The error aspect labels each element with its problems, the kit aspect each wall
                // with its connections, and the verification each element with the value of the
                // loads view selected.
                string message = null;
                var text = viewModel.Aspect == ViewAspect.ErrorMessage ? (viewModel.ModelProject.Annotation?.TryGetValue(item.Model, out message, AnnotationPaths.Message) == true ? message : null)
                    : viewModel.Aspect == ViewAspect.Kit ? Connections(item.Model as Wall)
                    : viewModel.Aspect == ViewAspect.VerificationColoring ? LoadValue(viewModel.Analysis, item.Model) : null;
                if (string.IsNullOrEmpty(text) && viewModel.ShowName.Value)
                    text = (item.Model as BaseElement)?.Name;
                var label = Solids.Label(text, new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ + 0.05), 0.15 * ((text?.Split('\n').Length ?? 1) + 1));
                if (label != null)
                    details.Children.Add(label);
                // The details answer a click as their element does.
                if (details.Children.Count > 0)
                    visual.Children.Add(new ItemVisual { Item = item, Content = details });
                // Each storey moves by its share of the mode: an element goes with the storey whose
                // walls start below its middle (a floor with the walls under it).
                var level = levels.Count(l => l.Walls[0].Point1.Z < bounds.Z + bounds.SizeZ / 2 - 0.05) - 1;
                if (mode != null && level >= 0 && level < mode.Shape.Length)
                    visual.Transform = new TranslateTransform3D((mode.Name.StartsWith("X") ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0)) * mode.Shape[level] * ModeScale);
                Children.Add(visual);
            }
            if (viewModel.ShowPoints.Value)
                Children.Add(new ModelVisual3D { Content = new GeometryModel3D(Solids.Markers(viewModel.Points.Points, 0.08), new DiffuseMaterial(Brushes.Black)) });
            Paint(null, null);
        }

        /// <summary>
        /// The View tab's toggles that change the drawing. ShowNotes is not among them: the model
        /// holds no notes, so there is nothing for it to show.
        /// </summary>
        private static List<Property<bool>> Toggles(DrawerViewModel viewModel) =>
            new List<Property<bool>> { viewModel.ShowName, viewModel.ShowFloorBeams, viewModel.ShowWallDetails, viewModel.ShowXLAMDirection, viewModel.ShowPoints };

        /// <summary>
        /// The wall's hold-down and shear connection as the DXF legend describes them.
        /// </summary>
        private static string Connections(Wall wall) => wall == null ? null : string.Join("\n", new IConnectorDescriptor[]
            {
                wall.TractionConnection == null ? null : new TractionConnectorDescriptor(wall.TractionConnection),
                wall.ShearConnection == null ? null : new ShearConnectorDescriptor(wall.ShearConnection)
            }.Where(d => d != null).Select(d => d.Description.Replace("\\P", "\n")));

        /// <summary>
        /// The element's value, from the last analysis, of the loads view the Verification tab
        /// selected; null for another view or another kind of element.
        /// </summary>
        private static string LoadValue(AnalysisViewModel analysis, object element)
        {
            var view = analysis.SelectedView.Value;
            var field = view is WallLoadsView || view is PillarLoadsView || view is BeamLoadsView || view is FloorLoadsView ? AnalysisFieldsVisibilityManager.FieldOf(view) : null;
            return field != null && analysis.Annotation != null && (field is WallInfoName ? element is Wall || element is Pillar : field is BeamInfoName ? element is Beam : element is Floor)
                && analysis.Annotation.TryGetValue(element, out double value, field.ToString()) ? value.ToString("G4", CultureInfo.CurrentCulture) : null;
        }

        /// <summary>
        /// Green when the element passed the check the Verification tab selected (when none is,
        /// all of its checks), red when it failed; grey when it was not computed or the selected
        /// view is no check of its kind. The passed checks are read as VerificationPassedConverter
        /// reads them: the selected value among the element's Verifications of the same type, the
        /// failed ones among its Failed.
        /// </summary>
        private static Color Verdict(AnalysisViewModel analysis, object element)
        {
            var annotation = analysis.Annotation;
            var view = analysis.SelectedView.Value;
            bool Holds(string path) => annotation.TryGetValue(element, out Array checks, path) && checks.GetType().GetElementType() == view.GetType() && Array.IndexOf(checks, view) >= 0;
            var passed = annotation == null ? null
                : view == null ? (annotation.TryGetValue(element, out MessageType level, AnnotationPaths.ErrorLevel) ? level < MessageType.Error : (bool?)null)
                : Holds(AnnotationPaths.Verifications) ? true : Holds(AnnotationPaths.Failed) ? false : (bool?)null;
            return passed == null ? Colors.LightGray : passed.Value ? Colors.LimeGreen : Colors.Red;
        }

        /// <summary>
        /// The validation's level of the element: orange for a warning, red for an error, grey for
        /// none.
        /// </summary>
        private static Color Problem(Annotation annotation, object element) =>
            annotation == null || !annotation.TryGetValue(element, out MessageType level, AnnotationPaths.ErrorLevel) || level == MessageType.Normal ? Colors.LightGray
            : level == MessageType.Warning ? Colors.Orange : Colors.Red;

        private void Paint(object sender, EventArgs e)
        {
            var viewModel = (DrawerViewModel)DataContext;
            var clusters = viewModel.ClusteringManager.Clusters;
            foreach (var visual in Children.OfType<ItemVisual>())
            {
                var cluster = clusters.FirstIndex(g => g.Contains(visual.Item));
                var color = visual.Item.HighLight ? HighLightColor
                    : clusters.Count > 0 ? (cluster < 0 ? Colors.LightGray : ClusterColors[cluster % ClusterColors.Length])
                    : viewModel.Aspect == ViewAspect.VerificationColoring ? Verdict(viewModel.Analysis, visual.Item.Model)
                    : viewModel.Aspect == ViewAspect.ErrorMessage ? Problem(viewModel.ModelProject.Annotation, visual.Item.Model)
                    : (int)viewModel.Aspect > 100 ? Colors.LightGray
                    : visual.Item.Model is Wall ? Colors.BurlyWood : visual.Item.Model is Floor ? Colors.Wheat : Colors.Sienna;
                var material = new DiffuseMaterial(new SolidColorBrush(color));
                var model = (GeometryModel3D)visual.Content;
                model.Material = material;
                model.BackMaterial = material;
            }
        }

        private class ItemVisual : ModelVisual3D
        {
            public BaseViewModelItem Item;
        }
    }
}
