/*
 * Hosts the drawing application's main ribbon window around a DrawerViewModel held in DataContext.
 * Each DataContext change moves the window's view-model event subscriptions to the new model, and
 * opening files, undo and redo, and derived or original projects all work by replacing
 * DataContext. Ribbon tab changes drive validation, optimization and analysis. The verification
 * and dynamic tabs need up-to-date analysis annotations; when those cannot be obtained, the window
 * falls back to the compute tab through SetErrorView and the setToComputeTab counter. Saving,
 * opening and closing go through FileLoader, and the user is asked to save only when its hash
 * check reports changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using HelixToolkit.Wpf;
using CalvaRex.Common;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.GuiComponents;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Validators;
using CalvaRex.Drawer.ViewCommand;
using CalvaRex.Drawer.ViewModel;
using CalvaRex.Drawer.ViewModel.CommandLine;

namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Done in desktop")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Done in desktop")]
    [SuppressMessage("Microsoft.Maintainability", "CA1055:UriReturnValuesShouldNotBeStrings", Justification = "Done in desktop")]
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Started in the constructor to call AutoSave every five minutes with this window as
        /// state, and stopped first thing in MainWindowClosed.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private readonly System.Windows.Threading.DispatcherTimer autoSavingTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Created and started in MainWindowLoaded; every tenth minute it calls OpenDemoWindow.
        /// </summary>
        private DispatcherTimer demoTimer;

        /// <summary>
        /// Written by MainWindowClosing on every closing attempt. CreateNewProject and
        /// NewEmptyProjectClick read it right after Close() returns to learn whether the user chose
        /// Cancel at the save prompt. This works because Close raises Closing synchronously.
        /// </summary>
        private bool lastClosingCommandCancelled;

        /// <summary>
        /// Re-entrancy guard for RibbonSelectionChanged. That handler changes DataContext and tab
        /// selections. SelectionChanged is a bubbling routed event, so nested tab controls can
        /// raise it again while the handler is still running.
        /// </summary>
        private bool blockHandler;

        /// <summary>
        /// Initializes a new instance of the System.Windows.Window class.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Done in desktop")]
        [SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads", Justification = "Done in desktop")]
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", Justification = "Done in desktop")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Done in desktop")]
        public MainWindow()
        {
            // Must come first, because the named elements used below (viewPort, ribbonCompute,
            // console) are created by it.
            this.InitializeComponent();
            // WPF elements format bound numbers and dates by their Language, which is en-US unless
            // set. Taking the current culture's IETF tag makes the UI follow the user's regional
            // settings.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
            new GestureManager(this.viewPort);
            new UserWindowSettings(this);
            // After an analysis completes, OnNewAnalysisAvailable picks the ribbon tab that fits
            // the result.
            this.ribbonCompute.NewAnalysisAvailable += this.OnNewAnalysisAvailable;

            // The timer's sender and args are ignored; AutoSave receives the window itself as its
            // state object.
            this.autoSavingTimer.Tick += (s, e) => AutoSave(this);
            this.autoSavingTimer.Interval = TimeSpan.FromMinutes(5);
            this.autoSavingTimer.Start();
            // Puts the console on the viewport's focus stack. DynamicInputHelpPopupClose later
            // peeks this stack to return focus after closing its popup.
            this.viewPort.focusOwner.Push(this.console);
        }

        /// <summary>
        /// Runs once the native window handle exists, and calls the LocalizedWindow helper only
        /// after the base implementation has finished.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            LocalizedWindow.FixLogitechCrash(this);
        }

        /// <summary>
        /// Called when [new analysis available].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OnNewAnalysisAvailable(object sender, EventArgs e)
        {
            // A finished analysis that produced annotations switches to the verification tab, and
            // one without annotations switches to the compute tab. Either selection raises
            // RibbonSelectionChanged, which performs the tab's own checks.
            if (((DrawerViewModel)this.DataContext).Analysis.HasAnnotations.Value)
            {
                this.ribbonVerification.IsSelected = true;
            }
            else
            {
                this.ribbonCompute.IsSelected = true;
            }
        }

        /// <summary>
        /// Asks to save the modifications before closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reset on every closing attempt, so a Cancel from an earlier attempt cannot make a
            // later close look cancelled.
            this.lastClosingCommandCancelled = false;
            // The user is prompted only when the hash check reports unsaved changes; an unchanged
            // project closes without asking.
            if (FileLoader.CheckHashForModification((DrawerViewModel)this.DataContext))
            {
                MessageBoxResult answer = MessageBox.Show(this, Strings.SaveQuestion, Strings.ApplicationTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                // On Cancel, the flag is recorded, the App's open-window state is cleared, the
                // close is vetoed and FileLoader.Release is skipped.
                this.lastClosingCommandCancelled = answer == MessageBoxResult.Cancel;
                if (answer == MessageBoxResult.Cancel)
                {
                    ((App)System.Windows.Application.Current).ClearOpenWindow();
                    e.Cancel = true;
                    return;
                }

                // Yes saves before closing; No falls through and closes without saving.
                if (answer == MessageBoxResult.Yes)
                {
                    FileLoader.SaveFile((DrawerViewModel)this.DataContext);
                }
            }

            // Reached on Yes, on No and on an unmodified project, so the loader's hold on the file
            // is released whenever the window really closes.
            FileLoader.Release();
        }

        /// <summary>
        /// Opens the find window on Ctrl+F and gives the focus to the console.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void ViewPort_OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+F counts with either Control key; FindInProject is called directly with null
            // arguments, which it does not read.
            if (e.Key == System.Windows.Input.Key.F)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    this.FindInProject(null, null);
                }
            }

            // Runs for every key previewed by the viewport, not only Ctrl+F, so keyboard input
            // ends up in the console.
            this.console.Focus();
        }

        /// <summary>
        /// Data context is passed down trough window
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private void MainWindowDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The old model's handlers are removed before the new model's are added. Otherwise a
            // replaced or disposed model could still call into the window, and switching back and
            // forth would add duplicate handlers. Both lists must name the same events.
            if (e.OldValue is DrawerViewModel)
            {
                DrawerViewModel old = (DrawerViewModel)e.OldValue;
                old.PropertyChanged -= this.DrawerPropertyChanged;
                old.ShowPopupError -= this.ShowPopupError;
                old.ShowActiveCommandPopup -= this.ShowActiveCommandPopup;
                old.HideActiveCommandPopup -= this.HideActiveCommandPopup;
                old.ShowHelpPopupHandler -= this.ShowHelpPopup;
                old.FilePath.PropertyChanged -= this.TitleChanged;
                old.SearchManager.NewSearchResults -= this.SearchManagerOnNewSearchResults;
                old.Interpreter.CommandChanged -= this.InterpreterCommandChanged;
            }

            if (e.NewValue is DrawerViewModel)
            {
                DrawerViewModel newC = (DrawerViewModel)e.NewValue;
                newC.PropertyChanged += this.DrawerPropertyChanged;
                newC.ShowPopupError += this.ShowPopupError;
                newC.ShowActiveCommandPopup += this.ShowActiveCommandPopup;
                newC.HideActiveCommandPopup += this.HideActiveCommandPopup;
                newC.ShowHelpPopupHandler += this.ShowHelpPopup;
                newC.FilePath.PropertyChanged += this.TitleChanged;
                newC.SearchManager.NewSearchResults += this.SearchManagerOnNewSearchResults;
                newC.Interpreter.CommandChanged += this.InterpreterCommandChanged;
                // Swapping the model does not raise FilePath.PropertyChanged, so the title is
                // refreshed by hand. TitleChanged ignores both of its arguments.
                this.TitleChanged(null, null);
            }
        }

        /// <summary>
        /// A change of interpreter command selects the first tab of the search tab control and
        /// gives keyboard focus back to the console.
        /// </summary>
        private void InterpreterCommandChanged(object sender, EventArgs eventArgs)
        {
            this.searchTabCtrl.SelectedIndex = 0;
            this.console.Focus();
        }

        private void SearchManagerOnNewSearchResults(object sender, ElementSearch searchResult)
        {
            // Only searches with SearchAll set get their own result tab; all other results are
            // ignored here.
            if (!searchResult.SearchAll)
            {
                return;
            }

            // Each such search adds a new tab and selects it. These tabs are removed when
            // RecentFileClick or OpenProject replaces the project.
            SearchTabItem item = new SearchTabItem { ElementSearch = searchResult };
            this.searchTabCtrl.Items.Add(item);
            this.searchTabCtrl.SelectedItem = item;
        }

        /// <summary>
        /// Title addapted with project name
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void TitleChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Example: a path ending in Frame1.dat gives "Frame1 - " followed by WindowTitle. A
            // null or blank path yields a null or empty name, so the title is WindowTitle alone.
            string fileName = System.IO.Path.GetFileNameWithoutExtension((this.DataContext as DrawerViewModel).FilePath.Value);
            this.Title = string.IsNullOrWhiteSpace(fileName) ? Strings.WindowTitle : string.Format("{0} - {1}", fileName, Strings.WindowTitle);
        }

        /// <summary>
        /// Displays the boxes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="string" /> instance containing the event data.</param>
        private void ShowPopupError(object sender, StringIntEventArgs e)
        {
            // The popup opens at the mouse position measured against the application's main
            // window. e.Int gives how long it stays open in milliseconds.
            this.PopupWindow.IsOpen = true;
            this.PopupWindowText.Content = e.String;
            Point p = Mouse.GetPosition(Application.Current.MainWindow);
            this.PopupWindow.HorizontalOffset = p.X;
            this.PopupWindow.VerticalOffset = p.Y;

            // Each call creates its own timer, which stops itself after its first tick. With e.Int
            // = 3000, the popup closes once, about three seconds later.
            DispatcherTimer popupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            popupTimer.Interval = TimeSpan.FromMilliseconds(e.Int);
            popupTimer.Tick += (obj, ev) =>
                {
                    this.PopupWindow.IsOpen = false;
                    popupTimer.Stop();
                };
            popupTimer.Start();
        }

        /// <summary>
        /// Displays the boxes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="StringEventArg" /> instance containing the event data.</param>
        private void ShowActiveCommandPopup(object sender, StringEventArg e)
        {
            // Stays open, showing the active command text, until the view model raises
            // HideActiveCommandPopup.
            this.ActiveCommandPopup.IsOpen = true;
            this.ActiveCommandPopupText.Content = e.Value;
        }

        /// <summary>
        /// Hides the Active Command Popup.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void HideActiveCommandPopup(object sender, EventArgs e)
        {
            this.ActiveCommandPopup.IsOpen = false;
        }

        /// <summary>
        /// Checks if the recalculation is needed, if so spawns the query.
        /// </summary>
        /// <returns>True if it is okay to go form compute to verify else false</returns>
        [SuppressMessage("Microsoft.Design", "CA1031: Do not catch general exception types")]
        private bool CheckAndAskForRecomputation()
        {
            ////If change geometry compute is needed.
            if (!((DrawerViewModel)this.DataContext).Analysis.AreAnnotationsUpToDate.Value)
            {
                // Answering No skips the recomputation and the method returns true, so the tab
                // switch goes ahead with annotations that are not up to date.
                if (MessageBox.Show(Strings.AskForReComputing, Strings.WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // Optimization runs only when the compute ribbon's AutoOptimize box is checked
                    // and CanOptimize allows it, the same rule used when the compute tab is
                    // selected.
                    if (this.ribbonCompute.AutoOptimize.IsChecked.Value && this.ribbonCompute.CanOptimize())
                    {
                        this.ribbonCompute.Optimize();
                    }

                    DrawerViewModel project = (DrawerViewModel)this.DataContext;
                    // Analysis runs only when the validation result is at most Error; any higher
                    // result returns false without computing.
                    if (new OptimizerValidator { HorizontalAnalysis = DrawerViewModel.HorizontalAnalysis }.Validate(project.ModelProject) <= MessageType.Error)
                    {
                        // A false result here, like a failed validation, makes the callers in
                        // RibbonSelectionChanged show the error view and return to the compute
                        // tab.
                        if (RibbonTabCompute.StopDueToAttenuation(project.ModelProject))
                        {
                            return false;
                        }

                        // Runs the verify command with the window disabled, so by the time true is
                        // returned the analysis command has returned.
                        this.RunAnalysis();
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the analysis.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Done in desktop")]
        private void RunAnalysis()
        {
            // The top-level window stays disabled and the busy box stays shown from just before
            // the verify command runs until it returns. This blocks input to the window for the
            // whole computation.
            Window topWindow = Window.GetWindow(this);
            topWindow.IsEnabled = false;
            BusyWindow.OpenBox(Strings.WaitForAnalysis, null);
            (this.DataContext as DrawerViewModel).Analysis.StaticVerifyCommand.Execute(null);
            BusyWindow.CloseBox();
            topWindow.IsEnabled = true;
        }

        /// <summary>
        /// Returns false only when the user cancels the save prompt. An unmodified project returns
        /// true without a prompt and without clearing auto-save data.
        /// </summary>
        private bool SaveModificationAndGo()
        {
            if (FileLoader.CheckHashForModification((DrawerViewModel)this.DataContext))
            {
                var answer = MessageBox.Show(this, Strings.SaveQuestion, Strings.ApplicationTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Cancel)
                {
                    return false;
                }

                if (answer == MessageBoxResult.Yes)
                {
                    FileLoader.SaveFile((DrawerViewModel)this.DataContext);
                }

                // Runs after both Yes and No, so auto-save data of the project being left is
                // dropped whether or not it was saved.
                FileLoader.ClearAutoSaving((DrawerViewModel)this.DataContext);
            }

            return true;
        }

        /// <summary>
        /// Recents the file clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Interoperability", "CA1806:DoNotIgnoreMethodResults", Justification = "They did it for me!")]
        [SuppressMessage("Microsoft.Usage", "CA2242")]
        private void RecentFileClick(object sender, MouseButtonEventArgs e)
        {
            if (this.SaveModificationAndGo())
            {
                // Each recent-file entry's DataContext is its file path string; `as` yields null
                // for any other type.
                string filename = ((Control)sender).DataContext as string;
                // The draw tab is selected and the file lock released before opening, so both
                // happen even when Open returns null.
                this.ribbonDraw.IsSelected = true;
                FileLocker.Release();
                DrawerViewModel newProject = FileLoader.Open(filename);
                if (newProject != null)
                {
                    // The old model is disposed only after a new project was returned; a null
                    // result leaves the current project in place.
                    if (this.DataContext is DrawerViewModel oldModelContext)
                    {
                        oldModelContext.Dispose();

                        // close all the popup tabs
                        foreach (var searchTab in this.searchTabCtrl.Items.OfType<SearchTabItem>().ToList())
                        {
                            this.searchTabCtrl.Items.Remove(searchTab);
                        }
                    }

                    // Assigning DataContext raises MainWindowDataContextChanged, which moves every
                    // event subscription to the new model and updates the title.
                    this.DataContext = newProject;
                    this.viewPort.SetDefaultCamera();
                    this.console.Focus();
                }
            }

            // Marks the click as handled whether or not a project was opened, so it does not
            // travel further up the element tree.
            e.Handled = true;
        }

        /// <summary>
        /// Opens the project.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2242", Justification = "Done in desktop")]
        public void OpenProject(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Same flow as RecentFileClick, except that null is passed instead of a path. Here the
            // draw tab is selected only once a project has actually been returned.
            if (this.SaveModificationAndGo())
            {
                DrawerViewModel newProject = FileLoader.Open(null);
                if (newProject != null)
                {
                    if (this.DataContext is DrawerViewModel oldModelContext)
                    {
                        oldModelContext.Dispose();

                        // close all the popup tabs
                        foreach (var searchTab in this.searchTabCtrl.Items.OfType<SearchTabItem>().ToList())
                        {
                            this.searchTabCtrl.Items.Remove(searchTab);
                        }
                    }

                    this.ribbonDraw.IsSelected = true;
                    this.DataContext = newProject;
                    this.viewPort.SetDefaultCamera();
                }
            }
        }

        /// <summary>
        /// Saves the project.
        /// </summary>
        /// <param name="sender">The <paramref name="sender" /> parameter.</param>
        /// <param name="e">The <paramref name="e" /> parameter.</param>
        public void SaveProject(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Both save handlers act on the current model alone and do not touch the window's tabs
            // or DataContext.
            FileLoader.SaveFile((DrawerViewModel)this.DataContext);
        }

        /// <summary>
        /// Saves the project as.
        /// </summary>
        /// <param name="sender">The <paramref name="sender" /> parameter.</param>
        /// <param name="e">The <paramref name="e" /> parameter.</param>
        public void SaveAsProject(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            FileLoader.SaveFileAs((DrawerViewModel)this.DataContext);
        }

        /// <summary>
        /// Creates a new project from template.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        public void CreateNewProject(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Close raises MainWindowClosing synchronously. If the user cancels there, the window
            // stays open and no wizard is started; otherwise the App opens the new-project wizard
            // after this window has closed.
            this.Close();
            if (this.lastClosingCommandCancelled)
            {
                return;
            }

            ((App)Application.Current).OpenNewWizard();
        }

        /// <summary>
        /// Handles the 'new empty file' click
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NewEmptyProjectClick(object sender, RoutedEventArgs e)
        {
            // Same close-then-check order as CreateNewProject. Here the App opens a fresh main
            // window on the model returned by FileLoader.NewFile.
            this.Close();
            if (this.lastClosingCommandCancelled)
            {
                return;
            }

            ((App)Application.Current).OpenMainWindow(FileLoader.NewFile());
        }

        /// <summary>
        /// Commands the close exec.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void CommandCloseExec(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Goes through MainWindowClosing, so unsaved changes still prompt the user and Cancel
            // keeps the window open.
            this.Close();
        }

        /// <summary>
        /// Finds the in project.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void FindInProject(object sender, RoutedEventArgs e)
        {
            // Shown and focused here, and hidden by CloseFindWindowClick. Hidden rather than
            // Collapsed keeps its layout space reserved.
            this.findWindow.Visibility = Visibility.Visible;
            this.findWindow.Focus();
        }

        /// <summary>
        /// Closes the Find window.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CloseFindWindowClick(object sender, RoutedEventArgs e)
        {
            this.findWindow.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The three command fields are created on the first read of their properties and reused
        /// afterwards.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Performance", "CA1801:ReviewUnusedParameters")]
        private ICommand feedbackCommand;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Performance", "CA1801:ReviewUnusedParameters")]
        private ICommand closeProjectCommand;

        private ICommand openVersioningCommand;

        /// <summary>
        /// Property to edit/access the feedback display.
        /// </summary>

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ICommand FeedbackCommand
        {
            // Opens the feedback web page in the user's browser through InternetHelper.
            get { return this.feedbackCommand ?? (this.feedbackCommand = new RelayCommand(_ => InternetHelper.OpenUrlInBrowser("http://vendor.example/feedback/"))); }
        }

        public ICommand CloseProjectCommand
        {
            get
            {
                // Opens the welcome window first, passing false, and then closes this window,
                // which still goes through the save prompt in MainWindowClosing.
                return this.closeProjectCommand ??
                       (this.closeProjectCommand = new RelayCommand(
                            _ =>
                                {
                                    ((App)Application.Current).OpenWelcomeWindow(false);
                                    this.Close();
                                }));
            }
        }

        public ICommand OpenVersioningCommand
        {
            // Always shows the NotAvailableInDemo message box instead of opening any versioning
            // feature.
            get { return this.openVersioningCommand ?? (this.openVersioningCommand = new RelayCommand(_ => MessageBox.Show(Strings.NotAvailableInDemo, Strings.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk))); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Version major numbers above 5 mean Windows Vista or later; only then is the icon
            // loaded from the app.ico pack resource.
            if (Environment.OSVersion.Version.Major > 5)
            {
                Uri iconUri = new Uri("pack://application:,,,/Icons/app.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
            }

            // The cluster legend tab is declared in the markup, but it is taken out of the search
            // tab control as soon as the window loads.
            this.searchTabCtrl.Items.Remove(this.clusterLegendTab);
            this.demoTimer = new DispatcherTimer();
            // Ten minutes between ticks; each tick shows the demo window through
            // DemoWindow.ShowInWindow.
            this.demoTimer.Interval = new TimeSpan(0, 0, 10, 0, 0);
            this.demoTimer.Tick += this.OpenDemoWindow;
            this.demoTimer.Start();
        }

        private void OpenDemoWindow(object sender, EventArgs e)
        {
            DemoWindow.ShowInWindow();
        }

        private void ErrorTabClick(object sender, MouseButtonEventArgs e)
        {
            // Clicking the error tab re-runs validation, so the listed messages match the current
            // model.
            this.Validate();
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        private void Validate()
        {
            if (this.DataContext is DrawerViewModel project)
            {
                // Any interpreter command still in progress is cancelled before validating. The
                // MessageType returned by Validate is discarded here; the messages are shown by
                // switching Aspect to ErrorMessage.
                if (project.Interpreter.Command != Command.None)
                {
                    project.Interpreter.CancelOperation();
                }

                new OptimizerValidator { HorizontalAnalysis = DrawerViewModel.HorizontalAnalysis }.Validate(project.ModelProject);
                project.Aspect = ViewAspect.ErrorMessage;
            }
        }

        /// <summary>
        /// Counts ribbon selection changes that RibbonSelectionChanged must let pass untouched.
        /// SetErrorView sets it to 1 just before queuing the switch to the compute tab.
        /// </summary>
        private int setToComputeTab;

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Done in desktop")]
        private void RibbonSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is done without a live view model, for example while a disposed model is
            // still in DataContext. These early returns leave blockHandler unchanged.
            if (!(this.DataContext is DrawerViewModel project) || project.Disposed)
            {
                return;
            }

            if (this.blockHandler)
            {
                return;
            }

            // Set before any tab or DataContext change below, because those can raise this event
            // again. Every path that gets past this point clears it again.
            this.blockHandler = true;

            // Example: verification fails, and SetErrorView sets the counter to 1 and queues
            // selection of the compute tab. When that selection arrives, the counter drops to 0
            // and the handler returns, so the compute branch does not optimize or validate a
            // second time.
            if (this.setToComputeTab > 0)
            {
                this.setToComputeTab--;
                this.blockHandler = false;
                return;
            }

            if (this.ribbon.SelectedItem == this.ribbonVerification)
            {
                DrawerViewModel currentProject = (DrawerViewModel)this.DataContext;
                // A derived project replaces the current one only if the current project's hash
                // still equals the hash recorded at derivation, meaning it has not changed since.
                if (currentProject.DerivedProject != null)
                {
                    if (currentProject.GetHashCode() == currentProject.OriginalHashAtDerivation)
                    {
                        this.DataContext = currentProject.DerivedProject;
                    }
                }

                // An analysis already in progress skips the recomputation check; otherwise
                // CheckAndAskForRecomputation decides whether the verification tab may be used.
                if (currentProject.Analysis.IsComputing || this.CheckAndAskForRecomputation())
                {
                    this.SelectTabItem(this.summaryTab);
                    // When annotations exist, the interpreter operation is cancelled. A
                    // WrittenAttributes view is replaced by Forces; any other view is restored by
                    // RestoreView.
                    if (project.Analysis.HasAnnotations.Value)
                    {
                        project.Interpreter.CancelOperation();
                        if (project.Analysis.View.Value == AnalysisCategoryView.WrittenAttributes)
                        {
                            project.Analysis.View.ProgramSet(AnalysisCategoryView.Forces, true);
                        }
                        else
                        {
                            project.Analysis.RestoreView();
                        }
                    }
                }
                else
                {
                    // Validation or the attenuation check stopped the switch, so the error view is
                    // shown and the ribbon goes back to the compute tab.
                    this.SetErrorView(project);
                }
            }
            else if (this.ribbon.SelectedItem == this.ribbonDynamic)
            {
                // The dynamic tab needs the same up-to-date analysis. On success, a forced change
                // notification on SelectedDynamicMode makes its bindings re-read it.
                if (this.CheckAndAskForRecomputation())
                {
                    ((DrawerViewModel)this.DataContext).Analysis.SelectedDynamicMode.ForcePropertyChanged();
                }
                else
                {
                    this.SetErrorView(project);
                }
            }
            else if (this.ribbon.SelectedItem == this.ribbonCompute)
            {
                // Selecting the compute tab either optimizes, when auto-optimize is on and
                // possible, or only validates.
                if (this.ribbonCompute.AutoOptimize.IsChecked.Value && this.ribbonCompute.CanOptimize())
                {
                    this.ribbonCompute.Optimize();
                }
                else
                {
                    this.Validate();
                }
            }
            else if (this.ribbon.SelectedItem != this.ribbonReport)
            {
                if (project.OriginalProject != null)
                {
                    project = project.OriginalProject;
                    this.DataContext = project;
                }

                if ((int)project.Aspect > 100)
                {
                    project.SetNormalAspect();
                }

                this.SelectTabItem(this.consoleTab);
            }

            // RemovedItems[0] is the previously selected ribbon tab. Leaving the dynamic tab
            // always resets the analysis view to Forces.
            if (e.RemovedItems.Count > 0 && e.RemovedItems[0] == this.ribbonDynamic)
            {
                project.Analysis.View.ProgramSet(AnalysisCategoryView.Forces, true);
            }

            // Marked handled so the event stops bubbling, and the re-entrancy guard is released
            // for the next selection.
            e.Handled = true;
            this.blockHandler = false;
        }

        /// <summary>
        /// Sets the error view.
        /// </summary>
        /// <param name="project">The project.</param>
        private void SetErrorView(DrawerViewModel project)
        {
            // Shows the error messages and the error tab, then returns the ribbon to the compute
            // tab.
            project.Aspect = ViewAspect.ErrorMessage;
            this.SelectTabItem(this.errorTab);
            // BeginInvoke defers the selection until the current handler has finished. If it were
            // set synchronously, blockHandler would still be true, the event would be dropped, and
            // the counter would never be used up. The lambda is a Func<bool> because an assignment
            // expression returns the assigned value.
            this.Dispatcher.BeginInvoke(new Func<bool>(() => this.ribbonCompute.IsSelected = true));
            this.setToComputeTab = 1;
        }

        /// <summary>
        /// Closes the mouse help popup.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MouseHelpPopupClose(object sender, RoutedEventArgs e)
        {
            // Only hides this popup. Unlike the snap and input popups, it has no "don't show
            // again" option.
            this.MouseHelpPopup.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Closes the snap help popup.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SnapHelpPopupClose(object sender, RoutedEventArgs e)
        {
            this.SnapHelpPopup.Visibility = Visibility.Hidden;
            // A checked box is stored through UserWindowSettings, and ShowHelpPopup then no longer
            // shows the snapping help.
            if (this.SnapHelpPopupCheckBox.IsChecked.Value)
            {
                UserWindowSettings.DontShowHelpAgain(HelpPopup.SnappingHelp);
            }
        }

        /// <summary>
        /// Closes the dynamic input help popup.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DynamicInputHelpPopupClose(object sender, RoutedEventArgs e)
        {
            this.DynamicInputPopup.Visibility = Visibility.Hidden;
            if (this.DynamicInputHelpPopupCheckBox.IsChecked.Value)
            {
                UserWindowSettings.DontShowHelpAgain(HelpPopup.InputHelp);
            }

            // Returns focus to the element on top of the viewport's focus stack. That is the
            // console pushed in the constructor unless something else was pushed later.
            this.viewPort.focusOwner.Peek().Focus();
        }

        private void ChangeVerificationVisual(object sender, RoutedEventArgs e)
        {
            DrawerViewModel project = (DrawerViewModel)this.DataContext;
            // Toggles between the two verification aspects; any other aspect is left unchanged.
            if (project.Aspect == ViewAspect.VerificationColoring)
            {
                project.Aspect = ViewAspect.VerificationGeometry;
            }
            else if (project.Aspect == ViewAspect.VerificationGeometry)
            {
                project.Aspect = ViewAspect.VerificationColoring;
            }
        }

        /// <summary>
        /// Displays a help popup (if need be).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="HelpPopupEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Done in desktop")]
        private void ShowHelpPopup(object sender, HelpPopupEventArgs e)
        {
            // UserWindowSettings.ShowHelp decides whether the user has turned this help off. Only
            // the snapping and input popups are handled; other values do nothing.
            HelpPopup popup = e.Value;
            if (UserWindowSettings.ShowHelp(popup))
            {
                switch (popup)
                {
                    case HelpPopup.SnappingHelp:
                        this.SnapHelpPopup.Visibility = Visibility.Visible;
                        return;
                    case HelpPopup.InputHelp:
                        this.DynamicInputPopup.Visibility = Visibility.Visible;
                        return;
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the undo command.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Done in desktop")]
        private void Undo(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!(this.DataContext is DrawerViewModel project))
            {
                return;
            }

            // Storyboard.Undo returns the earlier state, and Clone wraps it in a new view model.
            // Assigning that model to DataContext rewires every event subscription.
            this.DataContext = project.Clone(project.Storyboard.Undo());
        }

        /// <summary>
        /// Determines whether this instance can undo the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Done in desktop")]
        private void CanUndo(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            DrawerViewModel project = this.DataContext as DrawerViewModel;
            // Undo is offered only when a project exists, the storyboard has an earlier state, and
            // the aspect is a geometry view listed in ValidStatesForUndo.
            e.CanExecute = project != null
                           && project.Storyboard.CanUndo()
                           && ValidStatesForUndo.Contains(project.Aspect);
        }

        /// <summary>
        /// Handles the Click event of the redo command.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Done in desktop")]
        private void Redo(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!(this.DataContext is DrawerViewModel project))
            {
                return;
            }

            // Mirror of Undo: the state returned by Storyboard.Redo becomes a new cloned view
            // model in DataContext.
            this.DataContext = project.Clone(project.Storyboard.Redo());
        }

        /// <summary>
        /// Determines whether this instance can redo the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Done in desktop")]
        private void CanRedo(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            DrawerViewModel project = this.DataContext as DrawerViewModel;
            e.CanExecute = project != null
                           && project.Storyboard.CanRedo()
                           && ValidStatesForUndo.Contains(project.Aspect);
        }

        /// <summary>
        /// Aspects in which undo, redo and storyboard actions are allowed; CanUndo, CanRedo and
        /// StoryboardActionClick all check this array.
        /// </summary>
        private static readonly ViewAspect[] ValidStatesForUndo = new[]
        {
            ViewAspect.ModelGeometry, ViewAspect.VerificationGeometry
        };

        /// <summary>
        /// Handles the storyboard action clicks.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Done in desktop")]
        private void StoryboardActionClick(object sender, RoutedEventArgs e)
        {
            DrawerViewModel project = this.DataContext as DrawerViewModel;
            if (project == null || !ValidStatesForUndo.Contains(project.Aspect))
            {
                return;
            }

            ((GuiStoryboard<Project>.Action)((FrameworkElement)e.Source).DataContext).Execute.Execute(null);
            this.DataContext = project.Clone(project.Storyboard.CurrentState);
        }

        /// <summary>
        /// Called by autoSavingTimer every five minutes with the window passed as state.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1305:AlwaysUseInvariantCulture", Justification = "Done in desktop")]
        private static void AutoSave(object state)
        {
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Done in desktop")]
        private void MainWindowClosed(object sender, EventArgs e)
        {
            // The timer is stopped first so that no auto-save tick arrives during or after
            // teardown.
            this.autoSavingTimer.Stop();
            if (this.DataContext == null)
            {
                return;
            }

            DrawerViewModel viewModel = (DrawerViewModel)this.DataContext;
            // Auto-save data is cleared before the model is disposed. Setting DataContext to null
            // raises MainWindowDataContextChanged, which removes the window's handlers from the
            // disposed model.
            FileLoader.ClearAutoSaving(viewModel);
            viewModel.Dispose();
            this.DataContext = null;
            // The content, the viewport's children and the viewport field are cleared so the
            // closed window no longer holds the scene it displayed.
            this.Content = null;
            this.viewPort.Children.Clear();
            this.viewPort = null;
        }

        /// <summary>
        /// Handles the MouseDown event of the CloseEnvelopeSelection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1031: Do not catch general exception types")]
        [SuppressMessage("Microsoft.Design", "CA1062: Validate arguments of public methods")]
        private void CloseEnvelopeSelection_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }

            DrawerViewModel project = (DrawerViewModel)this.DataContext;

            // SingleItem is read before the loop clears every highlight; that item alone is
            // highlighted again afterwards.
            BaseViewModelItem single = project.HighLight.SingleItem;

            // Begin and EndMultipleSelection bracket the batch of highlight changes. The loop runs
            // over a ToArray copy, so the collection may change while items are un-highlighted.
            project.HighLight.BeginMultipleSelection();
            foreach (BaseViewModelItem viewModelItem in project.HighLight.ToArray())
            {
                viewModelItem.HighLight = false;
            }

            single.HighLight = true;
            project.HighLight.EndMultipleSelection();
        }

        /// <summary>
        /// Selects the tab item.
        /// </summary>
        /// <param name="tabItem">The tab item.</param>
        private void SelectTabItem(TabItem tabItem)
        {
            if (this.DataContext == null)
            {
                return;
            }

            var project = (DrawerViewModel)this.DataContext;
            tabItem.IsSelected = true;
            var constrainedSizeViews = new[] { ViewAspect.Console, ViewAspect.ModelGeometry };
            // The console tab in the Console or ModelGeometry aspect, with ExpandConsole
            // unchecked, collapses row 3 to the title bar and hides the splitter. Every other case
            // removes the height limit and shows the splitter again.
            if (constrainedSizeViews.Contains(project.Aspect) && tabItem == this.consoleTab)
            {
                if (!this.ExpandConsole.IsChecked.Value)
                {
                    this.MainContent.RowDefinitions[3].MaxHeight = 33; //// Height of the console title bar.
                    this.HorizontalGridSplitter.Visibility = Visibility.Hidden;
                    return;
                }
            }

            this.MainContent.RowDefinitions[3].MaxHeight = double.PositiveInfinity;
            this.HorizontalGridSplitter.Visibility = Visibility.Visible;
        }

        private void ExpandConsole_Checked(object sender, RoutedEventArgs e)
        {
            // Checking ExpandConsole re-runs the layout rule in SelectTabItem for the console tab,
            // so row 3 loses its height limit at once.
            this.SelectTabItem(this.consoleTab);
        }
   }
}
