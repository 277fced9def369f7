using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Looks for the elements whose name contains the text: Find (or Enter) highlights the first,
    /// Find all highlights every one and lists them in a tab. Escape or × hides the box; focusing
    /// it focuses its text.
    /// </summary>
    public partial class FindPopup : UserControl
    {
        public FindPopup()
        {
            InitializeComponent();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
                text.Focus();
        }

        private void Search(bool searchAll)
        {
            if (DataContext is DrawerViewModel viewModel && text.Text.Length > 0)
                viewModel.SearchManager.Search(text.Text, searchAll);
        }

        private void TextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Search(false);
            else if (e.Key == Key.Escape)
                Visibility = Visibility.Hidden;
        }

        private void FindClick(object sender, RoutedEventArgs e) => Search(false);

        private void FindAllClick(object sender, RoutedEventArgs e) => Search(true);

        private void CloseClick(object sender, RoutedEventArgs e) => Visibility = Visibility.Hidden;
    }
}
