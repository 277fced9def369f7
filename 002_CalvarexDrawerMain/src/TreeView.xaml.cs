/*
 * Turns a view model's point depths into a slider range for the bound UI. When the DataContext
 * changes, the control moves its handlers from the old DrawerViewModel to the new one and rebuilds
 * the range. Changes to the point collection rebuild the ticks and bounds. SuggestedZ changes only
 * re-announce Z, which reads and writes SuggestedZ directly.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using RssReader.Annotations;
using CalvaRex.Drawer.ViewModel;

namespace Calvarex.Drawer.Main
{
    public partial class TreeView : INotifyPropertyChanged
    {
        public TreeView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private DrawerViewModel viewModel;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the previous view model first so it stops calling into this control
            // after being replaced.
            if (viewModel != null)
            {
                // ReSharper disable once DelegateSubtraction
                viewModel.Points.CollectionChanged -= PointCollectionChanged;
                viewModel.Points.SuggestedZ.PropertyChanged -= SuggestedZChanged;
            }
            // A non-null DataContext of any other type makes this cast throw.
            viewModel = (DrawerViewModel)DataContext;
            if (viewModel != null)
            {
                viewModel.Points.CollectionChanged += PointCollectionChanged;
                viewModel.Points.SuggestedZ.PropertyChanged += SuggestedZChanged;
                UpdateSlider();
            }
        }

        private void SuggestedZChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            OnPropertyChanged(nameof(Z));
        }

        private void PointCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSlider();
        }

        private void UpdateSlider()
        {
            // Ticks are the distinct point depths. Points at Z 1, 3 and 1 give ticks 1 and 3, so
            // the range is 1 to 3; no points give 0 to 0.
            Ticks = new System.Windows.Media.DoubleCollection(viewModel.Points.Points.Select(p => p.Z).Distinct());
            if (Ticks.Any())
            {
                MinimumZ = Ticks.Min();
                MaximumZ = Ticks.Max();
            }
            else
            {
                MinimumZ = 0;
                MaximumZ = 0;
            }
            // These are plain auto-properties, so bindings learn of the new values only from these
            // calls.
            OnPropertyChanged(nameof(Ticks));
            OnPropertyChanged(nameof(MinimumZ));
            OnPropertyChanged(nameof(MaximumZ));
            OnPropertyChanged(nameof(Z));
        }


        /// <summary>
        /// Reading or writing Z before a view model is attached throws because viewModel is null.
        /// </summary>
        public double Z
        {
            get { return viewModel.Points.SuggestedZ.Value; }
            set { viewModel.Points.SuggestedZ.ProgramSet(value, true); }
        }

        public double MaximumZ { get; set; }
        public double MinimumZ { get; set; }

        public System.Windows.Media.DoubleCollection Ticks { get; set; }

        #region INotify

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
