namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The seismic data with automatic loads, on a SeismicPropertiesViewModel: its commands end
    /// the dialog through ExitStateDefined.
    /// </summary>
    public partial class SeismicPropertyTab
    {
        public SeismicPropertyTab()
        {
            InitializeComponent();
        }
    }
}
