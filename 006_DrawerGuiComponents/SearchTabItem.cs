using System.Windows.Controls;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// A tab headed by the text searched, listing the names of the elements found.
    /// </summary>
    public class SearchTabItem : TabItem
    {
        private ElementSearch elementSearch;

        public ElementSearch ElementSearch
        {
            get { return elementSearch; }
            set
            {
                elementSearch = value;
                Header = value.Text;
                Content = new ListBox { ItemsSource = value.Results, DisplayMemberPath = "Model.Name" };
            }
        }
    }
}
