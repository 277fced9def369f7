// Stand-in for HelixToolkit.Wpf, which no package registry serves: a plain 3-D viewport with a
// camera, zoom, camera animation and mouse navigation (MouseNavigation.cs), holding only what
// DrawerView and the program use.
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// A control that holds a Viewport3D seen through a perspective camera.
    /// </summary>
    public partial class HelixViewport3D : ContentControl
    {
        public HelixViewport3D()
        {
            Viewport = new Viewport3D
            {
                Camera = new PerspectiveCamera(new Point3D(10, 10, 10), new Vector3D(-10, -10, -10), new Vector3D(0, 0, 1), 45)
            };
            // The transparent border takes the mouse where no model lies, too.
            Content = new Border { Background = Brushes.Transparent, Child = Viewport };
            CameraController = new CameraController(this);
        }

        public Viewport3D Viewport { get; }

        public ProjectionCamera Camera => (ProjectionCamera)Viewport.Camera;

        public Visual3DCollection Children => Viewport.Children;

        public CameraController CameraController { get; }
    }

    public class CameraController
    {
        private readonly HelixViewport3D viewport;

        public CameraController(HelixViewport3D viewport)
        {
            this.viewport = viewport;
        }

        /// <summary>
        /// Moves the camera along its look direction, keeping its target: a negative delta zooms in
        /// (the distance to the target shrinks by that share), a positive one zooms out.
        /// </summary>
        public void Zoom(double delta)
        {
            var camera = viewport.Camera;
            var target = camera.Position + camera.LookDirection;
            camera.LookDirection *= 1 + delta;
            camera.Position = target - camera.LookDirection;
        }
    }

    public static class CameraHelper
    {
        /// <summary>
        /// Moves the camera to the new position, look and up directions over the given milliseconds.
        /// </summary>
        public static void AnimateTo(ProjectionCamera camera, Point3D newPosition, Vector3D newDirection, Vector3D newUpDirection, double animationTime)
        {
            var duration = TimeSpan.FromMilliseconds(animationTime);
            camera.BeginAnimation(ProjectionCamera.PositionProperty, new Point3DAnimation(camera.Position, newPosition, duration) { FillBehavior = FillBehavior.Stop });
            camera.BeginAnimation(ProjectionCamera.LookDirectionProperty, new Vector3DAnimation(camera.LookDirection, newDirection, duration) { FillBehavior = FillBehavior.Stop });
            camera.BeginAnimation(ProjectionCamera.UpDirectionProperty, new Vector3DAnimation(camera.UpDirection, newUpDirection, duration) { FillBehavior = FillBehavior.Stop });
            camera.Position = newPosition;
            camera.LookDirection = newDirection;
            camera.UpDirection = newUpDirection;
        }
    }
}
