using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// The view model of one element of the model. Highlighting it adds it to the highlight set
    /// of its view model; removing the highlight takes it out.
    /// </summary>
    public class BaseViewModelItem : INotifyPropertyChanged
    {
        private readonly HighLightSet owner;
        private bool highLight;

        public BaseViewModelItem(object model, HighLightSet owner)
        {
            Model = model;
            this.owner = owner;
        }

        public object Model { get; }

        public bool HighLight
        {
            get { return highLight; }
            set
            {
                if (highLight == value)
                    return;
                highLight = value;
                if (value)
                    owner.Add(this);
                else
                    owner.Remove(this);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HighLight)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The highlighted (selected) items. SingleItem is the first item highlighted since the set
    /// was last empty. Between BeginMultipleSelection and EndMultipleSelection the changes are
    /// announced once, at the end.
    /// </summary>
    public class HighLightSet : IEnumerable<BaseViewModelItem>, INotifyCollectionChanged
    {
        private readonly List<BaseViewModelItem> items = new List<BaseViewModelItem>();
        private int batch;
        private bool changed;

        public BaseViewModelItem SingleItem => items.Count > 0 ? items[0] : null;

        public void Add(BaseViewModelItem item)
        {
            if (items.Contains(item))
                return;
            items.Add(item);
            OnChanged();
        }

        public void Remove(BaseViewModelItem item)
        {
            if (items.Remove(item))
                OnChanged();
        }

        /// <summary>
        /// Removes the highlight of every item.
        /// </summary>
        public void Clear()
        {
            BeginMultipleSelection();
            foreach (var item in items.ToArray())
                item.HighLight = false;
            items.Clear();
            EndMultipleSelection();
        }

        public void BeginMultipleSelection() => batch++;

        public void EndMultipleSelection()
        {
            if (batch > 0 && --batch == 0 && changed)
                OnChanged();
        }

        private void OnChanged()
        {
            changed = batch > 0;
            if (!changed)
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<BaseViewModelItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
