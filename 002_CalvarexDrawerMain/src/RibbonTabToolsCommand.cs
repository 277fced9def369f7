/*
 * Exposes the ribbon tab's tool buttons as commands that are created on first use, each of which
 * opens a modal editor over the model definition or clears model data. Every command reads the
 * tab's DataContext at click time and does nothing unless it is a DrawerViewModel. Each editor
 * method builds one of the Define* dialogs and places it as the content of an 800 by 600
 * LocalizedWindow whose DataContext is the view model's Definition. It then blocks in ShowDialog
 * until that window closes. The two fire editors then call SelectNone, the clear command asks for
 * confirmation before calling static clearing methods on the dialog types, and EnableFire reports
 * a licence flag.
 */
using System.Windows;
using System.Windows.Input;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.GuiComponents;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
    public partial class RibbonTabTools
    {
        /// <summary>
        /// Display a window to define loads of wall sections
        /// </summary>
        private ICommand wallLoadCommand;
        /// <summary>
        /// Built on first read and cached in the field, so every later read and every binding gets
        /// the same RelayCommand instance; the command parameter is ignored.
        /// </summary>
        public ICommand WallLoadCommand
        {
            get
            {
                return wallLoadCommand ?? (wallLoadCommand = new RelayCommand(_ => ShowWallLoad()));
            }
        }
        /// <summary>
        /// Resolves the view model when clicked rather than when the command is built, so a
        /// DataContext assigned later is still picked up; a null or differently typed DataContext
        /// makes the click a silent no-op.
        /// </summary>
        private void ShowWallLoad()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            // The dialog gets no settings of its own here; it receives its data only through the
            // window's DataContext, which is the Definition object, not the whole view model.
            DefineWallLoad dialog = new DefineWallLoad()
            {
            };
            // ShowDialog blocks this method until the user closes the window, and its return value
            // is discarded, so nothing here reads back a result from the dialog.
            new LocalizedWindow
            {
                // CanMinimize lets the window be minimised and restored but not resized, so the
                // 800 by 600 size set here stays fixed.
                DataContext = viewModel.Definition,
                Content = dialog,
                Title= Strings.WallLoadWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Display a window to define properties of wall sections
        /// </summary>
        private ICommand wallSectionCommand;
        /// <summary>
        /// Same lazy pattern as WallLoadCommand: one command per tab instance, created on first
        /// access and reused afterwards.
        /// </summary>
        public ICommand WallSectionCommand
        {
            get
            {
                return wallSectionCommand ?? (wallSectionCommand = new RelayCommand(_ => ShowWallSection()));
            }
        }
        /// <summary>
        /// Uses the same guard and window setup as ShowWallLoad; only the dialog type and the title
        /// string differ.
        /// </summary>
        private void ShowWallSection()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineWallSection dialog = new DefineWallSection()
            {
            };
            new LocalizedWindow
            {
                // Definition is read at click time, so the editor always binds to whatever
                // Definition the view model holds when the button is pressed.
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.WallSectionWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }

        /// <summary>
        /// Display a window to define properties of floor sections
        /// </summary>
        private ICommand floorSectionCommand;
        /// <summary>
        /// Created on first read; later reads return the cached command instead of a new one.
        /// </summary>
        public ICommand FloorSectionCommand
        {
            get
            {
                return floorSectionCommand ?? (floorSectionCommand = new RelayCommand(_ => ShowFloorSection()));
            }
        }
        /// <summary>
        /// Opens the floor-section editor; an unexpected DataContext makes it return before any
        /// window is built.
        /// </summary>
        private void ShowFloorSection()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineFloorSection dialog = new DefineFloorSection()
            {
            };
            new LocalizedWindow
            {
                // The editor binds against the view model's Definition, the same object every
                // editor on this tab receives, so all of them work on one shared definition.
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.FloorSectionWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Display a window to define loads of floor sections
        /// </summary>
        private ICommand floorLoadCommand;
        public ICommand FloorLoadCommand
        {
            get
            {
                // Cached after the first read like the other commands in this class.
                return floorLoadCommand ?? (floorLoadCommand = new RelayCommand(_ => ShowFloorLoad()));
            }
        }
        /// <summary>
        /// Opens the floor-load editor modally; control returns to the ribbon only after the window
        /// is closed.
        /// </summary>
        private void ShowFloorLoad()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineFloorLoad dialog = new DefineFloorLoad()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.FloorLoadWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Display a window to define linear loads
        /// </summary>
        private ICommand linearLoadCommand;
        public ICommand LinearLoadCommand
        {
            get
            {
                // Cached after the first read; the RelayCommand lambda discards its argument.
                return linearLoadCommand ?? (linearLoadCommand = new RelayCommand(_ => ShowLinearLoad()));
            }
        }
        /// <summary>
        /// Opens the linear-load editor with the common guard, fixed size and tool-window style.
        /// </summary>
        private void ShowLinearLoad()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineLinearLoad dialog = new DefineLinearLoad()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.LinearLoadWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Display a window to define properties of linear sections
        /// </summary>
        private ICommand linearSectionCommand;
        public ICommand LinearSectionCommand
        {
            get
            {
                // Created once and reused for every later read of the property.
                return linearSectionCommand ?? (linearSectionCommand = new RelayCommand(_ => ShowLinearSection()));
            }
        }
        /// <summary>
        /// Opens the linear-section editor; nothing runs after ShowDialog, so closing the window
        /// simply ends the command.
        /// </summary>
        private void ShowLinearSection()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineLinearSection dialog = new DefineLinearSection()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.LinearSectionWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Display a window to define connection properties
        /// </summary>
        private ICommand connectionCommand;
        public ICommand ConnectionCommand
        {
            get
            {
                // Created once and reused; the one connection dialog is used both here and,
                // through its static methods, by ClearAll.
                return connectionCommand ?? (connectionCommand = new RelayCommand(_ => ShowConnection()));
            }
        }
        /// <summary>
        /// Opens the connection editor; the same DefineConnection type supplies two of the clearing
        /// calls in ClearAll, one for shear and one for traction.
        /// </summary>
        private void ShowConnection()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineConnection dialog = new DefineConnection()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.ConnectionWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Display a window to define lateral buckling
        /// </summary>
        private ICommand lateralBucklingCommand;
        public ICommand LateralBucklingCommand
        {
            get
            {
                // Created on first read and cached for later reads.
                return lateralBucklingCommand ?? (lateralBucklingCommand = new RelayCommand(_ => ShowLateralBuckling()));
            }
        }
        /// <summary>
        /// Opens the lateral-buckling editor with the common guard and window setup.
        /// </summary>
        private void ShowLateralBuckling()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineLateralBuckling dialog = new DefineLateralBuckling()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.LateralBucklingWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Display a window to modify vibration parameter
        /// </summary>
        private ICommand vibrationCommand;
        public ICommand VibrationCommand
        {
            get
            {
                // Created on first read and cached for later reads.
                return vibrationCommand ?? (vibrationCommand = new RelayCommand(_ => ShowVibration()));
            }
        }
        /// <summary>
        /// Opens the vibration editor; its data is also cleared by DefineVibration's static method
        /// in ClearAll.
        /// </summary>
        private void ShowVibration()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineVibration dialog = new DefineVibration()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.VibrationWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Display a window to modify deformation limits
        /// </summary>
        private ICommand deformationLimitsCommand;
        public ICommand DeformationLimitsCommand
        {
            get
            {
                // Created on first read and cached for later reads.
                return deformationLimitsCommand ?? (deformationLimitsCommand = new RelayCommand(_ => ShowDeformationLimits()));
            }
        }
        /// <summary>
        /// Opens the deformation-limits editor; DefineDeformationLimits has no call in ClearAll, so
        /// that command leaves its data in place.
        /// </summary>
        private void ShowDeformationLimits()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineDeformationLimits dialog = new DefineDeformationLimits()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.DeformationLimitsWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Display a window to define fire
        /// </summary>
        private ICommand fireDefinitionCommand;
        public ICommand FireDefinitionCommand
        {
            get
            {
                // Created on first read and cached for later reads.
                return fireDefinitionCommand ?? (fireDefinitionCommand = new RelayCommand(_ => ShowFireDefinition()));
            }
        }
        /// <summary>
        /// Opens the fire editor and, after it closes, clears the drawing selection.
        /// </summary>
        private void ShowFireDefinition()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineFire dialog = new DefineFire()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.FireDefinition,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
            // Runs only after the fire window has closed, because ShowDialog blocks until then; of
            // the editors in this class, only the two fire editors clear the selection afterwards.
            viewModel.SelectNone();
        }

        /// <summary>
        /// Display a window to define fire protection
        /// </summary>
        private ICommand fireProtectionDefinitionCommand;
        public ICommand FireProtectionDefinitionCommand
        {
            get
            {
                // Created on first read and cached for later reads.
                return fireProtectionDefinitionCommand ?? (fireProtectionDefinitionCommand = new RelayCommand(_ => ShowFireProtectionDefinition()));
            }
        }
        /// <summary>
        /// Opens the fire-protection editor and, like ShowFireDefinition, clears the selection once
        /// the window has closed.
        /// </summary>
        private void ShowFireProtectionDefinition()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineFireProtection dialog = new DefineFireProtection()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.FireProtectionDefinitions,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
            viewModel.SelectNone();
        }
        /// <summary>
        /// Display a window to modify group model parameters
        /// </summary>
        private ICommand groupCommand;
        public ICommand GroupCommand
        {
            get
            {
                // Created on first read and cached for later reads.
                return groupCommand ?? (groupCommand = new RelayCommand(_ => ShowGroup()));
            }
        }
        /// <summary>
        /// Opens the group editor with the common guard and window setup; no selection change
        /// follows.
        /// </summary>
        private void ShowGroup()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            DefineGroup dialog = new DefineGroup()
            {
            };
            new LocalizedWindow
            {
                DataContext = viewModel.Definition,
                Content = dialog,
                Title = Strings.GroupWindowTitle,
                Width = 800,
                Height = 600,
                ResizeMode = ResizeMode.CanMinimize,
                WindowStyle = WindowStyle.ToolWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Command to clear all model parameters
        /// </summary>
        private ICommand clearAllCommand;
        public ICommand ClearAllCommand
        {
            get
            {
                // Created on first read and cached for later reads.
                return clearAllCommand ?? (clearAllCommand = new RelayCommand(_ => ClearAll()));
            }
        }
        /// <summary>
        /// Clears model data across several editors without opening any of them, after the user
        /// confirms.
        /// </summary>
        private void ClearAll()
        {
            DrawerViewModel viewModel = this.DataContext as DrawerViewModel;
            if (viewModel == null)
                return;
            // The question uses Yes and No buttons; any answer other than Yes returns before a
            // single clearing call runs, leaving the model unchanged.
            if (System.Windows.MessageBox.Show(Strings.ClearAllQuestion, Strings.WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // Each dialog type exposes static clearing methods that take the view model directly,
            // so no dialog or window is created. The calls run one after another in this fixed
            // order. The fire, fire-protection and deformation-limit editors have no call in this
            // list, so their data is not cleared here.
            DefineWallSection.ClearAllSection(viewModel);
            DefineFloorSection.ClearAllSection(viewModel);
            DefineLinearSection.ClearAllSection(viewModel);
            DefineConnection.ClearAllShear(viewModel);
            DefineConnection.ClearAllTraction(viewModel);
            DefineLateralBuckling.ClearAllSection(viewModel);
            DefineVibration.ClearAllSection(viewModel);
            DefineWallLoad.ClearAllSection(viewModel);
            DefineFloorLoad.ClearAllSection(viewModel);
            DefineLinearLoad.ClearAllSection(viewModel);
            DefineGroup.ClearAllSection(viewModel);
        }

        /// <summary>
        /// Recomputed from the licence options on every read; it has no setter.
        /// </summary>
        public bool EnableFire
        {
            get
            {
                // Masks the licence options with the Fire flag, and a non-zero result means the
                // flag is set. For example, if Options holds Fire plus another option, the mask
                // leaves only the Fire bit and the property is true; with Fire absent the mask is
                // zero and the property is false.
                return (CheckLicence.Options & LicenceOptions.Fire) > 0;
            }
        }
    }
}
