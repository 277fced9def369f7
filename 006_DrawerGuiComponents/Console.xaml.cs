using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Input;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The command line: a line typed and confirmed with Enter goes to the view model's
    /// interpreter, Escape cancels its command; above it the interpreter's messages, the last in
    /// view. Focusing the console focuses its input line.
    /// </summary>
    public partial class Console : UserControl
    {
        public Console()
        {
            InitializeComponent();
            ((INotifyCollectionChanged)output.Items).CollectionChanged += (s, e) => scroll.ScrollToEnd();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
                input.Focus();
        }

        private void InputKeyDown(object sender, KeyEventArgs e)
        {
            if (!(DataContext is DrawerViewModel viewModel))
                return;
            if (e.Key == Key.Enter)
            {
                viewModel.Interpreter.Execute(input.Text);
                input.Clear();
            }
            else if (e.Key == Key.Escape)
                viewModel.Interpreter.CancelOperation();
            else
                return;
            e.Handled = true;
        }
    }
}
