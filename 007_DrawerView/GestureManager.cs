using System.Windows.Input;
using CalvaRex.Drawer.View;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.ViewCommand
{
    /// <summary>
    /// Selects with the mouse in the viewport: a click highlights the element under it alone (or
    /// nothing, off the elements); with Ctrl it adds the element to the highlight or takes it out.
    /// The viewport takes the keyboard focus on a click.
    /// </summary>
    public class GestureManager
    {
        private readonly DrawerViewport viewport;

        public GestureManager(DrawerViewport viewport)
        {
            this.viewport = viewport;
            viewport.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewport.Focus();
            if (!(viewport.DataContext is DrawerViewModel viewModel))
                return;
            var item = viewport.FindItem(e.GetPosition(viewport.Viewport));
            var toggle = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            viewModel.HighLight.BeginMultipleSelection();
            if (!toggle)
                viewModel.HighLight.Clear();
            if (item != null)
                item.HighLight = !toggle || !item.HighLight;
            viewModel.HighLight.EndMultipleSelection();
        }
    }
}
