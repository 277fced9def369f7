using System;
using System.ComponentModel;
using System.Windows.Input;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.Localization.Properties;
using CalvaRex.Drawer.Model;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// A dialog's working copy of one part of the project. ApplyCommand puts it into the project
    /// and records the change on the storyboard; CancelCommand drops it.
    /// </summary>
    public abstract class ProjectPartViewModel<T> : INotifyPropertyChanged
    {
        private readonly Project project;
        private readonly Func<Project, T> get;

        protected ProjectPartViewModel(Project project, DrawerViewModel drawerViewModel, Func<Project, T> get, Action<Project, T> set, string actionName)
        {
            this.project = project;
            DrawerViewModel = drawerViewModel;
            this.get = get;
            Refresh();
            ApplyCommand = new RelayCommand(_ =>
            {
                set(project, Value);
                DrawerViewModel.Storyboard.AddAction(actionName, project);
                DrawerViewModel.UpdateAspect();
                Refresh();
                Close();
            });
            CancelCommand = new RelayCommand(_ =>
            {
                Refresh();
                Close();
            });
        }

        public DrawerViewModel DrawerViewModel { get; }

        /// <summary>
        /// The copy the dialog edits.
        /// </summary>
        public T Value { get; private set; }

        public ICommand ApplyCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Takes a new working copy from the project.
        /// </summary>
        public void Refresh()
        {
            Value = ModelCopy.Copy(get(project));
            Changed();
        }

        protected void Changed() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));

        protected virtual void Close()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The seismic data. Applying or cancelling sets ExitStateDefined, which ends the dialog.
    /// </summary>
    public class SeismicPropertiesViewModel : ProjectPartViewModel<SeismicInfo>
    {
        public SeismicPropertiesViewModel(Project project, DrawerViewModel drawerViewModel)
            : base(project, drawerViewModel, p => p.SeismicInfo, (p, v) => p.SeismicInfo = v, Strings.SeismicWindowTitle)
        {
        }

        public Property<bool> ExitStateDefined { get; } = new Property<bool>(nameof(ExitStateDefined));

        protected override void Close() => ExitStateDefined.Value = true;
    }

    /// <summary>
    /// The site of the building, from which the wind and snow loads are taken, and its seismic
    /// data; applying puts both into the project as one change.
    /// </summary>
    public class GeoLocalizeViewModel : ProjectPartViewModel<NormAndCoefficients>
    {
        public GeoLocalizeViewModel(DrawerViewModel drawerViewModel)
            : this(drawerViewModel, new SeismicPropertiesViewModel(drawerViewModel.ModelProject, drawerViewModel))
        {
        }

        private GeoLocalizeViewModel(DrawerViewModel drawerViewModel, SeismicPropertiesViewModel seismic)
            : base(drawerViewModel.ModelProject, drawerViewModel, p => p.NormAndCoefficients, (p, v) =>
            {
                v.SetSiteLoads();
                p.NormAndCoefficients = v;
                p.SeismicInfo = seismic.Value;
                seismic.Refresh();
            }, Strings.Properties)
        {
            Seismic = seismic;
            ComputeCommand = new RelayCommand(_ =>
            {
                Value.SetSiteLoads();
                Changed();
            });
        }

        /// <summary>
        /// Shows the loads of the site before they are applied.
        /// </summary>
        public ICommand ComputeCommand { get; }

        /// <summary>
        /// The working copy of the seismic data, the values the NTC seismic window takes.
        /// </summary>
        public SeismicPropertiesViewModel Seismic { get; }
    }

    /// <summary>
    /// The wind loads by the Eurocode.
    /// </summary>
    public class EcWindViewModel : ProjectPartViewModel<NormAndCoefficients>
    {
        public EcWindViewModel(DrawerViewModel drawerViewModel)
            : base(drawerViewModel.ModelProject, drawerViewModel, p => p.NormAndCoefficients, (p, v) => p.NormAndCoefficients = v, Strings.Properties)
        {
        }
    }

    /// <summary>
    /// The wind and snow loads.
    /// </summary>
    public class AtmosphericForcesViewModel : ProjectPartViewModel<NormAndCoefficients>
    {
        public AtmosphericForcesViewModel(DrawerViewModel drawerViewModel)
            : base(drawerViewModel.ModelProject, drawerViewModel, p => p.NormAndCoefficients, (p, v) => p.NormAndCoefficients = v, Strings.Properties)
        {
        }
    }
}
