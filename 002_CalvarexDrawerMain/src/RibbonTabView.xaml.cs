/*
 * Backs a ribbon tab that drives a 3D drawing viewport and the DrawerViewModel behind it, exposing
 * commands that its XAML binds to. Each command is built on the first read of its property and
 * cached in a private field, so the same instance is returned afterwards. Choosing a preset view
 * sets Current3DView, whose Changed callback passes the view's direction and up vector to LookAt,
 * which animates the viewport camera around its current target. Other commands zoom the camera,
 * flip display toggles on the view model, export the model to a temporary IFC file for an external
 * viewer process, or open the cluster settings dialog. A multi-value converter at the end turns a
 * selected result view and a field-visibility manager into the visibility of that view's
 * information.
 */
using HelixToolkit.Wpf;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Calvarex.Drawer.Main;
using CalvaRex.Drawer.ViewModel;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.Model.Algorithm;
using CalvaRex.Drawer.View;
using CalvaRex.Drawer.Localization.Properties;
using System.Linq;
using ModelExport;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using CalvaRex.Drawer.Model;
using IfcViewer;
using System.Diagnostics.CodeAnalysis;
using CalvaRex.Drawer.GuiComponents;
using CalvaRex.Drawer.ViewModel.Reporting;

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// Interaction logic for RibbonTabView.xaml
    /// </summary>

    public partial class RibbonTabView : RibbonTab
    {
        #region Fields

        /// <summary>
        /// Registered as a dependency property so XAML can bind the viewport this tab controls; the
        /// zoom commands read ViewPort.CameraController when they run and fail with a null
        /// reference while it is unset.
        /// </summary>
        public static readonly DependencyProperty ViewPortProperty =
          DependencyProperty.Register(nameof(ViewPort), typeof(DrawerViewport), typeof(RibbonTabView));

        public DrawerViewport ViewPort
        {
            get { return (DrawerViewport)GetValue(ViewPortProperty); }
            set { SetValue(ViewPortProperty, value); }
        }

        /// <summary>
        /// Used with a negative sign to zoom in and a positive sign to zoom out, so both directions
        /// step by the same relative amount.
        /// </summary>
        private const double ZoomFactor = 0.2d; //20%

        private ICommand changeViewCommand;
        public ICommand ChangeViewCommand
        {
            get
            {
                // The command parameter is cast directly to PointOfView, so the binding must pass
                // one of the PointOfViews entries; any other type throws InvalidCastException.
                return this.changeViewCommand ?? (this.changeViewCommand = new RelayCommand(pov =>
                {
                    Current3DView.ProgramSet((PointOfView)pov, true);
                }))
                ;
            }
        }

        private ICommand zoomInCommand;
        public ICommand ZoomInCommand
        {
            get
            {
                // The sign of the factor sets the zoom direction: -0.2 here and +0.2 in
                // ZoomOutCommand.
                return this.zoomInCommand ?? (this.zoomInCommand = new RelayCommand(_ =>
                   ViewPort.CameraController.Zoom(-ZoomFactor)))
                ;
            }
        }

        private ICommand zoomOutCommand;
        public ICommand ZoomOutCommand
        {
            get
            {
                return this.zoomOutCommand ?? (this.zoomOutCommand = new RelayCommand(_ =>
                   ViewPort.CameraController.Zoom(ZoomFactor)))
                ;
            }
        }

        private ICommand zoomToFitCommand;
        public ICommand ZoomToFitCommand
        {
            get
            {
                return this.zoomToFitCommand ?? (this.zoomToFitCommand = new RelayCommand(_ =>
                   ViewPort.ZoomToFit()))
                ;
            }
        }

        private ICommand showFloorBeamsCommand;
        public ICommand ShowFloorBeamsCommand
        {
            get
            {
                // All six display toggles follow this pattern: read the current flag from the view
                // model and write its negation through ProgramSet. DataContext is cast directly,
                // so it must be a DrawerViewModel when the command runs or an InvalidCastException
                // is thrown.
                return this.showFloorBeamsCommand ?? (this.showFloorBeamsCommand = new RelayCommand(_ =>
                   {
                       var vm = (DrawerViewModel)DataContext;
                       vm.ShowFloorBeams.ProgramSet(!vm.ShowFloorBeams.Value);
                   }))
                ;
            }
        }

        private ICommand showWallDetailsCommand;
        public ICommand ShowWallDetailsCommand
        {
            get
            {
                return this.showWallDetailsCommand ?? (this.showWallDetailsCommand = new RelayCommand(_ =>
                   {
                       var vm = (DrawerViewModel)DataContext;
                       vm.ShowWallDetails.ProgramSet(!vm.ShowWallDetails.Value);
                   }))
                ;
            }
        }

        private ICommand showXLAMDirectionCommand;
        public ICommand ShowXLAMDirectionCommand
        {
            get
            {
                return this.showXLAMDirectionCommand ?? (this.showXLAMDirectionCommand = new RelayCommand(_ =>
                   {
                       var vm = (DrawerViewModel)DataContext;
                       vm.ShowXLAMDirection.ProgramSet(!vm.ShowXLAMDirection.Value);
                   }))
                ;
            }
        }

        private ICommand showPointsCommand;
        public ICommand ShowPointsCommand
        {
            get
            {
                return this.showPointsCommand ?? (this.showPointsCommand = new RelayCommand(_ =>
                   {
                       var vm = (DrawerViewModel)DataContext;
                       vm.ShowPoints.ProgramSet(!vm.ShowPoints.Value);
                   }))
                ;
            }
        }

        private ICommand showNotesCommand;
        public ICommand ShowNotesCommand
        {
            get
            {
                return this.showNotesCommand ?? (this.showNotesCommand = new RelayCommand(_ =>
                   {
                       var vm = (DrawerViewModel)DataContext;
                       vm.ShowNotes.ProgramSet(!vm.ShowNotes.Value);
                   }))
                ;
            }
        }

        private ICommand showNamesCommand;
        public ICommand ShowNamesCommand
        {
            get
            {
                return this.showNamesCommand ?? (this.showNamesCommand = new RelayCommand(_ =>
                {
                    var vm = (DrawerViewModel)DataContext;
                    // Toggles the view model's ShowName property, whose name differs from the
                    // command's plural name.
                    vm.ShowName.ProgramSet(!vm.ShowName.Value);
                }))
                ;
            }
        }
        /// <summary>
        /// Must equal the number of initializers below; C# rejects a sized array creation whose
        /// constant length differs from its element count.
        /// </summary>
        private const int pointOfViewsCount = 10;
        /// <summary>
        /// Each Direction points from the model toward the camera, and LookAt looks along its
        /// negation: Top (0,0,1) views down the -Z axis. The diagonal entries are not unit length;
        /// LookAt normalizes both vectors before use. This is a static field, so every tab instance
        /// shares the same PointOfView objects.
        /// </summary>
        public static PointOfView[] pointOfViews = new PointOfView[pointOfViewsCount]
            {
                new PointOfView { Name = Strings.Views3DTop, Icon = "..\\Images\\viewCube\\alto_16.png", Direction = new Vector3D(0, 0, 1), UpDirection = new Vector3D(0, 1, 0) },
                new PointOfView { Name = Strings.Views3DBottom, Icon = "..\\Images\\viewCube\\basso_16.png", Direction = new Vector3D(0, 0, -1), UpDirection = new Vector3D(0, 1, 0) },
                new PointOfView { Name = Strings.Views3DLeft, Icon = "..\\Images\\viewCube\\sinistra_16.png", Direction = new Vector3D(-1, 0, 0), UpDirection = new Vector3D(0, 0, 1) },
                new PointOfView { Name = Strings.Views3DRight, Icon = "..\\Images\\viewCube\\destra_16.png", Direction = new Vector3D(1, 0, 0), UpDirection = new Vector3D(0, 0, 1) },
                new PointOfView { Name = Strings.Views3DFront, Icon = "..\\Images\\viewCube\\fronte_16.png", Direction = new Vector3D(0, -1, 0), UpDirection = new Vector3D(0, 0, 1) },
                new PointOfView { Name = Strings.Views3DBack, Icon = "..\\Images\\viewCube\\retro_16.png", Direction = new Vector3D(0, 1, 0), UpDirection = new Vector3D(0, 0, 1) },
                new PointOfView { Name = Strings.Views3DSO, Icon = "..\\Images\\viewCube\\SO_16.png", Direction = new Vector3D(-1, -1, 1), UpDirection = new Vector3D(1, 1, 0) },
                new PointOfView { Name = Strings.Views3DSE, Icon = "..\\Images\\viewCube\\SE_16.png", Direction = new Vector3D(1, -1, 1), UpDirection = new Vector3D(-1, 1, 0) },
                new PointOfView { Name = Strings.Views3DNO, Icon = "..\\Images\\viewCube\\NO_16.png", Direction = new Vector3D(-1, 1, 1), UpDirection = new Vector3D(1, -1, 1) },
                new PointOfView { Name = Strings.Views3DNE, Icon = "..\\Images\\viewCube\\NE_16.png", Direction = new Vector3D(1, 1, 1), UpDirection = new Vector3D(-1, -1, 0) }
            };

        /// <summary>
        /// Instance property so bindings on the tab can reach the shared static array.
        /// </summary>
        public PointOfView[] PointOfViews
        {
            get { return pointOfViews; }
        }

        private Property<PointOfView> _Current3DView;
        public Property<PointOfView> Current3DView
        {
            get
            {
                // Starts on pointOfViews[0], the top view, and is created on first access like the
                // commands.
                return this._Current3DView ?? (this._Current3DView = new Property<PointOfView>(nameof(RibbonTabView.Current3DView), pointOfViews[0])
                {
                    Changed = pov =>
                    {
                        // The only call to LookAt in this file, so preset views reach the camera
                        // through this callback.
                        LookAt(pov.Direction, pov.UpDirection);
                    }
                });
            }
        }
        

        #region ExtrudedViev

        private ICommand extrudedViewCommand;
        public ICommand ExtrudedViewCommand
        {
            get
            {
                return extrudedViewCommand ?? (extrudedViewCommand = new RelayCommand(_ =>
                {
                    ShowExtrudedView();

                }))
                ;
            }
        }

        /// <summary>
        /// Runs entirely on the calling thread: it exports, starts the viewer, then blocks in
        /// WaitForExit until that process closes, so the temporary file is deleted only after the
        /// viewer has finished with it.
        /// </summary>
        private void ShowExtrudedView()
        {
            // GetTempFileName creates an empty file; appending .ifc yields a second path that does
            // not exist yet, which the export writes to. Both paths are removed in finally.
            var temporaryFile = Path.GetTempFileName() + ".ifc";
            BusyWindow.OpenBox(Strings.Wait);
            try
            {
                var drawerVM = this.DataContext as DrawerViewModel;
                // Returning here still runs finally, which closes the busy box and deletes both
                // paths; File.Delete does not throw for a file that does not exist.
                if (drawerVM == null) return;

                var ifcExport = new IfcExport();
                // The export target is the .ifc path, not the empty file GetTempFileName created.
                ifcExport.WriteToFile(drawerVM.ModelProject, temporaryFile, true);

                // Starts the assembly containing IfcViewer.MainWindow as its own process, passing
                // the file path in quotes so a path with spaces stays one argument.
                var process = Process.Start(typeof(IfcViewer.MainWindow).Assembly.Location, "\"" + temporaryFile + "\"");
                // Closed before waiting so the busy box does not stay up for as long as the viewer
                // is open.
                BusyWindow.CloseBox();
                // Process.Start may return null, in which case there is nothing to wait for and
                // cleanup follows at once.
                process?.WaitForExit();
            }
            catch (Exception e)
            {
                // Any failure in export or launch is shown as a message box with the exception
                // text instead of being rethrown.
                BusyWindow.CloseBox();
                MessageBox.Show(e.Message, Strings.WindowTitle,MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Closing again does nothing when the box is already closed.
                BusyWindow.CloseBox();
                // Removes the exported IFC file once the viewer has exited or the export has
                // failed.
                File.Delete(temporaryFile);
                // The empty file GetTempFileName created, without the .ifc suffix.
                File.Delete(Path.ChangeExtension(temporaryFile, null));
            }

        }
        #endregion

        private ICommand colorClusterizeCommand;
        public ICommand ColorClusterizeCommand
        {
            get
            {
                // Opens the cluster settings as a modal dialog bound to the view model's
                // ClusteringManager; nothing happens when DataContext is not a DrawerViewModel.
                return this.colorClusterizeCommand ?? (this.colorClusterizeCommand = new RelayCommand(_ => 
                {
                    var drawerVM = this.DataContext as DrawerViewModel;
                    if (drawerVM == null) return;
                    var window = new ClusterSettings
                    {
                        DataContext = drawerVM.ClusteringManager
                    };
                    window.ShowDialog();
                }))
                ;
            }
        }





        #endregion

        public RibbonTabView()
        {
            // Loads the XAML markup, whose controls bind to the command properties above.
            InitializeComponent();
        }

        /// <summary>
        /// Turns the camera to face a preset while keeping its current target point and distance.
        /// Example: camera at (0,0,10) with LookDirection (0,0,-10) gives target (0,0,0) and length
        /// 10; for the SO view (-1,-1,1) the new direction is about (5.77,5.77,-5.77) and the new
        /// position about (-5.77,-5.77,5.77).
        /// </summary>
        private void LookAt(Vector3D faceNormal, Vector3D faceUp)
        {
            // ViewPort must be set, or this line throws.
            var camera = ViewPort.Camera;
            // The look target is Position plus LookDirection, so LookDirection's length is the
            // distance to the target.
            var lookTarget = camera.Position + camera.LookDirection;
            var length = camera.LookDirection.Length;
            // Negated because the preset vector points from the model toward the viewer, while the
            // camera must look back toward the model.
            var nLookDirection = -faceNormal;
            nLookDirection.Normalize();
            // Scaled to the old length so the camera keeps its distance from the target.
            nLookDirection *= length;
            // Stepping back from the target by the scaled direction makes the new look direction
            // end on the same target point.
            var position = lookTarget - nLookDirection;
            var nUp = faceUp;
            nUp.Normalize();
            // Animates to the new pose over 500 milliseconds instead of jumping.
            CameraHelper.AnimateTo(camera, position, nLookDirection, nUp, 500);
        }
    }


    /// <summary>
    /// A preset camera view: a display name, an icon (a relative image path string in
    /// pointOfViews), a direction from the model toward the camera and the camera's up vector; the
    /// vectors need not be unit length.
    /// </summary>
    public class PointOfView
    {
        public string Name { get; set; }
        public object Icon { get; set; }
        public Vector3D Direction { get; set; }
        public Vector3D UpDirection { get; set; }

    }
    public class MessageView
    {
        public string Name { get; set; }
        public object Icon { get; set; }
    }
    /// <summary>
    /// Used in a MultiBinding: values[0] is the selected result view enum and values[1] the
    /// AnalysisFieldsVisibilityManager; passing fewer than two values throws
    /// IndexOutOfRangeException.
    /// </summary>
    public class ShowVerificationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var fieldsVisibility = values[1] as AnalysisFieldsVisibilityManager;
            // A missing or wrongly typed manager yields false.
            if (fieldsVisibility == null) return false;
            // Each block tests one exact boxed enum type, so at most one block can match; a value
            // with no case falls out of its switch, fails the later type tests and ends at the
            // final false.
            if (values[0] is VerificationView)
                switch ((VerificationView)values[0])
                {
                    case VerificationView.Symbol2:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.Combined);
                    case VerificationView.Symbol3:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.Flange);
                    case VerificationView.XCombination:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.AmountX);
                    case VerificationView.YCombination:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.AmountY);
                    case VerificationView.ConsumedInstantaneous:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.Instantaneous);
                    case VerificationView.ConsumedLongTerm:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.AmountZ);
                    case VerificationView.VerificationList:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.Verification);
                    case VerificationView.Unverified:
                        // Unverified reads the manager's ShowVerifications flag rather than a
                        // per-field visibility.
                        return fieldsVisibility.ShowVerifications;
                }
            // Wall loads, like the pillar views below, query wall info names; the beam and floor
            // views query their own name sets.
            if (values[0] is WallLoadsView)
                switch ((WallLoadsView)values[0]) {
                    case (WallLoadsView.Unselected):
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.Self);
                    case WallLoadsView.Avg:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.LoadAvg);
                    case WallLoadsView.Max:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.LoadMax);
                    case WallLoadsView.Min:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.LoadMin);
                    case WallLoadsView.Sum:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.Load);
                    case WallLoadsView.QvVer0:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.QvVer0);
                    case WallLoadsView.QvVer1:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.QvVer1);
                    case WallLoadsView.QvVerPercent:
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.QvVerPercent);
                }
            // Only Unselected is mapped for pillar loads; any other PillarLoadsView value returns
            // false.
            if (values[0] is PillarLoadsView)
                switch ((PillarLoadsView)values[0])
                {
                    case (PillarLoadsView.Unselected):
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.PillarLoad);
                }
            if (values[0] is PillarVerificationView)
                switch ((PillarVerificationView)values[0])
                {
                    case (PillarVerificationView.Vertical):
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.PillarCheck);
                    case (PillarVerificationView.Buckling):
                        return fieldsVisibility.GetWallInfoVisibility(WallInfoName.PillarBuckling);
                }
            if (values[0] is BeamLoadsView)
                switch ((BeamLoadsView)values[0])
                {
                    case (BeamLoadsView.Unselected):
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.self);
                    case (BeamLoadsView.Q):
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.Q);
                    case (BeamLoadsView.Qavg):
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.Qavg);
                    case BeamLoadsView.QvVer0:
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.QvVer0);
                    case BeamLoadsView.QvVer1:
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.QvVer1);
                    case BeamLoadsView.QvVerPercent:
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.QvVerPercent);
                    


                }
            if (values[0] is BeamVerificationView)
                switch ((BeamVerificationView)values[0])
                {
                    case (BeamVerificationView.Combination):
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.CombinedBeam);
                    case (BeamVerificationView.Instantaneous):
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.InstatneousBeam);
                    case (BeamVerificationView.Longterm):
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.LongTermDeflectionBeam);
                    case (BeamVerificationView.Unverified):
                        return fieldsVisibility.GetBeamInfoVisibility(BeamInfoName.Verification);
                }

            if (values[0] is FloorLoadsView)
                switch ((FloorLoadsView)values[0])
                {
                    case (FloorLoadsView.Unselected):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.Pressure);
                    case (FloorLoadsView.Q):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.Q);
                    case (FloorLoadsView.Qavg):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.Qavg);
                    // Max, Min, Avg and Sum share the single Loads field, so they all show or hide
                    // together.
                    case (FloorLoadsView.Max):
                    case (FloorLoadsView.Min):
                    case (FloorLoadsView.Avg):
                    case (FloorLoadsView.Sum):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.Loads);
                }
            if (values[0] is FloorVerificationView)
                switch ((FloorVerificationView)values[0])
                {
                    case (FloorVerificationView.Combination):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.Combined);
                    case (FloorVerificationView.Instantaneous):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.Instantaneous);
                    case (FloorVerificationView.Longterm):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.LongTermDeflection);
                    case (FloorVerificationView.Shear):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.Shear);
                    case (FloorVerificationView.Vibration):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.Vibration);
                    case (FloorVerificationView.Unverified):
                        return fieldsVisibility.GetFloorInfoVisibility(FloorInfoName.Verification);
                }

            // Reached for a view type not tested above or an enum value without a case.
            return false;
        }

        /// <summary>
        /// The binding using this converter must stay one-way; ConvertBack throws whenever a
        /// binding tries to write a value back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
