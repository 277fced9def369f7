using System.Windows.Controls;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Content of the seismic classification window, whose help page F1 opens.
    /// </summary>
    public class SeismicClassificationWindow : UserControl
    {
    }
}
