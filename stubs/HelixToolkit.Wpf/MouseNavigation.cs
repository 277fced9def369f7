// Mouse navigation of the stand-in viewport: the right button turns the camera round its target,
// the middle button (or Shift with the right one) pans, the wheel zooms. The left button stays
// free for the program's own selection.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public partial class HelixViewport3D
    {
        private const double DegreesPerPixel = 0.5;

        private MouseButton? dragButton;
        private bool panning;
        private Point lastPosition;

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (dragButton != null || (e.ChangedButton != MouseButton.Right && e.ChangedButton != MouseButton.Middle))
                return;
            StopCameraAnimation();
            panning = e.ChangedButton == MouseButton.Middle || (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            lastPosition = e.GetPosition(this);
            if (CaptureMouse())
                dragButton = e.ChangedButton;
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragButton == null)
                return;
            var position = e.GetPosition(this);
            var delta = position - lastPosition;
            lastPosition = position;
            if (panning)
                Pan(delta);
            else
                Rotate(delta);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton != dragButton)
                return;
            // Releasing the capture ends the drag in OnLostMouseCapture.
            ReleaseMouseCapture();
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            dragButton = null;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            StopCameraAnimation();
            // Each notch away from the user brings the camera a tenth nearer its target; a notch
            // back undoes it exactly.
            CameraController.Zoom(Math.Pow(0.9, e.Delta / 120.0) - 1);
            e.Handled = true;
        }

        /// <summary>
        /// Turns the camera round its target: across, round the vertical (Z) axis of the model;
        /// up and down, round the camera's own horizontal axis.
        /// </summary>
        private void Rotate(Vector delta)
        {
            var camera = Camera;
            var target = camera.Position + camera.LookDirection;
            var right = Vector3D.CrossProduct(camera.LookDirection, camera.UpDirection);
            if (right.LengthSquared == 0)
                return;
            var rotation = new Matrix3D();
            rotation.Rotate(new Quaternion(new Vector3D(0, 0, 1), -delta.X * DegreesPerPixel));
            rotation.Rotate(new Quaternion(rotation.Transform(right), -delta.Y * DegreesPerPixel));
            camera.LookDirection = rotation.Transform(camera.LookDirection);
            camera.UpDirection = rotation.Transform(camera.UpDirection);
            camera.Position = target - camera.LookDirection;
        }

        /// <summary>
        /// Moves the camera and its target across the view so that the plane of the target follows
        /// the mouse.
        /// </summary>
        private void Pan(Vector delta)
        {
            var camera = Camera;
            var look = camera.LookDirection;
            var right = Vector3D.CrossProduct(look, camera.UpDirection);
            var up = Vector3D.CrossProduct(right, look);
            if (right.LengthSquared == 0 || ActualWidth <= 0)
                return;
            right.Normalize();
            up.Normalize();
            // The width of the view at the target's distance, seen across ActualWidth pixels.
            var width = camera is PerspectiveCamera perspective
                ? 2 * look.Length * Math.Tan(perspective.FieldOfView * Math.PI / 360)
                : ((OrthographicCamera)camera).Width;
            camera.Position += (-delta.X * right + delta.Y * up) * (width / ActualWidth);
        }

        /// <summary>
        /// Ends a running CameraHelper.AnimateTo, which leaves the camera at its end, so that the
        /// mouse moves the camera from where it shows.
        /// </summary>
        private void StopCameraAnimation()
        {
            Camera.BeginAnimation(ProjectionCamera.PositionProperty, null);
            Camera.BeginAnimation(ProjectionCamera.LookDirectionProperty, null);
            Camera.BeginAnimation(ProjectionCamera.UpDirectionProperty, null);
        }
    }
}
