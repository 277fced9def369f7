using System.Windows;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The attached HelpString: the help page an element and its children open with F1.
    /// </summary>
    public static class HelpProvider
    {
        public static readonly DependencyProperty HelpStringProperty =
            DependencyProperty.RegisterAttached("HelpString", typeof(string), typeof(HelpProvider));

        public static string GetHelpString(FrameworkElement element)
        {
            return (string)element.GetValue(HelpStringProperty);
        }
    }
}
