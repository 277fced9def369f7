namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The seismic data the NTC seismic window and the site page take, on a
    /// SeismicPropertiesViewModel.
    /// </summary>
    public partial class SeismicFields
    {
        public SeismicFields()
        {
            InitializeComponent();
        }
    }
}
