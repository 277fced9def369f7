using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;
using HelixToolkit.Wpf;

namespace CalvaRex.Drawer.View
{
    /// <summary>
    /// Shows the solids of the elements of its DrawerViewModel (the DataContext). It draws them
    /// again when the aspect changes or is updated, and paints them again when the highlight or
    /// the clusters change: highlighted items stand out, clusters take a colour each, the
    /// analysis aspects show the model in grey and the others colour it by kind of element.
    /// </summary>
    public class DrawerViewport : HelixViewport3D
    {
        private static readonly Color HighLightColor = Colors.OrangeRed;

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
                old.HighLight.CollectionChanged -= Paint;
                old.ClusteringManager.PropertyChanged -= Paint;
            }
            if (e.NewValue is DrawerViewModel viewModel)
            {
                viewModel.PropertyChanged += Redraw;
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
            foreach (var item in viewModel.Items)
            {
                var mesh = Solids.Build(item.Model);
                if (mesh != null)
                    Children.Add(new ItemVisual { Item = item, Content = new GeometryModel3D { Geometry = mesh } });
            }
            Paint(null, null);
        }

        private void Paint(object sender, EventArgs e)
        {
            var viewModel = (DrawerViewModel)DataContext;
            var clusters = viewModel.ClusteringManager.Clusters;
            foreach (var visual in Children.OfType<ItemVisual>())
            {
                var cluster = clusters.FirstIndex(g => g.Contains(visual.Item));
                var color = visual.Item.HighLight ? HighLightColor
                    : clusters.Count > 0 ? (cluster < 0 ? Colors.LightGray : ClusterColors[cluster % ClusterColors.Length])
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
