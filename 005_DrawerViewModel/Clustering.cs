using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalvaRex.Drawer.Model;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// Groups the items of a view model by a criterion, so that the view colours each group and
    /// lists it in the legend.
    /// </summary>
    public class ClusteringManager : INotifyPropertyChanged
    {
        private readonly IEnumerable<BaseViewModelItem> items;

        public ClusteringManager(IEnumerable<BaseViewModelItem> items)
        {
            this.items = items;
        }

        /// <summary>
        /// The groups, by label; empty when no criterion is applied. Items whose label is null
        /// belong to no group.
        /// </summary>
        public IList<IGrouping<string, BaseViewModelItem>> Clusters { get; private set; } = new IGrouping<string, BaseViewModelItem>[0];

        public void ApplyProgrammatically(Func<BaseViewModelItem, string> criterion)
        {
            Clusters = criterion == null ? new IGrouping<string, BaseViewModelItem>[0]
                : items.GroupBy(criterion).Where(g => g.Key != null).OrderBy(g => g.Key).ToArray();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Clusters)));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Criteria that split the elements into those an export includes ("True") and those it
    /// leaves out ("False"); other items get no group.
    /// </summary>
    public static class GeneralClusteringCriteria
    {
        public static readonly Func<BaseViewModelItem, string> ShowInDxf = i => (i.Model as BaseElement)?.ShowInDxf.ToString();

        public static readonly Func<BaseViewModelItem, string> ShowInIfc = i => (i.Model as BaseElement)?.ShowInIfc.ToString();

        public static readonly Func<BaseViewModelItem, string> ShowInFoundation = i => (i.Model as BaseElement)?.ShowInFoundation.ToString();
    }
}
