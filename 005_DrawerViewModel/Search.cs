using System;
using System.Collections.Generic;
using System.Linq;
using CalvaRex.Drawer.Model;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// The result of a search by element name.
    /// </summary>
    public class ElementSearch
    {
        public ElementSearch(string text, bool searchAll, IList<BaseViewModelItem> results)
        {
            Text = text;
            SearchAll = searchAll;
            Results = results;
        }

        public string Text { get; }

        /// <summary>
        /// True when every match is listed; false when only the first one is wanted.
        /// </summary>
        public bool SearchAll { get; }

        public IList<BaseViewModelItem> Results { get; }
    }

    public class SearchManager
    {
        private readonly DrawerViewModel owner;

        public SearchManager(DrawerViewModel owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Highlights the elements whose name contains the text (case aside), only the first one
        /// unless searchAll, and announces the result.
        /// </summary>
        public ElementSearch Search(string text, bool searchAll)
        {
            var found = owner.Items.Where(i => (i.Model as BaseElement)?.Name?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            var result = new ElementSearch(text, searchAll, (searchAll ? found : found.Take(1)).ToList());
            owner.HighLight.Clear();
            owner.HighLight.BeginMultipleSelection();
            foreach (var item in result.Results)
                item.HighLight = true;
            owner.HighLight.EndMultipleSelection();
            NewSearchResults?.Invoke(this, result);
            return result;
        }

        public event EventHandler<ElementSearch> NewSearchResults;
    }
}
