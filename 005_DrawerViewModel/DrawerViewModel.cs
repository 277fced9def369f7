using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel.CommandLine;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// The history of one document: its states, its file and the hash it had when read.
    /// </summary>
    public class ProjectStoryboard : GuiStoryboard<Project>
    {
        public ProjectStoryboard(Project initial, int originalHash) : base(initial, ModelCopy.Copy)
        {
            OriginalHash = originalHash;
        }

        public Property<string> FilePath { get; } = new Property<string>(nameof(FilePath));

        public int OriginalHash { get; }
    }

    /// <summary>
    /// The view model of a project. Every change of the model is recorded on the storyboard; undo
    /// and redo build a new view model from the recorded state (Clone).
    /// </summary>
    public class DrawerViewModel : INotifyPropertyChanged, IDisposable
    {
        private ViewAspect aspect;
        private DrawerViewModel derivedProject;

        /// <summary>
        /// Reads the project file.
        /// </summary>
        public DrawerViewModel(string path) : this(Serializer.Read(path), null)
        {
            FilePath.Value = path;
        }

        /// <summary>
        /// Without a storyboard the project starts a new history, unmodified; with one, the
        /// history (and file) of the view model it came from goes on.
        /// </summary>
        public DrawerViewModel(Project project, ProjectStoryboard storyboard)
        {
            ModelProject = project;
            Storyboard = storyboard ?? new ProjectStoryboard(project, GetHashCode());
            Items = project.Elements.Select(e => new BaseViewModelItem(e, HighLight)).ToArray();
            Points = new ProjectPoints(project);
            ClusteringManager = new ClusteringManager(Items);
            SearchManager = new SearchManager(this);
            Definition = new Definition(this);
            Analysis = new AnalysisViewModel(this);
            Interpreter.CommandChanged += OnCommandChanged;
            Storyboard.ActionAdded += OnActionAdded;
        }

        /// <summary>
        /// True when the analysis includes the horizontal (seismic and wind) loads.
        /// </summary>
        public static bool HorizontalAnalysis { get; set; }

        public Project ModelProject { get; }

        public ProjectStoryboard Storyboard { get; }

        public Property<string> FilePath => Storyboard.FilePath;

        /// <summary>
        /// The hash of the project when it was read; a different hash means unsaved changes.
        /// </summary>
        public int OriginalHash => Storyboard.OriginalHash;

        public IReadOnlyList<BaseViewModelItem> Items { get; }

        public HighLightSet HighLight { get; } = new HighLightSet();

        public ProjectPoints Points { get; }

        public ClusteringManager ClusteringManager { get; }

        public SearchManager SearchManager { get; }

        public Interpreter Interpreter { get; } = new Interpreter();

        /// <summary>
        /// What the definition dialogs edit: the selected elements.
        /// </summary>
        public Definition Definition { get; }

        public AnalysisViewModel Analysis { get; }

        public Property<bool> ShowName { get; } = new Property<bool>(nameof(ShowName), false);

        public Property<bool> ShowFloorBeams { get; } = new Property<bool>(nameof(ShowFloorBeams), true);

        public Property<bool> ShowWallDetails { get; } = new Property<bool>(nameof(ShowWallDetails), true);

        public Property<bool> ShowXLAMDirection { get; } = new Property<bool>(nameof(ShowXLAMDirection), false);

        public Property<bool> ShowPoints { get; } = new Property<bool>(nameof(ShowPoints), true);

        public Property<bool> ShowNotes { get; } = new Property<bool>(nameof(ShowNotes), true);

        public bool SeismicClassificationAnalysis { get; set; }

        /// <summary>
        /// Whether the analysis makes the fire check (the Settings window's choice).
        /// </summary>
        public bool FireAnalysis
        {
            get { return Analysis.ExecuteFireAnalysis.Value; }
            set { Analysis.ExecuteFireAnalysis.ProgramSet(value); }
        }

        public bool UpdateExpired { get; set; }

        public ViewAspect Aspect
        {
            get { return aspect; }
            set
            {
                aspect = value;
                OnPropertyChanged(nameof(Aspect));
            }
        }

        /// <summary>
        /// The project this optimized one was derived from.
        /// </summary>
        public DrawerViewModel OriginalProject { get; set; }

        /// <summary>
        /// The optimized project derived from this one. Setting it records this project's hash,
        /// so that the derived project is reused only while this one is unchanged.
        /// </summary>
        public DrawerViewModel DerivedProject
        {
            get { return derivedProject; }
            set
            {
                derivedProject = value;
                OriginalHashAtDerivation = GetHashCode();
            }
        }

        public int OriginalHashAtDerivation { get; private set; }

        public bool Disposed { get; private set; }

        /// <summary>
        /// A view model of the given state that continues this one's history, file and display.
        /// </summary>
        public DrawerViewModel Clone(Project state)
        {
            var clone = new DrawerViewModel(state, Storyboard)
            {
                Aspect = Aspect,
                SeismicClassificationAnalysis = SeismicClassificationAnalysis,
                FireAnalysis = FireAnalysis,
                UpdateExpired = UpdateExpired
            };
            foreach (var (from, to) in new[] { (ShowName, clone.ShowName), (ShowFloorBeams, clone.ShowFloorBeams), (ShowWallDetails, clone.ShowWallDetails),
                (ShowXLAMDirection, clone.ShowXLAMDirection), (ShowPoints, clone.ShowPoints), (ShowNotes, clone.ShowNotes),
                (Analysis.ExecuteStaticAnalysis, clone.Analysis.ExecuteStaticAnalysis), (Analysis.ExecuteMultiModalAnalysis, clone.Analysis.ExecuteMultiModalAnalysis) })
                to.ProgramSet(from.Value, false);
            return clone;
        }

        public void SetNormalAspect() => Aspect = ViewAspect.ModelGeometry;

        /// <summary>
        /// Redraws the view after the model changed in place.
        /// </summary>
        public void UpdateAspect()
        {
            Points.Refresh();
            OnPropertyChanged(nameof(Aspect));
        }

        public void SelectNone() => HighLight.Clear();

        /// <summary>
        /// Removes the selection and the colours of any clustering.
        /// </summary>
        public void ClearHighLight()
        {
            HighLight.Clear();
            ClusteringManager.ApplyProgrammatically(null);
        }

        /// <summary>
        /// A hash of the project's content: equal projects give equal hashes.
        /// </summary>
        public override int GetHashCode() => ModelCopy.ToJson(ModelProject).GetHashCode();

        public void Dispose()
        {
            Interpreter.CommandChanged -= OnCommandChanged;
            Storyboard.ActionAdded -= OnActionAdded;
            Disposed = true;
        }

        private void OnActionAdded(object sender, EventArgs e) => Analysis.CheckUpToDate();

        private void OnCommandChanged(object sender, EventArgs e)
        {
            if (Interpreter.Command == Command.None)
            {
                HideActiveCommandPopup?.Invoke(this, EventArgs.Empty);
                return;
            }

            ShowActiveCommandPopup?.Invoke(this, new StringEventArg(Interpreter.Command.ToString()));
            ShowHelpPopupHandler?.Invoke(this, new HelpPopupEventArgs(HelpPopup.InputHelp));
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shows a message near the mouse for a number of milliseconds.
        /// </summary>
        public event EventHandler<StringIntEventArgs> ShowPopupError;

        public event EventHandler<StringEventArg> ShowActiveCommandPopup;

        public event EventHandler HideActiveCommandPopup;

        public event EventHandler<HelpPopupEventArgs> ShowHelpPopupHandler;
    }
}
