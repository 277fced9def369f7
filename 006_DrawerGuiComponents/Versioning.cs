using System.Windows.Controls;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The content of the milestones window. The demo shows a notice in its place, so it stays
    /// empty.
    /// </summary>
    public class Versioning : UserControl
    {
    }
}
